// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedSectorROIModel: an annular sector ROI as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedSectorROIModel : SectorROIModel
    {
    }
}
