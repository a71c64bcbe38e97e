/*
 * Code-behind for a panel derived from AddListControlBase that hands its XAML grid dg to the base
 * class through DG and raises PropertyChanged when asked. Its preview mouse-wheel handler
 * re-raises each wheel turn over a Grid as an ordinary MouseWheel event from that grid.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Apps.XmlUI.ParamTab
{
    /// <summary>
    /// EdgeInspGroupPanel.xaml 的交互逻辑
    /// </summary>
    public partial class EdgeInspGroupPanel : AddListControlBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public EdgeInspGroupPanel()
        {
            InitializeComponent();
            // DG is set only after InitializeComponent, because the named field dg is null until
            // the XAML has loaded.
            this.DG = dg;
        }
  

        private void Grid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is Grid g)
            {
                // A new event with the same device, timestamp and delta is raised from g as
                // MouseWheel, so handlers on g and its ancestors receive the wheel as a bubbling
                // event; e itself is not marked handled.
                MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = Grid.MouseWheelEvent;
                eventArg.Source = sender;
                g.RaiseEvent(eventArg);
            }
        }
    }
}
