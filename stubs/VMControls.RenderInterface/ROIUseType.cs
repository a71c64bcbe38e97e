// Stand-in for the vision platform's VMControls.RenderInterface.ROIUseType: what the ROIs of a selector are for (the image area used, avoided or masked).
namespace VMControls.RenderInterface
{
    public enum ROIUseType
    {
        AVOID, IMAGE, ONLY, ONLY_AVOID, Mask
    }
}
