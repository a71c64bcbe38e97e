/*
 * A button parameter item. A click runs CommandSetter's operation, creating it on first use, and
 * then calls SetParamUnit whether or not a setter exists. Reads are disabled, because GetParamUnit
 * returns 0 without fetching anything and NeedInit is false.
 */
using GateWay.Data;
using Mvvm.Commands;
using System.Windows.Input;

namespace GateWay.XmlParser.ParamTab
{
    public class Command : NameValueItem
    {
        //默认值从Xml中解析出来，当前值随着界面值的改变而改变，在界面中完成绑定
        public string CurValue;//当前值
        public string DefaultValue;

        //附加映裁接口
        public Setter CommandSetter;
        public Setter CommandSetterA
        {
            get => CommandSetter;

            set
            {
                CommandSetter = value;
                OnPropertyChanged("CommandSetterA");
            }
        }
        #region 属性
        public string CurValueA
        {
            get => CurValue;

            set
            {
                CurValue=value;
                OnPropertyChanged("CurValueA");
            }
        }
        public string DefaultValueA
        {
            get => DefaultValue;

            set
            {
                DefaultValue=value;
                OnPropertyChanged("DefaultValueA");
            }
        }

        public override string Value
        {
            get => CurValue;

            set => CurValue = value;
        }

        public override bool NeedInit
        {
            get => false;
        }
        #endregion

        #region Cmd
        private DelegateCommand _ClickCommand = null;

        public virtual ICommand ClickCommand =>
            _ClickCommand ?? (_ClickCommand = new DelegateCommand(ClickCommandCmdExecute));


        private void ClickCommandCmdExecute()
        {
            if (CommandSetter != null)
            {
                // The operation is created on first use. The check after creation covers the case
                // where creation leaves it null.
                if (CommandSetter.Operation == null)
                {
                    CommandSetter.CreatOperateInstance();
                }
                if (CommandSetter.Operation != null)
                    CommandSetter.Operate(null, false);
            }
            // This call runs on every click and its result is ignored.
            SetParamUnit();
        }

        public override int GetParamUnit()
        {     
            return 0;
        }

        #endregion
    }
}
