using System;
using GateWayServer;
using System.Runtime.InteropServices;

namespace GateWayServer
{
    /// <summary>
    /// 回调
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void delegateResultCallBack(int nModuleId, int nAddressId, IntPtr pRstData, int nRstDataLen, IntPtr pUserData);

    /// <summary>
    /// The native side calls this with the __stdcall convention, so StdCall must stay in line with
    /// the typedef in NativeMethods. The delegate instance passed to GW_PF_SetEventCalBack must be
    /// kept referenced from managed code for as long as the SDK may call it. The marshaled function
    /// pointer does not keep the delegate alive, so once it is garbage-collected the next native
    /// call into it lands on freed code. pEventData points to native memory that is only known
    /// valid for the duration of the call. Copy out anything needed before returning, and do not
    /// hold the pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void delegateEventCallBack(GatewaySdkDefine.eEVENT_TYPE nEventType, IntPtr pEventData, IntPtr pUserData);

    /// <summary>
    /// The three char pointers arrive as const char* from the native typedef, so they are passed as
    /// IntPtr and not marshaled automatically. Strings in this layer cross as UTF-8, so they can be
    /// read during the callback with UTF8Marshaler.MarshalNativeToManaged or an equivalent UTF-8
    /// decode. They are not valid after the callback returns. nNum comes alongside pData and should
    /// bound how much of pData is read. The same lifetime rule applies as for the other callbacks:
    /// keep the delegate instance referenced while it is registered.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void delegateRecvEventCallBack(int nRecvEventId, IntPtr pEventName, IntPtr pEventType, int nNum, IntPtr pData, IntPtr pUserData);

    public class NativeMethods
    {
        /// <summary>
        /// The library is located through the normal Windows DLL search order when one of its
        /// functions is first called. A missing or wrong-architecture file therefore surfaces as
        /// DllNotFoundException or BadImageFormatException at that first call, not at startup. The
        /// process bitness must match the native library's bitness.
        /// </summary>
        private const string sdkPath_x64 = "GW-PlatformSDK.dll";
        /// <summary>
        /// GP_Init and GP_DeInit are loaded from this separate proxy library, not from the SDK
        /// library. Each library is resolved independently, and both files must be loadable by the
        /// process.
        /// </summary>
        private const string proxyPath_x64 = "GatewayProxy.dll";
        #region 基础

        // GP初始化，分配内存，启动网络运行线程
        [DllImport(proxyPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GP_Init(byte i, int nPort);


        /// <summary>
        /// Counterpart to GP_Init, which allocates memory and starts the network thread. Call it
        /// once that work is no longer needed, and after the SDK calls that depend on it.
        /// </summary>
        [DllImport(proxyPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GP_DeInit();


        // 解决方案启动
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_Init(bool isVM, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string pIp, int nPort);


        //解决方案停止
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_DeInit();


        /// <summary>
        /// 打开解决方案
        /// </summary>
        /// <param name="pFilePath">指定方案文件</param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_LoadSolution([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string pFilePath);







        /// <summary>
        /// Writes the current solution to pFilePath. The path is passed as UTF-8, so non-ASCII
        /// paths reach the SDK as UTF-8 bytes, not in the system ANSI code page.
        /// </summary>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SaveSolution([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string pFilePath);

        #endregion

        //# 1.模块管理（7个）
        //## 1.1 GW_PF_AddModule
        //- 函数描述：添加模块
        //- 函数原型：GATEWAYSDK_API int GW_PF_AddModule(Char &strName, Char &strDisplayName, int &nModuleID);
        //- 输入参数：
        //- strName：模块通讯口类型
        //- nModuleID：模块编号
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数须在开启解决方案后使用


        /// <summary>
        /// 添加模块
        /// </summary>
        /// <param name="strName">模块类型-项目的宏</param>
        /// <param name="strDisplayName">模块显示名</param>
        /// <param name="nModuleID">模块ID</param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_AddModule([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string strName, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string strDisplayName, ref uint nModuleID);





        //## 1.2 GW_PF_DeleteModule
        //- 函数描述：删除模块
        //- 函数原型：GATEWAYSDK_API int GW_PF_DeleteModule(const unsigned int &nModuleID);
        //- 输入参数：
        //- nModuleID：模块编号
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查模块编号是否有误。此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_UpdateModule(uint nModuleID, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string strDisplayName);
        /// <summary>
        /// 删除模块
        /// </summary>
        /// <param name="nModuleID"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_DeleteModule(uint nModuleID);


        //## 1.4 GW_PF_GetModuleInfo
        //- 函数描述：获取模块信息
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetModuleInfo(const unsigned int nModuleID, MODULE_INFO &stModuleInfo);
        //- 输入参数：
        //- nModuleID：模块编号
        //- 输出参数：
        //- stModuleInfo:模块信息
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查模块编号是否有误。此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetModuleInfo(uint nModuleID, ref GatewaySdkDefine.MODULE_INFO stModuleInfo);


        //## 1.5 GW_PF_AddModuleAddress
        //- 函数描述：为模块添加地址
        //- 函数原型：GATEWAYSDK_API int GW_PF_AddModuleAddress(unsigned int nModuleId, Char * pModuleAddressName,int &nAddressId);
        //- 输入参数：
        //- nModuleId：模块编号
        //- pModuleAddressName:地址名指针
        //- 输出参数：
        //- nAddressId:地址id
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数须在开启解决方案后使用

        /// <summary>
        /// 为模块添加地址
        /// </summary>
        /// <param name="nModuleId"></param>
        /// <param name="pModuleAddressName"></param>
        /// <param name="nAddressId"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_AddModuleAddress(uint nModuleId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string pModuleAddressName, ref int nAddressId);

        //## 1.6 GW_PF_DeleteModuleAddress
        //- 函数描述：删除模块地址
        //- 函数原型：GATEWAYSDK_API int GW_PF_DeleteModuleAddress(unsigned int nModuleId, int nAddressId);
        //- 输入参数：
        //- nModuleId：模块编号
        //- nAddressId：地址编号
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查模块编号和地址编号是否有误。此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_DeleteModuleAddress(uint nModuleId, uint nAddressId);


        //## 1.8 GW_PF_GetModuleAllAddressInfo
        //- 函数描述：获取模块所有地址
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetModuleAllAddressInfo(int nModuleId,ADDRESS_INFO* pArrayAsddressInfo, int nArraySize, int &pRealNum);
        //- 输入参数：
        //- nModuleId：模块编号
        //- pArrayAsddressInfo:地址信息数组指针
        //- nArraySize：数组大小
        //- 输出参数：
        //- pRealNum:地址个数
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查模块编号是否有误。此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetModuleAllAddressInfo(int nModuleId, IntPtr pArrayAsddressInfo, int nArraySize, ref int pRealNum);


        //## 2.3 GW_PF_SetModuleParam
        //- 函数描述：设置模块参数
        //- 函数原型：GATEWAYSDK_API int GW_PF_SetModuleParam(const unsigned int nModuleId, int nAddressId,DEVICE_PARAM_LIST *pstModuleParamList);
        //- 输入参数：
        //- nlDeviceId：设备ID
        //- pArrayInputParam：输入参数数组
        //- nArraySize:数组大小
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查输出参数个数配置是否正确、参数组指针为NULL，此函数须在开启解决方案后使用
        //// 目前设置模块参数使用接口
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetModuleParam(uint nModuleId, IntPtr pstModuleParamList, int nAddressId = -1);


        //## 2.1 GW_PF_GetModuleParam
        //- 函数描述：获取模块参数
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetModuleParam(const unsigned int nModuleId, int nAddressId,DEVICE_PARAM_LIST &stModuleParamList);
        //- 输入参数：
        //- nlDeviceId：设备ID
        //- 输出参数：
        //- stModuleParamList:模块参数列表
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查是否有权限、模块ID是否正确；此函数须在开启解决方案后使用
        //// 目前获取模块参数使用接口
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetModuleParam(uint nModuleId, IntPtr pstModuleParamList, int nAddressId = -1);


        //## 2.2 GW_PF_GetAllParam
        //- 函数描述：获取该模块地址下的所有参数
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetAllParam(const unsigned int DeviceId, int AddressId,DEVICE_PARAM_LIST &ModuleParam)
        //- 输入参数：
        //- nlDeviceId：设备ID
        //- 输出参数：
        //- stModuleParamList:模块参数列表
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查模块ID是否有误。此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetAllParam(uint nModuleId, IntPtr pstModuleParamList, int nAddressId = -1);

        #region 2 模块写入回调

        //## 2.4 GW_PF_WriteString
        //- 函数描述：写入不带转义符的字符串到指定PLC地址
        //- 函数原型：GATEWAYSDK_API int GW_PF_WriteString(const unsigned int nModuleId, int nAddressId, char* pStringContent)
        //- 输入参数：
        //- nModuleId：模块id
        //- nAddressID：地址ID
        //- nAddress：写设备地址
        //- pStringContext：字符串指针
        //- 输出参数：
        //- code：写入返回结果
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.是否有权限；2.字符串是否有转义符，有转义符则错误；3.模块ID和地址ID是否都正确；4.写入内容是否有误；
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_WriteString(uint nModuleId, int nAddressId, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string pStringContent);


        //## 2.5 GW_PF_WriteInt
        //- 函数描述：单线程向对应模块地址下指定PLC地址写入多个整数值
        //- 函数原型：GATEWAYSDK_API int GW_PF_WriteInt(const unsigned int nModuleId, int nAddressId, int nAddress, int* pArrayInt, int nArraySize)
        //- 输入参数：
        //- nModuleId：模块id
        //- nAddressID：地址ID
        //- nAddress：写设备地址
        //- pArrayInt：整数数组首地址
        //- nArraySize:整数数组大小
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.是否有权限；2.模块ID和地址ID是否都正确；3.写入内容是否有误；
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_WriteInt(uint nModuleId, uint nAddressId, int nIntNum, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string pIntContent);


        //## 2.6 GW_PF_WriteFloat
        //- 函数描述：单线程向对应模块地址下指定PLC地址写入多个浮点值
        //- 函数原型：GATEWAYSDK_API int GW_PF_WriteFloat(const unsigned int nModuleId, int nAddressId, int nAddress, float* pArrayFloat, int nArraySize)
        //- 输入参数：
        //- nModuleId：模块id
        //- nAddressID：地址ID
        //- nAddress：写设备地址
        //- pArrayFloat：浮点数组首地址
        //- nArraySize:浮点数组大小
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.是否有权限；2.模块ID和地址ID是否都正确；3.写入内容是否有误；
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_WriteFloat(uint nModuleId, uint nAddressId, int nIntNum, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string pFloatContent);


        //## 2.7 GW_PF_WriteBytes
        //- 函数描述：以字节为单位，单线程向对应模块地址下指定PLC地址写入字节
        //- 函数原型：GATEWAYSDK_API int GW_PF_WriteBytes(const unsigned int nModuleId, int nAddressId, int nAddress, char *pData, unsigned int nDataLength)
        //- 输入参数：
        //- nModuleId：模块id
        //- nAddressID：地址ID
        //- nAddress：写设备地址
        //- pData：数据
        //- nDataLength:字节数
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.是否有权限；2.模块ID和地址ID是否都正确；3.写入内容是否有误；
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_WriteBytes(uint nModuleId, int nAddressId, uint nDataLength, IntPtr pData);


        //## 2.8 GW_PF_ReadData
        //- 函数描述：读取字节数组
        //- 函数原型：GATEWAYSDK_API int GW_PF_ReadData(const unsigned int nModuleId, int nAddressId, int nAddress, unsigned int nDataSize, int &nDataLength, char *pData)
        //- 输入参数：
        //- nlDeviceId：设备ID
        //- nAddress：写设备地址
        //- nDataLength:字节数，需为偶数
        //- 输出参数：
        //- pData:数据内容
        //- nDataLength:实际读回字节数
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.是否有权限；2.模块ID和地址ID是否都正确；3.读出内容是否有误；
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_ReadData(uint nModuleId, uint nAddressId, uint nDataSize, ref int nDataLength, IntPtr pData);
        #endregion 2 模块写入回调

        // 获取所有模块信息
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetAllModules(IntPtr pArrayModuleInfo, int nArraySize, ref int pRealNum);


        // 设置通用参数
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetNormalParam(uint nRecvEventId, IntPtr pParamList);


        // 获取通用参数
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetNormalParam(int nEventId, IntPtr pstEventParamList);

        #region 3.接收事件管理

        //# 3 接收事件管理（9个）
        //## 3.1 GW_PF_AddRecvEvent
        //- 函数描述：添加接收事件
        //- 函数原型：GATEWAYSDK_API int GW_PF_AddRecvEvent(Char* pRecvEventName, unsigned int nRuleNum, int &nRecvEventId);
        //- 输入参数：
        //- pSentEventName：接收事件名
        //- pSentRuleNum：输出规则个数
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_AddRecvEvent([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string strRecvEventName, ref uint nRecvEventId);


        //## 3.2 GW_PF_DeleteRecvEvent
        //- 函数描述：删除指定编号的发送事件
        //- 函数原型：GATEWAYSDK_API int GW_PF_DeleteRecvEvent(const unsigned int nRecvEventId);
        //- 输入参数：
        //- nSendEventID：发送事件ID
        //- 输出参数：
        //- 函数返回值：返回0：成功，返回-2：指针为NULL，返回-1：其他错误
        //- 备注：此函数如果失败，须检查是否有权限；此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_DeleteRecvEvent(uint nRecvEventId);


        #region 设置事件规则

        //## 3.6 GW_PF_SetRecvEventInputRule
        //- 函数描述：设置指定事件ID的接收事件输入文本规则参数（区分大小写）
        //- 函数原型：GATEWAYSDK_API int GW_PF_SetRecvEventInputRule(unsigned int nRecvEventId, RECV_EVENT_INPUT_TEXT_RULE *pInputParam, int nArraySize);
        //- 输入参数：
        //- nRecvEventId:接收事件编号
        //- pInputParam: 接收事件输入参数
        //- nArraySize:输入参数数组的大小
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.文本合法性 2.模块编号、输出参数不合法 3.接收事件输入参数为0时，模块编号要为0xFFFFFFFF。此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetRecvEventInputRule(uint nRecvEventId, GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE[] pInputParam, int nArraySize);

        //## 3.4 GW_PF_GetRecvEventInputRule
        //- 函数描述：获取指定事件ID的接收事件输入规则参数信息
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetRecvEventInputRule(unsigned int nRecvEventId, RECV_EVENT_INPUT_TEXT_RULE* pArrayInputParam, int nArraySize,int &pRealNum);
        //- 输入参数：
        //- nRecvEventId：接收事件编号
        //- pArrayInputParam：输入参数数组
        //- nArraySize:输入参数数组的大小
        //- 输出参数：
        //- pRealNum:接收参数实际个数
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.接收事件编号；2.是否已经包含接收参数。此函数须在开启解决方案后使用
        /// <summary>
        /// 获取指定事件ID的接收事件输入规则参数信息。
        /// </summary>
        /// <param name="nRecvEventId"></param>
        /// <param name="pArrayInputParam"></param>
        /// <param name="nArraySize"></param>
        /// <param name="pRealNum"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetRecvEventInputRule(uint nRecvEventId, IntPtr pArrayInputParam, int nArraySize, ref int pRealNum);



        //## 3.8 GW_PF_SetRecvEventOutputRule
        //- 函数描述：设置指定事件ID的接收事件输出文本参数（区分大小写）
        //- 函数原型：GATEWAYSDK_API int GW_PF_SetRecvEventOutputRule(unsigned int nRecvEventId, RECV_EVENT_OUTPUT_TEXT_RULE *pArrayOutputParam, int nArraySize);
        //- 输入参数：
        //- nRecvEventId:事件id
        //- pArrayOutputParam:输出参数数组指针
        //- nArraySize:数组大小
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.文本合法性 2.模块编号、输出参数不合法。此函数须在开启解决方案后使用
        /// <summary>
        /// ## 3.8 GW_PF_SetRecvEventOutputRule
        /// </summary>
        /// <param name="nRecvEventId"></param>
        /// <param name="pArrayOutputParam"></param>
        /// <param name="nArraySize"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetRecvEventOutputRule(uint nRecvEventId, GatewaySdkDefine.RECV_EVENT_OUTPUT_TEXT_RULE[] pArrayOutputParam, int nArraySize);



        //## 3.10 GW_PF_GetRecvEventOutputRule
        //- 函数描述：获取指定事件ID的接收事件输出规则参数信息
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetRecvEventOutputRule(unsigned int nRecvEventId, RECV_EVENT_OUTPUT_TEXT_RULE* pArrayOutputRule, int nArraySize,int &pRealNum);
        //- 输入参数：
        //- nRecvEventId:接收事件编号
        //- pArrayOutputRule:输出参数数组指针
        //- nArraySize:数组大小
        //- 输出参数：
        //- pRealNum:输出参数实际个数
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.接收事件编号；2.是否已经包含输出参数。此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetRecvEventOutputRule(uint nRecvEventId, IntPtr pArrayOutputRule, int nArraySize, ref int pRealNum);


        //## 3.10Ex GW_PF_GetRecvEventOutputExternalRule
        //- 函数描述：获取指定接收事件条数和拓展规则
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetRecvEventOutputExternalRule(unsigned int nRecvEventId, RECV_EVENT_OUTPUT_TEXT_RULE* pArrayOutputRule, int nExternalArray,int &pRealNum);
        //- 输入参数：
        //- nRecvEventId:接收事件编号
        //- pArrayOutputRule:输出参数数组指针
        //- nExternalArray:数组大小
        //- 输出参数：
        //- pRealNum:外部输出参数实际个数
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.接收事件编号；2.是否已经包含输出参数。此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetRecvEventOutputExternalRule(uint nRecvEventId, IntPtr pArrayOutputRule, int nArraySize, ref int pRealNum);

        //## 3.12 GW_PF_SetRecvEventInputBytesParam
        //- 函数描述：设置接收事件输入参数(字节)
        //- 函数原型：GATEWAYSDK_API int GW_PF_SetRecvEventInputBytesParam(unsigned int nRecvEventId, RECV_EVENT_INPUT_BYTES_RULE* pArrayInputBytesParam, int nArraySize);
        //- 输入参数：
        //- nRecvEventId:接收事件编号
        //- pArrayInputBytesParam:输入参数数组指针
        //- nArraySize:数组大小
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.出现Bit参数时，地址个数是否为8的倍数；2.字序时，地址个数是否为偶数；3.字节序时，地址个数是否为4的倍数；4.检测文本规则；须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetRecvEventInputBytesParam(uint nRecvEventId, GatewaySdkDefine.RECV_EVENT_INPUT_BYTES_RULE[] pArrayInputBytesParam, int nArraySize);


        //## 3.14 GW_PF_GetRecvEventInputBytesParam
        //- 函数描述：获取指定接收事件的输入参数配置（以字节组成的）
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetRecvEventInputBytesParam(unsigned int nRecvEventId, RECV_EVENT_INPUT_BYTES_RULE* pArrayInputBytesParam, int nArraySize, int &pRealNum);
        //- 输入参数：
        //- nRecvEventId:接收事件编号
        //- pArrayInputBytesParam:输入参数数组指针
        //- nArraySize:数组大小
        //- 输出参数：
        //- pRealNum:输入参数实际个数
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.接收事件编号；2.是否已经包含输入参数；3.是否有权限；此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetRecvEventInputBytesParam(uint nRecvEventId, IntPtr pArrayInputBytesParam, int nArraySize, ref int pRealNum);


        #endregion 设置事件规则





        #endregion 3.接收事件管理

        #region 4.发送事件管理

        //## 4.1 GW_PF_AddSendEvent
        //- 函数描述：添加发送事件
        //- 函数原型：GATEWAYSDK_API int GW_PF_AddSendEvent(Char* pSentEventName, int &nSendEventID);
        //- 输入参数：
        //- pSentEventName：发送事件名
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数须在开启解决方案后使用
        //解方案加载成功后，根据用户需求需求添加发送事件

        /// <summary>
        /// 添加发送事件
        /// </summary>
        /// <param name="pSentEventName"></param>
        /// <param name="nSendEventID"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_AddSendEvent([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string pSentEventName, ref uint nSendEventID);
        //GATEWAYSDK_API int GW_PF_AddSendEvent(Char* pSentEventName, int &nSendEventID);



        //## 4.2 GW_PF_DeleteSendEvent
        //- 函数描述：删除指定编号的发送事件
        //- 函数原型：GATEWAYSDK_API int GW_PF_DeleteSendEvent(const unsigned int &nSendEventID);
        //- 输入参数：
        //- nSendEventID：发送事件ID
        //- 输出参数：
        //- 函数返回值：返回0：成功，返回-2：指针为NULL，返回-1：其他错误
        //- 备注：此函数如果失败，须检查是否有权限；此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_DeleteSendEvent(uint nSendEventID);

        //## 4.3 GW_PF_GetSendEventSrciptPath
        //- 函数描述：获取发送事件脚本文件路径
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetSendEventSrciptPath(const unsigned int &nSendEventID, Char *&bSeparator);
        //- 输入参数：
        //- nSendEventID：发送事件ID
        //- 输出参数：
        //- bSeparator：脚本文件路径
        //- 函数返回值：返回0：成功，返回-2：指针为NULL，返回-1：其他错误
        //- 备注：此函数如果失败，须检查事件ID是否存在、指针是否为空；此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetSendEventSrciptPath(uint nSendEventID, ref IntPtr pScriptPath);

        //## 4.5 GW_PF_SetSendEventInputRule
        //- 函数描述：设置指定发送事件ID的输入参数（区分大小写）
        //- 函数原型：GATEWAYSDK_API int GW_PF_SetSendEventInputRule(unsigned int nSendEventID, SEND_EVENT_INPUT_RULE* pArrayInputParam,int nArraySize);
        //可参见：GW_PF_SetRecvEventInputRule
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetSendEventInputRule(uint nSendEventID, GatewaySdkDefine.SEND_EVENT_INPUT_RULE[] pArrayInputParam, int nArraySize);



        //## 4.7 GW_PF_SetSendEventOutputRule
        //- 函数描述：设置指定发送事件ID的输出参数（区分大小写）
        //- 函数原型：GATEWAYSDK_API int GW_PF_SetSendEventOutputRule(unsigned int nSendEventID, SEND_EVENT_OUTPUT_TEXT_RULE* pArrayOutputParam, int nArraySize);
        //- 输入参数：
        //- nSendEventID:发送事件编号
        //- pArrayOutputParam:输出参数数组指针
        //- nArraySize:数组大小
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.文本合法性 2.模块编号、输出参数不合法。此函数须在开启解决方案后使用

        /// <summary>
        /// 设置指定发送事件ID的输出参数（区分大小写）。
        /// </summary>
        /// <param name="nSendEventID"></param>
        /// <param name="pArrayOutputParam"></param>
        /// <param name="nArraySize"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetSendEventOutputRule(uint nSendEventID, GatewaySdkDefine.SEND_EVENT_OUTPUT_TEXT_RULE[] pArrayOutputParam, int nArraySize);





        //## 4.10 GW_PF_GetSendEventOutputRule
        //- 函数描述：获取指定事件ID的发送事件输出规则参数信息
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetSendEventOutputRule(unsigned int nSendEventID, SEND_EVENT_OUTPUT_TEXT_RULE* pArrayOutputParam, int nArraySize, int &pRealNum);
        //- 输入参数：
        //- nSendEventID：发送事件编号
        //- pArrayOutputParam:输出参数数组指针
        //- nArraySize:数组大小
        //- 输出参数：
        //- pRealNum:输出参数实际个数
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.接收事件编号；2.是否已经包含输出参数。此函数须在开启解决方案后使用
        /// <summary>
        /// 获取指定事件ID的发送事件输出规则参数信息
        /// </summary>
        /// <param name="nSendEventID"></param>
        /// <param name="pArrayOutputParam"></param>
        /// <param name="nArraySize"></param>
        /// <param name="pRealNum"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetSendEventOutputRule(uint nSendEventID, IntPtr pArrayOutputParam, int nArraySize, ref int pRealNum);


        //## 4.12 GW_PF_GetSendEventInputRule
        //- 函数描述：获取指定事件ID的发送事件输入规则参数信息
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetSendEventInputRule(unsigned int nSendEventID, SEND_EVENT_INPUT_RULE* pArrayInputParam, int nArraySize,int &pRealNum);
        //- 输入参数：
        //- nSendEventID：发送事件编号
        //- pArrayInputParam:输入参数数组指针
        //- nArraySize:数组大小
        //- 输出参数：
        //- pRealNum:输入参数实际个数
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.接收事件编号；2.是否已经包含输出参数。此函数须在开启解决方案后使用
        /// <summary>
        /// 获取指定事件ID的发送事件输入规则参数信息
        /// </summary>
        /// <param name="nSendEventID"></param>
        /// <param name="pArrayInputParam"></param>
        /// <param name="nArraySize"></param>
        /// <param name="pRealNum"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetSendEventInputRule(uint nSendEventID, IntPtr pArrayInputParam, int nArraySize, ref int pRealNum);



        #endregion 4.发送事件管理

        #region 6.3 GW_PF_GetEventId
        //## 6.3 GW_PF_GetEventId
        //- 函数描述：获取指定事件类型的事件ID
        //- 函数原型：GATEWAYSDK_API int GW_PF_GetEventId(int nEventTyp,EVENT_ID &pstEventIdList);
        //- 输入参数：
        //- nEventTyp:事件类型
        //- pstEventIdList：事件ID列表
        //- 输出参数：事件ID列表
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：1.事件类型是否合法。此函数须在开启解决方案后使用
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetEventId(int nEventTyp, ref GatewaySdkDefine.EVENT_ID pstEventIdList);
        #endregion
        #region 7.3 GW_PF_WriteBySendEvent
        //- 函数描述：指定PLC地址写入发送事件参数
        //- 函数原型：GATEWAYSDK_API int GW_PF_WriteBySendEvent(const unsigned int nSendEventId,ALL_SEND_EVENT_PARAM* pArraySendEventValue, int nArraySize);
        //- 输入参数：
        //- nSendEventId：发送事件编号
        //- pArraySendEventValue: 发送事件标签内容
        //- nArraySize:数组大小
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_WriteBySendEvent(uint nSendEventId, IntPtr pArraySendEventValue, int nArraySize);

        #endregion

        //## 8.2 GW_PF_SetLogLevel
        //- 函数描述：设置日志级别
        //- 函数原型：GATEWAYSDK_API int GW_PF_SetLogLevel(eLOG_LEVEL nLogLevel);
        //- 输入参数：
        //- nLogLevel:日志等级
        //- 输出参数：
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数须在开启解决方案后使用
        /// <summary>
        /// 设置日志级别
        /// </summary>
        /// <param name="nLogLevel">日志等级： 
        ///eLOGLEVEL_DEBUG = 0,		// 输出调试信息
        ///eLOGLEVEL_ERROR = 4,		// 没有输出、写日志
        ///eLOGLEVEL_INFO = 16		// 输出用户操作信息
        ///</param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetLogLevel(uint nLogLevel);


        #region 9.2 GW_PF_SetResultCallback

        //回调函数声明：
        //typedef void (__stdcall *fResultCallback)(const int nModuleId, const int nAddressId, char* pRstData,int nRstDataLen,void* pUserData);
        //## 9.2 GW_PF_SetResultCallback
        //- 函数描述：设置获取写入模块结果回调函数
        //- 函数原型：GATEWAYSDK_API int GW_PF_SetResultCallback(fResultCallback fResultCallback, void* pUserData);
        //- 输入参数：
        //- fResultCallback:回调函数
        //- pUserData:用户自定义数据
        //- 输出参数：无
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查回调设置是否正确及回调指针为空。此函数须在解决方案打开后使用。
        /// <summary>
        /// 设置获取写入模块结果回调函数
        /// </summary>
        /// <param name="fResultCallback"></param>
        /// <param name="pUserData"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetResultCallback([MarshalAs(UnmanagedType.FunctionPtr)] delegateResultCallBack fResultCallback, IntPtr pUserData);

        #endregion 9.2 GW_PF_SetResultCallback

        #region 9.4 GW_PF_SetEventCalBack
        //回调函数定义：
        //typedef void (__stdcall *fEventCallBack)(eEVENT_TYPE nEventType, const EVENT_CALLBACK_DATA* pEventData, void* pUserData);
        //- 输入参数：
        //- nEventType:事件类型，事件指针为空表示所有事件，否则表示特定发送事件
        //- fEventCallback:回调函数
        //- pUserData：用户自定义数据
        //- 输出参数：无
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：回调指针为NULL及指定发送事件所属方案符合 此函数须在解决方案打开后使用
        /// <summary>
        /// 设置事件回调函数
        /// </summary>
        /// <param name="pEventCallback"></param>
        /// <param name="pUserData"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetEventCalBack([MarshalAs(UnmanagedType.FunctionPtr)] delegateEventCallBack pEventCallback, IntPtr pUserData);
        #endregion
        #region 9.7 GW_PF_SetRecvEventCalBack

        //回调函数定义：
        //typedef void(__stdcall * fRecvEventCallBack)(int nRecvEventId, const char * pEventName, const char * pEventType, int nNum, const char * pData, void * pUserData);
        //- 函数描述：设置接收事件回调函数
        //- 函数原型：GATEWAYSDK_API int GW_PF_SetRecvEventCalBack(fRecvEventCallBack pRecvEventCallback, void* pUserData);
        //- 输入参数：
        //- pArraySendEventValue:事件发生时，上传的数据的指针
        //- nArraySize:数据大小
        //- pUserData：用户自定义数据
        //- 输出参数：无
        //- 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        //- 备注：此函数如果失败，须检查：回调指针为NULL。此函数须在解决方案打开后使用
        /// <summary>
        /// 设置接收事件回调函数
        /// </summary>
        /// <param name="pRecvEventCallback"></param>
        /// <param name="pUserData"></param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetRecvEventCalBack([MarshalAs(UnmanagedType.FunctionPtr)] delegateRecvEventCallBack pRecvEventCallback, IntPtr pUserData);

        #endregion

        #region 2.9 GW_PF_CloseSolution
        //## 2.9 GW_PF_CloseSolution

        /// <summary>
        /// 新加入的方法
        /// </summary>
        /// <returns >返回0是成功</returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_CloseSolution();
        #endregion

        #region 3.9 DeleteRecvEventHeart
        //## 3.8 GW_PF_AddHeart
        //- 函数描述：添加心跳检测
        //- 函数原型：GATEWAYSDK_API int GW_PF_AddHeart(int &nHeartId);
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_AddHeart(ref int nHeartId);


        //## 3.9 GW_PF_DeleteHeart
        //- 函数描述：删除心跳检测
        //- 函数原型：GATEWAYSDK_API int GW_PF_DeleteHeart(const int nHeartId);
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_DeleteHeart(int nHeartId);
        #endregion





        #region 15 设置解决方案服务通讯模式

        //GATEWAYSDK_API int GW_PF_SetSvcSerialMode(Char* szSerialMode);
        /// <summary>
        /// 设置解决方案服务通讯模式
        /// </summary>
        /// <param name="szSerialMode">通讯模式字符串</param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_SetSvcSerialMode([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "GateWayServer.UTF8Marshaler")] string szSerialMode);


        //GATEWAYSDK_API int GW_PF_GetSvcSerialMode(char* pBuffer, int nBufferSize, int& nDataLen);
        /// <summary>
        /// 获取解决方案服务通讯模式
        /// </summary>
        /// <param name="pBuffer">流水号字符串缓冲</param>
        /// <param name="nBufferSize">流水号缓冲长度</param>
        /// <param name="nDataLen">真实数据长度</param>
        /// <returns></returns>
        [DllImport(sdkPath_x64, CallingConvention = CallingConvention.StdCall)]
        public static extern int GW_PF_GetSvcSerialMode(IntPtr pBuffer, int nBufferSize, ref int nDataLen);

        #endregion



    }
}
