/*
 * Defines the names, size limits, enums and fixed-layout structs that managed code and unmanaged
 * gateway modules use to exchange module, parameter, receive-event and send-event data. The
 * integer constants feed the MarshalAs SizeConst values, so changing one changes the byte layout
 * of every struct that uses it. Most list structs pair an int count (nNum, nParamNum) with a
 * fixed-length array, and only the first count entries are meaningful. Several structs nest others
 * by value, such as COMPARE_PARAM inside the input rules and the finished-parameter structs inside
 * EVENT_STATUS. There are no methods and no shared state.
 */
using System.Runtime.InteropServices;

namespace GateWayServer
{
 /// <summary>
 /// Holds only constants, nested enums and nested structs, so it is used as a namespace for the
 /// types rather than instantiated.
 /// </summary>
 public class GatewaySdkDefine
    {
        //网关类型名，每种类型的DLL中，只能定义一种模块类型
        public const string GW_TCPClient_Module = "TcpClientModule";
        /// <summary>
        /// The string value, not the identifier, is the key. For example, GW_TCPClient_Module holds
        /// "TcpClientModule", so any text comparison must use the value exactly.
        /// </summary>
        public const string GW_TCPServer_Module = "TcpServerModule";
        public const string GW_UDP_Module = "UdpModule";
        public const string GW_Serial_Module = "SerialModule";

        public const string GW_Mitsu_Module = "MitsuModule";
        public const string GW_Keyence_Module = "KeyenceModule";
        public const string GW_Modbus_Module = "ModbusModule";

        public const string GW_InovanceH2U_Module = "InovanceH2UModule";
        public const string GW_MewTocol_Module = "MewTocolModule";

        public const string GW_OmronCIP_Module = "OmronCIPModule";
        public const string GW_OmronFinsTcp_Module = "OmronFinsTcpModule";
        public const string GW_OmronFinsUdp_Module = "OmronFinsUdpModule";
        public const string GW_Eip_Module = "EipModule";
        //参数类型名
        public const string HandleType = "HandleType";
        public const string EventType = "EventType";
        //上下文类型
        public const string SelectDeviceID = "SelectDeviceID";
        /// <summary>
        /// These four keys name entries in an event's context, which selects the target device,
        /// address and event. They are plain ASCII strings, unlike the Chinese labels further down.
        /// </summary>
        public const string SelectAddressID = "SelectAddressID";
        public const string EventName = "EventName";
        public const string EventMark = "EventMark";
        //类型
        //收发协议中，分隔符类型
        public const string AnalysisSeparator = "AnalysisSeparator";
        /// <summary>
        /// CompareSize names the setting that RECV_EVENT_PARAM.nCompareSize and the input rule
        /// lists carry as an int.
        /// </summary>
        public const string CompareSize = "CompareSize";//比对大小
        //解析
        public const string InputTextRule = "InputTextRule";

        //组装
        public const string ReplyDevice = "ReplyDevice";
        public const string ReplySeparator = "ReplySeparator";
        public const string OutputRule = "OutputRule";

        //脚本路径
        public const string SrciptPath = "SrciptPath";
        //字节匹配
        public const string InputBytesRule = "InputBytesRule";

        public const string AsciiToHex = "AsciiToHex";//进制类型
        public const string Logic = "Logic";
        //发送协议中，分隔符类型
        public const string SendSeparator = "Separator";
        public const string InputRule = "InputRule";

        /// <summary>
        /// Together with Interval and Enable, these keys name heartbeat settings. GW_HEART_TYPE and
        /// GW_MAX_HEART_SIZE below hold the related kinds and limit.
        /// </summary>
        public const string HeartType = "HeartType";
        public const string Interval = "Interval";

        public const string Enable = "Enable";

        // 协议解析、协议组装和直接输出会影响到接口的输入源和输出的接口字段
        public const string ProtocolParse = "协议解析";
        /// <summary>
        /// These values are the Chinese labels themselves rather than ASCII keys, so any code or
        /// data matching on them must use these exact characters. Each label is four characters,
        /// which is 12 bytes in UTF-8 and fits easily in a 128-byte name array such as
        /// RECV_EVENT_PARAM.byEventType.
        /// </summary>
        public const string ProtocolAssemble = "协议组装";
        public const string Directoutput = "直接输出";

        //组装接口字段后，直接或者组装发出
        public const string AssembleOutput = "组装输出";

        // 接收事件
        // 文本
        public const string EventText = "文本";
        // 脚本
        public const string EventScript = "脚本";
        // 字节匹配
        public const string EventByte = "字节匹配";

        //比较参数
        /// 比较相关参数
        public const string Int0 = "Int0";
        /// <summary>
        /// These are the parameter keys for comparison values, an integer pair and a string pair.
        /// </summary>
        public const string Int1 = "Int1";
        public const string String0 = "String0";
        public const string String1 = "String1";

        /// <summary>
        /// Used as the SizeConst of every parameter, field and event name array. Raising it widens
        /// all of those structs at once, and unmanaged code sized for 128 would then misread every
        /// later field.
        /// </summary>
        public const int GW_MAX_NAME_LEN = 128;         //（接口、应用、模块）名称的最大长度

        /// <summary>
        /// GW_PARAM_VALUE_LEN sizes every value buffer, including limit values, match values,
        /// output values and COMPARE_PARAM.uLimitValue. GW_MAX_PARAM_NUM sizes both the parameter
        /// array and the reserve bytes of PARAM_VALUE_INFO_LIST.
        /// </summary>
        public const int GW_PARAM_VALUE_LEN = 512;     //（接口）参数具体值的最大长度
        public const int GW_MAX_PARAM_NUM = 128;        //单个应用或模块中，最多的参数个数

        /// <summary>
        /// The limits are byte counts, not character counts. A UTF-8 display name made of 3-byte
        /// characters fits at most 85 of them in 256 bytes (255 bytes). GW_MODULE_DISPLAY_NAME_LEN
        /// also sizes the byReserve arrays of the module and address structs.
        /// </summary>
        public const int GW_MODULE_NAME_LEN = 64;       //模块 名称的最大长度
        public const int GW_MODULE_DISPLAY_NAME_LEN = 256;//模块 显示名称的最大长度
        public const int GW_MAX_USER_BINARY_BLOCK_BUM = 10; //模块内部用于保存自定义信息的块个数

        public const int GW_CUSTOM_OUTPUT_PAGE_SIZE = 10;   //自定义输出时，每个输出点的最大参数
        public const int GW_MODULE_ERRLIST_SIZE = 12;       //异常事件列表的大小，最大12个事件
        public const int GW_GUID_LEN = 40;                  //模块guid长度
        /// <summary>
        /// Sets the array length of GW_PF_MODULE_INFO_LIST, so at most 256 modules can be reported
        /// in one list.
        /// </summary>
        public const int GW_MAX_MOUULE_NUM = 256;           //最大的模块个数
        public const int GW_MAX_SEPARATOR_LEN = 64;         //最大的分割符长度
        /// <summary>
        /// Only the output rule lists and reserve arrays reference this constant. Several input and
        /// output rule arrays are written with a literal 64 instead, so changing GW_MAX_RULE_NUM
        /// would not resize them.
        /// </summary>
        public const int GW_MAX_RULE_NUM = 64;              //文本规则，最大条数
        public const int GW_MAX_PATH_LEN = 720;             //文本路径，最大路径

        /// <summary>
        /// Sets the fixed array length of the receive and send event lists, the event ID list, the
        /// send value list and GW_ALL_EVENT_INFO. These lists are large: GW_PF_RECV_EVENT_INFO_LIST
        /// alone marshals to 594,132 bytes.
        /// </summary>
        public const int GW_MAX_RECV_EVENT_NUM = 990;       //接收事件，最大事件数
        public const int GW_MAX_SEND_EVENT_NUM = 990;       //发送事件，最大事件数
        //解析规则和过滤规则，每条最大字节数（国产fpga平台限制512）
        public const int GW_MAX_SINGLE_RULE_SIZE = 512;
        /// <summary>
        /// Equals the two-element SizeConst written literally on the int and float views of
        /// LIMIT_VALUE_UNION.
        /// </summary>
        public const int GW_MAX_COMPARE_LEN = 2;
        public const int GW_MAX_HEART_SIZE = 990;
        /// <summary>
        /// 模块节点类型
        /// </summary>
        public enum MODULE_NODE_TYPE
        {
            /// <summary>
            /// Every enum here except GW_PF_ERR_CODE and GW_PF_BUILTIN_EVENT uses 0 for an invalid
            /// member, so a zero-filled struct decodes as invalid kinds rather than as a real
            /// choice. Enum fields marshal as 4-byte ints.
            /// </summary>
            NODE_TYPE_INVALID = 0,
            NODE_TYPE_NORMAL = 1,
            NODE_TYPE_RECVEVENT = 2,
            NODE_TYPE_SENDEVENT = 3,
            NODE_TYPE_HEART = 4

        };

        /// <summary>
        /// 模块显示字段类型
        /// </summary>
        public enum GW_PF_eFIELD_TYPE
        {
            /// <summary>
            /// The INT and FLOAT members correspond to the int and float array views in
            /// LIMIT_VALUE_UNION. STRING and BYTE values travel in the byte buffers.
            /// </summary>
            FIELD_TYPE_INVALID = 0,
            FIELD_TYPE_INT = 1,
            FIELD_TYPE_FLOAT = 2,
            FIELD_TYPE_STRING = 3,
            FIELD_TYPE_BYTE = 4
        };

        /// <summary>
        /// 模块显示字段数据来源
        /// </summary>
        public enum GW_PF_eDATA_SOURCE
        {
            DATA_SOURCE_INVALID = 0,
            /// <summary>
            /// Selects how the value buffer of an output rule is read. With INPUT it refers to an
            /// input field, as the existing comments on byValue and nValueLen describe.
            /// </summary>
            DATA_SOURCE_INPUT = 1,
            DATA_SOURCE_SUB = 2
        };


        /// <summary>
        /// 数据比较类型
        /// </summary>
        public enum GW_PF_eCOMPARE_TYPE
        {
            COMPARE_TYPE_INVALID = 0,
            /// <summary>
            /// The RANGE, UP and DOWN members read the two limit values. NO_COMPARE accepts the
            /// field without checking it.
            /// </summary>
            COMPARE_TYPE_EQUAL = 1,
            COMPARE_TYPE_NOEQUAL = 2,
            COMPARE_TYPE_NO_COMPARE = 3,
            COMPARE_TYPE_RANGE = 4, //范围为[nMin,nMax]
            COMPARE_TYPE_UP = 5,    //nMin作为比较值
            COMPARE_TYPE_DOWN = 6,  //nMax作为比较值
            COMPARE_TYPE_CHANGE = 7 //数据变化 上升沿变化[0,1], 下降沿[1,0]
        };


        /// <summary>
        /// 异步接口，回调的event类型
        /// </summary>
        public enum eEVENT_TYPE
        {
            EVENT_INVALID = 0,
            EVENT_CONNECT = 1,    //网络连接事件
            EVENT_DISCONNECT = 2, //网络断开事件

            //------------
            EVENT_LOAD_SOLUTION_START = 3,  //开始读取
            /// <summary>
            /// The LOAD and SAVE finished events have matching LOAD_SOLUTION_FINISHED_PARAM and
            /// SAVE_SOLUTION_FINISHED_PARAM structs, whose nErrCode reports the result.
            /// </summary>
            EVENT_LOAD_SOLUTION_FINISHED = 4,//读取完成事件
            EVENT_SAVE_SOLUTION_START = 5,  //开始保存方案
            EVENT_SAVE_SOLUTION_FINISHED = 6,//保存方案完成事件
            EVENT_CLOSE_SOLUTION_START = 7,  //开始关闭
            EVENT_CLOSE_SOLUTION_FINISHED = 8,//前置关闭完成
        };

        /// <summary>
        /// 函数返回值：0：成功，-2：指针为NULL，-1：其他错误
        /// </summary>
        public enum GW_PF_ERR_CODE
        {
            /// <summary>
            /// Only the success value 0 has a name. The other return codes listed in the summary
            /// have no member.
            /// </summary>
            PF_E_NOERROR = 0
        };

        /// <summary>
        /// 内置接收事件的编号：TCP客户端连接事件没有回复设备的参数
        /// The number is not given in these sources; 0 is assumed.
        /// </summary>
        public enum GW_PF_BUILTIN_EVENT
        {
            TCP_CLIENT_CONNECT_EVENT = 0
        };

        /// <summary>
        /// 收发接口传输数据事件类型
        /// </summary>
        public enum GW_PF_HANDLE_TYPE
        {
            TYPE_INVALID = 0,
            TYPE_STRING = 1,    //字符串数据
            TYPE_SCRIPT = 2,    //脚本数据
            TYPE_BYTES  = 3     //字节数组
        };
        public enum GW_PF_RECV_EVENT_TYPE
        {
            RECV_TYPE_INVALID  = 0,
            /// <summary>
            /// Stored in RECV_EVENT_PARAM.eRecvEventType, next to the text label in byEventType.
            /// </summary>
            RECV_TYPE_ANALYSIS = 1, //协议解析
            RECV_TYPE_ASSEMBLE = 2, //协议组装
            RECV_TYPE_REPLY    = 3 
        };

        /// <summary>
        /// 发送接口类型
        /// </summary>
        public enum SEND_EVENT_TYPE
        {
            EVENT_TYPETYPE_INVALID = 0,
            EVENT_TYPETYPE_ONE = 1,
            EVENT_TYPETYPE_TWO = 2
        };

        /// <summary>
        /// 模块类型
        /// </summary>
        public enum MODULE_DEVICE_TYPE
        {
            /// <summary>
            /// The values run from 1 to 7. The PLC protocol module names above (Mitsu, Keyence,
            /// Omron and so on) have no members of their own here; only Modbus and EIP do.
            /// </summary>
            DEVICE_TYPE_INVALID = 0,  //无效类型  
            DEVICE_TYPE_TCP_CLIEND = 1,  //TCP连接设备
            DEVICE_TYPE_TCP_SERVER = 2,  //TCP网络服务器设备
            DEVICE_TYPE_UDP = 3,  //UPP网络服务器设备
            DEVICE_TYPE_SERIAL =  4,  //串口设备
            DEVICE_TYPE_PLC = 5,
            DEVICE_TYPE_MODBUS = 6,
            DEVICE_TYPE_EIP    = 7
        };

        private enum GW_HEART_TYPE
        {
            /// <summary>
            /// This enum is private, so code outside GatewaySdkDefine cannot name it.
            /// </summary>
            GW_HEART_TYPE_INVALID = 0,
            GW_HEART_TYPE_SINGLE = 1,
            GW_HEART_TYPE_MORE = 2
        };

        public enum GW_ORDER_TYPE
        {
            ORDER_TYPE_INVALID = 0,
            /// <summary>
            /// Used as eOrderType in RECV_EVENT_INPUT_BYTES_RULE. Each valid member names a
            /// different arrangement of the four letters A to D.
            /// </summary>
            ORDER_TYPE_ABCD = 1,
            ORDER_TYPE_BADC = 2,
            ORDER_TYPE_DCBA = 3,
            ORDER_TYPE_CDAB = 4
        };


        /// <summary>
        /// 方案初始化返回参数-模块信息
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct GW_PF_MODULE_INFO
        {
            /// <summary>
            /// With Pack = 1 the fields are 4 + 4 + 64 + 256 + 40 + 256 = 624 bytes. That is the
            /// same size MODULE_INFO gets with default packing, because every field is an int or a
            /// byte array. CharSet has no effect here because there are no string or char fields.
            /// </summary>
            public int nModuleID;
            public MODULE_DEVICE_TYPE eDeviceType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MODULE_NAME_LEN)]
            public byte[] pModuleName;//内部标识，查找dll文件唯一性标识
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MODULE_DISPLAY_NAME_LEN)]
            public byte[] pModuleDisplayName;//外部显示字符串，utf-8编码字节数组
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_GUID_LEN)]
            public byte[] pGuid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MODULE_DISPLAY_NAME_LEN)]
            public byte[] byReserve;
        }

        /// <summary>
        /// 方案初始化返回参数 -模块输出类型表
        /// </summary>
        public struct GW_PF_MODULE_INFO_LIST
        {
            /// <summary>
            /// The size is 4 + 256 × 624 + 128 = 159,876 bytes. Each ByValArray field should be
            /// allocated at exactly its SizeConst length before the struct is marshaled to
            /// unmanaged memory.
            /// </summary>
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_MOUULE_NUM)]
            public GW_PF_MODULE_INFO[] stModuleInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byReserve;
        }

        /// <summary>
        /// 参数信息
        /// </summary>
        public struct GW_PF_PARAM_VALUE_INFO
        {
            /// <summary>
            /// Each entry is 128 + 512 + 128 = 768 bytes, and a name and value pair is matched by
            /// the name bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] strParamName;   //参数英文名
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_PARAM_VALUE_LEN)]
            public byte[] strParamValue;  //参数具体值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] nReserved;
        };

        public struct LOAD_SOLUTION_FINISHED_PARAM
        {
            /// <summary>
            /// Embedded by value in EVENT_STATUS, so each copy adds 260 bytes to that struct.
            /// </summary>
            public int nErrCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] byReserve;
        };

        public struct SAVE_SOLUTION_FINISHED_PARAM
        {
            public int nErrCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] byReserve;
        };

        /// <summary>
        /// 参数表
        /// </summary>
        public struct PARAM_VALUE_INFO_LIST
        {
            /// <summary>
            /// The size is 4 + 128 × 768 + 128 = 98,436 bytes. Only the first nParamNum entries are
            /// meaningful, so the count cannot usefully exceed 128.
            /// </summary>
            public int nParamNum;//有效参数个数
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_PARAM_NUM)]
            public GW_PF_PARAM_VALUE_INFO[] stModuleParam;//模块参数表
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_PARAM_NUM)]
            public byte[] nReserved;//保存备用
        };

        /// <summary>
        /// 接收接口类型模块输出类型结构
        /// </summary>
        public struct GW_PF_GET_RECV_EVENT_OUTPUT_RULE
        {
            /// <summary>
            /// With the default layout each rule is 128 + 4 + 4 + 512 + 64 = 712 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] byParamName;
            public GW_PF_eFIELD_TYPE eFieldType;
            public GW_PF_eDATA_SOURCE eDataSource;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_PARAM_VALUE_LEN)]
            public byte[] byValue;//当数据源为输入的时候，这个字段表示该字段索引，非输入时，表示具体值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;
        };

        public struct GW_PF_GET_RECV_EVENT_OUTPUT_RULE_LIST
        {
            /// <summary>
            /// At most 64 rules fit, and nNum says how many are filled.
            /// </summary>
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public GW_PF_GET_RECV_EVENT_OUTPUT_RULE[] stRecvOutputRuleList;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_RULE_NUM)]
            public byte[] byReserve;//保存备用
        };

        /// <summary>
        /// 接收接口类型模块输出类型结构
        /// </summary>
        public struct GW_PF_GET_RECV_EVENT_OUTPUT_EXTERNAL_RULE_LIST
        {
            /// <summary>
            /// Same shape as the list above, but the elements are RECV_EVENT_OUTPUT_RULE, which
            /// holds only a name and a type and no value buffer.
            /// </summary>
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public RECV_EVENT_OUTPUT_RULE[] stRecvOutputRuleList;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_RULE_NUM)]
            public byte[] byReserve;//保存备用
        };

        /// <summary>
        /// 接收接口类型静态参数： -- 接口输入字段绑定到接口输出 lpDataIn
        /// </summary>
        public struct GW_PF_RECV_EVENT_INPUT_RULE
        {
            /// <summary>
            /// Each rule is 128 + 4 + 4 + 512 + 512 + 64 = 1,224 bytes, because both limits get a
            /// full value buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] strParamName;        //输入字段名
            public GW_PF_eFIELD_TYPE eFieldType;          //输入字段类型
            public GW_PF_eCOMPARE_TYPE eCompareType;      //比较类型
            //比较的最小值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_PARAM_VALUE_LEN)]
            public byte[] pLimitValue1;
            //比较的最大值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_PARAM_VALUE_LEN)]
            public byte[] pLimitValue2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;
        };

        public struct RECV_EVENT_INPUT_TEXT_RULE
        {
            /// <summary>
            /// Unlike GW_PF_RECV_EVENT_INPUT_RULE, the compare type and limit sit together in an
            /// embedded COMPARE_PARAM of 4 + 512 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] byParamName;        //输入字段名
            public GW_PF_eFIELD_TYPE eFieldType;          //输入字段类型
            public COMPARE_PARAM stCompareParam;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;
        };


        /// <summary>
        /// 接收接口类型静态参数： -- 接口输入字段绑定到接口输出 lpDataIn
        /// </summary>
        public struct GW_PF_RECV_EVENT_INPUT_RULE_LIST
        {
            /// <summary>
            /// The separator comes first, before the counts, so the layout is 64 + 4 + 4 + 64 ×
            /// 1,224 + 128 = 78,536 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_SEPARATOR_LEN)]
            public byte[] bySeparator;  //分割符
            public int nComparaSize;    //这次最大值，用于截取长度
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public GW_PF_RECV_EVENT_INPUT_RULE[] stRecvInputRuleList;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byReserve;//保存备用
        };

        /// <summary>
        /// 接收接口类型静态参数：字节匹配比较 -- 接口输入字段绑定到接口输出 lpDataIn
        /// </summary>
        public struct RECV_EVENT_INPUT_BYTES_RULE
        {
            /// <summary>
            /// nStartIndex and nEndIndex select the byte span within the received data that this
            /// rule checks. eOrderType gives the byte arrangement used to read it. Each rule is 724
            /// bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] byParamName;        //输入字段名

            public GW_PF_eFIELD_TYPE eFieldType;          //输入字段类型
            public GW_ORDER_TYPE eOrderType;      //比较类型
            public int nStartIndex;
            public int nEndIndex;
            public COMPARE_PARAM stCompareParam;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;
        };

        /// <summary>
        /// 接收接口类型静态参数： -- 接口输入字段绑定到接口输出 lpDataIn
        /// </summary>
        public struct GW_PF_RECV_EVENT_INPUT_BYTES
        {
            /// <summary>
            /// nNum counts the filled rules, out of a maximum of 64.
            /// </summary>
            public int nNum;
            public int nCompareSize;    //这次最大值，用于截取长度
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public RECV_EVENT_INPUT_BYTES_RULE[] stRecvInputBytesRuleList;

            /// <summary>
            /// byLogic plus its 127 reserve bytes make a 128-byte tail, so the total of 4 + 4 + 64
            /// × 724 + 128 = 46,472 bytes stays a multiple of 4.
            /// </summary>
            public byte byLogic;//0为与，1为或
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 127)]
            public byte[] byReserve;//保存备用
        };

        /// <summary>
        /// 接收协议，接口数据合法性比较方式
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct LIMIT_VALUE_UNION
        {
            /// <summary>
            /// All three fields start at offset 0, so they are alternative views of one block. The
            /// first two give two ints or two floats, and the third gives the raw 512-byte value.
            /// </summary>
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public int[] nMinMaxVaule;

            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public float[] fMinMaxVaule;

            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_PARAM_VALUE_LEN)]
            public byte[] byInputValue;
        };

        public struct COMPARE_PARAM
        {
            /// <summary>
            /// uLimitValue has the same 512 bytes as LIMIT_VALUE_UNION.byInputValue, and
            /// eCompareType decides which limits in it are used.
            /// </summary>
            public GW_PF_eCOMPARE_TYPE eCompareType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_PARAM_VALUE_LEN)]
            public byte[] uLimitValue;
        }

        /// <summary>
        /// 接收接口类型静态参数： -- 输出参数到接口输出 lpDataOut
        /// </summary>
        public struct RECV_EVENT_OUTPUT_RULE
        {//输出参数
            /// <summary>
            /// Carries only a name and a type, and is the element of
            /// GW_PF_GET_RECV_EVENT_OUTPUT_EXTERNAL_RULE_LIST.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] byParamName;   //字段名,对应handle函数输出lpdataOut中的数据
            public GW_PF_eFIELD_TYPE eFieldType;     //数据类型
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;//保存备用
        };

        public struct RECV_EVENT_OUTPUT_TEXT_RULE
        {//输出参数
            /// <summary>
            /// Each rule is 716 bytes. eDataSource decides how nValueLen and pOutputValue are read.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] byParamName;   //字段名,对应handle函数输出lpdataOut中的数据
            public GW_PF_eFIELD_TYPE eFieldType;     //数据类型
            public GW_PF_eDATA_SOURCE eDataSource;  //数据源
            public int nValueLen;                       //当数据源为输入的时候，这个字段表示该字段索引，为默认的时候，表示具体值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_PARAM_VALUE_LEN)]
            public byte[] pOutputValue;  //参数具体值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;//保存备用
        };

        /// <summary>
        /// 接收接口类型静态参数： -- 输出参数到接口输出 lpDataOut
        /// </summary>
        public struct RECV_EVENT_OUTPUT_RESULT_SINGLE
        {//输出参数
            /// <summary>
            /// Same as RECV_EVENT_OUTPUT_TEXT_RULE but without eDataSource, so it holds one
            /// resolved output value.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] byParamName;   //字段名,对应handle函数输出lpdataOut中的数据
            public GW_PF_eFIELD_TYPE eFieldType;     //数据类型
            public int nValueLen;                       //当数据源为输入的时候，这个字段表示该字段索引，为默认的时候，表示具体值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_PARAM_VALUE_LEN)]
            public byte[] uOutPutValue;  //参数具体值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;//保存备用
        };

        /// <summary>
        /// 接收接口类型静态参数： -- 输出参数到接口输出 lpDataOut
        /// </summary>
        public struct GW_PF_RECV_EVENT_OUTPUT_RULE_LIST
        {
            /// <summary>
            /// The size is 4 + 64 × 716 + 64 = 45,892 bytes, and only the first nNum rules are
            /// meaningful.
            /// </summary>
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_RULE_NUM)]
            public RECV_EVENT_OUTPUT_TEXT_RULE[] stRecvOutputRuleList;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_RULE_NUM)]
            public byte[] byReserve;//保存备用
        };

        /// <summary>
        /// 接收事件信息
        /// </summary>
        public struct RECV_EVENT_PARAM
        {
            /// <summary>
            /// The layout is 600 bytes with no padding. Offsets run to 276 for the ids, 340 for the
            /// separator, 344 for nCompareSize and 600 for the end of the reserve.
            /// </summary>
            public int nRecvEventId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] byEventName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] byEventType;              //标识类型， 协议解析、协议组装、直接输出
            public GW_PF_HANDLE_TYPE eHandleType;          //收发数据事件类型 字符串，脚本， 字节流
            public GW_PF_RECV_EVENT_TYPE eRecvEventType;   //接收事件类型，协议解析或者协议组装
            public int nModuleId;
            public int nAddressId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_SEPARATOR_LEN)]
            public byte[] bySeparator;              //字符串分割符
            public int nCompareSize;                //比较个数
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] byReserve;                //保存备用
        };

        /// <summary>
        /// 接收事件信息列表
        /// </summary>
        public struct GW_PF_RECV_EVENT_INFO_LIST
        {
            /// <summary>
            /// At 990 entries of 600 bytes plus a 4-byte count and 128 reserve bytes, the list
            /// marshals to 594,132 bytes.
            /// </summary>
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_RECV_EVENT_NUM)]
            public RECV_EVENT_PARAM[] stRecvEventInfoList;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byReserve;                //保存备用
        };

        //一个事件id
        public struct EVENT_ID
        {
            /// <summary>
            /// nParamNum is the only uint count among these structs. The array holds up to 990 ids,
            /// and the struct is 4,028 bytes in total.
            /// </summary>
            public uint nParamNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_SEND_EVENT_NUM)]
            public int[] EventID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] nReserved;
        };


        //一个事件的参数
        public struct SEND_EVENT_VALUE_SINGLE
        {//输入参数
            /// <summary>
            /// nValueLength gives how many bytes of byMatchValue are used, at most 512. Each entry
            /// is 712 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] byParamName;  //字段名
            
            public GW_PF_eFIELD_TYPE eFieldType;    //数据类型

            public int nValueLength;                //不同数据类型的长度

            //匹配具体的值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_PARAM_VALUE_LEN)]
            public byte[] byMatchValue;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;                //保存备用
        };


        public struct GW_PF_SEND_EVENT_VALUE_LIST
        {
            /// <summary>
            /// The size is 4 + 990 × 712 + 64 = 704,948 bytes.
            /// </summary>
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_SEND_EVENT_NUM)]
            public SEND_EVENT_VALUE_SINGLE[] stSendEventValue;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;                //保存备用
        };

        /// <summary>
        /// 发送事件
        /// </summary>
        public struct GW_PF_SEND_EVENT_INFO
        {
            /// <summary>
            /// nModuleId and nAddressId name the destination, in line with the module and address
            /// ids in MODULE_INFO and ADDRESS_INFO. Each entry is 400 bytes.
            /// </summary>
            public int nSendEventID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] bySendEventName;
            public GW_PF_HANDLE_TYPE eHandleType;
            public int nModuleId;
            public int nAddressId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] byReserve;                //保存备用
        };

        /// <summary>
        /// 发送事件信息列表
        /// </summary>
        public struct GW_PF_SEND_EVENT_INFO_LIST
        {
            /// <summary>
            /// The size is 4 + 990 × 400 + 128 = 396,132 bytes.
            /// </summary>
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_SEND_EVENT_NUM)]
            public GW_PF_SEND_EVENT_INFO[] stSendEventInfoList;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byReserve;                //保存备用
        };

        /// <summary>
        /// 发送协议，接口数据合法性比较
        /// </summary>
        public struct GW_PF_SEND_EVENT_INPUT_RULE_LIST
        {
            /// <summary>
            /// The array field is named stRecvInputRuleList even though it holds
            /// SEND_EVENT_INPUT_RULE elements. Up to 64 of them fit.
            /// </summary>
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (GW_MAX_RULE_NUM))]
            public SEND_EVENT_INPUT_RULE[] stRecvInputRuleList;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] byReserve;//保存备用
        };

        /// <summary>
        /// 发送协议，接口数据合法性比较方式
        /// </summary>
        public struct SEND_EVENT_INPUT_RULE
        {//发送事件数据输入验证方式
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] strParamName;        //输入字段名

            public GW_PF_eFIELD_TYPE eFieldType;          //输入字段类型
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;//保存备用
        };



        /// <summary>
        /// 发送事件，协议的数据生成方式
        /// </summary>
        public struct GW_PF_SEND_EVENT_OUTPUT_RULE_LIST
        {
            /// <summary>
            /// The separator precedes the count here, as in GW_PF_RECV_EVENT_INPUT_RULE_LIST. The
            /// size is 64 + 4 + 64 × 716 + 64 = 45,956 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_SEPARATOR_LEN)]
            public byte[] bySeparator; //分割符
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_RULE_NUM)]
            public SEND_EVENT_OUTPUT_TEXT_RULE[] stRecvOutputRuleList;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_RULE_NUM)]
            public byte[] byReserve;//保存备用
        };

        /// <summary>
        /// 发送事件，协议的数据生成方式
        /// </summary>
        public struct SEND_EVENT_OUTPUT_TEXT_RULE
        {
            /// <summary>
            /// The layout is the same as RECV_EVENT_OUTPUT_TEXT_RULE, so both are 716 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] byParamName;          //字段名
            public GW_PF_eFIELD_TYPE eFieldType;          //数据类型
            public GW_PF_eDATA_SOURCE eDataSource;      //数据来源
            public int nValueLength;                    //当数据源为输入的时候，这个字段表示该字段索引，为默认的时候，表示具体值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_PARAM_VALUE_LEN)]
            public byte[] pOutputValue;              //参数具体值
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] byReserve;//保存备用
        };

        public struct EVENT_STATUS
        {
            /// <summary>
            /// Both finished-parameter structs are embedded by value, giving 4 + 260 + 260 = 524
            /// bytes.
            /// </summary>
            public int nModuleId;
            public LOAD_SOLUTION_FINISHED_PARAM stLoadParam;
            public SAVE_SOLUTION_FINISHED_PARAM stSaveParam;
        }

        /// <summary>
        /// 发送事件信息
        /// </summary>
        public struct SEND_EVENT_PARAM
        {
            /// <summary>
            /// eSendEventType sits after eHandleType, which makes this 404 bytes, 4 more than
            /// GW_PF_SEND_EVENT_INFO.
            /// </summary>
            public int nEventId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] bySendEventName;
            public GW_PF_HANDLE_TYPE eHandleType;

            public SEND_EVENT_TYPE eSendEventType;          //事件类型

            //用于发送数据到指定目标
            public int nModuleId;
            public int nAddressId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] byReserve;                //保存备用
        };

        public struct GW_EVENT_INFO
        {
            /// <summary>
            /// Each entry is 4 + 128 + 4 = 136 bytes.
            /// </summary>
            public int nEventId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_NAME_LEN)]
            public byte[] szEventName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] szReserved;
        };

        public struct GW_ALL_EVENT_INFO
        {
            /// <summary>
            /// The size is 4 + 990 × 136 + 64 = 134,708 bytes.
            /// </summary>
            public int nNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MAX_SEND_EVENT_NUM)]
            public GW_EVENT_INFO[] stSendEventInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] szReserved;
        };

        public struct MODULE_INFO
        {
            /// <summary>
            /// The fields mirror GW_PF_MODULE_INFO but without Pack = 1. Because every field is
            /// 4-byte aligned, the size is still 624 bytes.
            /// </summary>
            public int nModuleId;
            public MODULE_DEVICE_TYPE eModuleType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MODULE_NAME_LEN)]
            public byte[] byModuleName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MODULE_DISPLAY_NAME_LEN)]
            public byte[] byDisplayName; 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_GUID_LEN)]
            public byte[] byGuid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MODULE_DISPLAY_NAME_LEN)]
            public byte[] byReserve;
        }

        //地址设置
        public struct ADDRESS_INFO
        {
            /// <summary>
            /// nAddressId is the value that the nAddressId fields of the event structs refer to.
            /// The struct is 4 + 256 + 256 = 516 bytes.
            /// </summary>
            public int nAddressId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MODULE_DISPLAY_NAME_LEN)]
            public byte[] byDisplayName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = GW_MODULE_DISPLAY_NAME_LEN)]
            public byte[] byReserve;
        }
    }
}
