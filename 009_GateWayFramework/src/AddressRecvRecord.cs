/*
 * Backs the received-message view of one CommunicationAddress. It relays the address's
 * record-changed event as its own RecvMsgRecord notification, switches the hex or text display
 * mode and clears the address's receive buffers. The address builds and owns the text; this class
 * only reads it.
 */
using GateWay.Data;
using Mvvm.Commands;
using System.Windows.Input;

namespace GateWayFramework
{
    /// <summary>
    /// 地址调试器RecvMsgRecordView的ViewModel
    /// </summary>
    public class AddressRecvRecord:NotifyPropertyChangedBaseNode
    {
        private CommunicationAddress CurrentAddress; 
        private bool isHexShow = false;

        /// <summary>
        /// currentAddress must be non-null, because the constructor subscribes to its event
        /// straight away.
        /// </summary>
        public AddressRecvRecord(CommunicationAddress currentAddress)
        {     
            CurrentAddress = currentAddress;
            CurrentAddress.OnRecvMsgRecordChanged += RecvMsgRecordChanged;
        }

        #region PublicProperty
        /// <summary>
        /// 十六进制显示
        /// </summary>
        public bool IsHexShow
        {
            get
            {
                return isHexShow;
            }
            // The flag is written to CommunicationDeviceMgr.Instance, which every address reads
            // when formatting. This address's whole text is then rebuilt in the new format.
            set
            {
                if(isHexShow != value)
                {
                    isHexShow = value;
                    OnPropertyChanged("IsHexShow");
                    UpdateShowText();
                }               
            }
        }
        /// <summary>
        /// 消息记录
        /// </summary>
        public string RecvMsgRecord
        {
            get
            {
                return CurrentAddress.RecvMsgRecord;
            }
        }

        #endregion

        #region PublicFunction
        /// <summary>
        /// 设置显示类型
        /// </summary>
        private void UpdateShowText()
        {
            if (CurrentAddress == null)
            {
                return;
            }
            CommunicationDeviceMgr.Instance.IsHexShow = IsHexShow;
            CurrentAddress.ShowTypeChanged(IsHexShow);
        }
        /// <summary>
        /// 记录变化事件
        /// </summary>
        public void RecvMsgRecordChanged()
        {
            OnPropertyChanged("RecvMsgRecord");
        }
        #endregion

        #region Command
        /// <summary>
        /// 清空消息命令
        /// </summary>
        private DelegateCommand<object> _clearCommand = null;
        public ICommand ClearCommand
        {
            get
            {
                if (_clearCommand == null)
                    _clearCommand = new DelegateCommand<object>(this.ClearCmdExecute);
                return _clearCommand;
            }
        }
        /// <summary>
        /// Runs under the manager's shared lock so it cannot interleave with ShowRecvMsg appending
        /// records. The command needs a non-null parameter to do anything.
        /// </summary>
        private void ClearCmdExecute(object obj)
        {
            lock (CommunicationDeviceMgr.lockObj)
            {
                if (obj == null)
                {
                    return;
                }
                if (CurrentAddress == null)
                    return;
                if(CurrentAddress.ChszRecvRecord != null)
                {
                    CurrentAddress.ChszRecvRecord.Clear();
                }
                if(CurrentAddress.ChszRecvTime != null)
                {
                    CurrentAddress.ChszRecvTime.Clear();
                }

                // Resetting updataIndex and RecvLen to 0 keeps the next incremental append and the
                // byte total in line with the emptied lists. Setting the text raises the change
                // event that refreshes this view.
                CurrentAddress.RecvMsgRecord = "";
                CurrentAddress.RecvLen = 0;
                CurrentAddress.RecvMsgRecordLen = 0;
                CurrentAddress.updataIndex = 0;
            }
            
        }

        #endregion
    }
}
