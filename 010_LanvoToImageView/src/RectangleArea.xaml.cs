/*
 * An area control positioned on a Canvas by its center. The X and Y CLR setters write the
 * dependency property and then set Canvas.Left and Canvas.Top to the center minus half the
 * control's size. The change callbacks are empty, so a value arriving through SetValue or a
 * binding updates X or Y without moving the control. The inner view's border is divided by the
 * zoom to keep a fixed on-screen thickness. A mouse down on the view records the press point and
 * starts a drag on a RectangleRoi container.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using VMControls.RenderInterface;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// RectangleArea.xaml 的交互逻辑
    /// </summary>
    public partial class RectangleArea : UserControl, IArea, INotifyPropertyChanged
    {
        bool _IsPressed;
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// This is the combined zoom factor. It is 1 until OnScaleChange runs.
        /// </summary>
        double ScaleX = 1;
        public RectangleArea()
        {
            InitializeComponent();
        }

        public bool IsPressed
        {
            get => _IsPressed;
            set
            {
                _IsPressed = value;
                NotifyPropertyChanged("IsPressed");
            }
        }

        public int Index
        {
            get;
            set;
        }
        public Point CurPoint
        {
            get;
            set;
        }
        public Control Container
        {
            get;
            set;
        }

        public void OnScaleChange(object sender, object Tag)
        {
            double viewScale = 1;
            if (Tag is double)
            {
                // A double Tag multiplies the transform's scale. ScaleX 2 with Tag 1.5 gives 3 and
                // a border of 2/3, which appears 2 units thick on screen. A sender that is not a
                // ScaleTransform makes the cast null, and reading ScaleX then throws.
                viewScale = (double)Tag;
            }
            ScaleX = (sender as ScaleTransform).ScaleX * viewScale;
            view.BorderThickness = new Thickness(2 / ScaleX);
        }

        private void view_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button starts the drag here.
            if (Container is RectangleRoi)
            {
                IsPressed = true;
                var point = e.GetPosition(this);
                // The position is offset by left minus right margin and by top minus bottom
                // margin. For example, a press at (5, 5) with a left margin of 10 and all other
                // margins 0 gives (15, 5).
                CurPoint = new Point(point.X + Margin.Left - Margin.Right, point.Y + Margin.Top - Margin.Bottom);
                (Container as RectangleRoi).BeginDrag(this, e);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When zoomed in, the inner view shrinks by the zoom so it keeps its screen size;
            // Width 20 at ScaleX 4 gives a view width of 5. Below a zoom of 1, the view takes the
            // control's own size.
            if (ScaleX >= 1)
            {
                if (double.IsInfinity(this.Width / ScaleX)) view.Width = this.Width; else view.Width = this.Width / ScaleX;

                if (double.IsInfinity(this.Height / ScaleX)) view.Height = this.Height; else view.Height = this.Height / ScaleX;
            }
            else
            {
                view.Width = this.Width;
                view.Height = this.Height;
            }
        }

        /// <summary>
        /// This copies the control's size to the view with no zoom compensation, unlike the Loaded
        /// handler.
        /// </summary>
        public void ChangeSize()
        {
            view.Width = this.Width;
            view.Height = this.Height;
        }

        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(RectangleArea), new PropertyMetadata(double.MinValue, new PropertyChangedCallback(OnXChanged)));
        public double X
        {
            get => (double)GetValue(XProperty);
            set
            {
                SetValue(XProperty, value);
                ChangeX();
            }
        }
        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
        private void ChangeX()
        {
            // Left is the center minus half the width, so X 100 with Width 20 gives 90. An
            // infinite result is not written.
            var tv = this.X - this.Width / 2;
            if (!double.IsInfinity(tv))
            {
                this.SetValue(Canvas.LeftProperty, tv);
            }
        }

        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(RectangleArea), new PropertyMetadata(double.MinValue, new PropertyChangedCallback(OnYChanged)));
        public double Y
        {
            get => (double)GetValue(YProperty);
            set
            {
                SetValue(YProperty, value);
                ChangeY();
            }
        }
        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
        private void ChangeY()
        {
            // This does the same as ChangeX on the vertical axis and writes Canvas.Top.
            var tv = this.Y - this.Height / 2;
            if (!double.IsInfinity(tv))
            {
                this.SetValue(Canvas.TopProperty, tv);
            }
        }
    }
}
