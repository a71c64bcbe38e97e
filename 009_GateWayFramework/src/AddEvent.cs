/*
 * Serves as the shared view model behind the add-event window for both send and receive events.
 * Subclasses supply the DealWay and EventType choice lists. SetEventExplain turns their current
 * values into a localized explanation in StrExplain. AddCommand uses the same two values to build
 * the matching EventDataItem subclass, names it from the chosen display names, and registers it
 * with the gateway SDK to get a node id. It then adds the item to the send or receive item manager
 * and closes the window. SendOrRec must be set before the command runs, because it picks which
 * branch is taken.
 */
using GateWay.Data;
using Apps.Localization;
using GateWay.XmlParser.ParamTab;
using GateWayServer;
using GateWayCommonLib;
using Apps.ErrorCode;
using log4net;
using Mvvm.Commands;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows;

namespace GateWayFramework
{
    /// <summary>
    /// 事件新增窗口的ViewModel - 接收和发送事件新增父类
    /// </summary>
    public class AddEvent : NotifyPropertyChangedBaseNode
    {
        /// <summary>
        /// 事件处理方式: ①文本解析 ②字节解析 ③脚本解析
        /// </summary>
        public virtual Enumeration DealWay { get; set; }

        /// <summary>
        /// 事件类型: 四种
        /// </summary>
        public virtual Enumeration EventType { get; set; }

        /// <summary>
        /// 事件类型(发送/接收)
        /// </summary>
        public EventSendOrRec SendOrRec { get; set; }

        /// <summary>
        /// Defaults to true. Subclasses set it to false when the script processing type is chosen,
        /// and AddCmdExecute then names the event from the processing type alone.
        /// </summary>
        bool isEventType = true;
        //事件类型显示
        public bool IsEventType
        {
            get
            {
                return isEventType;
            }
            set
            {
                if (isEventType != value)
                {
                    isEventType = value;
                    this.OnPropertyChanged(("IsEventType"));
                }
            }
        }

        /// <summary>
        /// Starts empty and stays empty until SetEventExplain runs. That method also clears it when
        /// the chosen combination has no explanation text.
        /// </summary>
        private string _strExplain = "";
        // 事件说明
        public string StrExplain
        {
            get
            {
                return _strExplain;
            }
            set
            {
                if (_strExplain != value)
                {
                    _strExplain = value;
                    this.OnPropertyChanged(("StrExplain"));
                }
            }
        }
        /// <summary>
        /// 事件说明显示
        /// </summary>
        public void SetEventExplain()
        {
            //事件处理方式
            ProcessType eventHandleWay = (ProcessType)Enum.Parse(typeof(ProcessType), this.DealWay.CurValueA.ToString());
            //事件类型
            ProcessMethod eventType = (ProcessMethod)Enum.Parse(typeof(ProcessMethod), this.EventType.CurValueA.ToString());
            // Enum.Parse above receives the integer as text: CurValueA 0 becomes "0" and yields
            // the member with value 0. A value of -1 also parses but matches no case, so strTemp
            // stays empty and StrExplain is cleared.
            string strTemp = "";
            switch (eventHandleWay)
            {
                // Only text processing depends on the event type. If the event type is none of the
                // four checked, the explanation is empty.
                case ProcessType.String:
                    // 协议文本解析
                    //字符解析
                    if (eventType == ProcessMethod.ProtocolPrase)
                    {
                        strTemp = AppLocalizationService.GetLang("Lang_EventProtocolPrase");
                    }
                    //协议文本拼接： 字节拼接为字符发至服务器
                    else if (eventType == ProcessMethod.ProtocolAssembly)
                    {
                        strTemp = AppLocalizationService.GetLang("Lang_EventProtocolAssembly");
                    }
                    //字符直接输出
                    else if (eventType == ProcessMethod.DirectOutput)
                    {
                        strTemp = AppLocalizationService.GetLang("Lang_EventDirectOutput");
                    }
                    //字符拼接为字节输出
                    else if (eventType == ProcessMethod.AssemblyOutput)
                    {
                        strTemp = AppLocalizationService.GetLang("Lang_EventAssemblyOutput");
                    }
                    break;
                // Byte and script explanations ignore the event type entirely.
                case ProcessType.Byte:
                    strTemp = AppLocalizationService.GetLang("Lang_EventByte");
                    break;
                case ProcessType.Script:
                    strTemp = AppLocalizationService.GetLang("Lang_EventShell");
                    break;
                default:
                    break;
            }
            // Assigned through the property so the bound view receives a change notification.
            StrExplain = strTemp;
        }

        /// <summary>
        ///判断新增事件名称是否重复 
        /// </summary>
        /// <param name="eventname">新增名称</param>
        /// <param name="isRecvive">是否接收 time2018-12-22收</param>
        /// <returns></returns>
        private bool JudgeNameRepeat(string eventname, bool isRecvive)
        {
            // Returns true when an event with exactly this name (plain string equality) already
            // exists in the receive manager (isRecvive true) or the send manager (false). A null
            // or empty name counts as not repeated.
            bool flag = false;
            try
            {
                //判空
                if(string.IsNullOrEmpty(eventname))
                {
                    return false;
                }
                if (isRecvive)
                {
                    var item = ReceiveDataItemMgr.Instance.ItemsA.FirstOrDefault(x => (x as EventDataItem).NameA == eventname);
                    if (item != null)
                    {
                        flag = true;
                    }
                    else
                    {
                        flag = false;
                    }
                }
                else
                {
                    var item = SendDataItemMgr.Instance.ItemsA.FirstOrDefault(x => (x as EventDataItem).NameA == eventname);
                    if (item != null)
                    {
                        flag = true;
                    }
                    else
                    {
                        flag = false;
                    }
                }          
            }
            catch(Exception)
            {
                // Any exception during the lookup is reported as a repeat, the same answer as a
                // name collision. This includes the one thrown when an item is not an
                // EventDataItem and the cast yields null.
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 新增按键命令
        /// </summary>
        DelegateCommand<object> _AddCommand;
        public ICommand AddCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding gets the same
                // command instance.
                if (_AddCommand == null)
                    _AddCommand = new DelegateCommand<object>(AddCmdExecute);
                return _AddCommand;
            }
        }

        private void AddCmdExecute(object obj)
        {

            // The command parameter must be the hosting Window; any other value makes the command
            // do nothing.
            if (obj != null)
            {

                Window curWindow = obj as Window;
                if (curWindow != null)
                {
                    int nRet = 0;
                    string strName = "";
                    EventDataItem sendRecvItem = null;
                    //事件处理方式
                    ProcessType eventHandleWay = (ProcessType)Enum.Parse(typeof(ProcessType), DealWay.CurValueA.ToString());
                    //事件类型
                    ProcessMethod eventType = (ProcessMethod)Enum.Parse(typeof(ProcessMethod), EventType.CurValueA.ToString());

                    // Send: text with direct output builds SendText, text with assembly output
                    // builds SendTextAssembly, and any non-text choice builds SendScript. Receive:
                    // text with parse builds ReceiveText, text with assembly builds
                    // ReceiveTextAssembly, byte builds ReceiveByte whatever the event type, and
                    // script builds ReceiveScript. Any other combination leaves sendRecvItem null.
                    switch (this.SendOrRec)
                    {
                        case EventSendOrRec.EventSend://发送
                            if (eventHandleWay == ProcessType.String)
                            {
                                if (eventType == ProcessMethod.DirectOutput)        // 字符直接输出
                                {
                                    sendRecvItem = new SendText();
                                }
                                else if (eventType == ProcessMethod.AssemblyOutput) // 字符拼接输出
                                {
                                    sendRecvItem = new SendTextAssembly();
                                }
                            }
                            else                                                    // 脚本输出
                            {
                                sendRecvItem = new SendScript();
                            }
                            break;
                        case EventSendOrRec.EventReceive://接收
                            if (eventHandleWay == ProcessType.String)
                            {
                                if (eventType == ProcessMethod.ProtocolPrase)       // 协议文本解析
                                {
                                    sendRecvItem = new ReceiveText();
                                }
                                else if (eventType == ProcessMethod.ProtocolAssembly)//协议文本拼接   
                                {
                                    sendRecvItem = new ReceiveTextAssembly();
                                }
                            }
                            else if (eventHandleWay == ProcessType.Byte)            // 字节解析
                            {
                                sendRecvItem = new ReceiveByte();
                            }
                            else if (eventHandleWay == ProcessType.Script)          // 脚本解析
                            {
                                sendRecvItem = new ReceiveScript();
                            }
                            break;
                    }
                    // When no item was built, nothing is registered, but the window still closes
                    // below.
                    if (sendRecvItem != null)
                    {
                        // Finds the selected entries by comparing their Value strings with the
                        // current values as text, to get their display names. A missing entry
                        // yields null, and the ?. below turns it into an empty part of the name.
                        EnumEntryStr valueDealWay = this.DealWay.EnumEntrysA.Where(x => (x as EnumEntryStr).Value == DealWay.CurValueA.ToString()).FirstOrDefault() as EnumEntryStr;
                        EnumEntryStr valueEventType = this.EventType.EnumEntrysA.Where(x => (x as EnumEntryStr).Value == EventType.CurValueA.ToString()).FirstOrDefault() as EnumEntryStr;
                        if (IsEventType)
                        {
                            bool flag = SendOrRec == EventSendOrRec.EventSend ? true : false;
                            // Joins the two display names with a hyphen; for example, entries
                            // shown as A and B produce the name "A-B".
                            strName =valueDealWay?.DisplayNameA +"-"+ valueEventType?.DisplayNameA;
                            sendRecvItem.NameA = strName;
                        }
                        else
                        {
                            bool flag = SendOrRec == EventSendOrRec.EventSend ? true : false;
                            // With the event type hidden (script), only the processing type's
                            // display name is used.
                            strName = valueDealWay?.DisplayNameA;
                            sendRecvItem.NameA = strName ;
                        }
                        // Stores the parsed enums on the item, so it carries the same choice its
                        // class was picked from.
                        sendRecvItem.EventHandleWay = eventHandleWay;
                        sendRecvItem.EventType = eventType;
                        if (this.SendOrRec == EventSendOrRec.EventSend)
                        {                           
                            uint nodeId = 0;
                            // The SDK registers the event under its name and returns the new node
                            // id through nodeId. A return of 0 means success.
                            nRet = GatewaySdkManager.Instance.GW_AddSendEvent(sendRecvItem.NameA, ref nodeId);
                            if (nRet == 0)
                            {
                                // On success, the item gets the SDK node id and is added to the
                                // send manager before SetEventInfo is called on it.
                                sendRecvItem.NodeID = (int)nodeId;
                                sendRecvItem.IsReceiveType = false;
                                SendDataItemMgr.Instance.AddEventItem(sendRecvItem);
                                sendRecvItem.SetEventInfo();
                            }
                            else
                            {
                                // On failure, the window stays open and nothing is added to the
                                // manager, so the user can change the choice and try again.
                                VeldeDor.Controls.DorderixMessageBox.Show("添加发送事件失败,ErrorCode:" + ErrorCodeInfo.GetErrorInfo(nRet), VeldeDor.Controls.MessageButtons.Normal, VeldeDor.Controls.MessageIcons.Warning);
                                return;
                            }
                        }                            
                        else
                        {
                            
                            uint nodeId = 0;
                            // Same steps as the send branch, but using the receive call and the
                            // receive manager, with IsReceiveType set to true.
                            nRet = GatewaySdkManager.Instance.GW_AddRecvEvent(sendRecvItem.NameA, ref nodeId);
                            if (nRet == 0)
                            {
                                sendRecvItem.NodeID = (int)nodeId;
                                sendRecvItem.IsReceiveType = true;
                                ReceiveDataItemMgr.Instance.AddEventItem(sendRecvItem);
                                sendRecvItem.SetEventInfo();
                            }
                            else
                            {
                                VeldeDor.Controls.DorderixMessageBox.Show("添加接收事件失败,ErrorCode:" + ErrorCodeInfo.GetErrorInfo(nRet), VeldeDor.Controls.MessageButtons.Normal, VeldeDor.Controls.MessageIcons.Warning);
                                return;
                            }
                        }                          
                    }
                    // Reached after a successful registration, or when no item matched. The
                    // failure paths have already returned above.
                    curWindow.Close();
                }
            }
        }
    }
}
