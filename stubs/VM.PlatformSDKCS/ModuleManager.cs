// Stand-in for the vision platform's VM.PlatformSDKCS.ModuleManager: a module's parameters and
// data on the vision server. With no server, reads find nothing and writes are refused.
using System;
using static VM.PlatformSDKCS.QualavexSdkDefine;

namespace VM.PlatformSDKCS
{
    public class ModuleManager
    {
        /// <summary>The code a refused call carries: no server is connected.</summary>
        public const int NotConnected = -1;

        public void GetParamValue(uint moduleId, string name, ref string value, bool fromCache = true)
        {
            throw new VmException(NotConnected);
        }

        public void SetParamValue(uint moduleId, string name, string value, bool execute)
        {
            throw new VmException(NotConnected);
        }

        /// <summary>Length of the data found (none here); data stays empty.</summary>
        public int GetBinaryData(uint moduleId, string name, out IntPtr data, int timeout)
        {
            data = IntPtr.Zero;
            return 0;
        }

        public int GetBinaryData(uint moduleId, string name, ref byte[] data)
        {
            return NotConnected;
        }

        public int SetBinaryData(uint moduleId, string name, byte[] data, uint timeout = 0)
        {
            return NotConnected;
        }

        public QUALAVEX_DYNAMIC_PARAM_RELATION_LIST? GetDynamicParamRelationByKey(uint moduleId, string name)
        {
            return null;
        }

        public QUALAVEX_UI_OBJECT_PARAM_INFO_LIST GetUIParamValueByObject(uint moduleId)
        {
            return null;
        }

        public static object GetValueFromServer(QUALAVEX_MODULE_RESULT_INFO_EX_Data info)
        {
            return info.Value;
        }
    }
}
