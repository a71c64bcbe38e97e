// Stand-in for the vision platform's VMControls.RenderInterface.IMatrixCircleROI: a rectangle of M by N circles.
namespace VMControls.RenderInterface
{
    public interface IMatrixCircleROI : IRectROI
    {
        uint M { get; set; }

        uint N { get; set; }

        double Radius { get; set; }

        double MinRadius { get; set; }
    }
}
