/*
 * Renames the send or receive event that is currently selected. The constructor flag chooses which
 * manager's current item gets edited. EventName is bound to the input and remembers the value it
 * held before its most recent change. The OK command checks the name, sends it to the gateway SDK
 * by node ID, and copies it onto the item only when the SDK returns zero, then closes the Window
 * passed as the command parameter. Cancel puts back the previous value and closes.
 */
using GateWay.Data;
using GateWayServer;
using VeldeDor.Controls;
using Mvvm.Commands;
using System.Windows;
using System.Windows.Input;

namespace GateWayFramework
{
    public class ModifyEventName : NotifyPropertyChangedBaseNode
    {
        private string eventName;
        private string oldName;
        private DelegateCommand<object> _ConfirmOKCommand;
        private DelegateCommand<object> _ConfirmCancelCommand;
        private bool isReceiveType = false;
        /// <summary>
        /// When isreceiveType is true, ReceiveDataItemMgr's current item is edited; when false,
        /// SendDataItemMgr's is. The choice stays fixed for the dialog's lifetime.
        /// </summary>
        public ModifyEventName(bool isreceiveType)
        {
            isReceiveType = isreceiveType;
        }
        public string EventName
        {
            get { return eventName; }
            set
            {
                if (this.eventName != value)
                {
                    // Only the value from just before the latest change is kept. After edits "a"
                    // to "b" to "c", a cancel restores "b", not "a".
                    oldName = eventName;
                    this.eventName = value;
                    OnPropertyChanged("EventName");
                }
            }
        }
        public ICommand ConfirmOKCommand
        {
            get
            {
                if (_ConfirmOKCommand == null)
                    _ConfirmOKCommand = new DelegateCommand<object>(ConfirmOKExecute);
                return _ConfirmOKCommand;
            }
        }

        void ConfirmOKExecute(object obj)
        {
            // An empty name rolls back the latest edit. Because that assignment also goes through
            // the setter, oldName afterwards holds the empty value.
            if(string.IsNullOrEmpty(EventName))
            {
                EventName = oldName;
                DorderixMessageBox.Show("In_NonameEmpty", MessageButtons.Normal, MessageIcons.Warning);
            }
            //限制为128字节
            else if (System.Text.Encoding.UTF8.GetByteCount(EventName) >= 128)
            {
                EventName = oldName;
                DorderixMessageBox.Show("Lang_NameLong", MessageButtons.Normal, MessageIcons.Warning);
            }
            else
            {

                // The parameter must be the dialog Window. With anything else, nothing is saved
                // and the dialog stays open.
                if (null == obj)
                    return;
                Window win = obj as Window;
                if (null != win)
                {
                    EventDataItem item = null;
                    item = (EventDataItem)(isReceiveType ? ReceiveDataItemMgr.Instance.CurEventItemA : SendDataItemMgr.Instance.CurEventItemA);
                    if (item != null)
                    {
                        int nodeID = item.NodeID;
                        int RetCode = -1;
                        // A return of 0 counts as success, and only then is the local item
                        // renamed. The window closes whether or not the SDK call succeeded.
                        RetCode = GatewaySdkManager.Instance.GW_SetEventSingleParam(nodeID, "EventName", EventName);
                        if (0 == RetCode)
                        {
                            item.NameA = EventName;
                            // Raised by hand so that views bound to DisplayName show the new name.
                            item.OnPropertyChanged("DisplayName");

                        }
                    }
                    win.Close();
                }
            }
        }
        public ICommand ConfirmCancelCommand
        {
            get
            {
                if (_ConfirmCancelCommand == null)
                    _ConfirmCancelCommand = new DelegateCommand<object>(ConfirmCancelExecute);
                return _ConfirmCancelCommand;
            }
        }

        public void ConfirmCancelExecute(object obj)
        {
            if (null == obj)
                return;
            Window win = obj as Window;
            if (null != win)
            {
                EventName = oldName;
                win.Close();
            }
        }

    }
}
