// Stand-in for the vision platform's VMControls.RenderInterface.RectROIModel: a rectangle ROI.
namespace VMControls.RenderInterface
{
    public class RectROIModel : RoiBaseParameter, IRectROI
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public double Angle { get; set; }
    }
}
