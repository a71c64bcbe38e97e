/*
 * Editor for one coordinate of one point in an externally supplied point list. PointSource feeds
 * its X or Y, chosen by IsX, into StartValue, and edits to StartValue are written back into
 * OriPoints divided by ImageLenth. The entry to update is found by matching DataContext's hash
 * code against the list items. The isPropertyChanged flag stops that write-back while PointSource
 * itself is setting StartValue. While the popup is open the nearest ScrollViewer is watched so
 * that scrolling more than three units ends editing; focus changes and Enter on the text fields
 * also toggle ToBtn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using GateWay.Control;
using System.Windows.Media;

namespace Apps.XmlUI.ParamTabControl
{
    /// <summary>
    /// SliderArrangePoint.xaml 的交互逻辑
    /// </summary>
    public partial class SliderArrangePoint : SliderArrangeBase
    {
        public SliderArrangePoint()
        {
            InitializeComponent();
        }
        //默认是X
        public static readonly DependencyProperty IsXProperty =
            DependencyProperty.Register("IsX",
            typeof(bool),
            typeof(SliderArrangePoint), new PropertyMetadata(true));
        /// <summary>
        /// True, the default, makes the control edit X; false edits Y, both when reading
        /// PointSource and when writing into OriPoints.
        /// </summary>
        public bool IsX
        {
            get { return (bool)GetValue(IsXProperty); }
            set { SetValue(IsXProperty, value); }
        }
        public static readonly DependencyProperty ImageLenthProperty =
                DependencyProperty.Register("ImageLenth",
                typeof(int),
                typeof(SliderArrangePoint), new PropertyMetadata(0));
        /// <summary>
        /// Divisor applied when writing StartValue back into OriPoints, e.g. StartValue 320 with
        /// ImageLenth 640 stores 0.5.
        /// </summary>
        public int ImageLenth
        {
            get { return (int)GetValue(ImageLenthProperty); }
            set { SetValue(ImageLenthProperty, value); }
        }

        //外部传入的
        public static readonly DependencyProperty OriPointsProperty =
             DependencyProperty.Register("OriPoints",
             typeof(IList<Point>),
             typeof(SliderArrangePoint), new PropertyMetadata());
        /// <summary>
        /// Updated in place through its indexer rather than replaced, so no OriPoints change
        /// callback is raised by those writes.
        /// </summary>
        public IList<Point> OriPoints
        {
            get { return (IList<Point>)GetValue(OriPointsProperty); }
            set { SetValue(OriPointsProperty, value); }
        }

        public static readonly DependencyProperty PointSourceProperty =
               DependencyProperty.Register("PointSource",
               typeof(Point),
               typeof(SliderArrangePoint), new PropertyMetadata(new Point(), new PropertyChangedCallback(OnPointSourceChanged)));
        /// <summary>
        /// Setting it only pushes one coordinate into StartValue through OnPointSourceChanged; this
        /// control never writes PointSource itself.
        /// </summary>
        public Point PointSource
        {
            get { return (Point)GetValue(PointSourceProperty); }
            set { SetValue(PointSourceProperty, value); }
        }
        /// <summary>
        /// Clears isPropertyChanged around the StartValue update so OnPropertyChanged does not
        /// write the incoming value back into OriPoints. The update is skipped when DataContext's
        /// string form is {DisconnectedItem}, the placeholder WPF gives a container whose item has
        /// left its list.
        /// </summary>
        private static void OnPointSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderArrangePoint sliderArrangePoint = d as SliderArrangePoint;
            Point newValue = (Point)e.NewValue;
            sliderArrangePoint.isPropertyChanged = false;
            if (sliderArrangePoint.DataContext != null && sliderArrangePoint.DataContext.ToString() == "{DisconnectedItem}")
            {
                return;
            }
            if (sliderArrangePoint.IsX)
            {
                sliderArrangePoint.StartValue = newValue.X;
            }
            else
            {
                sliderArrangePoint.StartValue = newValue.Y;
            }
            sliderArrangePoint.isPropertyChanged = true;
        }
        //偶发DataContext还没赋值就进来里面赋值，导致部分值丢失
        private bool isPropertyChanged = true;
        /// <summary>
        /// Only StartValue changes are acted on, and only while isPropertyChanged is true, i.e.
        /// when the value came from the user or a binding rather than from PointSource.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            switch (e.Property.Name)
            {
                case "StartValue":
                    if (isPropertyChanged)
                    {
                        var list = OriPoints;
                        // The index is the position of the first list item whose hash code equals
                        // DataContext's, so duplicate items resolve to the first; it is -1 when
                        // DataContext or the list is null or nothing matches, and then nothing is
                        // written.
                        int index = DataContext == null ? -1 : (list?.OfType<Object>()?.Select(p => p.GetHashCode()).ToList().IndexOf(DataContext.GetHashCode()) ?? -1);
                        if (index >= 0)
                        {
                            if (IsX)
                            {
                                // E.g. with IsX true, StartValue 100, ImageLenth 200 and a match
                                // at index 2, entry 2 becomes (0.5, its old Y); the other
                                // coordinate is kept as it was.
                                OriPoints[index] = new Point(StartValue / ImageLenth, OriPoints[index].Y);
                            }
                            else
                            {
                                OriPoints[index] = new Point(OriPoints[index].X, StartValue / ImageLenth);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Places shown in both fields, default 2, read when each field loads.
        /// </summary>
        public static readonly DependencyProperty DecimalDigitsProperty =
            DependencyProperty.Register("DecimalDigits",
            typeof(int),
            typeof(SliderArrangePoint), new PropertyMetadata(2));
        public int DecimalDigits
        {
            get { return (int)GetValue(DecimalDigitsProperty); }
            set { SetValue(DecimalDigitsProperty, value); }
        }
        public static readonly DependencyProperty NeedSliderProperty =
DependencyProperty.Register("NeedSlider",
typeof(bool),
typeof(SliderArrangePoint), new PropertyMetadata(true));

        public bool NeedSlider
        {
            get { return (bool)GetValue(NeedSliderProperty); }
            set { SetValue(NeedSliderProperty, value); }
        }
        /// <summary>
        /// Sizes the slider to ToBtn's width, then walks up from the popup to its first
        /// ScrollViewer ancestor, records that viewer's offsets and hooks ScrollChanged; removing
        /// the handler before adding it keeps a single subscription when the popup opens
        /// repeatedly.
        /// </summary>
        private void PART_Popup_Opened(object sender, EventArgs e)
        {
            SilderWidth = (int)ToBtn.ActualWidth;
            ClipSilder();
            //窗口移动的时候触发TextBox.PART_Popup_LostFocus，防止文本卡住

            try
            {
                // The walk stops at the first ScrollViewer or when the tree runs out; any
                // exception during it is ignored, and scrolling then goes unwatched.
                DependencyObject parent = VisualTreeHelper.GetParent(sender as DependencyObject);
                do
                {
                    if (parent is ScrollViewer s)
                    {
                        verticalOffset = s.VerticalOffset;
                        horizontalOffset = s.HorizontalOffset;
                        s.ScrollChanged -= ScrollViewer_ScrollChanged;
                        s.ScrollChanged += ScrollViewer_ScrollChanged;
                        break;
                    }
                    else
                    {
                        parent = VisualTreeHelper.GetParent(parent);
                    }
                }
                while (parent != null);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Binds the sending NumericControl itself two-way to StartValue using the DecimalDigits
        /// format; a sender of another type is ignored and binding errors are swallowed.
        /// </summary>
        private void T1_Loaded(object sender, RoutedEventArgs e)
        {
            NumericControl NumericControl = sender as NumericControl;
            if (NumericControl != null)
            {
                try
                {
                    NumericControl.SetBinding(NumericControl.TextProperty, new Binding("StartValue")
                    {
                        Source = this,
                        Mode = BindingMode.TwoWay,
                        StringFormat = GetDecimalStr(DecimalDigits)
                    });

                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Same as T1_Loaded, but the sender is bound to EndValue.
        /// </summary>
        private void T2_Loaded(object sender, RoutedEventArgs e)
        {
            NumericControl NumericControl = sender as NumericControl;
            if (NumericControl != null)
            {
                try
                {
                    NumericControl.SetBinding(NumericControl.TextProperty, new Binding("EndValue")
                    {
                        Source = this,
                        Mode = BindingMode.TwoWay,
                        StringFormat = GetDecimalStr(DecimalDigits)
                    });

                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Same rule as in SliderArrangeFloat: 0 to 9 zeros after the point, e.g. 4 gives 0.0000;
        /// any other n gives 0.000.
        /// </summary>
        private string GetDecimalStr(int n)
        {
            string str = "0.000";
            if (n == 3 || n < 0 || n >= 10)
            {
                return str;
            }

            StringBuilder builder = new StringBuilder("0.");
            while (n-- > 0)
            {
                builder.Append('0');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Focus entering the popup or either field checks ToBtn and focus leaving unchecks it,
        /// keeping the toggle in step with editing.
        /// </summary>
        private void PART_Popup_GotFocus(object sender, RoutedEventArgs e)
        {
            ToBtn.IsChecked = true;
        }
        private void PART_Popup_LostFocus(object sender, RoutedEventArgs e)
        {
            ToBtn.IsChecked = false;
        }

        private void T1_GotFocus(object sender, RoutedEventArgs e)
        {
            ToBtn.IsChecked = true;
        }

        /// <summary>
        /// The base lost-focus logic runs before ToBtn is unchecked.
        /// </summary>
        private void T1_LostFocus(object sender, RoutedEventArgs e)
        {
            base.T1_LostFocus(sender, e);
            ToBtn.IsChecked = false;
        }

        private void T2_GotFocus(object sender, RoutedEventArgs e)
        {
            ToBtn.IsChecked = true;

        }

        private void T2_LostFocus(object sender, RoutedEventArgs e)
        {
            base.T2_LostFocus(sender, e);
            ToBtn.IsChecked = false;
        }

        /// <summary>
        /// Treats the key as Enter when its key states equal Return's current key states; focus
        /// then moves to ToBtn, taking it off the text field, and the toggle is unchecked.
        /// </summary>
        private void NumericControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyStates == Keyboard.GetKeyStates(Key.Return))
            {
                ToBtn.Focus();
                ToBtn.IsChecked = false;
            }
        }

        /// <summary>
        /// Offsets of the watched ScrollViewer captured when the popup opened; the scroll handler
        /// compares against these.
        /// </summary>
        private double verticalOffset;
        private double horizontalOffset;
        /// <summary>
        /// Ends editing once either offset has moved more than 3 from its value at open, e.g. from
        /// 100 to 104, while ToBtn is checked; the stored offsets are not refreshed here, so drift
        /// is measured from the opening position.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (sender is ScrollViewer s)
            {
                double verticalOffsetD = Math.Abs(verticalOffset - s.VerticalOffset);
                double horizontalOffsetD = Math.Abs(horizontalOffset - s.HorizontalOffset);

                if ((verticalOffsetD > 3 || horizontalOffsetD > 3) && ToBtn.IsChecked == true)
                {
                    ToBtn.Focus();
                    ToBtn.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Detaches the scroll handler from the first ScrollViewer above the popup, the one found
        /// on open while the tree is unchanged, so later scrolling has no effect; exceptions during
        /// the walk are ignored.
        /// </summary>
        private void PART_Popup_Closed(object sender, EventArgs e)
        {
            try
            {
                DependencyObject parent = VisualTreeHelper.GetParent(sender as DependencyObject);
                do
                {
                    if (parent is ScrollViewer s)
                    {
                        s.ScrollChanged -= ScrollViewer_ScrollChanged;
                        break;
                    }
                    else
                    {
                        parent = VisualTreeHelper.GetParent(parent);
                    }
                }
                while (parent != null);
            }
            catch (Exception)
            {
            }
        }
    }
}
