// Stand-in for the vision platform's VMControls.Interface.IDynamicParamSetting: parameters that run their triggers when the platform sets them.
namespace VMControls.Interface
{
    public interface IDynamicParamSetting
    {
        void SetParamTriggerRun();
    }
}
