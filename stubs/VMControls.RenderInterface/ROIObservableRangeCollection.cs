// Stand-in for the vision platform's VMControls.RenderInterface.ROIObservableRangeCollection: the ROIs of a selector with what they are used for and whether they are shown.
namespace VMControls.RenderInterface
{
    public class ROIObservableRangeCollection<T> : ObservableRangeCollection<T>, IROIVisible
    {
        public ROIUseType UseType { get; set; }

        public bool IsVisible { get; set; } = true;
    }
}
