/*
 * Provides the add button for a list of point pairs. Each click reveals the first hidden PointPair
 * in the parent Category and moves it to just before this button, both in the category's items and
 * in the tab's collection, until MaxCount pairs are visible. The set of pairs is read from the
 * Category once and then cached, so a pair's visibility, not its presence in the list, decides
 * whether it counts as in use.
 */
using System;
using System.Collections.Generic;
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



namespace Apps.XmlParser.ParamTab
{
    public class AddButton_PointPair : NameValueItem
    {
        #region  老数据模型业务

        /// <summary>
        /// Cached pair list. It stays null until it is first read while the parent node is a
        /// Category.
        /// </summary>
        List<PointPair> pointPairSource;
        public List<PointPair> PointPairSource
        {
            get
            {
                if (pointPairSource == null)
                {
                    Category category = GetParentNode() as Category;
                    if (category == null) return null;
                    // This is filled only once, so pairs added to ItemsA after the first read are
                    // not in this list.
                    pointPairSource = category.ItemsA.OfType<PointPair>().ToList();
                }
                return pointPairSource;
            }
        }
        #endregion 数据模型业务

        #region 按钮命令

        private DelegateCommand _ClickCommand = null;
        public ICommand ClickCommand
        {
            get
            {
                if (_ClickCommand == null)
                    _ClickCommand = new DelegateCommand(ClickCommandCmdExecute);
                return _ClickCommand;
            }
        }
        private void ClickCommandCmdExecute()
        {
            // Counts the visible pairs in the cached list. For example, with MaxCount 3 and three
            // visible pairs, a warning is shown and nothing is added.
            int count = GetCurCount();
            if (count >= MaxCount)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加") + ":" + MaxCount.ToString(), MessageButtons.OK, MessageIcons.Warning);
                return;
            }
            AddPointPair();
        }
        /// <summary>
        /// 添加点对
        /// </summary>
        private void AddPointPair()
        {
            if (PointPairSource == null) return;
            // Takes the first hidden pair in cached order, so pairs are revealed in the order the
            // Category first listed them.
            PointPair pair = PointPairSource.FirstOrDefault(p => !p.CustomVisibleA);
            if (pair == null) return;
            Category category;
            category = GetParentNode() as Category;
            category.ItemsA.Remove(pair);
            // IndexOf runs after the Remove, so the pair lands right before this button. For
            // example, [P1, P2, P3, Btn] with P2 hidden becomes [P1, P3, P2, Btn].
            category.ItemsA.Insert(category.ItemsA.IndexOf(this), pair);

            Tab tab = GetParentNode(2) as Tab;
            if (tab != null)
            {
                tab.Collection.Remove(pair);
                tab.Collection.Insert(tab.Collection.IndexOf(this), pair);
            }
            // Setting this to true writes Name#1 into the pair's Value and renumbers the visible
            // pairs.
            pair.CustomVisibleA = true;
        }
        private int GetCurCount()
        {
            if (PointPairSource == null) return 0;
            return PointPairSource.FindAll(p => p.CustomVisibleA).Count;
        }
        #endregion 按钮命令

        #region  数值相关

        /// <summary>
        /// Reads nothing: the button holds no value of its own.
        /// </summary>
        override public int GetParamUnit()
        {
            return 0;
        }

        /// <summary>
        /// When this is 0, any count is at least MaxCount, so every click shows the warning.
        /// </summary>
        public int MaxCount;
        override public int SetParamUnit()
        {
            return 0;
        }

        #endregion 数值相关

    }
}
