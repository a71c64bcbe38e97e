// Stand-in for the vision platform's VMControls.RenderInterface.RoiWithTagEventArgs: a ROI with the list it belongs to (Tag).
namespace VMControls.RenderInterface
{
    public class RoiWithTagEventArgs : RoiEventArgs
    {
        public object Tag { get; set; }
    }
}
