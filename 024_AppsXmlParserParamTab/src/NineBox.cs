/*
 * Shows a list read under this node's own Name, for a box-style display, and a flag for whether it
 * can be edited. EnumEntrysA re-reads the list on every get while Name is set. GetParamValue
 * assigns the same read through the setter, so only a new list instance raises a notice. A failed
 * read marks the node Error and reports failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Apps.Data;
using Apps.BaseData;
using Apps.Localization;
using VM.Controls;
using Apps.BaseData;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Box的显示
    /// </summary>
    public class NineBox : NameValueItem
    {
        /// <summary>
        /// Cached list; it is used only while Name is null or empty.
        /// </summary>
        public IList EnumEntrys = null;

        /// <summary>枚举列表, 可绑定UI使用</summary>
        public virtual IList EnumEntrysA
        {
            get
            {
                if (!string.IsNullOrEmpty(Name))
                {
                    // The IList cast passes null through and throws for other types.
                    return EnumEntrys = (IList)Operation.GetPropertyValueByName(Name);
                }
                return EnumEntrys;
            }
            set
            {
                // Reference comparison: the same list instance raises no notice.
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }
        /// <summary>获取该参数节点的值</summary>
        public override void GetParamValue()
        {
            MyItemState = ItemState.Normal;
            try
            {
                if (!string.IsNullOrEmpty(Name))
                {
                    // Skipped when Name is empty, which leaves the state Normal and the cache
                    // unchanged.
                    EnumEntrysA = (IList)Operation.GetPropertyValueByName(Name);
                }
            }
            catch (Exception ex)
            {
                MyItemState = ItemState.Error;
                // Completion is reported only on this failure path.
                OnGetValueCompleted(false);

                //提示
                string strErro = (string)System.Windows.Application.Current.TryFindResource("Lang_ParamGet") ?? "（获取参数）";
                // The message box is shown only when showErrorMessageBox is set.
                if (showErrorMessageBox) { DorderixMessageBox.Show(strErro + ex.ToString(), MessageIcons.Error); }
            }
        }

        /// <summary>是否允许修改</summary>
        public bool IsEditable = true;
        /// <summary>是否是滚动条（白色编辑框）</summary>
        public bool IsEditableA
        {
            get { return IsEditable; }
            set
            {
                // Notifies on every set.
                IsEditable = value;
                OnPropertyChanged("IsEditableA");
            }
        }
    }
}
