// Stand-in for the vision platform's VMControls.RenderInterface.PolygonROIModel: a polygon ROI.
using System.Collections.ObjectModel;
using System.Windows;

namespace VMControls.RenderInterface
{
    public class PolygonROIModel : RoiBaseParameter, IPolygonROI
    {
        public ObservableCollection<Point> PolygonPoints { get; set; } = new ObservableCollection<Point>();
    }
}
