// Stand-in for the vision platform's VM.Core.ParamSubManager: the subscriptions (bindings) of a
// module's parameters to constants, outputs or global values. With no server none exist and
// binding is refused.
using static VM.PlatformSDKCS.QualavexSdkDefine;

namespace VM.Core
{
    public class ParamSubManager
    {
        public bool SetModuleParamBinding(string paramName, string paramType, QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE varType,
            string constValue = "", uint moduleUid = 0, string varName = "",
            QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE indexType = QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_NONE,
            string indexValue = "", uint bindUid = 0, string bindName = "")
        {
            return false;
        }

        /// <summary>The subscription text of a parameter, or null when it has none.</summary>
        public string GetModuleParamBinding(string paramName)
        {
            return null;
        }

        public bool DelModuleParamBinding(string paramName, string paramType)
        {
            return false;
        }
    }
}
