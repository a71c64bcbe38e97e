/*
 * Implements a text parameter whose current value may be limited by a byte count. Value maps onto
 * CurValueA, so the SDK reads, the writes and loads by name from NameValueItem all pass through
 * the length check. ValueChangedCommand sends an edited value to the device, and GetParamValue,
 * the read fallback when no module is attached, fills the value from the property of Operation
 * named by Name.
 */
using Apps.BaseData;
using GateWay.Data.Common;
using GateWayCommonLib;
using Dorderix.Util;
using VeldeDor.Controls;
using Mvvm.Commands;
using System;
using System.Windows.Input;
using GateWay.Data;
using Apps.Localization;

namespace GateWay.XmlParser.ParamTab
{
    public class String : NameValueItem
    {
        /// <summary>
        /// 当前值
        /// </summary>
        public string CurValue;

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue;

        /// <summary>
        /// 参数长度
        /// </summary>
        public int Length;

        /// <summary>
        /// 参数长度
        /// </summary>
        public int MaxLen;
        #region 字符串参数
        /// <summary>
        /// 当前值
        /// </summary>
        public string CurValueA
        {
            get
            {
                return CurValue;
            }

            set
            {
                // A MaxLen of 0 or less means no limit. Otherwise text whose StringUtil.ByteCount
                // exceeds MaxLen, such as 10 bytes against a MaxLen of 8, shows a warning and
                // leaves both CurValue and any listeners untouched.
                if (MaxLen > 0)
                {
                    if (StringUtil.ByteCount(value) > MaxLen)
                    {
                        DorderixMessageBox.Show("Lang_ParamErr", "Lang_ContentLong", MessageIcons.Warning);
                        return;
                    }
                }
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValueA
        {
            get
            {
                return DefaultValue;
            }

            set
            {
                DefaultValue = value;
            }
        }

        /// <summary>
        /// 参数长度
        /// </summary>
        public int LengthA
        {
            // LengthA only stores Length; the limit that CurValueA applies comes from MaxLen.
            get
            {
                return Length;
            }
            set
            {
                Length = value;
            }
        }

        public override string Value
        {
            get
            {
                return CurValueA;
            }
            set
            {
                CurValueA = value;
            }
        }

        #endregion

        private DelegateCommand _ValueChangedCommand = null;
        /// <summary>
        /// 值改变
        /// </summary>
        public ICommand ValueChangedCommand
        {
            get
            {
                if (_ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand(ValueChangedCmdExecute);
                return _ValueChangedCommand;
            }
        }
        private void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
                return;
            // OldValue is updated whatever SetParamUnit returns, so a failed send is not repeated
            // until the text changes again.
            if (OldValue != Value)
            {
                SetParamUnit();
                OldValue = Value;
            }
        }

        public override void GetParamValue()
        {
            MyItemState = GateWay.Data.ItemState.None;
    
            // Writes the field directly, so the MaxLen check, PropertyChanged and the triggers are
            // all bypassed; a non-string property value makes the cast throw, which leads to the
            // error path.
            try
            {
                // 通过ParamItem.Name 操作 Operation，比如ParamItem的Name="Name"，则当前Param对于Operation为Operation.Name，
                CurValue = (string)Operation.GetPropertyValueByName(Name);
            }
            catch (Exception e)
            {
                MyItemState = GateWay.Data.ItemState.Error;
                OnGetValueCompleted(false);
                var failedMessage = AppLocalizationService.GetLang("Lang_ParamGet") + e.Message;
                if (IsGetShowError)
                {
                    DorderixMessageBox.Show(failedMessage, MessageIcons.Error);
                }

            }
        }

    }
}
