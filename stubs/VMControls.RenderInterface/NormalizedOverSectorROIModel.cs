// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedOverSectorROIModel: an annular sector ROI (start, range, direction) as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedOverSectorROIModel : OverSectorROIModel
    {
    }
}
