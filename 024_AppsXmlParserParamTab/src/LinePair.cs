/*
 * Models one line pair row inside a Category as a bindable item that owns up to sixteen selector
 * controls for lines, start and end points, their X and Y parts, and angles. Each selector lives
 * in a public field and is exposed through a matching property with an A suffix that raises a
 * change notice. Visibility is stored inside Value as the item name followed by "#1" or "#0".
 * Reading or writing CustomVisibleA keeps that text, the CustomVisible flag, and the display
 * numbers and delete flags of all visible sibling pairs in step. The delete command empties every
 * selector and then hides the pair, and InniterBusiness forwards initialisation to the base item
 * and to each selector.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dorderix.Xml;
using Mvvm.Commands;
using VM.Controls;
using VMControls.Interface;
using Apps.Localization;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 线对
    /// </summary>
    public class LinePair : NameValueItem
    {
        /// <summary>
        /// 显示标签
        /// </summary>
        public int DisplayIndex;

        /// <summary>
        /// 显示类型 0-标准线对显示  1对比线对显示
        /// </summary>
        public int ShowType;

        #region private section
        /// <summary>
        /// [Arg1]对象线选择控件
        /// </summary>
        public ButtonSelecter ObjectLine;


        /// <summary>
        /// [Arg2]目标线选择控件
        /// </summary>
        public ButtonSelecter TargetLine;

        /// <summary>
        /// [Arg3]对象起始点选择控件
        /// </summary>
        public ButtonSelecter ObjectStartPoint;

        /// <summary>
        /// [Arg4]目标起始点选择控件
        /// </summary>
        public ButtonSelecter TargetStartPoint;

        /// <summary>
        /// [Arg5]对象终止点选择控件
        /// </summary>
        public ButtonSelecter ObjectEndPoint;

        /// <summary>
        /// [Arg6]目标终止点选择控件
        /// </summary>
        public ButtonSelecter TargetEndPoint;

        /// <summary>
        /// [Arg3]对象起始点选择控件
        /// </summary>
        public ButtonSelecter ObjectStartPointX;

        /// <summary>
        /// [Arg4]目标起始点选择控件
        /// </summary>
        public ButtonSelecter TargetStartPointX;

        /// <summary>
        /// [Arg5]对象终止点选择控件
        /// </summary>
        public ButtonSelecter ObjectEndPointX;

        /// <summary>
        /// [Arg6]目标终止点选择控件
        /// </summary>
        public ButtonSelecter TargetEndPointX;

        /// <summary>
        /// [Arg3]对象起始点选择控件
        /// </summary>
        public ButtonSelecter ObjectStartPointY;

        /// <summary>
        /// [Arg4]目标起始点选择控件
        /// </summary>
        public ButtonSelecter TargetStartPointY;

        /// <summary>
        /// [Arg5]对象终止点选择控件
        /// </summary>
        public ButtonSelecter ObjectEndPointY;

        /// <summary>
        /// [Arg6]目标终止点选择控件
        /// </summary>
        public ButtonSelecter TargetEndPointY;

        /// <summary>
        /// [Arg5]对象角度
        /// </summary>
        public ButtonSelecter ObjectAngle;

        /// <summary>
        /// [Arg6]目标角度
        /// </summary>
        public ButtonSelecter TargetAngle;
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public LinePair()
        {
            // The command is built once per instance; the DeleteCommand setter keeps a value only
            // if it is a DelegateCommand, because the 'as' cast turns any other ICommand into
            // null.
            DeleteCommand = new DelegateCommand(DeleteCommandCmdExecute);
        }

        /// <summary>
        /// [Arg1]对象线选择控件
        /// </summary>
        public ButtonSelecter ObjectLineA
        {
            get { return ObjectLine; }
            set
            {
                // Assigning through the property rather than the ObjectLine field is what raises
                // the ObjectLineA notice; every selector property below follows the same pattern,
                // and each notice name must match its property name for bindings to refresh.
                ObjectLine = value;
                // No equality check is made, so setting the same selector again still raises a
                // notice.
                OnPropertyChanged("ObjectLineA");
            }
        }

        /// <summary>
        /// [Arg2]目标线选择控件
        /// </summary>
        public ButtonSelecter TargetLineA
        {
            get { return TargetLine; }
            set
            {
                TargetLine = value;
                OnPropertyChanged("TargetLineA");
            }
        }

        /// <summary>
        /// [Arg3]对象起始点选择控件
        /// </summary>
        public ButtonSelecter ObjectStartPointA
        {
            get { return ObjectStartPoint; }
            set
            {
                ObjectStartPoint = value;
                OnPropertyChanged("ObjectStartPointA");
            }
        }

        /// <summary>
        /// [Arg4]目标起始点选择控件
        /// </summary>
        public ButtonSelecter TargetStartPointA
        {
            get { return TargetStartPoint; }
            set
            {
                TargetStartPoint = value;
                OnPropertyChanged("TargetStartPointA");                
            }
        }

        /// <summary>
        /// [Arg5]对象终止点选择控件
        /// </summary>
        public ButtonSelecter ObjectEndPointA
        {
            get { return ObjectEndPoint; }
            set
            {
                ObjectEndPoint = value;
                OnPropertyChanged("ObjectEndPointA");
            }
        }

        /// <summary>
        /// [Arg6]目标终止点选择控件
        /// </summary>
        public ButtonSelecter TargetEndPointA
        {
            get { return TargetEndPoint; }
            set
            {
                TargetEndPoint = value;
                OnPropertyChanged("TargetEndPointA");
            }
        }

        /// <summary>
        /// [Arg3]对象起始点选择控件
        /// </summary>
        public ButtonSelecter ObjectStartPointXA
        {
            get { return ObjectStartPointX; }
            set
            {
                ObjectStartPointX = value;
                OnPropertyChanged("ObjectStartPointXA");
            }
        }

        /// <summary>
        /// [Arg4]目标起始点选择控件
        /// </summary>
        public ButtonSelecter TargetStartPointXA
        {
            get { return TargetStartPointX; }
            set
            {
                TargetStartPointX = value;
                OnPropertyChanged("TargetStartPointXA");
            }
        }

        /// <summary>
        /// [Arg5]对象终止点选择控件
        /// </summary>
        public ButtonSelecter ObjectEndPointXA
        {
            get { return ObjectEndPointX; }
            set
            {
                ObjectEndPointX = value;
                OnPropertyChanged("ObjectEndPointXA");
            }
        }

        /// <summary>
        /// [Arg6]目标终止点选择控件
        /// </summary>
        public ButtonSelecter TargetEndPointXA
        {
            get { return TargetEndPointX; }
            set
            {
                TargetEndPointX = value;
                OnPropertyChanged("TargetEndPointXA");
            }
        }

        /// <summary>
        /// [Arg3]对象起始点选择控件
        /// </summary>
        public ButtonSelecter ObjectStartPointYA
        {
            get { return ObjectStartPointY; }
            set
            {
                ObjectStartPointY = value;
                OnPropertyChanged("ObjectStartPointYA");
            }
        }

        /// <summary>
        /// [Arg4]目标起始点选择控件
        /// </summary>
        public ButtonSelecter TargetStartPointYA
        {
            get { return TargetStartPointY; }
            set
            {
                TargetStartPointY = value;
                OnPropertyChanged("TargetStartPointYA");
            }
        }

        /// <summary>
        /// [Arg5]对象终止点选择控件
        /// </summary>
        public ButtonSelecter ObjectEndPointYA
        {
            get { return ObjectEndPointY; }
            set
            {
                ObjectEndPointY = value;
                OnPropertyChanged("ObjectEndPointYA");
            }
        }

        /// <summary>
        /// [Arg6]目标终止点选择控件
        /// </summary>
        public ButtonSelecter TargetEndPointYA
        {
            get { return TargetEndPointY; }
            set
            {
                TargetEndPointY = value;
                OnPropertyChanged("TargetEndPointYA");
            }
        }

        /// <summary>
        /// [Arg5]对象角度
        /// </summary>
        public ButtonSelecter ObjectAngleA
        {
            get { return ObjectAngle; }
            set
            {
                ObjectAngle = value;
                OnPropertyChanged("ObjectAngleA");
            }
        }

        /// <summary>
        /// [Arg6]目标角度
        /// </summary>
        public ButtonSelecter TargetAngleA
        {
            get { return TargetAngle; }
            set
            {
                TargetAngle = value;
                OnPropertyChanged("TargetAngleA");
            }
        }

        /// <summary>
        /// 显示类型 0-标准线对显示  1对比线对显示 3坐标带坐标轴
        /// type=2异常，type=3带坐标轴
        /// </summary>
        public int ShowTypeA
        {
            get { return ShowType; }
            set
            {
                // Any integer is stored as given; nothing limits it to the values named in the
                // summary.
                ShowType = value;
                OnPropertyChanged("ShowTypeA");
            }
        }

        /// <summary>
        /// 左边栏宽度
        /// </summary>
        public int _childleftwidthch = 50;
        /// <summary>
        /// Left column width for English; every other language uses _childleftwidthch, which is 50.
        /// </summary>
        public int _childleftwidthen = 80;

        /// <summary>
        /// Read-only and computed on each get; no change notice is raised when the language
        /// switches, so a binding shows the new width only when it reads the property again.
        /// </summary>
        public int ChildLeftWidth
        {
            get
            {
                // The language text must equal "English" exactly; any other value, including null,
                // falls through to the width for other languages.
                if (AppLocalizationService.GetLang("Language") == ("English"))
                {
                    return this._childleftwidthen;
                }
                else
                {
                    return this._childleftwidthch;
                }
            }

        }

        /// <summary>
        /// 中间选择控件宽度
        /// </summary>
        public int _childuiwidthch = 140;
        /// <summary>
        /// Selector width for English; other languages use _childuiwidthch, which is 140. So
        /// English narrows the selector from 140 to 120 while it widens the left column from 50 to
        /// 80.
        /// </summary>
        public int _childuiwidthen = 120;
        public int ChildUIWidth
        {
            get
            {
                if (AppLocalizationService.GetLang("Language") == ("English"))
                {
                    return _childuiwidthen;
                }
                else
                {
                    return _childuiwidthch;

                }
            }
        }
       

        #region 标签显示及删除
        
        /// <summary>
        /// 显示标签
        /// </summary>
        public int DisplayIndexA
        {
            get { return DisplayIndex; }
            set
            {
                // Written by ModifyDisplayIndex, which may run from a sibling pair, so this number
                // can change when another pair is shown or hidden.
                DisplayIndex = value;
                OnPropertyChanged("DisplayIndexA");
            }
        }

        /// <summary>
        /// 可删除
        /// </summary>
        public bool CanDelete = false;

        /// <summary>
        /// 可删除
        /// </summary>
        public bool CanDeleteA
        {
            get { return CanDelete; }
            set
            {
                // Set from ModifyDeleteBtnVisibility, which may run on any sibling pair, so the
                // value reflects the whole category rather than this pair alone.
                CanDelete = value;
                OnPropertyChanged("CanDeleteA");
            }
        }

        /// <summary>
        /// A fixed pair is never switched to deletable by ModifyDeleteBtnVisibility; it can still
        /// be switched to not deletable when it is the only visible pair.
        /// </summary>
        public bool Fixed = false;


        DelegateCommand _deleteCommand;

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                // A value that is not a DelegateCommand is stored as null, so the getter then
                // returns null.
                _deleteCommand = value as DelegateCommand;
                OnPropertyChanged("DeleteCommand");
            }
        }

        /// <summary>
        /// 覆写属性显示
        /// </summary>
        public override bool CustomVisibleA
        {
            // Reading this property has side effects: it first calls GetParamUnit and, when the
            // stored text disagrees with the flag, it updates the flag and then renumbers and
            // re-flags every visible sibling pair.
            get
            {
                // GetParamUnit runs before Value is inspected, mirroring the SetParamUnit call
                // that the setter makes after it writes Value.
                GetParamUnit();
                try
                {
                    // With a null Value the stored flag is returned untouched.
                    if (Value != null)
                    {
                        var visibleFlag = true;
                        // Only the last character decides: "Pair2#1" gives visible, while
                        // "Pair2#0" or any other final character gives hidden. An empty Value
                        // makes Substring throw, and the empty catch then keeps the old flag.
                        if ("1" == Value.Substring(Value.Length - 1, 1))
                        {
                            visibleFlag = true;
                        }
                        else
                        {
                            visibleFlag = false;
                        }
                        if (CustomVisible != visibleFlag)
                        {
                            // The flag is updated before the sibling passes run, so when they read
                            // this pair's CustomVisibleA again the text and flag already agree and
                            // the getter does not run the passes a second time.
                            CustomVisible = visibleFlag;
                            ModifyDisplayIndex();
                            ModifyDeleteBtnVisibility();
                        }
                    }
                }
                catch (Exception ec)
                { }
                // The getter raises no change notice, even when it has just corrected the flag.
                return CustomVisible;
            }
            set
            {
                // Writing the current value is a no-op: Value, notices and siblings stay as they
                // are.
                if (CustomVisible == value)
                    return;
                CustomVisible = value;

                // Visibility is encoded into Value as the name plus a suffix; for Name "Pair2",
                // showing writes "Pair2#1" and hiding writes "Pair2#0", which the getter reads
                // back by its last character.
                if (CustomVisible)
                    Value = Name + "#1";
                else
                    Value = Name + "#0";
                // SetParamUnit follows the Value change and comes before the notice and the
                // sibling updates.
                SetParamUnit();
                OnPropertyChanged("CustomVisibleA");

                // Renumbering must come after the flag is stored, because ModifyDisplayIndex
                // filters siblings by their current visibility.
                ModifyDisplayIndex();
                ModifyDeleteBtnVisibility();
            }
        }

        /// <summary>
        /// 修改 DisplayIndex
        /// </summary>
        private void ModifyDisplayIndex()
        {
            // A pair without a Category parent, or with a parent of another type, skips
            // renumbering.
            var parentCategory = GetParentNode() as Category;
            if (parentCategory == null) return;

            // Only visible LinePair siblings are counted, in ItemsA order; if the second and
            // fourth pairs are visible they become 1 and 2, while hidden pairs keep the number
            // they last had.
            var visibleArr = parentCategory.ItemsA.OfType<LinePair>().Where(p => p.CustomVisibleA).ToArray();
            for (int index = 0; index < visibleArr.Length; index++)
            {
                visibleArr[index].DisplayIndexA = index + 1;
            }
        }

        /// <summary>
        /// 修改删除按钮的可见性
        /// </summary>
        private void ModifyDeleteBtnVisibility()
        {

            var parentCategory = GetParentNode() as Category;
            if (parentCategory == null) return;

            var visibleArr = parentCategory.ItemsA.OfType<LinePair>().Where(p => p.CustomVisibleA).ToArray();
            // Two or more visible pairs: each one not marked Fixed becomes deletable. Exactly one:
            // that pair is made not deletable, so the last visible pair cannot be removed. None:
            // nothing changes. Hidden pairs keep the CanDelete value they had.
            if (visibleArr.Length > 1)
            {
                foreach (var item in visibleArr)
                {
                    if (!item.Fixed)
                        item.CanDeleteA = true;
                }
            }
            else
                if (visibleArr.Length == 1)
                {
                    visibleArr[0].CanDeleteA = false;
                }
        }

        /// <summary>
        /// 点击删除
        /// </summary>
        private void DeleteCommandCmdExecute()
        {
            // 与谁绑定 删除显示信息
            if (TargetLineA != null) TargetLineA.CurValueA = null;
            // Each selector that exists is emptied and null selectors are skipped, so a deleted
            // pair leaves no chosen line, point or angle behind.
            if (ObjectLineA != null) ObjectLineA.CurValueA = null;
            if (TargetStartPointA != null) TargetStartPointA.CurValueA = null;
            if (TargetEndPointA != null) TargetEndPointA.CurValueA = null;
            if (ObjectStartPointA != null) ObjectStartPointA.CurValueA = null;
            if (ObjectEndPointA != null) ObjectEndPointA.CurValueA = null;
            if (TargetStartPointXA != null) TargetStartPointXA.CurValueA = null;
            if (TargetEndPointXA != null) TargetEndPointXA.CurValueA = null;
            if (ObjectStartPointXA != null) ObjectStartPointXA.CurValueA = null;
            if (ObjectEndPointXA != null) ObjectEndPointXA.CurValueA = null;
            if (TargetStartPointYA != null) TargetStartPointYA.CurValueA = null;
            if (TargetEndPointYA != null) TargetEndPointYA.CurValueA = null;
            if (ObjectStartPointYA != null) ObjectStartPointYA.CurValueA = null;
            if (ObjectEndPointYA != null) ObjectEndPointYA.CurValueA = null;
            if (TargetAngleA != null) TargetAngleA.CurValueA = null;
            if (ObjectAngleA != null) ObjectAngleA.CurValueA = null;
            // Hiding comes last and runs through the setter, which writes Name#0 and then
            // renumbers and re-flags the pairs that stay visible.
            CustomVisibleA = false;
            
        }
        #endregion

        /// <summary>
        /// 首次执行程序需要加载业务
        /// </summary>
        public override void InniterBusiness()
        {
            // Base initialisation runs before the selectors; each non-null selector then gets its
            // own InniterBusiness call.
            base.InniterBusiness();

            if (TargetLineA != null) TargetLineA.InniterBusiness();
            if (ObjectLineA != null) ObjectLineA.InniterBusiness();
            if (TargetStartPointA != null) TargetStartPointA.InniterBusiness();
            if (TargetEndPointA != null) TargetEndPointA.InniterBusiness();
            if (ObjectStartPointA != null) ObjectStartPointA.InniterBusiness();
            if (ObjectEndPointA != null) ObjectEndPointA.InniterBusiness();
            if (TargetStartPointXA != null) TargetStartPointXA.InniterBusiness();
            if (TargetEndPointXA != null) TargetEndPointXA.InniterBusiness();
            if (ObjectStartPointXA != null) ObjectStartPointXA.InniterBusiness();
            if (ObjectEndPointXA != null) ObjectEndPointXA.InniterBusiness();
            if (TargetStartPointYA != null) TargetStartPointYA.InniterBusiness();
            if (TargetEndPointYA != null) TargetEndPointYA.InniterBusiness();
            if (ObjectStartPointYA != null) ObjectStartPointYA.InniterBusiness();
            if (ObjectEndPointYA != null) ObjectEndPointYA.InniterBusiness();
            if (ObjectAngleA != null) ObjectAngleA.InniterBusiness();
            if (TargetAngleA != null) TargetAngleA.InniterBusiness();
        }
    }
}
