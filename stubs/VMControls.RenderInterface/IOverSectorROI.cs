// Stand-in for the vision platform's VMControls.RenderInterface.IOverSectorROI: an annular sector ROI given by its start, its angle range and direction.
namespace VMControls.RenderInterface
{
    public interface IOverSectorROI : ISectorROI
    {
        double AngleRange { get; set; }

        bool IsClockwise { get; set; }
    }
}
