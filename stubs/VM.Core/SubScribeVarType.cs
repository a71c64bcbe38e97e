// Stand-in for the vision platform's VM.Core.SubScribeVarType: what a subscription binds to (the
// number of QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE).
namespace VM.Core
{
    public enum SubScribeVarType
    {
        ModuleParam = 2
    }
}
