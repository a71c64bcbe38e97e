// Stand-in for the vision platform's VMControls.RenderInterface.NormalizedSectorCaliperROIModel: calipers along an arc as stored.
namespace VMControls.RenderInterface
{
    public class NormalizedSectorCaliperROIModel : SectorCaliperROIModel
    {
    }
}
