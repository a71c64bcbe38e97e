/*
 * Describes one option of an enumerated parameter: a display name, a description, an integer
 * value, an optional text value, algorithm-specific extra data and two visibility flags. The
 * A-suffixed properties wrap the public fields for binding. The setters for name, namespace, value
 * and both visibility flags raise PropertyChanged, while the description, display name and nested
 * list setters do not, so a bound view is not refreshed when those change. ToString gives the raw
 * display name, and DisplayNameALang gives its localized text.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Dorderix.Xml;
using Apps.Localization;

namespace GateWay.XmlParser.ParamTab
{
   public class EnumEntry : BaseNode, INotifyPropertyChanged
    {
        /// <summary>
        /// 枚举项的描述
        /// </summary>
        public string Description;
        /// <summary>
        /// 枚举项的显示名
        /// </summary>
        public string DisplayName;
        /// <summary>
        /// 枚举相应的值
        /// </summary>
        public int Value;
        /// <summary>
        /// 存储与具体算法相关的属性，如九级滤波的最大值
        /// </summary>
        public object ReservedProperty
        {
            get;
            set;
        }
        public string StrValue;
        public ObservableCollection<object> EnumEntrys;
        /// <summary>
        /// 节点名称，作为GetValue函数的Key值
        /// </summary>
        [XmlMark(true)]
        public string Name;
        /// <summary>
        /// 节点相对于根节点的根节点路径
        /// </summary>
        [XmlMark(true)]
        public string NameSpace;
        /// <summary>
        /// 枚举项列表
        /// </summary>
        public ObservableCollection<object> EnumEntrysA
        {
            get
            {
                return EnumEntrys;
            }

            set
            {
                // Assigns only when the reference differs and raises no PropertyChanged, unlike
                // the name and value setters.
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                }
            }
        }
        /// <summary>
        /// 枚举项是否可见
        /// </summary>
        public bool IsVisibiltyA
        {
            get
            {
                return IsVisibilty;
            }

            set
            {
                IsVisibilty = value;
                OnPropertyChanged("IsVisibiltyA");
            }
        }
        /// <summary>
        /// 节点名称，作为GetValue函数的Key值
        /// </summary>
        public string NameA
        {
            get
            {
                return Name;
            }

            set
            {
                Name = value;
                OnPropertyChanged("NameA");
            }
        }
        /// <summary>
        /// Backed by IsVisible, a field separate from IsVisibilty; both start true and each is set
        /// on its own.
        /// </summary>
        public bool IsVisibleA
        {
            get
            {
                return IsVisible;
            }

            set
            {
                IsVisible = value;
                OnPropertyChanged("IsVisibleA");
            }
        }
        /// <summary>
        /// 节点相对于根节点的根节点路径
        /// </summary>
        public string NameSpaceA
        {
            get
            {
                return NameSpace;
            }

            set
            {
                NameSpace = value;
                OnPropertyChanged("NameSpaceA");
            }
        }
        /// <summary>
        /// 枚举项的描述
        /// </summary>
        public string DescriptionA
        {
            get
            {
                return Description;
            }

            set
            {
                Description = value;
            }
        }
        /// <summary>
        /// 枚举项的显示名
        /// </summary>
        public string DisplayNameA
        {
            get
            {
                return DisplayName;
            }

            set
            {
                DisplayName = value;
            }
        }
        /// <summary>
        /// 枚举项的显示名
        /// </summary>
        public string DisplayNameALang
        {
            get
            {
                // Uses DisplayName as the localization key and falls back to the raw name when the
                // lookup returns null; this computed property raises no notification of its own.
                return AppLocalizationService.GetLang(DisplayName)??DisplayName;
            }
        }
        /// <summary>
        /// 枚举相应的值
        /// </summary>
        public int ValueA
        {
            get
            {
                return Value;
            }

            set
            {
                Value = value;
                OnPropertyChanged("ValueA");
            }
        }
      
        public bool IsVisible = true;

        public bool IsVisibilty = true;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the names passed are the
        /// A-suffixed property names, so bindings must target those.
        /// </summary>
        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }

        public override string ToString()
        {
            // Lets list controls show the entry by its untranslated display name; this is null
            // when DisplayName was never set.
            return DisplayName;
        }

      
    }
}
