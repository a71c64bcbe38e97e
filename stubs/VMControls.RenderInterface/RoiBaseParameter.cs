// Stand-in for the vision platform's VMControls.RenderInterface.RoiBaseParameter: the base of the
// ROI models a selector keeps (position, selection, label, visibility, the command run when the
// image view changes it).
using System.Windows;
using System.Windows.Input;

namespace VMControls.RenderInterface
{
    public abstract class RoiBaseParameter : IROI, IROISelectable, IROILabel, IROIVisible
    {
        public ICommand DataChangedCommand { get; set; }
        public bool IsSelected { get; set; }
        public string Label { get; set; }
        public bool IsVisible { get; set; } = true;
        public double CenterX { get; set; }
        public double CenterY { get; set; }

        public Point CenterPoint
        {
            get { return new Point(CenterX, CenterY); }
            set
            {
                CenterX = value.X;
                CenterY = value.Y;
            }
        }

        /// <summary>The model's kind: its class name without "Normalized" and "ROIModel" ("Rect").</summary>
        public string RoiType
        {
            get { return GetType().Name.Replace("Normalized", "").Replace("ROIModel", ""); }
        }
    }
}
