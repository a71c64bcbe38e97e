/*
 * Drives a shared dialog for sending a test value to one address of a communication device. Show
 * records the device, closes any earlier dialog, resets the inputs to their defaults and opens a
 * new window. The view reads the device's addresses through EnumEntrysA and binds the selected
 * address, data type and text. SendCmdExecute checks the text against the chosen type and requires
 * a connected parent device. It then passes the text to the gateway SDK and reports success or
 * failure in a message box.
 */
using GateWay.Data;
using Apps.Localization;
using GateWayServer;
using VeldeDor.Controls;
using log4net;
using Mvvm.Commands;
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace GateWayFramework
{
    /// <summary>
    /// 地址发送数据
    /// </summary>
    public class SendDataAddress : NotifyPropertyChangedBaseNode
    {
        /// <summary>
        /// Each member's integer is what SelectedType holds and what GW_SendData receives as the
        /// data type.
        /// </summary>
        public enum SendType
        {
            Int =0,
            Float =1,
            String=2
        }
        private const string DefaultsSendText = "TestData";

        private object CurrentDevice;
        /// <summary>
        /// Static, so it refers to the last dialog opened through Show on any instance; Close acts
        /// on that window.
        /// </summary>
        public static object CurrentWindows = null;
        #region 单例模式
        /// <summary>
        /// Created in the static constructor. The public constructor still allows separate
        /// instances, and these share CurrentWindows.
        /// </summary>
        private static readonly SendDataAddress instance;
        static SendDataAddress()
        {
            instance = new SendDataAddress();
        }
       public SendDataAddress() { }
        public static SendDataAddress Instance
        {
            get
            {
                return instance;
            }
        }

        #endregion
        /// <summary>
        /// 地址设备地址集合
        /// </summary>
        public IList EnumEntrysA
        {
            get
            {
                // Reading this assumes Show was given a CommunicationDevice, because the cast
                // result is dereferenced directly. Every read also selects the first address when
                // any exist, replacing the current selection.
                IList enumEntrys = (CurrentDevice as CommunicationDevice).EnumEntrysA;
                if (enumEntrys!=null && enumEntrys.Count > 0)
                {
                    SelectedAddress = (CurrentDevice as CommunicationDevice).EnumEntrysA[0];
                }
                return enumEntrys;
            }
        }

        private CommunicationAddress _selectedAddress;
        /// <summary>
        /// 选择的地址
        /// </summary>
        public CommunicationAddress SelectedAddress
        {
            get
            {
                return _selectedAddress;
            }

            set
            {
                if (_selectedAddress != value)
                {
                    _selectedAddress = value;
                    OnPropertyChanged("SelectedAddress");
                }
            }
        }

        /// <summary>
        /// Defaults to String, and Show resets it to String on every opening.
        /// </summary>
        private int _selectType = (int)SendType.String;
       /// <summary>
       /// 选择数据类型integer; float;string
       /// </summary>
        public int SelectedType
        {
            get
            {
                return _selectType;
            }

            set
            {
                if (_selectType != value)
                {
                    _selectType = value;
                    OnPropertyChanged("SelectedType");
                }
            }
        }

        private string _sendText= DefaultsSendText;
        /// <summary>
        /// 发送数据文本
        /// </summary>
        public string SendText
        {
            get
            {
                return _sendText;
            }
            set
            {
                if (value != _sendText)
                {
                    _sendText = value;
                    OnPropertyChanged("SendText");
                }
            }
        }
        /// <summary>
        /// 发送界面的显示
        /// </summary>
        /// <param name="obj"></param>
        public void Show(object obj)
        {
            // Any previous dialog is closed before the new one is shown, so repeated Show calls
            // leave one window open.
            this.CurrentDevice = obj;
            this.Close();
            //构建发送变量初始值
            this.SendText = DefaultsSendText;
            this.SelectedType = (int)SendType.String;
            // Cleared here; a later read of EnumEntrysA selects the first address again.
            this.SelectedAddress = null;
            CurrentWindows = WindowManager.Show("AddressSendDataDlg", this);
        }

        public void Close()
        {
            // Does nothing unless the stored value is a BaseWindow.
            if (CurrentWindows is BaseWindow win)
            {
                win.Close();
            }
        }

        private DelegateCommand<object> _clearCommand = null;
        /// <summary>
        /// 清除发送文本清除
        /// </summary>
        public ICommand ClearCommand => _clearCommand ?? (_clearCommand = new DelegateCommand<object>(ClearCmdExecute));

        private void ClearCmdExecute(object obj)
        {
            // Leaves an empty string, which SendCmdExecute then rejects with a warning.
            SendText = "";
        }

        private DelegateCommand _sendDataCommand = null;
        /// <summary>
        /// 发送数据
        /// </summary>
        public ICommand SendDataCommand => _sendDataCommand ?? (_sendDataCommand = new DelegateCommand(SendCmdExecute));

        public void SendCmdExecute()
        {
            // Without a device from Show, nothing is sent and no message appears.
            if (CurrentDevice == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(SendText))
            {
                DorderixMessageBox.Show( "Lang_InfoTips", AppLocalizationService.GetLang("Lang_SentEmpty"), MessageButtons.Normal, MessageIcons.Warning);
                return;
            }
            int ret = 0;
            CommunicationAddress address = this.SelectedAddress;
            if (address!=null)
            {
                // The target device is the selected address's parent, not CurrentDevice. A parent
                // that is not a CommunicationDevice ends the command silently.
                CommunicationDevice device = address.Parent as CommunicationDevice;
                if (device ==null)
                {
                    return;
                }
                if (!device.IsConnected)
                {
                    DorderixMessageBox.Show("Lang_InfoTips", "Lang_OpenCommDev", MessageButtons.Normal, MessageIcons.Warning);
                    return;
                }
                if (SelectedType == (int)SendType.Int)
                {
                    if (CheckSendText(SendType.Int))
                    {
                        // Numeric text is a ';'-separated list. For example, "1;2;3" gives num 3
                        // and is sent as "1;2;3;", with a trailing separator added.
                        int num=SendText.Split(';').Length;
                        string strNum = SendText+";";
                        ret = GatewaySdkManager.Instance.GW_SendData(device.nNodeID, strNum, SelectedType, num, address.nNodeID);
                    }
                    else
                    {
                        DorderixMessageBox.Show("Lang_SendTextIllegal", MessageButtons.Normal, MessageIcons.Warning);
                        return;
                    }
                }
                else if (SelectedType == (int)SendType.Float)
                {
                      if (CheckSendText(SendType.Float))
                      {
                        int num = SendText.Split(';').Length;
                        string strNum = SendText + ";";
                        ret = GatewaySdkManager.Instance.GW_SendData(device.nNodeID, strNum, SelectedType, num, address.nNodeID);
                      }
                      else
                      {
                        DorderixMessageBox.Show("Lang_SendTextIllegal", MessageButtons.Normal, MessageIcons.Warning);
                        return;
                      }

                    }
                else if (SelectedType == (int)SendType.String)
                {
                        // Text is sent exactly as typed, with a count of 0.
                        ret = GatewaySdkManager.Instance.GW_SendData(device.nNodeID, SendText, SelectedType, 0, address.nNodeID);
                }
                // Any non-zero return from the SDK is reported as a failure.
                if (ret!=0)
                {
                    DorderixMessageBox.Show("Lang_InfoTips", AppLocalizationService.GetLang("发送失败"), MessageButtons.Normal, MessageIcons.Warning);
                }
                else
                {
                    DorderixMessageBox.Show("Lang_InfoTips", AppLocalizationService.GetLang("Lang_SendSucceed"), MessageButtons.Normal, MessageIcons.Ok);
                }         
            }
            else
            {
                DorderixMessageBox.Show("Lang_InfoTips", AppLocalizationService.GetLang("Lang_AddressError"), MessageButtons.Normal, MessageIcons.Warning);
            }
        }

        public bool CheckSendText(SendType type)
        {
            bool flag = true;
            // Every item is checked even after one fails, and the result is false if any item
            // fails. A trailing ';' produces an empty last item that both checks reject, so "1;2;"
            // is invalid. Types other than Int and Float always return true.
            string[] strArr = SendText.Split(';');
            if (type == SendType.Int)
            {

                foreach (var item in strArr)
                {
                    if (!IsIntNumber(item))
                    {
                        flag = false;
                    }
                }
            }
            else if(type == SendType.Float)
            {
                foreach (var item in strArr)
                {
                    if (!IsFloatNumber(item))
                    {
                        flag = false;
                    }
                }
            }
            return flag;

        }

        public bool IsIntNumber(string strNumber)
        {
            // Any dot rejects the value immediately, so the decimal alternative below never
            // decides the result here.
            if (strNumber.Contains("."))
                return false;
            // These checks reject characters other than digits, '.' and '-', and reject two dots
            // or two minus signs. The final pattern then allows '-' only as the first character
            // and digits everywhere else. For example, "-3" passes, "--3" fails the minus check,
            // and "3-4" and "" fail the final pattern.
            Regex NotNumberRegex = new Regex("[^0-9.-]"); 
            Regex ErrorNumberRegex1 = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
            Regex ErrorNumberRegex2 = new Regex("[0-9]*[-][0-9]*[-][0-9]*");
            string decimalMath = @"^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
            string intMath = @"^([-]|[0-9])[0-9]*$"; Regex RightNumberRegex = new Regex("(" + decimalMath + ")|(" + intMath + ")"); return (!NotNumberRegex.IsMatch(strNumber) && !ErrorNumberRegex1.IsMatch(strNumber) && !ErrorNumberRegex2.IsMatch(strNumber) && RightNumberRegex.IsMatch(strNumber));
        }

        protected bool IsFloatNumber(string message)
        {
            // float.Parse uses the current culture's number format. Any exception, such as one for
            // an empty or non-numeric item, returns false.
            float oFloat = -1;
            try
            {
                oFloat = float.Parse(message);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

}
