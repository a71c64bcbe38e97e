// Stand-in for the vision platform's VMControls.RenderInterface.SectorROIModel: an annular sector ROI.
namespace VMControls.RenderInterface
{
    public class SectorROIModel : RoiBaseParameter, ISectorROI
    {
        public double Radius { get; set; }

        public double MinRadius { get; set; }

        public double StartAngle { get; set; }

        public double EndAngle { get; set; }
    }
}
