// Stand-in for the vision platform's VM.PlatformSDKCS.QualavexSdkDefine: the SDK structures and
// enums the parameter tabs (024) read and pass, with the fields they use. No platform fills them
// here; the sizes of the fixed arrays are this stand-in's.
using System;
using System.Runtime.InteropServices;

namespace VM.PlatformSDKCS
{
    public static partial class QualavexSdkDefine
    {
        public enum QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE
        {
            QUALAVEX_SUBSCRIBE_VAR_CONST,
            QUALAVEX_SUBSCRIBE_VAR_INNER,
            QUALAVEX_SUBSCRIBE_VAR_OUTER,
            QUALAVEX_SUBSCRIBE_VAR_EXTERN,
            QUALAVEX_SUBSCRIBE_VAR_NODE,
        }

        public enum QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE
        {
            QUALAVEX_SUBSCRIBE_INDEX_NONE,
            QUALAVEX_SUBSCRIBE_INDEX_CONST,
            QUALAVEX_SUBSCRIBE_INDEX_VAR,
            QUALAVEX_SUBSCRIBE_INDEX_ALL,
            QUALAVEX_SUBSCRIBE_INDEX_FRONT,
            QUALAVEX_SUBSCRIBE_INDEX_NODE,
        }

        /// <summary>The type of a result value; VM.Core.ModuleResultType gives the numbers.</summary>
        public enum QUALAVEX_ENUM_MODULE_RESULT_TYPE
        {
        }

        public struct QUALAVEX_MODULE_STRING_VALUE_EX
        {
            public string strValue;
        }

        public struct QUALAVEX_MODULE_BYTEDATA_VALUE_EX_Data
        {
            public string strValue;
        }

        /// <summary>A block of data (an image): in shared memory or copied.</summary>
        public class QUALAVEX_MODULE_CHUNK_VALUE_EX_Data
        {
            public bool IsMemory;
            public string MemoryAddress;
            public byte[] Data;

            public string GetRealMemoryAddress()
            {
                return MemoryAddress;
            }

            public byte[] GetData()
            {
                return Data;
            }
        }

        public struct QUALAVEX_MODULE_RESULT_INFO_EX_Data
        {
            public string strParamName;
            public object Value;
        }

        public class QUALAVEX_MODULE_RESULT_INFO_LIST_EX_Data
        {
            public int nStatus;
            public int nErrorCode;
            public QUALAVEX_MODULE_RESULT_INFO_EX_Data[] pInfo = new QUALAVEX_MODULE_RESULT_INFO_EX_Data[0];
        }

        public struct QUALAVEX_UI_OBJECT_PARAM_INFO
        {
            public byte[] strParamName;
            public byte[] strParamValue;
        }

        public class QUALAVEX_UI_OBJECT_PARAM_INFO_LIST
        {
            public QUALAVEX_UI_OBJECT_PARAM_INFO[] astUIObjParamInfo = new QUALAVEX_UI_OBJECT_PARAM_INFO[0];

            public QUALAVEX_UI_OBJECT_PARAM_INFO[] pUIObjParamInfo()
            {
                return astUIObjParamInfo;
            }
        }

        public struct QUALAVEX_MODULE_BASIC_INFO
        {
            public uint nModuleID;
            public byte[] strModuleName;
            public byte[] strDisplayName;
        }

        public struct QUALAVEX_MODULE_BASIC_INFO_LIST
        {
            public int nNum;
            public QUALAVEX_MODULE_BASIC_INFO[] astModuleInfo;
        }

        public struct QUALAVEX_MODULE_INFO
        {
            public int nModuleType;
            public uint nNodeID;
            public byte[] strDisplayName;
            /// <summary>The tool's module name (016 looks up its folder by it).</summary>
            public byte[] strModuleName;
        }

        public struct QUALAVEX_MODULE_INFO_LIST
        {
            public int nNum;
            public QUALAVEX_MODULE_INFO[] astModuleInfo;
        }

        public struct QUALAVEX_DYNAMIC_PARAM_RELATION
        {
            public uint nObjectID;
            public byte[] strName;
        }

        public struct QUALAVEX_DYNAMIC_PARAM_RELATION_LIST
        {
            public int nNum;
            public QUALAVEX_DYNAMIC_PARAM_RELATION[] stRelationList;
        }

        public struct QUALAVEX_SUBSCRIBE_MODULE_PARAM_INFO
        {
            public int nModuleId;
            public byte[] byParamName;
        }

        public struct QUALAVEX_VARIABLE_VALUE_INFO
        {
            public QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE eIndexType;
            public byte[] strIndexConstant;
            public QUALAVEX_SUBSCRIBE_MODULE_PARAM_INFO stModuleParam;
        }

        public struct QUALAVEX_SUBSCRIBE_MODU_PARAM_INFO
        {
            public QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE eVarType;
            public QUALAVEX_VARIABLE_VALUE_INFO stVariableValue;
        }

        public struct QUALAVEX_BIND_GLOBALVAR_PARAM_INFO
        {
            public uint nModuleId;
            public byte[] strParamName;
            public QUALAVEX_SUBSCRIBE_MODU_PARAM_INFO stBindValue;
            public QUALAVEX_ENUM_MODULE_RESULT_TYPE eGlobalVarType;
        }

        public struct QUALAVEX_BIND_GLOBALVAR_PARAM_INFO_LIST
        {
            public int nNum;
            public QUALAVEX_BIND_GLOBALVAR_PARAM_INFO[] astBindGlobalVarList;
        }

        /// <summary>One global variable in the GlobalValueList data of the global variable module.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct QUALAVEX_GLOBALVALUE
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] chszValueName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string chszValueType;
            public int nCount;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct QUALAVEX_GLOBALVALUE_LIST
        {
            public int nCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public QUALAVEX_GLOBALVALUE[] stGlobalValue;
        }

        /// <summary>One device in the LightDeviceList data of the light module.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct QUALAVEX_LIGHT_DEVICE
        {
            public int nIndex;
            public int nDeviceType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] chszDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string chszDeviceGuid;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct QUALAVEX_LIGHT_DEVICE_LIST
        {
            public int nCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public QUALAVEX_LIGHT_DEVICE[] stLightDevice;
        }

        public struct QUALAVEX_ALGORITHM_INIT_RESULT_INFO
        {
            public uint nModuleID;
            public uint nType;
        }
    }
}
