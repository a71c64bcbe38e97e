using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// A handle of an ROI control (move, edge, corner, angle, vertex). A press tells the
    /// container (a RectangleRoi) which handle it is and where it was grabbed (CurPoint, relative
    /// to the handle); the container follows the zoom through OnScaleChange.
    /// </summary>
    public interface IArea
    {
        int Index { get; set; }

        Point CurPoint { get; set; }

        Control Container { get; set; }

        bool IsPressed { get; set; }

        void OnScaleChange(object sender, object Tag);
    }

    /// <summary>A control its handles report a press to.</summary>
    public interface RectangleRoi
    {
        void BeginDrag(FrameworkElement element, MouseEventArgs e);
    }

    /// <summary>What holds the ROI parameters a SelectionService selects and deletes.</summary>
    public interface IRoiOwner
    {
        ObservableCollection<object> RoiList { get; }

        bool IsSelectMulRoiEnable { get; }
    }

    /// <summary>How an ROI control is drawn (ROIDictionary's Cover, Level and Transparent styles).</summary>
    public enum ROITypeUIEnum
    {
        Cover,
        Level,
        Transparent,
    }

    /// <summary>What a press on the image view draws, or which tool holds its mouse.</summary>
    public enum RoiUIType
    {
        Default,
        Rect,
        Circle,
        Polygon,
        DorderixXY,
        DorderixTool,
        DorderixShowTool,
    }

    /// <summary>State of a paster region (DorderixPasterParameter.State).</summary>
    public enum ROIState
    {
        Normal,
        OK,
        NG,
    }

    /// <summary>The argument of DorderixImageView.RoiSizeChange.</summary>
    public class RoiDate
    {
    }

    /// <summary>
    /// A canvas that holds its own ROI list, outside an image view: its ROI controls select and
    /// delete through its SelectionService.
    /// </summary>
    public class ROIContainer : Canvas, IRoiOwner
    {
        public ROIContainer()
        {
            SelectionService = new SelectionService(this);
        }

        public ObservableCollection<object> RoiList { get; set; } = new ObservableCollection<object>();

        public bool IsSelectMulRoiEnable { get; set; }

        public SelectionService SelectionService { get; private set; }
    }
}
