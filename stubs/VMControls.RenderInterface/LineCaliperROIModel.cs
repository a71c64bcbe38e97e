// Stand-in for the vision platform's VMControls.RenderInterface.LineCaliperROIModel: calipers along a line.
using System.Windows;

namespace VMControls.RenderInterface
{
    public class LineCaliperROIModel : RoiBaseParameter, ILineCaliperROI
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public double CaliperWidth { get; set; }

        public double CaliperHeight { get; set; }

        public uint CaliperNum { get; set; }

        public double CaliperRotateAngle { get; set; }
    }
}
