/*
 * A dynamic list parameter whose click command calls the virtual DoAdd, which does nothing in this
 * class, so subclasses decide what a click adds. It exposes Headers for the list's column titles
 * and EnumEntrys as the SubData rows. A SubData row removes itself from EnumEntrysA through its
 * own delete command. Both parameter-unit methods return 0.
 */
using Apps.Interface;
using System.Collections.ObjectModel;
using Mvvm.Commands;
using System.Windows.Input;
using Dorderix.Xml;
using System.Windows;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    ///  NGui界面中的动态添加列表
    /// </summary>
    public class AddList : NameValueItem
    {

        /// <summary>
        /// 添加列表的时候的列表项表标题
        /// </summary>
        public ObservableCollection<HeadItem> Headers;

        /// <summary>
        /// Starts as an empty collection, so bindings and SubData's delete check get a non-null
        /// list.
        /// </summary>
        private ObservableCollection<SubData> EnumEntrys = new ObservableCollection<SubData>();
        #region 命令属性实现
        /// <summary>
        /// 点击事件命令
        /// </summary>
        private DelegateCommand _ClickCommand = null;
        #endregion
        public ObservableCollection<HeadItem> HeadersA
        {
            get
            {
                return Headers;
            }
            set
            {
                if (Headers != value)
                {
                    Headers = value;
                    OnPropertyChanged("HeadersA");
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<SubData> EnumEntrysA
        {
            get
            {

                return EnumEntrys;
            }
            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }

        public ICommand ClickCommand
        {
            get
            {

                if (_ClickCommand == null)
                    _ClickCommand = new DelegateCommand(ClickCommandCmdExecute);
                return _ClickCommand;
            }
        }

        public override void InniterBusiness()
        {
            base.InniterBusiness();

        }

        /// <summary>
        /// A click calls DoAdd with every argument left at its default: null, null and -1.
        /// </summary>
        private void ClickCommandCmdExecute()
        {
            DoAdd();
        }

        /// <summary>
        /// Empty here; subclasses override it to create rows.
        /// </summary>
        public virtual void DoAdd(string value = null, string hashCode = null, int moduleId = -1)
        {
        }
        #region 参数

        public override int GetParamUnit()
        {

            return 0;
        }

        public override int SetParamUnit()
        {

            return 0;
        }
        #endregion

        /// <summary>
        /// Assigns the field directly instead of going through EnumEntrysA, so no EnumEntrysA
        /// change notification is raised.
        /// </summary>
        protected void SetEnumEntrysNull()
        {
            EnumEntrys = new ObservableCollection<SubData>();
        }
    }
}
