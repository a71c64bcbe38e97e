// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedPolygonROIModel: a polygon ROI as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedPolygonROIModel : PolygonROIModel
    {
    }
}
