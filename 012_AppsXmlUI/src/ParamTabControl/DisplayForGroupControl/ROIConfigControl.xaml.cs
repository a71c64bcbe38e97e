/*
 * Templated control that finds its imageView and viewbox parts when the template is applied,
 * resets the image view from a button, and shows the image view full screen by moving it out of
 * the grid into the shared FullScreen dialog and back again.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanvoTo.Controls;
using VMBaseControls;
namespace Apps.XmlUI.ParamTabControl.DisplayForGroupControl
{
    public partial class ROIConfigControl : System.Windows.Controls.Control
    {
        private ImageViewBox imageView;
        public ROIConfigControl()
        {
            this.InitializeComponent();
        }


        private Grid viewbox;



        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            imageView = this.Template.FindName("imageView", this) as ImageViewBox;
            viewbox = this.Template.FindName("viewbox", this) as Grid;
        }

        private void BtnToolRegionScale_Click(object sender, RoutedEventArgs e)
        {
            imageView.Init();
        }

        private void m_btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            FullScreen fullScreen = LanvoTo.Controls.FullScreen.Instance;
            fullScreen.DataContext = this.viewbox.DataContext;
            // The view is removed from the grid first, since a WPF element can have only one
            // visual parent; after the modal ShowDialog returns it is detached from the dialog and
            // added back.
            this.viewbox.Children.Remove(this.imageView);
            fullScreen.SetChild(this.imageView);
            fullScreen.ShowDialog();
            fullScreen.RemoveChild();
            this.viewbox.Children.Add(this.imageView);
        }
    }
}
