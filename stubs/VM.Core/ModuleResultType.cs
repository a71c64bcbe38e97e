// Stand-in for the vision platform's VM.Core.ModuleResultType: the type of a result value (the
// number of QualavexSdkDefine.QUALAVEX_ENUM_MODULE_RESULT_TYPE).
namespace VM.Core
{
    public enum ModuleResultType
    {
        Int = 1, Float, String
    }
}
