// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedPolygonMaskROIModel: a polygon mask as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedPolygonMaskROIModel : NormalizedPolygonROIModel
    {
    }
}
