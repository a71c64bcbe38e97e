/*
 * Declares a callback type that receives an ROI as a string.
 */
namespace VisionMaster.ParamTab
{
    public delegate void OnRoiChanged(string roi);
}
