// Stand-in for the ROI interfaces of the vision platform's VMControls.RenderInterface: what the image
// view's ROI parameters (010) implement and the parameter-tab model (024) reads and sets.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace VMControls.RenderInterface
{
    /// <summary>An ROI; its owner learns of an edit through the command (the ROI is the argument).</summary>
    public interface IROI
    {
        ICommand DataChangedCommand { get; set; }
    }

    public interface IROIVisible
    {
        bool IsVisible { get; set; }
    }

    public interface IROILabel
    {
        string Label { get; set; }
    }

    public interface IROIClone
    {
        IROI Clone();
    }

    /// <summary>true: drawn, false: masked, null: ignored.</summary>
    public interface IROISign
    {
        bool? Sign { get; set; }
    }

    public interface IAngleEnable
    {
        bool IsAngleEnable { get; set; }
    }

    public interface IROISelectable
    {
        bool IsSelected { get; set; }
    }

    public interface IROIPaste
    {
    }

    public interface IROIUIType
    {
    }

    public interface IRectROI : IROI
    {
        Point CenterPoint { get; set; }

        double Width { get; set; }

        double Height { get; set; }

        double Angle { get; set; }
    }

    public interface ICircleROI : IROI
    {
        Point CenterPoint { get; set; }

        double Radius { get; set; }

        double MinRadius { get; set; }
    }

    public interface IPolygonROI : IROI
    {
        ObservableCollection<Point> PolygonPoints { get; set; }
    }
}
