/*
 * Five slider arrangement modes with fixed values 0 to 4; min2value is the default.
 */
namespace GateWay.XmlUI.ParamTabControl
{
    public enum SliderArrangeType
    {
        min2value = 0,
        value2max = 1,
        between = 2,
        outside = 3,
        bothWay = 4,
    }
}
