using System.Windows.Input;
using Mvvm.Commands;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// A cell of a sub-module row (label or button, by DisplayType); a click hands the row's
    /// sub-module and its position in the list to DoClick.
    /// </summary>
    public class SubModuleInfoItem : NameValueItem
    {
        private string displayType;
        private bool checked_Btn1;
        private DelegateCommand<object> _ClickCommand;

        public override string DisplayType
        {
            get => displayType ?? base.DisplayType;
            set => displayType = value;
        }

        public SubModuleInfo info
        {
            get => (GetParentNode() as SubData_EdgeInspGroup)?.info;
        }

        public bool Checked_Btn1
        {
            get => checked_Btn1;
            set
            {
                if (checked_Btn1 != value)
                {
                    checked_Btn1 = value;
                    OnPropertyChanged("Checked_Btn1");
                }
            }
        }

        public ICommand ClickCommand
        {
            get => _ClickCommand ?? (_ClickCommand = new DelegateCommand<object>(obj =>
                DoClick(obj, info, GetParentNode<AddList>()?.EnumEntrysA.IndexOf(GetParentNode() as SubData) ?? -1)));
        }

        protected virtual void DoClick(object obj, SubModuleInfo source, int index)
        {
        }
    }
}
