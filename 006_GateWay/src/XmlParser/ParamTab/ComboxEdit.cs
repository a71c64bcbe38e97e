/*
 * An editable combo box parameter. CurValue keeps the raw text with real CR and LF characters.
 * CurValueA shows them as the two-character escapes \r and \n for editing, and Value turns the
 * escapes back into real characters for writing. Setting CurValueA caps the text at 32 characters
 * or validates it with CheckInput, then writes through SetParamUnit when Value differs from
 * OldValue. Picking a list entry assigns Value, which routes through CurValueA.
 */
using Dorderix.Xml;
using VeldeDor.Controls;
using Apps.Localization;
using Mvvm.Commands;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using GateWay.Data;
using System.Collections.ObjectModel;

namespace GateWay.XmlParser.ParamTab
{
    public class ComboxEdit:NameValueItem
    {
        #region 变量
        public ObservableCollection<object> EnumEntrys;//下拉列表
        public string CurValue;//绑定的当前值
        private bool _IsDropDownOpen = false;
        public enum InputLimitType
        {
            None = 0,
            Ch = 1<<0,     //汉字
            En = 1<<1,     //英文
            Num = 1<<2,    //数字
            Symbol = 1<<3  //符号
        };
        /// <summary>
        /// The default None makes CheckInput accept all input.
        /// </summary>
        private InputLimitType rejectType = InputLimitType.None;//用于判定是否接受用户输入的值
        #endregion

        #region 属性
        //下拉列表值
        public virtual ObservableCollection<object> EnumEntrysA
        {
            get => EnumEntrys;

            set
            {
                if(EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }
        public bool IsDropDownOpen
        {
            get => _IsDropDownOpen;

            set
            {
                _IsDropDownOpen = value;
                OnPropertyChanged("IsDropDownOpen");
            }
        }
        /// <summary>
        /// This matches the 32-character cap applied in the CurValueA setter.
        /// </summary>
        public int LengthA
        {
            get=> 32;
        }

        public InputLimitType RejectType
        {
            get => rejectType;

            set
            {
                rejectType = value;
            }
        }

        /*值比较特殊，里面存在转义字符\r\n，当这两个字符从文本框输入的时候，需要转换为普通的\和r,，
         * 而在获取值的时候，需要将从界面获得的值进行重新的处理(替换“\\r”为'\r',"\\n"为'\n')，然后再给setter进行赋值
         * setter中拿到的值便是处理好的值
         */
        #region override
        public override string Value
        {
            get
            {
                // For example, a CurValue of "A" followed by CR and LF is shown by CurValueA as
                // A\r\n and converted back here to the real characters.
                var ret = CurValueA;
                if (CurValueA.Contains("\\r")) //传入值getter中的值，需要转义字符
                {
                    ret = ret.Replace("\\r", "\r");
                }
                if (CurValueA.Contains("\\n"))
                {
                    ret = ret.Replace("\\n", "\n");
                }
                return ret;
            }

            set
            {
                // Null or blank input is ignored and leaves the value unchanged.
                if(string.IsNullOrWhiteSpace(value))
                    return;
                CurValueA = value;//setter中的值参数内部值，不需要处理
                if (value.Contains("\\r"))//传给setter中的值已经转换过啦
                {
                    value = value.Replace("\\r", "\r");
                }
                if (value.Contains("\\n"))
                {
                    value = value.Replace("\\n", "\n");
                }
            }
        }

       

        #endregion

        public virtual string CurValueA
        {
            get
            {
                var ret = CurValue;
                // Real CR or LF characters are escaped only when the text contains no escape
                // sequence yet. CurValue must be non-null, since Contains is called on it.
                if (!CurValue.Contains("\\r")&&CurValue.Contains("\r")) //传入值setter中的值不需要转义：且有转义字符
                {
                    ret = ret.Replace("\r", "\\r");
                }
                if (!CurValue.Contains("\\n")&&CurValue.Contains("\n"))
                {
                    ret = ret.Replace("\n", "\\n");
                }
                return ret;
            }

            set
            {
                // The comparison is against the raw stored text, so re-assigning the same text
                // does nothing.
                if(CurValue!=value)
                {
                    // Text longer than 32 characters is cut to its first 32 characters without
                    // going through CheckInput. For example, 40 characters keep characters 0 to
                    // 31.
                    if(value.Length > 32)
                    {
                        CurValue = value.Substring(0, 32);
                    }
                    else
                    {
                        // Rejected input returns before the notification, so the view keeps
                        // showing the previous value.
                        if (CheckInput(value))
                            CurValue = value;
                        else
                            return;
                    }
                    if (OldValue != Value)
                    {
                        // A failed write still stores the text and raises the notification, but
                        // OldValue is kept so a later change retries the write.
                        if (SetParamUnit() >= 0)
                            OldValue = Value;
                    }
                    OnPropertyChanged("CurValueA");
                }
            }
        }

        //选择列表项时的操作
        private DelegateCommand<SelectionChangedEventArgs> _SelectedChangedCommand = null;

        public ICommand SelectedChangedCommand =>
            _SelectedChangedCommand ?? (_SelectedChangedCommand = new DelegateCommand<SelectionChangedEventArgs>(
                SelectedChangedCmdExecute));

        public void SelectedChangedCmdExecute(SelectionChangedEventArgs e)
        {
            // Only the first added item is used. Its Value, when non-empty, is assigned to Value,
            // which can trigger a write. The dropdown is closed in every case.
            var AddItems = e.AddedItems;
            if (AddItems.Count > 0)
            {
                if (AddItems[0] != null)
                {
                    EnumEntryStr evalue = AddItems[0] as EnumEntryStr;
                    if (!string.IsNullOrEmpty(evalue.Value))
                    {
                       Value = evalue.Value;
                    }
                }
            }
            IsDropDownOpen = false;
        }
        #endregion

        //判断输入的参数是否符合规范
        public  bool CheckInput(string input)
        {
            // The check runs only when RejectType is exactly Ch. Combined flags such as Ch | En
            // skip it.
            if(RejectType == InputLimitType.Ch) //默认用户不允许输入中文字符
            {
                // TrimStart treats the characters of the current value as a set, not as a prefix.
                // With CurValue "ab", the input "bac中" becomes "c中", and only that remainder is
                // checked.
                input = input.TrimStart(CurValue.ToArray());//输入的值有替换掉
                if (!string.IsNullOrEmpty(input))
                {
                    for (int i = 0; i <= input.Length - 1; i++)
                    {
                        // Each remaining character is tested alone against rg. The first match
                        // shows the error and rejects the whole input.
                        if (rg.IsMatch(input.Substring(i, 1)))
                        {
                            string err = AppLocalizationService.GetLang("Lang_ComboInputTypeError");
                            DorderixMessageBox.Show(err);
                            return false;
                        }
                    }
                }
            }
            return true;
        }
       

        //验证输入的值是否为中文字符
        private static Regex rg = new Regex("^[\u4E00-\u9FA5\u0008]$");
    }
}
