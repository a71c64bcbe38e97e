/*
 * Models one pair of object and target point selectors, used either as whole points or as X, Y and
 * optional angle parts, depending on IsPointMode. Whether the pair is shown is stored in Value as
 * Name#1 or Name#0. Any change in visibility renumbers DisplayIndexA for all visible pairs in the
 * parent Category and recomputes which of them may be deleted. The delete command clears the value
 * of each selector and hides the pair, which AddButton_PointPair can later reveal again. The
 * A-suffixed properties wrap the public fields so that bindings get change notifications.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Apps.Localization;
using VM.Controls;
using VM.Core;
using System.Windows.Controls;
using Apps.Data;
using Apps.BaseData;
using VMControls.Interface;
using VMControls.BaseInterface;
using Apps.Log;
using Mvvm.Commands;
using Apps.Interface;

namespace Apps.XmlParser.ParamTab
{
    public class PointPair : NameValueItem
    {
        /// <summary>
        /// A 1-based position among the visible pairs of the Category, assigned by
        /// ModifyDisplayIndex.
        /// </summary>
        public int DisplayIndex;
        /// <summary>
        /// 是否可以删除
        /// </summary>
        public bool CanDelete = false;
        /// <summary>
        /// 是否固定（固定的点对不可删除）
        /// </summary>
        public bool Fixed = false;
        /// <summary>
        /// 对象点
        /// </summary>
        public ButtonSelecter ObjectPoint;
        /// <summary>
        /// 目标点
        /// </summary>
        public ButtonSelecter TargetPoint;
        /// <summary>
        /// 目标点X
        /// </summary>
        public ButtonSelecter TargetPointX;
        /// <summary>
        /// 对象点X
        /// </summary>
        public ButtonSelecter ObjectPointX;
        /// <summary>
        /// 目标点Y
        /// </summary>
        public ButtonSelecter TargetPointY;
        /// <summary>
        /// 对象点Y
        /// </summary>
        public ButtonSelecter ObjectPointY;
        /// <summary>
        /// 对象角度
        /// </summary>
        public ButtonSelecter ObjectPointAngle;
        /// <summary>
        /// 目标角度
        /// </summary>
        public ButtonSelecter TargetPointAngle;
        /// <summary>
        /// True selects the whole-point selectors, and false selects the X, Y and angle selectors.
        /// </summary>
        public bool IsPointMode = true;
        /// <summary>
        /// 是否带角度
        /// </summary>
        public bool HasAngle;

        public PointPair()
        {
            // Created in the constructor so the command exists before the item is attached to any
            // parent.
            DeleteCommand = new DelegateCommand(DeleteCommandCmdExecute);
        }

        #region 属性

        #region 重命名

        /// <summary>
        /// Each A property returns its field unchanged and raises a change notification for its own
        /// name on set.
        /// </summary>
        public ButtonSelecter ObjectPointA
        {
            get
            {
                return ObjectPoint;
            }

            set
            {
                ObjectPoint = value;
                OnPropertyChanged("ObjectPointA");
            }
        }
        public ButtonSelecter TargetPointA
        {
            get
            {
                return TargetPoint;
            }

            set
            {
                TargetPoint = value;
                OnPropertyChanged("TargetPointA");
            }
        }
        public ButtonSelecter ObjectPointXA
        {
            get
            {
                return ObjectPointX;
            }

            set
            {
                ObjectPointX = value;
                OnPropertyChanged("ObjectPointXA");
            }
        }
        public ButtonSelecter ObjectPointYA
        {
            get
            {
                return ObjectPointY;
            }

            set
            {
                ObjectPointY = value;
                OnPropertyChanged("ObjectPointYA");
            }
        }
        public ButtonSelecter TargetPointXA
        {
            get
            {
                return TargetPointX;
            }

            set
            {
                TargetPointX = value;
                OnPropertyChanged("TargetPointXA");
            }
        }
        public ButtonSelecter TargetPointYA
        {
            get
            {
                return TargetPointY;
            }

            set
            {
                TargetPointY = value;
                OnPropertyChanged("TargetPointYA");
            }
        }
        public ButtonSelecter ObjectPointAngleA
        {
            get
            {
                return ObjectPointAngle;
            }

            set
            {
                ObjectPointAngle = value;
                OnPropertyChanged("ObjectPointAngleA");
            }
        }
        public ButtonSelecter TargetPointAngleA
        {
            get
            {
                return TargetPointAngle;
            }

            set
            {
                TargetPointAngle = value;
                OnPropertyChanged("TargetPointAngleA");
            }
        }
        public bool IsPointModeA
        {
            get
            {
                return IsPointMode;
            }

            set
            {
                // In point mode, TargetPoint and ObjectPoint must be set. Otherwise the X and Y
                // selectors must be set, while the angle selectors are skipped when null.
                IsPointMode = value;
                if (IsPointMode)
                {
                    TargetPoint.InniterBusiness();
                    ObjectPoint.InniterBusiness();
                }
                else
                {
                    TargetPointX.InniterBusiness();
                    TargetPointY.InniterBusiness();
                    if (TargetPointAngle != null)
                    {
                        TargetPointAngle.InniterBusiness();
                    }
                    
                    ObjectPointX.InniterBusiness();
                    ObjectPointY.InniterBusiness();
                    if (ObjectPointAngle != null)
                    {
                        ObjectPointAngle.InniterBusiness();
                    }
                }
                OnPropertyChanged("IsPointModeA");
            }
        }
        public bool HasAngleA
        {
            get
            {
                return HasAngle;
            }

            set
            {
                HasAngle = value;
                OnPropertyChanged("HasAngleA");
            }
        }
        public int DisplayIndexA
        {
            get
            {
                return DisplayIndex;
            }

            set
            {
                DisplayIndex = value;
                OnPropertyChanged("DisplayIndexA");
            }
        }
        /// <summary>
        /// 是否可以删除
        /// </summary>
        public bool CanDeleteA
        {
            get
            {
                return CanDelete;
            }

            set
            {
                CanDelete = value;
                OnPropertyChanged("CanDeleteA");
            }
        }
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand;
            }
            set
            {
                // An ICommand that is not a DelegateCommand is stored as null.
                _deleteCommand = value as DelegateCommand;
                OnPropertyChanged("DeleteCommand");
            }
        }

        public override bool CustomVisibleA
        {
            get
            {
                // GetParamUnit runs first so that Value reflects the latest read before its last
                // character is parsed.
                GetParamUnit();
                try
                {
                    if (Value != null)
                    {
                        bool bVersion = true;
                        // Only a trailing 1 means visible. For example, Pair1#1 gives true and
                        // Pair1#0 gives false. An empty Value makes Substring throw, and the catch
                        // keeps the current state.
                        if (("1" == Value.Substring(Value.Length - 1, 1)))
                        {
                            bVersion = true;
                        }
                        else
                        {
                            bVersion = false;
                        }
                        // Renumbering runs only on a change. ModifyDisplayIndex reads
                        // CustomVisibleA on every pair, including this one, and because
                        // CustomVisible is already updated, that nested read sees no change and
                        // does not recurse.
                        if (CustomVisible != bVersion)
                        {
                            CustomVisible = bVersion;
                            ModifyDisplayIndex();
                            ModifyDeleteBtnVisibility();
                        }
                    }
                }
                catch (System.Exception)
                {

                }
                return CustomVisible;
            }
            set
            {
                // The setter builds Name#1 or Name#0 itself and pushes it with SetParamUnit, so
                // the stored flag and the UI stay in step.
                if (CustomVisible != value)
                {
                    CustomVisible = value;
                    if (CustomVisible)
                        Value = Name + "#" + "1";
                    else
                        Value = Name + "#" + "0";
                    SetParamUnit();
                    OnPropertyChanged("CustomVisibleA");
                    ModifyDisplayIndex();
                    ModifyDeleteBtnVisibility();
                }
            }
        }

        private void ModifyDisplayIndex()
        {
            Category category = GetParentNode() as Category;
            if (category == null)
                return;
            // Numbers the visible pairs in category order. For example, with A, B and C where only
            // A and C are visible, A gets 1 and C gets 2.
            PointPair[] Pairs = category.ItemsA.OfType<PointPair>().Where(p => p.CustomVisibleA).ToArray();
            for (int i = 0; i < Pairs.Length; i++)
            {
                Pairs[i].DisplayIndexA = i + 1;
            }
        }

        private void ModifyDeleteBtnVisibility()
        {
            Category category = GetParentNode() as Category;
            if (category == null)
                return;
            PointPair[] pPairs = category.ItemsA.OfType<PointPair>().Where(p => p.CustomVisibleA).ToArray();

            // With two or more visible pairs, every pair that is not Fixed becomes deletable, and
            // Fixed pairs keep their current CanDelete. With exactly one visible pair, it cannot
            // be deleted even if it is not Fixed. With none, nothing changes.
            if (pPairs.Length > 1)
            {
                foreach (var item in pPairs)
                {
                    //大于一个，全部可以删除【有fixed的除外】
                    if (!item.Fixed)
                        item.CanDeleteA = true;
                }
            }
            else if (pPairs.Length == 1)
            {
                //只有一个，不能删除
                pPairs[0].CanDeleteA = false;
            }
        }

        #endregion 重命名

        private DelegateCommand _deleteCommand;
        #endregion 属性

        #region 按钮命令
        private void DeleteCommandCmdExecute()
        {
            if (ObjectPointA != null)
                ObjectPointA.CurValueA = null;
            if (TargetPointA != null)
                TargetPointA.CurValueA = null;
            if (ObjectPointXA != null)
                ObjectPointXA.CurValueA = null;
            if (TargetPointXA != null)
                TargetPointXA.CurValueA = null;
            if (ObjectPointYA != null)
                ObjectPointYA.CurValueA = null;
            if (TargetPointYA != null)
                TargetPointYA.CurValueA = null;
            if (TargetPointAngleA != null)
                TargetPointAngleA.CurValueA = null;
            if (ObjectPointAngleA != null)
                ObjectPointAngleA.CurValueA = null;
            // Hiding happens after the values are cleared, so the renumbering and delete rules see
            // the pair already emptied.
            CustomVisibleA = false;
        }
        #endregion 按钮命令

        #region 数据模型业务
        /// <summary>
        /// After the base step, the call cascades to each selector that is not null, in both point
        /// modes.
        /// </summary>
        override public void InniterBusiness()
        {
            base.InniterBusiness();
            if (ObjectPoint != null)
                ObjectPoint.InniterBusiness();
            if (TargetPoint != null)
                TargetPoint.InniterBusiness();
            if (ObjectPointX != null)
                ObjectPointX.InniterBusiness();
            if (TargetPointX != null)
                TargetPointX.InniterBusiness();
            if (ObjectPointY != null)
                ObjectPointY.InniterBusiness();
            if (TargetPointY != null)
                TargetPointY.InniterBusiness();
            if (ObjectPointAngle != null)
                ObjectPointAngle.InniterBusiness();
            if (TargetPointAngle != null)
                TargetPointAngle.InniterBusiness();
        }
        #endregion 数据模型业务
    }
}
