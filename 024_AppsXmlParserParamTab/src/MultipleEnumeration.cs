/*
 * Chains child nodes held in Enumerations and refreshes them together, while keeping its own
 * integer current value for a combo box. GetParamValue reads no value for this node itself: it
 * calls GetParamUnit on each NameValueItem child, in order, among the first three. On a -1 result
 * it copies that child's non-Normal state onto this node and carries on, so later children are
 * still read. SubChildren and GetChildByName work on the whole list.
 */
using Apps.Data;
using Apps.Localization;

using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using VM.Controls;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 多级联动： 对状态参数，可返回指定描述
    /// </summary>
    public class MultipleEnumeration : NameValueItem, ISubChild, ISubInfoCollection
    {
        /// <summary>枚举列表</summary>
        public ObservableCollection<object> EnumEntrys = null;

        /// <summary>当前值, 与ComboBox绑定</summary>
        public int CurValue;
        /// <summary>默认值</summary>
        public int DefaultValue;

        /// <summary>
        /// Child nodes of the chain, which may be null.
        /// </summary>
        public List<object> Enumerations;
        public List<object> EnumerationsA
        {
            get { return Enumerations; }
            set
            {
                if (Enumerations != value)
                {
                    Enumerations = value;
                }
                // Raised even when the same list is assigned again.
                OnPropertyChanged("EnumerationsA");
            }
        }

        public virtual int CurValueA
        {
            get
            {
                return CurValue;
            }
            set
            {
                // Int comparison: setting the same number raises no notice.
                if (CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }




        /// <summary>默认值, 可绑定UI使用</summary>
        public int DefaultValueA
        {
            get
            {
                return DefaultValue;
            }
            set
            {
                // Notifies on every set.
                DefaultValue = value;
                OnPropertyChanged("DefaultValueA");
            }
        }




        /// <summary>值, 作为NameValueItem对象供UI使用</summary>
        public override string Value
        {
            get
            {
                return CurValueA.ToString();
            }
            set
            {
                // Blank input is ignored; other text goes through int.Parse, which throws on
                // non-numeric or out-of-range text such as "x".
                if (string.IsNullOrWhiteSpace(value)) return;
                CurValueA = int.Parse(value);
            }
        }

        /// <summary>获取该参数节点的值</summary>
        public override void GetParamValue()
        {
            // Unlike EnumerationObject, this method never sets Normal; the state only rises when a
            // child fails.
            NameValueItem param = null;

            // Needs more than one child; the loop then visits existing indices among 0 to 2.
            if (Enumerations != null && Enumerations.Count > 1)
            {
                for (int i = 0; i < 3 && i < Enumerations.Count; i++)
                {
                    // Children that are not NameValueItem are skipped without affecting the
                    // others.
                    param = Enumerations[i] as NameValueItem;

                    if (param != null)
                    {
                        int flag = param.GetParamUnit();
                        if (flag == -1)
                        {
                            // There is no early return, unlike PointF: if the first child fails,
                            // the second and third are still read, and the last failing child's
                            // state wins.
                            SetChildState(param.MyItemState);
                        }
                    }
                }
            }
        }

        //设置子控件状态
        void SetChildState(ItemState itemState)
        {
            // A Normal state is never copied, so a failure already recorded stays in place.
            if (itemState != ItemState.Normal)
                MyItemState = itemState;
        }
        /// <summary>根据名字返回元素节点</summary>
        /// <param name="name">名字</param>
        /// <returns>元素节点</returns>
        public NameValueItem GetChildByName(string name)
        {
            if (Enumerations == null) return null;
            foreach (var item in Enumerations)
            {
                NameValueItem child = item as NameValueItem;
                // The search covers every entry, including those past index 2 that GetParamValue
                // does not read; the first match wins.
                if (child != null && child.Name == name) return child;
            }
            return null;
        }
        public IList<object> SubChildren
        {
            get
            {
                // Returns the list itself, not a copy.
                return Enumerations;
            }
        }
        /// <summary>请选择</summary>
        public string strChoice = (string)System.Windows.Application.Current.TryFindResource("Lang_PlzChoose") ??"请选择";
    }

}
