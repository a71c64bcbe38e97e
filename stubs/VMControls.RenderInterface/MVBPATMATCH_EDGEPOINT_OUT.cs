// Stand-in for the algorithm library's edge point of a pattern match, as the platform hands it to
// the image view (its PointsData list): a plain structure.
namespace VMControls.RenderInterface
{
    public struct MVBPATMATCH_EDGEPOINT_OUT
    {
        public float x;
        public float y;
    }
}
