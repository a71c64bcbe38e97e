/*
 * Reveals hidden LinePair items one per click, up to MaxCount, inside the parent Category. A click
 * counts the visible LinePairs in LinePairSource. At the limit it shows a localized warning.
 * Otherwise it takes the first hidden LinePair, moves it directly above this button in the
 * Category's ItemsA and, if there is one, in the grandparent Tab's Collection, then marks it
 * visible.
 */
using Apps.Localization;
using Dorderix.Xml;
using Mvvm.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using VM.Controls;

namespace Apps.XmlParser.ParamTab
{
    //使用NameValueItem是为了可以设置Visibility
    public class AddButton_LinePair : NameValueItem
    {
        /// <summary>
        /// Stays null while the parent is not a Category, so each read of LinePairSource retries
        /// the lookup.
        /// </summary>
        private List<LinePair> linePairSource;

        /// <summary>
        /// 线对ViewModels泛型实例化，获取所有与父结点的节点
        /// </summary>
        public List<LinePair> LinePairSource
        {
            get
            {
                if (linePairSource == null)
                {
                    Category cg = GetParentNode() as Category;
                    if (cg == null) return null;
                    // This list keeps the original order even after items move in ItemsA, so each
                    // click reveals pairs in their XML order.
                    linePairSource = cg.ItemsA.OfType<LinePair>().ToList();
                }
                return linePairSource;
            }
        }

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

        /// <summary>
        /// 最大线对
        /// </summary>
        public int MaxCount;

        /// <summary>
        /// 添加一个线对
        /// </summary>
        private void ClickCommandCmdExecute()
        {
            int count = GetCurCount();
            // With MaxCount 3 and three visible pairs, the warning shows and nothing is added; a
            // MaxCount left at 0 blocks every click.
            if (count >= MaxCount)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加") + ":" + MaxCount.ToString(), MessageButtons.OK, MessageIcons.Warning);
                return;
            }
            AddLinePair();
        }

        private void AddLinePair()
        {
            if (LinePairSource == null) return;
            LinePair lp = LinePairSource.FirstOrDefault(p => !p.CustomVisibleA);
            if (lp == null) return;

            // 不会有null的可能性
            Category cg = GetParentNode() as Category;
            // The item is removed before IndexOf runs, so the button's index is taken after the
            // shift: [A, lp, B, btn] becomes [A, B, btn], then inserting at 2 gives [A, B, lp,
            // btn].
            cg.ItemsA.Remove(lp);
            cg.ItemsA.Insert(cg.ItemsA.IndexOf(this), lp);//插入到当前项目的上方

            Tab tab = GetParentNode(2) as Tab;
            if (tab != null)
            {
                tab.Collection.Remove(lp);
                tab.Collection.Insert(tab.Collection.IndexOf(this), lp);//插入到当前项目的上方
            }

            // Visibility is set last, so the next GetCurCount includes this pair.
            lp.CustomVisibleA = true;
        }

        private int GetCurCount()
        {
            if (LinePairSource == null) return 0;
            return LinePairSource.FindAll(p => p.CustomVisibleA).Count;
        }

        public override int GetParamUnit()
        {
            return 0;
        }

        public override int SetParamUnit()
        {
            return 0;
        }
    }
}
