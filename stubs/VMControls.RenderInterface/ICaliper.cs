// Stand-in for the vision platform's VMControls.RenderInterface.ICaliper: a ROI of calipers.
namespace VMControls.RenderInterface
{
    public interface ICaliper : IROI
    {
        double CaliperWidth { get; set; }

        double CaliperHeight { get; set; }

        uint CaliperNum { get; set; }
    }
}
