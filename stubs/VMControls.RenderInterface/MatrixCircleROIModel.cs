// Stand-in for the vision platform's VMControls.RenderInterface.MatrixCircleROIModel: a rectangle of M by N circles.
namespace VMControls.RenderInterface
{
    public class MatrixCircleROIModel : RectROIModel, IMatrixCircleROI
    {
        public uint M { get; set; }

        public uint N { get; set; }

        public double Radius { get; set; }

        public double MinRadius { get; set; }
    }
}
