// Stand-in for the vision platform's VMControls.RenderInterface.CircleCaliperROIModel: calipers around a circle.
namespace VMControls.RenderInterface
{
    public class CircleCaliperROIModel : RoiBaseParameter, ICircleCaliperROI
    {
        public double Radius { get; set; }

        public double StartAngle { get; set; }

        public double CaliperWidth { get; set; }

        public double CaliperHeight { get; set; }

        public uint CaliperNum { get; set; }
    }
}
