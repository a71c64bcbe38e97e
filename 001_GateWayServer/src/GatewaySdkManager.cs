using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Dorderix.Util;

namespace GateWayServer
{
    /// <summary>
    /// Managed wrapper over NativeMethods that the configurator calls. Every method returns the
    /// SDK code (0 success, -1 other error, -2 NULL pointer). Module, address, event and rule
    /// settings travel as named parameters (the names in GatewaySdkDefine) through the module
    /// parameter lists and the event "normal" parameter lists.
    /// </summary>
    public class GatewaySdkManager
    {
        /// <summary>
        /// The SDK's no-error code as an int, so every native return value can be compared with it
        /// directly.
        /// </summary>
        public const int GW_PF_SUCCESS = (int)GatewaySdkDefine.GW_PF_ERR_CODE.PF_E_NOERROR;

        /// <summary>
        /// Created with the type. The constructor is private, so the callbacks handed to the SDK
        /// always belong to this one object.
        /// </summary>
        static readonly GatewaySdkManager instance = new GatewaySdkManager();
        public static GatewaySdkManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// SDK status: connect, disconnect and the start and end of loading, saving and closing a
        /// solution, with the module's load and save results.
        /// </summary>
        public event Action<GatewaySdkDefine.eEVENT_TYPE, GatewaySdkDefine.EVENT_STATUS> EventStatusEvent;
        /// <summary>
        /// A receive event fired: event id, name, type and its output values.
        /// </summary>
        public event Action<int, string, int, GatewaySdkDefine.RECV_EVENT_OUTPUT_RESULT_SINGLE[]> EventReceiveDataEvent;
        /// <summary>
        /// Data a module (address id above 0: one of its addresses) received.
        /// </summary>
        public event Action<int, int, byte[]> DeviceReceiveDataEevnt;
        /// <summary>
        /// Raised with the new value when ParamSeted changes.
        /// </summary>
        public event Action<bool> ParamsStateChanged;

        // The SDK keeps only the function pointers, so the delegates live as long as this singleton.
        private delegateResultCallBack resultCallBack;
        private delegateEventCallBack eventCallBack;
        private delegateRecvEventCallBack recvEventCallBack;

        private bool paramSeted = false;
        /// <summary>
        /// Set by every successful change sent to the SDK; the callers clear it after a load or save.
        /// </summary>
        public bool ParamSeted
        {
            get { return paramSeted; }
            set
            {
                // Only a real change raises ParamsStateChanged, so many successful changes in a
                // row raise it once.
                if (paramSeted != value)
                {
                    paramSeted = value;
                    ParamsStateChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// The SDK fills at most nArraySize items at pArray and reports in nRealNum how many exist,
        /// which can be more than fit.
        /// </summary>
        private delegate int ArrayCall(IntPtr pArray, int nArraySize, ref int nRealNum);

        private GatewaySdkManager()
        {
            resultCallBack = OnResult;
            eventCallBack = OnEvent;
            recvEventCallBack = OnRecvEvent;
        }

        /// <summary>
        /// UTF-8 bytes of strValue in a zero-padded buffer of bytesLen bytes (a fixed struct field).
        /// </summary>
        public static byte[] GetBytes_UTF8(uint bytesLen, string strValue)
        {
            // Null is sent as empty text. Text longer than bytesLen is cut at bytesLen bytes,
            // which can split a multi-byte character. Text of exactly bytesLen bytes leaves no
            // zero after it. Example: "abc" with bytesLen 8 gives 3 text bytes and 5 zeros.
            byte[] returnBytes = new byte[bytesLen];
            byte[] bytes = Encoding.UTF8.GetBytes(strValue ?? "");
            Array.Copy(bytes, returnBytes, Math.Min(bytes.Length, returnBytes.Length));
            return returnBytes;
        }

        private int Changed(int ret)
        {
            // A failed change leaves the flag as it was.
            if (ret == GW_PF_SUCCESS)
                ParamSeted = true;
            return ret;
        }

        #region 初始化、方案
        public int InitSDK(int nPort, string strIP, bool isVM)
        {
            // The callbacks are registered only after Init succeeds, so a failed Init registers
            // none.
            int ret = NativeMethods.GW_PF_Init(isVM, strIP, nPort);
            if (ret != GW_PF_SUCCESS)
                return ret;
            ret = NativeMethods.GW_PF_SetResultCallback(resultCallBack, IntPtr.Zero);
            // Each registration runs only if the one before succeeded, and the first failing code
            // is returned.
            if (ret == GW_PF_SUCCESS)
                ret = NativeMethods.GW_PF_SetEventCalBack(eventCallBack, IntPtr.Zero);
            if (ret == GW_PF_SUCCESS)
                ret = NativeMethods.GW_PF_SetRecvEventCalBack(recvEventCallBack, IntPtr.Zero);
            return ret;
        }

        public int DeInitSDK()
        {
            return NativeMethods.GW_PF_DeInit();
        }

        public int GW_LoadSolution(string strPath)
        {
            return NativeMethods.GW_PF_LoadSolution(strPath);
        }

        public int GW_SaveSolution(string strPath)
        {
            return NativeMethods.GW_PF_SaveSolution(strPath);
        }

        /// <summary>
        /// Save as: the solution is written to the new path, which later saves use.
        /// </summary>
        public int GW_AnotherSaveSolution(string strPath)
        {
            return NativeMethods.GW_PF_SaveSolution(strPath);
        }

        public int GW_CloseSolution()
        {
            return NativeMethods.GW_PF_CloseSolution();
        }

        public int GW_SetSvcSerialMode(string strMode)
        {
            return NativeMethods.GW_PF_SetSvcSerialMode(strMode);
        }

        public int GW_GetSvcSerialMode(ref string strMode)
        {
            IntPtr pBuffer = Marshal.AllocHGlobal(GatewaySdkDefine.GW_MAX_NAME_LEN);
            try
            {
                int nDataLen = 0;
                // nDataLen is the length the SDK reports. Trailing zeros are trimmed, and strMode
                // keeps its old value on failure.
                int ret = NativeMethods.GW_PF_GetSvcSerialMode(pBuffer, GatewaySdkDefine.GW_MAX_NAME_LEN, ref nDataLen);
                if (ret == GW_PF_SUCCESS)
                    strMode = Marshal.PtrToStringUTF8(pBuffer, nDataLen).TrimEnd('\0');
                return ret;
            }
            finally
            {
                Marshal.FreeHGlobal(pBuffer);
            }
        }
        #endregion

        #region 回调
        private void OnResult(int nModuleId, int nAddressId, IntPtr pRstData, int nRstDataLen, IntPtr pUserData)
        {
            byte[] data = null;
            // A null pointer is passed on as null data, not as an empty array, so subscribers must
            // accept null.
            if (pRstData != IntPtr.Zero)
            {
                data = new byte[nRstDataLen];
                Marshal.Copy(pRstData, data, 0, nRstDataLen);
            }
            DeviceReceiveDataEevnt?.Invoke(nModuleId, nAddressId, data);
        }

        private void OnEvent(GatewaySdkDefine.eEVENT_TYPE nEventType, IntPtr pEventData, IntPtr pUserData)
        {
            GatewaySdkDefine.EVENT_STATUS status = default(GatewaySdkDefine.EVENT_STATUS);
            // A null pointer gives the default status, with every field zero.
            if (pEventData != IntPtr.Zero)
                status = Marshal.PtrToStructure<GatewaySdkDefine.EVENT_STATUS>(pEventData);
            EventStatusEvent?.Invoke(nEventType, status);
        }

        /// <summary>
        /// pData holds nNum output values; the event type arrives as text and is passed on as its
        /// number (0 when it is not one).
        /// </summary>
        private void OnRecvEvent(int nRecvEventId, IntPtr pEventName, IntPtr pEventType, int nNum, IntPtr pData, IntPtr pUserData)
        {
            ICustomMarshaler utf8 = UTF8Marshaler.GetInstance(null);
            string strEventName = (string)utf8.MarshalNativeToManaged(pEventName);
            int nEventType = 0;
            // Text that is not a number, such as an empty string, leaves nEventType at 0. "12"
            // gives 12.
            int.TryParse((string)utf8.MarshalNativeToManaged(pEventType), out nEventType);
            int size = Marshal.SizeOf<GatewaySdkDefine.RECV_EVENT_OUTPUT_RESULT_SINGLE>();
            // A null pData gives an empty array whatever nNum says. Item i is read at pData + i *
            // size.
            var results = new GatewaySdkDefine.RECV_EVENT_OUTPUT_RESULT_SINGLE[pData == IntPtr.Zero ? 0 : nNum];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = Marshal.PtrToStructure<GatewaySdkDefine.RECV_EVENT_OUTPUT_RESULT_SINGLE>(pData + i * size);
            }
            EventReceiveDataEvent?.Invoke(nRecvEventId, strEventName, nEventType, results);
        }
        #endregion

        #region 参数表、数组
        private static GatewaySdkDefine.PARAM_VALUE_INFO_LIST ToParamList(IDictionary<string, string> dictParams)
        {
            var list = new GatewaySdkDefine.PARAM_VALUE_INFO_LIST();
            // The array always has GW_MAX_PARAM_NUM slots. Callers must pass at most that many
            // entries, because one more throws IndexOutOfRangeException.
            list.stModuleParam = new GatewaySdkDefine.GW_PF_PARAM_VALUE_INFO[GatewaySdkDefine.GW_MAX_PARAM_NUM];
            foreach (var item in dictParams)
            {
                list.stModuleParam[list.nParamNum].strParamName = GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, item.Key);
                list.stModuleParam[list.nParamNum].strParamValue = GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, item.Value);
                list.nParamNum++;
            }
            return list;
        }

        private static Dictionary<string, string> ToDictionary(GatewaySdkDefine.PARAM_VALUE_INFO_LIST list)
        {
            var dictParams = new Dictionary<string, string>();
            // The count is bounded by both nParamNum and the array length. If a name repeats, the
            // later value wins.
            for (int i = 0; list.stModuleParam != null && i < list.nParamNum && i < list.stModuleParam.Length; i++)
            {
                dictParams[StringUtil.UTF8GetString(list.stModuleParam[i].strParamName)] = StringUtil.UTF8GetString(list.stModuleParam[i].strParamValue);
            }
            return dictParams;
        }

        /// <summary>
        /// Passes the list to the SDK in native memory and reads back what the SDK wrote into it.
        /// </summary>
        private static int CallWithParamList(ref GatewaySdkDefine.PARAM_VALUE_INFO_LIST list, Func<IntPtr, int> call)
        {
            IntPtr pList = Marshal.AllocHGlobal(Marshal.SizeOf<GatewaySdkDefine.PARAM_VALUE_INFO_LIST>());
            try
            {
                // The list goes in as it is and is read back even when the call fails, so the
                // caller's list always ends up holding what the SDK left in native memory.
                Marshal.StructureToPtr(list, pList, false);
                int ret = call(pList);
                list = Marshal.PtrToStructure<GatewaySdkDefine.PARAM_VALUE_INFO_LIST>(pList);
                return ret;
            }
            finally
            {
                Marshal.FreeHGlobal(pList);
            }
        }

        /// <summary>
        /// Reads an array the SDK fills; when it reports more items than there was room for, asks again
        /// with room for all of them.
        /// </summary>
        private static int GetArray<T>(int nArraySize, ArrayCall call, ref T[] items)
        {
            int size = Marshal.SizeOf<T>();
            IntPtr pArray = Marshal.AllocHGlobal(size * nArraySize);
            try
            {
                int nRealNum = 0;
                int ret = call(pArray, nArraySize, ref nRealNum);
                if (ret != GW_PF_SUCCESS)
                    return ret;
                // The SDK reported more items than fit, so the call is repeated with room for
                // exactly nRealNum items. Example: 16 slots and 20 reported leads to a second call
                // with 20. This buffer is freed only after that call returns.
                if (nRealNum > nArraySize)
                    return GetArray(nRealNum, call, ref items);
                // A count of 0 gives an empty array. On any failure, items keeps its old value.
                items = new T[nRealNum];
                for (int i = 0; i < nRealNum; i++)
                {
                    items[i] = Marshal.PtrToStructure<T>(pArray + i * size);
                }
                return ret;
            }
            finally
            {
                Marshal.FreeHGlobal(pArray);
            }
        }

        private int GetNormalParam(int nEventId, out Dictionary<string, string> dictParams)
        {
            var list = new GatewaySdkDefine.PARAM_VALUE_INFO_LIST();
            // The list starts empty, and the dictionary is built even on failure from whatever the
            // SDK wrote.
            int ret = CallWithParamList(ref list, p => NativeMethods.GW_PF_GetNormalParam(nEventId, p));
            dictParams = ToDictionary(list);
            return ret;
        }

        private int GetNormalParam(int nEventId, string strParamName, ref string strValue)
        {
            Dictionary<string, string> dictParams;
            int ret = GetNormalParam(nEventId, out dictParams);
            string value;
            // strValue keeps its old value when the call fails or the name is absent.
            if (ret == GW_PF_SUCCESS && dictParams.TryGetValue(strParamName, out value))
                strValue = value;
            return ret;
        }

        private int SetNormalParam(int nEventId, IDictionary<string, string> dictParams)
        {
            var list = ToParamList(dictParams);
            // This goes through GW_SetEventParams, so a successful set also marks ParamSeted.
            return GW_SetEventParams(nEventId, list);
        }
        #endregion

        #region 模块、地址
        public int GW_AddModule(string strModuleName, string strDisplayName, ref uint nModuleId)
        {
            return Changed(NativeMethods.GW_PF_AddModule(strModuleName, strDisplayName, ref nModuleId));
        }

        public int GW_UpdateModule(int nModuleId, string strDisplayName)
        {
            return Changed(NativeMethods.GW_PF_UpdateModule((uint)nModuleId, strDisplayName));
        }

        public int GW_DeleteModule(int nModuleId)
        {
            return Changed(NativeMethods.GW_PF_DeleteModule((uint)nModuleId));
        }

        public int GetAllModules(ref GatewaySdkDefine.GW_PF_MODULE_INFO[] moduleInfos)
        {
            // Starts with room for GW_MAX_MOUULE_NUM modules. GetArray asks again if there are
            // more.
            return GetArray(GatewaySdkDefine.GW_MAX_MOUULE_NUM, (IntPtr p, int n, ref int real) => NativeMethods.GW_PF_GetAllModules(p, n, ref real), ref moduleInfos);
        }

        public int GW_AddModuleAddress(uint nModuleId, string strAddressName, ref int nAddressId)
        {
            return Changed(NativeMethods.GW_PF_AddModuleAddress(nModuleId, strAddressName, ref nAddressId));
        }

        public int GW_DeleteModuleAddress(uint nModuleId, uint nAddressId)
        {
            return Changed(NativeMethods.GW_PF_DeleteModuleAddress(nModuleId, nAddressId));
        }

        public int GetAllAddressInfo(int nModuleId, ref GatewaySdkDefine.ADDRESS_INFO[] addressInfos)
        {
            // Starts with room for GW_MAX_PARAM_NUM addresses.
            return GetArray(GatewaySdkDefine.GW_MAX_PARAM_NUM, (IntPtr p, int n, ref int real) => NativeMethods.GW_PF_GetModuleAllAddressInfo(nModuleId, p, n, ref real), ref addressInfos);
        }

        /// <summary>
        /// nAddressId -1 sets the parameter of the module itself.
        /// </summary>
        public int GW_SetModuleParam(int nModuleId, string strParamName, string strValue, int nAddressId = -1)
        {
            var list = ToParamList(new Dictionary<string, string> { { strParamName, strValue } });
            return Changed(CallWithParamList(ref list, p => NativeMethods.GW_PF_SetModuleParam((uint)nModuleId, p, nAddressId)));
        }

        public int GW_GetModuleParam(int nModuleId, string strParamName, ref string strValue, int nAddressId = -1)
        {
            // The name is sent with an empty value, and the SDK writes the value into the same
            // entry.
            var list = ToParamList(new Dictionary<string, string> { { strParamName, "" } });
            int ret = CallWithParamList(ref list, p => NativeMethods.GW_PF_GetModuleParam((uint)nModuleId, p, nAddressId));
            string value;
            if (ret == GW_PF_SUCCESS && ToDictionary(list).TryGetValue(strParamName, out value))
                strValue = value;
            return ret;
        }

        public int GW_GetAllModuleParam(uint nModuleId, ref GatewaySdkDefine.PARAM_VALUE_INFO_LIST paramList, int nAddressId = -1)
        {
            // paramList is both what is sent and what comes back. Reads do not mark ParamSeted.
            return CallWithParamList(ref paramList, p => NativeMethods.GW_PF_GetAllParam(nModuleId, p, nAddressId));
        }

        /// <summary>
        /// nType 0: nNum integers, 1: nNum floats, both as "v1;v2;...;" text; 2: the text itself.
        /// </summary>
        public int GW_SendData(int nModuleId, string strContent, int nType, int nNum, int nAddressId)
        {
            if (nType == 0)
                return NativeMethods.GW_PF_WriteInt((uint)nModuleId, (uint)nAddressId, nNum, strContent);
            if (nType == 1)
                return NativeMethods.GW_PF_WriteFloat((uint)nModuleId, (uint)nAddressId, nNum, strContent);
            // Any nType other than 0 and 1 is sent as text.
            return NativeMethods.GW_PF_WriteString((uint)nModuleId, nAddressId, strContent);
        }

        public int GW_SendByteData(int nModuleId, byte[] data, int nAddressId)
        {
            // data must not be null. An empty array sends length 0. Writes do not mark ParamSeted.
            IntPtr pData = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, pData, data.Length);
                return NativeMethods.GW_PF_WriteBytes((uint)nModuleId, nAddressId, (uint)data.Length, pData);
            }
            finally
            {
                Marshal.FreeHGlobal(pData);
            }
        }

        /// <summary>
        /// Reads up to nDataSize bytes; data holds the bytes actually read.
        /// </summary>
        public int GW_ReadData(uint nModuleId, uint nAddressId, int nDataSize, ref byte[] data)
        {
            // nDataSize must not be negative. data keeps its old value on failure.
            IntPtr pData = Marshal.AllocHGlobal(nDataSize);
            try
            {
                int nDataLength = 0;
                int ret = NativeMethods.GW_PF_ReadData(nModuleId, nAddressId, (uint)nDataSize, ref nDataLength, pData);
                if (ret == GW_PF_SUCCESS)
                {
                    data = new byte[nDataLength];
                    Marshal.Copy(pData, data, 0, nDataLength);
                }
                return ret;
            }
            finally
            {
                Marshal.FreeHGlobal(pData);
            }
        }
        #endregion

        #region 事件
        public int GW_AddRecvEvent(string strEventName, ref uint nRecvEventId)
        {
            return Changed(NativeMethods.GW_PF_AddRecvEvent(strEventName, ref nRecvEventId));
        }

        public int GW_DeleteRecvEvent(int nRecvEventId)
        {
            return Changed(NativeMethods.GW_PF_DeleteRecvEvent((uint)nRecvEventId));
        }

        public int GW_AddSendEvent(string strEventName, ref uint nSendEventId)
        {
            return Changed(NativeMethods.GW_PF_AddSendEvent(strEventName, ref nSendEventId));
        }

        public int GW_DeleteSendEvent(int nSendEventId)
        {
            return Changed(NativeMethods.GW_PF_DeleteSendEvent((uint)nSendEventId));
        }

        /// <summary>
        /// nEventType is a MODULE_NODE_TYPE: 2 receive, 3 send, 4 heartbeat events.
        /// </summary>
        public int GetEventId(int nEventType, ref GatewaySdkDefine.EVENT_ID eventIds)
        {
            return NativeMethods.GW_PF_GetEventId(nEventType, ref eventIds);
        }

        /// <summary>
        /// Fills dictEvents with the parameters of each event in eventIds (of MODULE_NODE_TYPE
        /// nEventType), by event id and parameter name. An event the SDK fails to read is left out,
        /// and the last such code is returned.
        /// </summary>
        public int GetEventParamType(GatewaySdkDefine.EVENT_ID eventIds, int nEventType, ref Dictionary<int, Dictionary<string, string>> dictEvents)
        {
            int ret = GW_PF_SUCCESS;
            // Only the first nParamNum entries of EventID are read. Events already in dictEvents
            // stay, and each event read again replaces its old entry.
            for (int i = 0; i < eventIds.nParamNum; i++)
            {
                Dictionary<string, string> dictParams;
                int nRet = GetNormalParam(eventIds.EventID[i], out dictParams);
                if (nRet == GW_PF_SUCCESS)
                    dictEvents[eventIds.EventID[i]] = dictParams;
                else
                    ret = nRet;
            }
            return ret;
        }

        public int GetAllHeartParam(GatewaySdkDefine.EVENT_ID heartIds, ref Dictionary<int, Dictionary<string, string>> dictHearts)
        {
            return GetEventParamType(heartIds, (int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_HEART, ref dictHearts);
        }

        public int GW_SetEventSingleParam(int nEventId, string strParamName, string strValue)
        {
            return SetNormalParam(nEventId, new Dictionary<string, string> { { strParamName, strValue } });
        }

        public int GW_SetEventParams(int nEventId, GatewaySdkDefine.PARAM_VALUE_INFO_LIST paramList)
        {
            return Changed(CallWithParamList(ref paramList, p => NativeMethods.GW_PF_SetNormalParam((uint)nEventId, p)));
        }

        /// <summary>
        /// Sends the receive event settings, with nReply 1 to reply to the device using strReplySeparator.
        /// </summary>
        public int GW_SetRecvInfo(int nRecvEventId, GatewaySdkDefine.RECV_EVENT_PARAM paramInfo, int nReply, string strReplySeparator)
        {
            // The fixed byte fields are sent as text, the enums as their numbers, and a null reply
            // separator as empty text.
            return SetNormalParam(nRecvEventId, new Dictionary<string, string>
            {
                { GatewaySdkDefine.EventName, StringUtil.UTF8GetString(paramInfo.byEventName) },
                { GatewaySdkDefine.EventMark, StringUtil.UTF8GetString(paramInfo.byEventType) },
                { GatewaySdkDefine.EventType, ((int)paramInfo.eRecvEventType).ToString() },
                { GatewaySdkDefine.HandleType, ((int)paramInfo.eHandleType).ToString() },
                { GatewaySdkDefine.AnalysisSeparator, StringUtil.UTF8GetString(paramInfo.bySeparator) },
                { GatewaySdkDefine.CompareSize, paramInfo.nCompareSize.ToString() },
                { GatewaySdkDefine.SelectDeviceID, paramInfo.nModuleId.ToString() },
                { GatewaySdkDefine.SelectAddressID, paramInfo.nAddressId.ToString() },
                { GatewaySdkDefine.ReplyDevice, nReply.ToString() },
                { GatewaySdkDefine.ReplySeparator, strReplySeparator ?? "" },
            });
        }

        public int GW_SetSendInfo(int nSendEventId, GatewaySdkDefine.SEND_EVENT_PARAM paramInfo)
        {
            return SetNormalParam(nSendEventId, new Dictionary<string, string>
            {
                { GatewaySdkDefine.EventName, StringUtil.UTF8GetString(paramInfo.bySendEventName) },
                { GatewaySdkDefine.EventType, ((int)paramInfo.eSendEventType).ToString() },
                { GatewaySdkDefine.HandleType, ((int)paramInfo.eHandleType).ToString() },
                { GatewaySdkDefine.SelectDeviceID, paramInfo.nModuleId.ToString() },
                { GatewaySdkDefine.SelectAddressID, paramInfo.nAddressId.ToString() },
            });
        }
        #endregion

        #region 接收事件规则
        public int GW_SetRecvInputRule(int nRecvEventId, GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE[] inputRules)
        {
            // inputRules must not be null. Its length is sent as the rule count.
            return Changed(NativeMethods.GW_PF_SetRecvEventInputRule((uint)nRecvEventId, inputRules, inputRules.Length));
        }

        public int GW_GetRecvInputRule(int nRecvEventId, ref GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE[] inputRules)
        {
            return GetArray(GatewaySdkDefine.GW_MAX_RULE_NUM, (IntPtr p, int n, ref int real) => NativeMethods.GW_PF_GetRecvEventInputRule((uint)nRecvEventId, p, n, ref real), ref inputRules);
        }

        public int GW_SetRecvOutputRule(int nRecvEventId, GatewaySdkDefine.RECV_EVENT_OUTPUT_TEXT_RULE[] outputRules)
        {
            return Changed(NativeMethods.GW_PF_SetRecvEventOutputRule((uint)nRecvEventId, outputRules, outputRules.Length));
        }

        /// <summary>
        /// The output rules and the separator of the reply they build.
        /// </summary>
        public int GW_GetRecvEventOutputRule(int nRecvEventId, ref string strSeparator, ref GatewaySdkDefine.RECV_EVENT_OUTPUT_TEXT_RULE[] outputRules)
        {
            int ret = GetArray(GatewaySdkDefine.GW_MAX_RULE_NUM, (IntPtr p, int n, ref int real) => NativeMethods.GW_PF_GetRecvEventOutputRule((uint)nRecvEventId, p, n, ref real), ref outputRules);
            if (ret == GW_PF_SUCCESS)
                GetNormalParam(nRecvEventId, GatewaySdkDefine.ReplySeparator, ref strSeparator);
            return ret;
        }

        public int GW_SetRecvInputByteRule(int nRecvEventId, GatewaySdkDefine.RECV_EVENT_INPUT_BYTES_RULE[] inputRules)
        {
            return Changed(NativeMethods.GW_PF_SetRecvEventInputBytesParam((uint)nRecvEventId, inputRules, inputRules.Length));
        }

        public int GW_GetRecvEventInputBytesParam(int nRecvEventId, ref GatewaySdkDefine.RECV_EVENT_INPUT_BYTES_RULE[] inputRules)
        {
            return GetArray(GatewaySdkDefine.GW_MAX_RULE_NUM, (IntPtr p, int n, ref int real) => NativeMethods.GW_PF_GetRecvEventInputBytesParam((uint)nRecvEventId, p, n, ref real), ref inputRules);
        }

        /// <summary>
        /// Sets the event's script and returns the output fields the SDK reads from it.
        /// </summary>
        public int GW_SetRecvScript(int nRecvEventId, string strScriptPath, ref GatewaySdkDefine.RECV_EVENT_OUTPUT_TEXT_RULE[] outputRules)
        {
            // The path is set first so that the rules read next come from the new script. If
            // setting it fails, nothing is read.
            int ret = GW_SetEventSingleParam(nRecvEventId, GatewaySdkDefine.SrciptPath, strScriptPath);
            if (ret != GW_PF_SUCCESS)
                return ret;
            return GetArray(GatewaySdkDefine.GW_MAX_RULE_NUM, (IntPtr p, int n, ref int real) => NativeMethods.GW_PF_GetRecvEventOutputRule((uint)nRecvEventId, p, n, ref real), ref outputRules);
        }

        public int GW_GetRecvEventSrciptPath(int nRecvEventId, ref string strScriptPath)
        {
            return GetNormalParam(nRecvEventId, GatewaySdkDefine.SrciptPath, ref strScriptPath);
        }
        #endregion

        #region 发送事件规则
        public int GW_SetSendInputRule(int nSendEventId, GatewaySdkDefine.SEND_EVENT_INPUT_RULE[] inputRules)
        {
            return Changed(NativeMethods.GW_PF_SetSendEventInputRule((uint)nSendEventId, inputRules, inputRules.Length));
        }

        /// <summary>
        /// The input rules and the event's separator.
        /// </summary>
        public int GW_GetSendEventInputRule(int nSendEventId, ref string strSeparator, ref GatewaySdkDefine.SEND_EVENT_INPUT_RULE[] inputRules)
        {
            int ret = GetArray(GatewaySdkDefine.GW_MAX_RULE_NUM, (IntPtr p, int n, ref int real) => NativeMethods.GW_PF_GetSendEventInputRule((uint)nSendEventId, p, n, ref real), ref inputRules);
            // Unlike the receive side, a failure to read the separator is returned.
            return ret == GW_PF_SUCCESS ? GetNormalParam(nSendEventId, GatewaySdkDefine.SendSeparator, ref strSeparator) : ret;
        }

        public int GW_SetSendOutputRule(int nSendEventId, GatewaySdkDefine.SEND_EVENT_OUTPUT_TEXT_RULE[] outputRules)
        {
            return Changed(NativeMethods.GW_PF_SetSendEventOutputRule((uint)nSendEventId, outputRules, outputRules.Length));
        }

        /// <summary>
        /// The output rules and the event's separator.
        /// </summary>
        public int GW_GetSendEventOutputRule(int nSendEventId, ref string strSeparator, ref GatewaySdkDefine.SEND_EVENT_OUTPUT_TEXT_RULE[] outputRules)
        {
            int ret = GetArray(GatewaySdkDefine.GW_MAX_RULE_NUM, (IntPtr p, int n, ref int real) => NativeMethods.GW_PF_GetSendEventOutputRule((uint)nSendEventId, p, n, ref real), ref outputRules);
            return ret == GW_PF_SUCCESS ? GetNormalParam(nSendEventId, GatewaySdkDefine.SendSeparator, ref strSeparator) : ret;
        }

        /// <summary>
        /// Sets the event's script and returns the fields the SDK reads from it.
        /// </summary>
        public int GW_SetSendScript(int nSendEventId, string strScriptPath, ref GatewaySdkDefine.SEND_EVENT_INPUT_RULE[] inputRules)
        {
            int ret = GW_SetEventSingleParam(nSendEventId, GatewaySdkDefine.SrciptPath, strScriptPath);
            if (ret != GW_PF_SUCCESS)
                return ret;
            return GetArray(GatewaySdkDefine.GW_MAX_RULE_NUM, (IntPtr p, int n, ref int real) => NativeMethods.GW_PF_GetSendEventInputRule((uint)nSendEventId, p, n, ref real), ref inputRules);
        }

        public int GW_GetSendEventSrciptPath(int nSendEventId, ref string strScriptPath)
        {
            return GetNormalParam(nSendEventId, GatewaySdkDefine.SrciptPath, ref strScriptPath);
        }
        #endregion
    }
}
