/*
 * Holds an integer parameter with bounds, a step and a unit. The setter snaps in-range values down
 * to the step grid. On Enter, ValueChangedCmdExecute writes the value through SetParamUnit if it
 * differs from OldValue, and on success records it and calls PreExecuteRun. Check compares a value
 * with MinValue and MaxValue through RangeChecker. Reading CurValueA, and therefore Value, seeds
 * OldValue when it is empty.
 */
using Apps.Data;
using Apps.Localization;
using VM.Controls;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 整型参数
    /// </summary>
    public class IntegerOp : NameValueItem
    {
        /// <summary>最小值</summary>
        public int MinValue;
        /// <summary>最大值</summary>
        public int MaxValue;
        /// <summary>当前值, 与ComboBox绑定</summary>
        public int CurValue;
        /// <summary>默认值</summary>
        public int DefaultValue;
        /// <summary>单位</summary>
        public string Unit;

        /// <summary>当前值, 可绑定UI使用</summary>
        public int CurValueA
        {
            get
            {
                // The first read records the current value as the baseline, so later Enter presses
                // compare against it without a separate setup call.
                if (string.IsNullOrEmpty(OldValue))
                {
                    OldValue = CurValue.ToString();
                }
                return CurValue;
            }
            set
            {
                // The raw input is compared before snapping: with a current value of 10 and a step
                // of 5, setting 12 passes this test, snaps back to 10 and still raises a notice.
                if (CurValue != value)
                {
                    if (value > MaxValue || value < MinValue)
                    {
                        // Values outside MinValue..MaxValue are stored as given, without snapping.
                        CurValue = value;
                    }
                    else
                    {
                        // Integer division rounds down here because value - MinValue is not
                        // negative: with MinValue 1, IncValue 5 and value 13, (13 - 1) / 5 = 2 and
                        // CurValue becomes 2 * 5 + 1 = 11.
                        int stepIndex = (value - MinValue) / IncValue;
                        CurValue = stepIndex * IncValue + MinValue;
                    }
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
                DefaultValue = value;
                OnPropertyChanged("DefaultValueA");
            }
        }

        /// <summary>单位，可绑定UI使用</summary>
        public string UnitA
        {
            get
            {
                return Unit;
            }
            set
            {
                Unit = value;
                OnPropertyChanged("UnitA");
            }
        }

        /// <summary>最小值，可绑定UI使用</summary>
        public int MinValueA
        {
            get
            {
                return MinValue;
            }
            set
            {
                MinValue = value;
                OnPropertyChanged("MinValueA");
            }
        }
        /// <summary>最大值，可绑定UI使用</summary>
        public int MaxValueA
        {
            get
            {
                return MaxValue;
            }
            set
            {
                MaxValue = value;
                OnPropertyChanged("MaxValueA");
            }
        }

        /// <summary>微调递增值</summary>
        public int IncValue = 1;
        /// <summary>微调递增值</summary>
        public int IncValueA
        {
            get
            {
                return IncValue;
            }
            set
            {
                // Changing the step does not re-snap the current value.
                IncValue = value;
                OnPropertyChanged("IncValueA");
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
                // There is no blank guard: empty or non-numeric text makes int.Parse throw
                // FormatException.
                int num = int.Parse(value);
                CurValueA = num;
            }
        }

        Mvvm.Commands.DelegateCommand _ValueChangedCommand = null;
        /// <summary>可绑定UI使用-Enter按键值变化命令</summary>
        public System.Windows.Input.ICommand ValueChangedCommand
        {
            get
            {
                // Created once on first access; there is no setter, so the command cannot be
                // replaced.
                if (_ValueChangedCommand == null) _ValueChangedCommand = new Mvvm.Commands.DelegateCommand(ValueChangedCmdExecute);
                return _ValueChangedCommand;
            }
        }
        /// <summary>Enter按键值变化命令函数</summary>
        protected void ValueChangedCmdExecute()
        {
            //未连接相机或控制器
            if (IsUnConnect()) { return; }

            // Operands are evaluated left to right: an empty OldValue is read before the Value
            // getter seeds it, so the first Enter after loading still counts as a change.
            if (OldValue != Value)
            {
                int flag = SetParamUnit();
                if (flag >= 0)
                {
                    // OldValue moves only when the write succeeds, so a rejected value is sent
                    // again on the next Enter.
                    OldValue = Value;
                    PreExecuteRun();
                }
            }
        }
        /// <summary>获取值的合法性</summary>
        /// <param name="value">值</param>
        /// <returns>合法：不抛出异常，不合法：抛出异常</returns>
        public override void Check(string value)
        {
            //最大值最小值比较
            RangeChecker range = new RangeChecker();
            // The setter leaves out-of-range numbers unsnapped; the bounds are compared here, with
            // DisplayNameA passed for the message.
            range.Check(new object[] { MinValue, MaxValue }, value, DisplayNameA);
        }
    }
}
