// Stand-in for the vision platform's VMControls.RenderInterface.OverSectorROIModel: an annular sector ROI given by its start angle, its angle range and
// direction.
namespace VMControls.RenderInterface
{
    public class OverSectorROIModel : RoiBaseParameter, IOverSectorROI
    {
        public double _StartAngle;
        public double _AngleRange;

        public double Radius { get; set; }

        public double MinRadius { get; set; }

        public bool IsClockwise { get; set; }

        public double StartAngle
        {
            get { return _StartAngle; }
            set { _StartAngle = value; }
        }

        public double AngleRange
        {
            get { return _AngleRange; }
            set { _AngleRange = value; }
        }

        public double EndAngle
        {
            get { return _StartAngle + _AngleRange; }
            set { _AngleRange = value - _StartAngle; }
        }
    }
}
