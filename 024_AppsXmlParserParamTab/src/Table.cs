/*
 * Parameter node for a table whose Columns collection also serves as its SubChildren. The
 * A-suffixed properties wrap the public fields and raise change notification on every set, even
 * when the value is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VM.Core;
using Dorderix.Xml;
using Apps.Localization;
using VM.PlatformSDKCS;
using Apps.Log;
using System.Windows.Markup;
using System.Windows;
using System.Collections.ObjectModel;
using Apps.Interface;


namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    ///     控制包从属性树的table节点，作为创建独立控制包的参数；
    /// </summary>
    public class Table : NameValueItem, ISubChild, ISubInfoCollection
    {
        /// <summary>
        ///     列属性集合
        /// </summary>
        public ObservableCollection<object> Columns;
        /// <summary>
        ///     view绑定的列属性集合
        /// </summary>
        public ObservableCollection<object> ColumnsA
        {
            get
            {
                return this.Columns;
            }

            set
            {
                // Notifies even when the same collection reference is assigned again.
                if (!object.ReferenceEquals(this.Columns, value))
                {
                    this.Columns = value;
                }

                this.OnPropertyChanged("ColumnsA");
            }
        }

        /// <summary>
        ///     能否增删行，有些模块只可增加，但不可减少
        /// </summary>
        public bool IsAddDelEnable = true;
        /// <summary>
        /// view绑定的是否可进行增删
        /// </summary>
        new public bool IsAddDelEnableA
        {
            // The new modifier hides the base member, so code holding this object as a
            // NameValueItem reads the base property, not this field; DataNameA and CommandNameA
            // work the same way.
            get
            {
                return this.IsAddDelEnable;
            }

            set
            {
                this.IsAddDelEnable = value;
                this.OnPropertyChanged("IsAddDelEnableA");
            }
        }

        /// <summary>
        ///     table绑定数据名
        /// </summary>
        public string DataName;
        /// <summary>
        ///     view绑定的数据名
        /// </summary>
        new public string DataNameA
        {
            get
            {
                return this.DataName;
            }

            set
            {
                this.DataName = value;
                this.OnPropertyChanged("DataNameA");
            }
        }

        /// <summary>
        ///     更新数据的命令名
        /// </summary>
        public string CommandName;
        /// <summary>
        ///     view绑定更新数据的命令名
        /// </summary>
        new public string CommandNameA
        {
            get
            {
                return this.CommandName;
            }

            set
            {
                this.CommandName = value;
                this.OnPropertyChanged("CommandNameA");
            }
        }

        /// <summary>
        ///     子节点的集合
        /// </summary>
        public IList<object> SubChildren
        {
            get
            {
                return this.Columns;
            }
        }

        /// <summary>
        /// Returns the first NameValueItem in Columns whose Name matches exactly and
        /// case-sensitively. Entries of other types are skipped, and null is returned when nothing
        /// matches or Columns is null.
        /// </summary>
        public NameValueItem GetChildByName(string name)
        {
            return SubChildren?.OfType<NameValueItem>().FirstOrDefault(p => p.Name == name);
        }
    }
}
