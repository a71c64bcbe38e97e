/*
 * A WPF control that holds an image width, an image height and an ROI-update flag as dependency
 * properties, so each can be bound and styled. The two size properties satisfy IImageSizeControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace Apps.XmlUI.ParamTabControl
{
    public partial class RoiSelectControl : Control, IImageSizeControl
    {
        public int ImageWidth
        {
            get { return (int)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public int ImageHeight
        {
            get { return (int)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        /// <summary>
        /// Its registered default is true, unlike the two size properties, which start at 0.
        /// </summary>
        public bool CanUpDateROI
        {
            get { return (bool)GetValue(CanUpDateROIProperty); }
            set { SetValue(CanUpDateROIProperty, value); }
        }

        /// <summary>
        /// Registered with a default of 0, so a control whose size is never set reports a
        /// zero-sized image.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
           DependencyProperty.Register("ImageWidth", typeof(int), typeof(RoiSelectControl),
           new PropertyMetadata(0));

        public static readonly DependencyProperty ImageHeightProperty =
           DependencyProperty.Register("ImageHeight", typeof(int), typeof(RoiSelectControl),
           new PropertyMetadata(0));

        public static readonly DependencyProperty CanUpDateROIProperty =
          DependencyProperty.Register("CanUpDateROI", typeof(bool), typeof(RoiSelectControl),
          new PropertyMetadata(true));

        public RoiSelectControl()
        {
            InitializeComponent();
        }
    }
}
