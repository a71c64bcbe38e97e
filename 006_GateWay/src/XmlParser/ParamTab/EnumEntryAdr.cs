/*
 * Implements an enumerated parameter whose value is an integer chosen from a list of EnumEntry
 * options. The text Value used by the shared read and write path in NameValueItem maps onto
 * CurValueA, so an SDK read or a load by name parses into the integer, and a write sends its
 * decimal text. SelectedChangedCommand pushes a new selection to the device and then raises
 * OnValueChanged with the new and previous values. GetParamValue fills the options and the current
 * value from Operation, and GetAllCOM builds an option list from the machine's serial ports.
 */
using Apps.BaseData;
using Dorderix.Xml;
using GateWay.Data.Common;
using Mvvm.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GateWay.Data;
using Apps.Localization;
using GateWayCommonLib;
using Apps.Log;
using System.IO.Ports;
using VeldeDor.Controls;

namespace GateWay.XmlParser.ParamTab
{
    public class EnumEntryAdr : NameValueItem
    {
        /// <summary>
        /// 值改变通知处理
        /// </summary>
        public delegate void ValueChangedHandler(int value, int oldValue, BaseNode node);

        /// <summary>
        /// Raised after a selection change has been written, with the new value, the value before
        /// the change and the parent node.
        /// </summary>
        public event ValueChangedHandler OnValueChanged;

        public ObservableCollection<object> EnumEntrys;

        public int CurValue;

        public int DefaultValue;

        public string EnumName;

        #region 枚举参数
        /// <summary>
        /// 枚举项列表
        /// </summary>
        public virtual ObservableCollection<object> EnumEntrysA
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
        /// <summary>
        /// 当前值
        /// </summary>
        public virtual int CurValueA
        {
            get
            {
                // The first read records the current value as OldValue, which gives
                // SelectedChangedCmdExecute a baseline to compare against.
                if (string.IsNullOrEmpty(OldValue))
                {
                    OldValue = CurValue.ToString();
                }
                return CurValue;
            }

            set
            {
                if (CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");

                }
            }
        }

        /// <summary>
        /// 默认值
        /// </summary>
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

        #endregion

      

        #region 枚举特有
        public string AlgorithmIndexA
        {
            get
            {
                return AlgorithmIndex;
            }

            set
            {
                AlgorithmIndex = value;
                OnPropertyChanged("AlgorithmIndexA");
            }
        }

        #endregion
        public override string Value
        {
            get
            {
                return CurValueA.ToString();
            }
            set
            {
                // Blank text is ignored. Other text must parse as an int or int.Parse throws; for
                // example, "3" sets CurValueA to 3, which notifies and runs triggers if the value
                // changed.
                if (string.IsNullOrWhiteSpace(value))
                    return;
                CurValueA = int.Parse(value);
            }
        }

        private DelegateCommand _SelectedChangedCommand = null;
        /// <summary>
        /// 值改变
        /// </summary>
        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_SelectedChangedCommand == null)
                    _SelectedChangedCommand = new DelegateCommand(SelectedChangedCmdExecute);
                return _SelectedChangedCommand;
            }
            set
            {
                _SelectedChangedCommand = (DelegateCommand)value;
            }
        }
        public void SelectedChangedCmdExecute()
        {

            if (IsUnConnect())
                return;
            int old = 0;
            if (OldValue != null)
            {
                old = Int32.Parse(OldValue);
            }
            // Compares the two texts. For example, with OldValue "2" and a new selection of 5 they
            // differ, so the value is sent and the handlers receive (5, 2, parent); a missing
            // baseline is passed as 0.
            if (OldValue != Value)
            {
                // A negative result (no write access, a rejected value or an SDK error) stops here
                // and leaves OldValue unchanged, so the next command tries the send again.
                if (SetParamUnit() < 0)
                {
                    return;
                }
                OnValueChanged?.Invoke(CurValueA, old, GetParentNode() as BaseNode);

                OldValue = Value;
            }
        }

        public override void GetParamValue()
        {
            MyItemState = GateWay.Data.ItemState.None;
            try
            {
                // The fields are written directly, so neither PropertyChanged nor any trigger
                // fires; an unset EnumName keeps the current options.
                if (!string.IsNullOrEmpty(EnumName))
                {
                    EnumEntrys = (ObservableCollection<object>)Operation.GetPropertyValueByName(EnumName);
                }
                // The property named by Name must hold a boxed int; any other type makes the cast
                // throw, which leads to the error state and the completion-failure path.
                CurValue = (int)Operation.GetPropertyValueByName(Name);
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
        public ObservableCollection<object> GetAllCOM()
        {
            try
            {
                string[] CommNames = SerialPort.GetPortNames();
                int SavCount = CommNames.Count();
                ObservableCollection<object> AllComm = new ObservableCollection<object>();
                EnumEntry noneenum = new EnumEntry();
                noneenum.DisplayName = AppLocalizationService.GetLang("Lang_PlzChoose"); //"请选择";
                noneenum.Value = 0;
                AllComm.Add(noneenum);
                for (int i = 0; i < SavCount; i++)
                {
                    if (CommNames[i].ToUpper().Contains("COM"))
                    {
                        EnumEntry enume = new EnumEntry();
                        enume.DisplayName = CommNames[i];
                        // Drops the first three characters and parses the rest, so COM3 gives 3. A
                        // name with no number there throws FormatException, which goes to the
                        // catch block; the list always starts with the placeholder entry of value
                        // 0.
                        enume.Value = Convert.ToInt32(CommNames[i].Remove(0, 3));
                        AllComm.Add(enume);
                    }
                }
                return AllComm;
            }
            catch (Exception e)
            {
                // Logs the message and throws a new exception that carries only that text, so the
                // caller sees neither the original type nor an inner exception.
                LogHelper.objLog.Debug(e.Message);
                throw new Exception(e.Message);
            }


        }
    }
}
