/*
 * Base for global variable items that can be added, shown and deleted within a Category.
 * ModifyDeleteBtnVisibility looks at the visible sibling items of this type and updates their
 * CanDeleteA so that a single remaining visible item cannot be deleted. The delete command hides
 * the item, marks it as not added and clears its value.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Mvvm.Commands;

namespace Apps.XmlParser.ParamTab
{
    public class GlobalVarItemBase : ButtonSelecter
    {
        public bool IsAdded = false;
        public bool CanDelete = true;

        /// <summary>
        /// 添加未添加Enumeration
        /// </summary>
        public virtual bool IsAddedA
        {
            get
            {
                return IsAdded;
            }
            set
            {
                IsAdded = value;
                OnPropertyChanged("IsAddedA");
            }
        }

        /// <summary>
        /// 是否可被删除(读取配置)
        /// </summary>
        public virtual bool CanDeleteA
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

        /// <summary>
        /// 视觉变量类型是Enumeration时，“清空”按钮显示条件是：
        /// <para>清空按钮显示/隐藏，只针对已添加的Enumeration</para>
        /// <para>规则:1.两个及以上的已添加的Enumeration的“清空”按钮一起应该是显示状态的；</para>
        /// <para>2.只有一个已添加的Enumeration的“清空”按钮应该处于隐藏状态；</para>
        /// <para>3.最后一个已添加的Enumeration的“清空”按钮应该处于隐藏状态</para>
        /// </summary>
        public void ModifyDeleteBtnVisibility()
        {
            Category parent = this.GetParentNode() as Category;
            if (parent == null) return;

            // Only siblings of this type with CustomVisibleA set count: three visible items are
            // all made deletable, a single one is made non-deletable, and none leaves everything
            // unchanged.
            GlobalVarItemBase[] arrSpuerType = parent.ItemsA.Where<object>((object p) => p is GlobalVarItemBase).Cast<GlobalVarItemBase>().Where((GlobalVarItemBase p) => (p.CustomVisibleA)).ToArray<GlobalVarItemBase>();
            if (arrSpuerType.Length > 1)
            {
                for (int i = 0; i < arrSpuerType.Length; i++)
                {
                    arrSpuerType[i].CanDeleteA = true;
                }
            }
            else if (arrSpuerType.Length == 1)
            {
                arrSpuerType[0].CanDeleteA = false;
            }
        }
        private DelegateCommand _DeleteCommand = null;

        public virtual ICommand DeleteCommand
        {
            get
            {
                if (_DeleteCommand == null)
                    _DeleteCommand = new DelegateCommand(DeleteCommandCmdExecute);
                return _DeleteCommand;
            }
        }
        /// <summary>
        /// 添加IsAdded删除CustomVisible显示，隐藏CustumVisiable 值修改为null
        /// </summary>
        public virtual void DeleteCommandCmdExecute()
        {
            // This does not recompute CanDeleteA on the remaining items; ModifyDeleteBtnVisibility
            // is not called from here.
            CustomVisibleA = false;
            IsAddedA = false;
            CurValueA = null;
        }
    }
}
