// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedMatrixCircleROIModel: a rectangle of M by N circles as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedMatrixCircleROIModel : MatrixCircleROIModel
    {
    }
}
