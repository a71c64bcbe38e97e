/*
 * Models one communication address as a tree node under a CommunicationDevice and keeps its
 * received-message history. ShowRecvMsg appends each received byte array with a timestamp under
 * CommunicationDeviceMgr.lockObj and trims the history to 200 records and RECV_MAX bytes. It then
 * refreshes RecvMsgRecord, either by appending from updataIndex or by a full rebuild in
 * ShowTypeChanged. When more than a second has passed since the last push, it also sends the
 * newest message to the parent device's list rows or grid. The hex-or-text choice is read from the
 * manager, so all addresses share one display mode. AddressObject is the row type of the list
 * layout.
 */
using GateWay.XmlParser.ParamTab;
using System;
using System.Collections.Generic;
using System.Linq;
using GateWay.Data;
using VeldeDor.Controls;
using System.Xml.Serialization;
using Apps.Localization;
using static GateWay.XmlParser.ParamTab.EnumEntryAdr;
using static GateWay.XmlParser.ParamTab.Boolean;
using System.Reflection;
using GateWayCommonLib;
using Apps.Log;
using static GateWayFramework.CommunicationAddress;

namespace GateWayFramework
{
    //////////////////////////////////////////////////////////////////////////
    ///设备下面的地址

    /// <summary>
    /// 通信地址
    /// </summary>
    public class CommunicationAddress : ModuleTagInfo, ITreeNode
    {
        private object lockObj = new object();
        /// <summary>
        /// A new address starts with no communication type, enabled, neither selected nor expanded,
        /// and with index -1.
        /// </summary>
        public CommunicationAddress()
        {
            commType = CommunicationType.None;
            isSelected = false;
            isExpanded = false;
            isEnabled = true;
            index = -1;
            nodeID = Guid.NewGuid().ToString();
        }

        #region event
        /// <summary>
        /// 消息记录改变
        /// </summary>
        public event RecvMsgRecordChangedHandler OnRecvMsgRecordChanged;
        #endregion

        #region PublicProperty


        private CommunicationType commType = CommunicationType.None;
        public CommunicationType CommType
        {
            get
            {
                return commType;
            }
            set
            {
                commType = value;
            }
        }

        /// <summary>
        /// Always true for an address node.
        /// </summary>
        public bool IsAddress
        {
            get
            {
                return true;
            }
        }

        //下位机界面元素个数
        private int softElementNum = 256;//每个地址的变量数，下位机需要更改
        /// <summary>
        /// Number of soft elements for the address, 256 by default; the change notification fires
        /// only when the value actually changes.
        /// </summary>
        public int SoftElementNum
        {
            get => softElementNum;
            set
            {
                if (softElementNum != value)
                {
                    softElementNum = value;
                    OnPropertyChanged("SoftElementNum");
                }
            }
        }

        /// <summary>
        /// Defaults to -1 and appears in ToString; the setter raises no change notification.
        /// </summary>
        private int index = -1;
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        private bool isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        /// <summary>
        /// 名称
        /// </summary>
        private string oldName;
        private string name;
        /// <summary>
        /// The setter also copies the new value into oldName, so after a change both fields hold
        /// the same name.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != name)
                {
                    name = value;
                    oldName = name;
                    OnPropertyChanged("Name");
                }
            }
        }
        public virtual string DisplayType
        {
            get
            {
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Puts the numeric nNodeID, which is not declared in this class, before the name: nNodeID
        /// 3 and Name A1 give "3 A1".
        /// </summary>
        public string DisplayName
        {
            get
            {
                return nNodeID.ToString() + " " + Name;
            }
        }
        public string DisplayNameA
        {
            get
            {
                return DisplayName;
            }
        }
        /// <summary>
        /// Parent must be a CommunicationDevice. With a device DisplayNameA of Dev1 this gives
        /// "Dev1-3 A1".
        /// </summary>
        public string DisplayNameB
        {
            get
            {
                var commDevice = Parent as CommunicationDevice;
                return (commDevice).DisplayNameA + "-" + DisplayName;
            }
        }

        //是否已改变(设备名称)
        public bool IsModified { get; set; }

        /// <summary>
        /// 嗤之以恒接收到的消息
        /// </summary>
        public byte[] ChszRecvCurMsg { get; set; }


        /// <summary>
        /// 嗤之以恒接收到的消息存储队列
        /// </summary>
        public List<List<byte>> ChszRecvRecord { get; set; }
        /// <summary>
        /// 嗤之以恒接收到消息的时间队列
        /// </summary>
        public List<string> ChszRecvTime { get; set; }
        /// <summary>
        /// 接受到的消息记录
        /// </summary>
        private string recvMsgRecord;
        /// <summary>
        /// Each assignment of a different value raises both PropertyChanged and
        /// OnRecvMsgRecordChanged. Every += in UpdateShowText therefore notifies listeners such as
        /// AddressRecvRecord.
        /// </summary>
        public string RecvMsgRecord
        {
            get
            {
                return recvMsgRecord;
            }
            set
            {
                if (value != recvMsgRecord)
                {
                    recvMsgRecord = value;
                    OnPropertyChanged("RecvMsgRecord");
                    OnRecvMsgRecordChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// 消息长度
        /// </summary>
        public int RecvMsgRecordLen { get; set; } = 0;
        /// <summary>
        /// Position of the first record not yet appended to RecvMsgRecord. UpdateShowText starts
        /// there, and both it and a full rebuild set it to the record count.
        /// </summary>
        public int updataIndex = 0;
        /// <summary>
        /// Becomes false once old records are dropped, which shifts the #n numbering. The next
        /// display update then rebuilds the whole text and sets it back to true.
        /// </summary>
        private bool isUpdata = true;

        //当前已有的消息长度
        public int RecvMsgCurrentLen { get; set; } = 0;
        /// <summary>
        /// Running byte total of all stored records. It is compared with
        /// CommunicationDeviceMgr.RECV_MAX and adjusted on every add or removal.
        /// </summary>
        public int RecvLen = 0;


        private bool isExpanded = false;
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        private bool isSelected = false;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (value != isSelected)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// 节点ID
        /// </summary>
        private string nodeID;
        public string NodeID
        {
            // Returns nNodeID as text, the same numeric ID used to match list rows and grid
            // entries.
            get { return nNodeID.ToString(); }
        }
        public ITreeNode Parent { get; set; }

        private bool isAddAddress = false;//下位机是否有/GateWay/Module/plc/plcAddressParam.xml
        public bool IsAddAddress
        {
            get
            {
                return isAddAddress;
            }
            set
            {
                if (isAddAddress != value)
                {
                    isAddAddress = value;
                    OnPropertyChanged("IsAddAddress");
                }
            }
        }


        private AlgorithmTabRoot deviceAlgorithmTabItems;
        /// <summary>
        /// 算法参数
        /// </summary>
        public override AlgorithmTabRoot AlgorithmItems
        {
            get
            {
                return deviceAlgorithmTabItems;
            }
            // Assigning makes this address the Owner of the tree, so the value must be non-null.
            set
            {
                deviceAlgorithmTabItems = value;
                deviceAlgorithmTabItems.Owner = this;
                OnPropertyChanged("AlgorithmItems");
            }
        }

        /// <summary>
        /// Reads the PollEnable Boolean from the Tab_Com Param category of the first tab. A missing
        /// tree, category or item gives false, and so does any exception, which is logged.
        /// </summary>
        public bool IsPollEnable
        {
            get
            {
                try
                {
                    if (AlgorithmItems == null)
                        return false;

                    //串口参、网口参 通用参获取巡检状态
                    var category = (AlgorithmItems.TabsA?[0] as Tab).CategorysA;
                    Category comCate = (Category)category?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param");
                    if (comCate == null)
                    {
                        return false;
                    }
                    var cur = comCate.ItemsA.FirstOrDefault(p => p is NameValueItem
                   && (p as NameValueItem).Name == "PollEnable");
                    if (cur != null && cur is GateWay.XmlParser.ParamTab.Boolean)
                    {
                        return (cur as GateWay.XmlParser.ParamTab.Boolean).CurValueA;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    LogHelper.objLog.Error("IsPollEnable get is error:" + ex.ToString());
                    return false;
                }               
            }
        }

        #endregion

        #region PublicFunction

        /// <summary>
        /// Example: index 2 with CommType None gives CommAddress_2_None.
        /// </summary>
        public override string ToString()
        {
            return "CommAddress_" + index.ToString() + "_" + commType.ToString();
        }
        /// <summary>
        /// Signature of OnRecvMsgRecordChanged. It takes no arguments, so listeners read
        /// RecvMsgRecord again themselves.
        /// </summary>
        public delegate void RecvMsgRecordChangedHandler();


        public virtual void CurValueChanged(object sender, EventArgs e)
        {
            int ret = -1;
            ret = 0;
            if (ret != 0)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_InfoTips"),
                    AppLocalizationService.GetLang("Lang_ParamSetFail"),
                    MessageButtons.Normal, MessageIcons.Warning);
            }

        }

        /// <summary>
        /// Drops records at index 0, since i never changes, until RecvLen is at most RECV_MAX,
        /// removing the matching timestamps so both lists stay aligned. Its caller in ShowRecvMsg
        /// holds CommunicationDeviceMgr.lockObj.
        /// </summary>
        public void CutOffRecv()
        {
               int i = 0;
               while (RecvLen > CommunicationDeviceMgr.RECV_MAX)
               {
                   RecvLen -= ChszRecvRecord[i].Count;
                   ChszRecvRecord.RemoveAt(i);
                   ChszRecvTime.RemoveAt(i);
               }               
        }
        /// <summary>
        /// Time of the last push to the list or grid; ShowRecvMsg compares the current time against
        /// it.
        /// </summary>
        DateTime time = DateTime.Now;
        /// <summary>
        /// 接收到消息
        /// </summary>
        /// <param name="curBytes"></param>
        public void ShowRecvMsg(byte[] curBytes)
        {
            // The sync decision is made before the input check. A message arriving 1.2 s after the
            // last push triggers it and resets time; one arriving 0.3 s later does not.
            bool isSynRecord = false;//是否同步表格列表地址栏记录

            DateTime timeCur = DateTime.Now;
            if ((timeCur - time).TotalSeconds > 1 || time.Year < 2021)
            {
                time = DateTime.Now;
                isSynRecord = true;
            }

            // Null or empty input adds no record and updates no display.
            if (curBytes == null || curBytes.Length == 0)
            {
                return;
            }
            if (ChszRecvRecord == null)
            {
                ChszRecvRecord = new List<List<byte>>();
            }
            // The byte list is built outside the lock; only the shared lists and RecvLen are
            // changed inside it.
            List<byte> cur = new List<byte>();
            cur = curBytes.ToList();
            lock (CommunicationDeviceMgr.lockObj)

            {
                string strTime = DateTime.Now.ToString("yyyy-MM-dd  HH:mm:ss\\:fff");
                if (ChszRecvTime == null)
                {
                    ChszRecvTime = new List<string>();
                }
                //200*8192
                if (ChszRecvRecord.Count >= 200)
                {
                    // At 200 records the oldest is removed first, so the count stays at 200. This
                    // renumbers every remaining record, so isUpdata is cleared to force a full
                    // rebuild instead of an incremental append.
                    RecvLen -= ChszRecvRecord[0].Count;
                    ChszRecvRecord.RemoveAt(0);
                    ChszRecvTime.RemoveAt(0);
                    isUpdata = false;
                }
                // 当前消息队列
                ChszRecvRecord.Add(cur);
                // A timestamp is added only when the time list is shorter, keeping one time string
                // per record.
                if (ChszRecvTime.Count < ChszRecvRecord.Count)
                {
                    ChszRecvTime.Add(strTime);
                }
                RecvLen += cur.Count;

                // Example: with RECV_MAX bytes already stored, a new 100-byte record pushes
                // RecvLen over the limit. CutOffRecv then removes the oldest records until the
                // total fits again.
                if (RecvLen > CommunicationDeviceMgr.RECV_MAX)
                {
                    CutOffRecv();
                    isUpdata = false;
                }
            }

           
            //清空视图不需要更新显示列表
            if (CommunicationDeviceMgr.IsVM && CommunicationDeviceMgr.IsShowMsg == false)
            {
                return ;
            }
            if (isUpdata) //isUpdata为false时已经调用了全显示
            { 
                UpdateShowText();
            }
            else
            {
                // Full rebuild in the shared display mode; ShowTypeChanged also sets isUpdata back
                // to true.
                ShowTypeChanged(CommunicationDeviceMgr.Instance.IsHexShow);
            }


            // Sends the newest record, in readable form, to the parent device's list row or grid.
            if (isSynRecord)
            {
                UpdataAddressInfo("");
            }
            return;
        }
        /// <summary>
        /// 更新页面消息显示
        /// </summary>
        public void UpdateShowText()
        {
            // While isUpdata is false the numbering is out of date, so a full rebuild replaces the
            // incremental path.
            if (!isUpdata)
            {
                ShowTypeChanged(CommunicationDeviceMgr.Instance.IsHexShow);
                return;
            }
            lock (CommunicationDeviceMgr.lockObj)
            {
                if (ChszRecvRecord == null)
                {
                    return;
                }
                if (CommunicationDeviceMgr.Instance.IsHexShow)  //16进制显示
                {
                    // Appends only records from updataIndex on, each as #n [time] followed by hex
                    // bytes and a newline. For example, updataIndex 5 with 7 records appends #6
                    // and #7 and leaves updataIndex at 7.
                    for (int i = updataIndex; i < ChszRecvRecord.Count; i++)
                    {
                        RecvMsgRecordLen = ChszRecvRecord[i].Count;
                        RecvMsgRecord += "#" + (i + 1).ToString() + " [" + ChszRecvTime[i] + "] ";
                        RecvMsgRecord += CommonTool.ByteToHexStr(ChszRecvRecord[i].ToArray(),
                            RecvMsgRecordLen, " ", true);
                        RecvMsgRecord += Environment.NewLine;
                    }
                }
                else
                {
                    // Same as the hex branch, but the bytes are converted with
                    // CommonTool.ByteToStr.
                    for (int i = updataIndex; i < ChszRecvRecord.Count; i++)
                    {
                        RecvMsgRecordLen = ChszRecvRecord[i].Count;
                        RecvMsgRecord += "#" + (i + 1).ToString() + " [" + ChszRecvTime[i] + "] ";
                        RecvMsgRecord += CommonTool.ByteToStr(ChszRecvRecord[i].ToArray(), RecvMsgRecordLen);
                        RecvMsgRecord += Environment.NewLine;
                    }
                }
                updataIndex = ChszRecvRecord.Count;
            }
        }
       

        /// <summary>
        /// 显示类型改变
        /// </summary>
        /// <param name="isHexShow"></param>
        public void ShowTypeChanged(bool isHexShow)
        {
            // Rebuilds the whole text from record 0 into a local string and assigns it once, so
            // listeners see a single change.
            lock (CommunicationDeviceMgr.lockObj)
            {
                if(ChszRecvRecord == null)
                {
                    return;
                }
                string strRecord = string.Empty;
                if (isHexShow)  //16进制显示
                {
                    for (int i = 0; i < ChszRecvRecord.Count; i++)
                    {
                        RecvMsgRecordLen = ChszRecvRecord[i].Count;
                        strRecord += "#" + (i + 1).ToString() + " [" + ChszRecvTime[i] + "] ";
                        strRecord += CommonTool.ByteToHexStr(ChszRecvRecord[i].ToArray(),
                            RecvMsgRecordLen, " ", true);
                        strRecord += Environment.NewLine;
                    }
                }
                else
                {
                    for (int i = 0; i < ChszRecvRecord.Count; i++)
                    {
                        RecvMsgRecordLen = ChszRecvRecord[i].Count;
                        strRecord += "#" + (i + 1).ToString() + " [" + ChszRecvTime[i] + "] ";
                        strRecord += CommonTool.ByteToStr(ChszRecvRecord[i].ToArray(), RecvMsgRecordLen);
                        strRecord += Environment.NewLine;
                    }
                }
                // With no records, RecvMsgRecord keeps its current text, and updataIndex and
                // isUpdata are left unchanged.
                if (string.IsNullOrEmpty(strRecord))
                {
                    return;
                }
                RecvMsgRecord = strRecord;
                updataIndex = ChszRecvRecord.Count;
                isUpdata = true;
            }
        }

        /// <summary>
        /// With isSyn, msg is shown as given. Otherwise msg is ignored and the last stored record
        /// is converted with ByteToCanReadStr, giving an empty string when there are no records.
        /// Parent must be a CommunicationDevice.
        /// </summary>
        public void UpdataAddressInfo(string msg, bool isSyn = false)
        {
            string recvMsg = "";
            if (isSyn)
            {
                recvMsg = msg;
            }
            else
            {
                if (ChszRecvRecord.Count > 0)
                {
                    recvMsg = CommonTool.ByteToCanReadStr(ChszRecvRecord[ChszRecvRecord.Count - 1].ToArray(),
                        ChszRecvRecord[ChszRecvRecord.Count - 1].Count);
                }

            }

            var commDevice = Parent as CommunicationDevice;
            // The list layout updates the AddressObject row with the same nNodeID and refreshes
            // its name too. The grid layout passes the message to addressDataSet if one exists.
            if (commDevice.style == CommunicationDevice.AddressStyle.LIST_STYLE)
            {
                var item = commDevice.AddressParams.FirstOrDefault(p => p.nNodeID == nNodeID);
                if (item != null)
                {
                    item.NameA = DisplayName;
                    item.CurrentMsgA = recvMsg;
                }
            }
            else
            {
                commDevice.addressDataSet?.UpdataRecvMsg(nNodeID, recvMsg);
            }
        }

        /// <summary>
        /// 界面类型改变，消息类型也需改变
        /// </summary>
        public void UpdateAddressType(int type)
        {
            var commDevice = Parent as CommunicationDevice;
            // Only the grid layout tracks an address type; in the list layout this call does
            // nothing.
            if (commDevice.style == CommunicationDevice.AddressStyle.GRID_STYLE)
            {
                commDevice.addressDataSet?.UpdateAddressType(nNodeID, type);
            }
        }

        /// <summary>
        /// 数据功能指令
        /// </summary>
        /// <returns></returns>
        public string GetFunctionCode()
        {
            // Always returns an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Removes the manager's AssociatedAddress and PollEnable handlers from this address's
        /// Tab_Com Param parameters, so changes to them no longer call into the manager. If that
        /// category is missing, nothing is removed.
        /// </summary>
        public void Dispose()
        {
            //算法参数
            if(AlgorithmItems != null)
            {
                //公共参数的参数列表             
                var category = (AlgorithmItems.TabsA?[0] as Tab).CategorysA;
                Category tab_comCate = (Category)category?.FirstOrDefault(x => (x as Category).NameA == "Tab_Com Param");
                if (tab_comCate == null)
                {
                    return;
                }
                var associatedCur = tab_comCate.ItemsA.FirstOrDefault(p => p is NameValueItem
               && (p as NameValueItem).Name == "AssociatedAddress");
                if (associatedCur != null && associatedCur is EnumEntryAdr)
                {
                    var AssocciatedAdr = associatedCur as EnumEntryAdr;
                    AssocciatedAdr.OnValueChanged -= CommunicationDeviceMgr.Instance.AssociatedList_OnValueChanged;
                }
                var PollStatusCur = tab_comCate.ItemsA.FirstOrDefault(p => p is NameValueItem
                && (p as NameValueItem).Name == "PollEnable");
                if (PollStatusCur != null && PollStatusCur is GateWay.XmlParser.ParamTab.Boolean)
                {
                    var PollStatus = PollStatusCur as GateWay.XmlParser.ParamTab.Boolean;
                    PollStatus.OnValueChanged -= CommunicationDeviceMgr.Instance.PollStatus_OnValueChanged;
                }
            }                                             
        }

        #endregion
    }

    //数据结构：列表数据结构，不是图像数据结构
    public class AddressObject : NotifyPropertyChangedBaseNode
    {
        /// <summary>
        /// Row of the list layout. UpdataAddressInfo finds it by nNodeID and sets NameA and
        /// CurrentMsgA; each property notifies only when its value changes.
        /// </summary>
        private string Name;
        public string NameA
        {
            get
            {
                return Name;
            }
            set
            {
                if (Name != value)
                {
                    Name = value;
                    OnPropertyChanged("NameA");
                }
            }
        }

        private string CurrentMsg = "";
        public string CurrentMsgA
        {
            get
            {
                return CurrentMsg;
            }
            set
            {
                if (value != CurrentMsg)
                {
                    CurrentMsg = value;
                    OnPropertyChanged("CurrentMsgA");
                }
            }
        }

        private int Index = 0;
        public int IndexA
        {
            get
            {
                return Index;
            }
            set
            {
                if (value != Index)
                {
                    Index = value;
                    OnPropertyChanged("IndexA");
                }
            }
        }

        private int nodeID = 0;
        /// <summary>
        /// Compared with CommunicationAddress.nNodeID to pick the row for an address.
        /// </summary>
        public int nNodeID
        {
            get
            {
                return nodeID;
            }
            set
            {
                if (value != nodeID)
                {
                    nodeID = value;
                    OnPropertyChanged("nNodeID");
                }
            }
        }
    }
}
