// Stand-in for the vision platform's VMControls.RenderInterface.SectorCaliperROIModel: calipers along an arc.
using System.Windows;

namespace VMControls.RenderInterface
{
    /// <summary>
    /// Keeps an arc caliper region as plain settable properties only.
    /// </summary>
    public class SectorCaliperROIModel : RoiBaseParameter, ISectorCaliperROI
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public double Radius { get; set; }

        public bool IsLargeArc { get; set; }

        public bool IsClockwise { get; set; }

        public double CaliperWidth { get; set; }

        public double CaliperHeight { get; set; }

        public uint CaliperNum { get; set; }
    }
}
