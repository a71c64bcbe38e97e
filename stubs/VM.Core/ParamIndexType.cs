// Stand-in for the vision platform's VM.Core.ParamIndexType: how a subscription picks an element
// (the number of QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE).
namespace VM.Core
{
    public enum ParamIndexType
    {
        Index = 1
    }
}
