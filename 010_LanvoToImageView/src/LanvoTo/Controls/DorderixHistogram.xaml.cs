/*
 * Draws a histogram curve in the control template and lets the user drag a vertical marker to read
 * the value at each X, with the point set scaled into a 256-by-256 space. Choosing a type, from
 * the ComboBox or through the HistogramTypeSelectionChanged delegate, looks its key up in
 * DataPointsCollection and assigns DataPoints, and the change callback on that property redraws
 * the curve. OnApplyTemplate must run before anything is drawn, because drawing works on named
 * template parts. A drag runs from BeginDrag through MouseMove, which calls SetPozision, to
 * mouse-up, which releases capture. MultiLangItem supplies the keys and localized names for the
 * type list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Apps.Localization;
using LanvoTo.ImageView;

namespace LanvoTo.Controls
{
    /// <summary>
    /// DorderixHistogram.xaml 的交互逻辑
    /// </summary>
    public partial class DorderixHistogram : Control, RectangleRoi
    {
        #region 字段          
        private string langType;        
        private PathFigure pathFigure;
        private EllipseGeometry PathCirle;
        private TextBlock PointLable;
        private PolyLineSegment polyLine;
        private SquareArea move;
        private LineGeometry PathLine;
        private Canvas view;
        private Viewbox viewbox;
        private ComboBox cmbHistogramTypes;        

        public delegate void HistogramTypeSelectionChangedHandler();
        public HistogramTypeSelectionChangedHandler HistogramTypeSelectionChanged = null;

        /// <summary>
        /// -1 means no type is chosen yet; both selection handlers read a key only when the index
        /// falls inside the list.
        /// </summary>
        private int _selectedHistogramTypeIndex = -1;
        private double _startPositionX = 0;

        private double maxX = 0;
        private double maxY = 0;
        /// <summary>
        /// Scaled copy of DataPoints, refilled in place on every data change; the polyline's Points
        /// is set to this same instance, and SetPozision indexes it alongside DataPoints.
        /// </summary>
        PointCollection InnerData = new PointCollection();
        /// <summary>
        /// Font size of the value label as set by the template, which Viewbox_SizeChanged scales
        /// from; the 5 holds only until OnApplyTemplate reads the real size.
        /// </summary>
        double oldSize = 5;//原字体大小
        #endregion   
        #region 属性
        //属性注入 "类型列表"
        public static readonly DependencyProperty HistogramTypesProperty =
            DependencyProperty.Register("HistogramTypes", typeof(ObservableCollection<MultiLangItem>), typeof(DorderixHistogram), new PropertyMetadata(new ObservableCollection<MultiLangItem>()));
        //属性注入 "绘制数据集合"
        public static readonly DependencyProperty DataPointsCollectionProperty =
            DependencyProperty.Register("DataPointsCollection", typeof(Dictionary<string, PointCollection>), typeof(DorderixHistogram), new PropertyMetadata(new Dictionary<string, PointCollection>()));

        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register("TitleText", typeof(string), typeof(DorderixHistogram), new PropertyMetadata(""));
        //属性注入 "绘制数据"
        public static readonly DependencyProperty DataPointsProperty =
            DependencyProperty.Register("DataPoints", typeof(PointCollection), typeof(DorderixHistogram), new PropertyMetadata(null, new PropertyChangedCallback(OnDataPointsChanged)));

        /// <summary>
        /// Static callback for DataPoints changes; it forwards to the instance, so assigning a new
        /// point set is what triggers a redraw through DoDataPointsChanged.
        /// </summary>
        private static void OnDataPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DorderixHistogram).DoDataPointsChanged();
        }

        /// <summary>
        /// 选择的索引
        /// </summary>
        public int SelectedHistogramTypeIndex
        {
            get { return _selectedHistogramTypeIndex; }
            set { _selectedHistogramTypeIndex = value; }
        }

        /// <summary>
        /// 选择的起始位置
        /// </summary>
        public double StartPositionX
        {
            get { return _startPositionX; }
            set
            {
                // Only 0..255 is kept; anything else falls back to 0. DoDataPointsChanged resets it
                // to 0 once it has been applied.
                if (value >= 0 && value <= 255)
                {
                    _startPositionX = value;
                }
                else
                {
                    _startPositionX = 0;
                }
            }
        }

        public ObservableCollection<MultiLangItem> HistogramTypes
        {
            get { return (ObservableCollection<MultiLangItem>)GetValue(HistogramTypesProperty); }
            set { SetValue(HistogramTypesProperty, value); }
        }

        public Dictionary<string, PointCollection> DataPointsCollection
        {
            get { return (Dictionary<string, PointCollection>)GetValue(DataPointsCollectionProperty); }
            set { SetValue(DataPointsCollectionProperty, value); }
        }

        /// <summary>
        /// Reads the "Language" setting again on every get and returns "DefaultCH" when it is
        /// blank.
        /// </summary>
        public string LangType
        {
            get
            {
                langType = AppLocalizationService.GetLang("Language");
                if (string.IsNullOrWhiteSpace(langType))
                {
                    return "DefaultCH";
                }
                else
                    return langType;
            }
        }
        public String TitleText
        {
            get { return (String)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        /// <summary>
        /// 绘制的点集合
        /// </summary>
        public PointCollection DataPoints
        {
            get { return (PointCollection)GetValue(DataPointsProperty); }
            set { SetValue(DataPointsProperty, value); }
        }

        /// <summary>
        /// Looks up the named template parts first, because everything after them, and all drawing,
        /// uses those references.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();            

            pathFigure = Template.FindName("pathFigure", this) as System.Windows.Media.PathFigure;
            PathCirle = Template.FindName("PathCirle", this) as EllipseGeometry;
            PointLable = Template.FindName("PointLable", this) as TextBlock;
            polyLine = Template.FindName("polyLine", this) as PolyLineSegment;
            move = Template.FindName("move", this) as SquareArea;
            PathLine = Template.FindName("PathLine", this) as LineGeometry;
            view = Template.FindName("view", this) as Canvas;
            viewbox = Template.FindName("viewbox", this) as Viewbox;
            cmbHistogramTypes = Template.FindName("cmbHistogramTypes", this) as ComboBox;

            // Gives the drag handle a reference to this control, and gives it the name "move", the
            // only element name userControl_MouseMove acts on.
            move.Container = this;
            oldSize = PointLable.FontSize;
            move.Name = "move";

            // Applying the stored selection may assign DataPoints and redraw through the callback;
            // the explicit call after it draws data that was set before the template existed, when
            // the callback returned early.
            cmbHistogramTypes_SelectionChanged();            
            DoDataPointsChanged();
        }

        /// <summary>
        /// 数据改变时触发
        /// </summary>
        private void DoDataPointsChanged()
        {
            // Template parts stay null until OnApplyTemplate runs, so data set earlier is drawn
            // only once it runs.
            if (pathFigure == null)
                return;

            maxX = 0;
            maxY = 0;
            // One point or none takes the reset branch below.
            if (DataPoints != null && DataPoints.Count > 1)
            {
                maxX = DataPoints.Max(r => r.X);
                maxY = DataPoints.Max(r => r.Y);

                InnerData.Clear();
                for (int i = 0; i < DataPoints.Count; i++)
                {
                    // Scales both axes so the largest X and Y map to 256; with maxX 255 and maxY
                    // 1000, the point (128, 500) becomes about (128.5, 128).
                    InnerData.Add(new Point(DataPoints[i].X * 256 / maxX, DataPoints[i].Y * 256 / maxY));
                }

                pathFigure.StartPoint = InnerData[0];
                PathCirle.Center = InnerData[0];
                // The label shows the raw point but is placed at the scaled one, 5 units down and
                // to the right.
                PointLable.Text = DataPoints[0].ToString();
                PointLable.SetValue(Canvas.TopProperty, InnerData[0].Y + 5);
                PointLable.SetValue(Canvas.LeftProperty, InnerData[0].X + 5);

                polyLine.Points = InnerData;

                if (maxX > 0)
                {
                    // A pending start position is cleared once the label is measured and it can be
                    // applied, so later data changes start from 0.
                    SetPozision(StartPositionX);
                    if (PointLable.ActualHeight > 0)
                        StartPositionX = 0;
                }
            }
            else
            {
                // Reset: the curve is cleared, and the circle, label, handle and vertical line go
                // back to the origin.
                Point defPt = new Point(0, 0);
                pathFigure.StartPoint = defPt;
                PathCirle.Center = defPt;
                PointLable.Text = defPt.ToString();
                PointLable.SetValue(Canvas.TopProperty, defPt.Y);
                PointLable.SetValue(Canvas.LeftProperty, defPt.X);

                polyLine.Points = null;
                move.X = 0;
                PathLine.StartPoint = defPt;
                PathLine.EndPoint = new Point(0, 265);
            }
        }
        /// <summary>
        /// Data index chosen by the last SetPozision call that moved the marker.
        /// </summary>
        int curImageX = -1;
        /// <summary>
        /// Maps a position in the 0..255 view to a data index and moves the handle, line, circle
        /// and label there. stepx is data units per view unit: with maxX 255, left 127 gives
        /// floor(128 × 0.996) = 127, and the handle goes back to 127 / 0.996 ≈ 127.5. The same
        /// index reads both InnerData and DataPoints, so it must be below both counts. Nothing
        /// moves until the label has a measured height, since the vertical placement of the label
        /// depends on it.
        /// </summary>
        private void SetPozision(double left)
        {
            double stepx = maxX / 256;
            double curX = Math.Floor((left + 1) * stepx);
            if (DataPoints != null && InnerData.Count > 0 && PointLable.ActualHeight > 0 && curX >= 0 && curX <= maxX)
            {
                curImageX = (int)curX;
                if (curImageX < InnerData.Count && curImageX < DataPoints.Count)
                {
                    move.X = curImageX / stepx;

                    PathLine.StartPoint = new Point(curImageX / stepx, 0);
                    PathLine.EndPoint = new Point(curImageX / stepx, 255);
                    PathCirle.Center = InnerData[curImageX];
                    PointLable.Text = DataPoints[curImageX].ToString();
                    // Puts the label one above the highest ZIndex among the other canvas children,
                    // so it draws on top of the curve and the line.
                    var ordered = view.Children.OfType<UIElement>()
                        .Where(x => x != PointLable)
                        .Select(x => Panel.GetZIndex(x));
                    var index = ordered.Max();

                    Panel.SetZIndex(PointLable, index + 1);
                    leftPosition = InnerData[curImageX].X;
                    PointLable.SetValue(Canvas.LeftProperty, InnerData[curImageX].X + 5);
                    isLeft = false;
                    // When the point's Y plus the label height passes 250, the label goes above
                    // the point; otherwise it goes 5 below it.
                    if (InnerData[curImageX].Y + PointLable.ActualHeight > 250)
                    {
                        PointLable.SetValue(Canvas.TopProperty, InnerData[curImageX].Y - PointLable.ActualHeight - 5);
                    }
                    else
                    {
                        PointLable.SetValue(Canvas.TopProperty, InnerData[curImageX].Y + 5);
                    }
                }
            }
        }

        /// <summary>
        /// scale is view.Width divided by the rendered Viewbox width, so the label font shrinks as
        /// the Viewbox enlarges the canvas and stays about the same size on screen; a width of 256
        /// drawn at 512 gives scale 0.5, a font of oldSize / 2 and a handle left margin of 2.
        /// </summary>
        private void Viewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double scale = 1 / (viewbox.ActualWidth / view.Width);
            PointLable.FontSize = oldSize * scale;

            move.Margin = new Thickness( 1 / scale, 0, 0, 0);
        }
        #endregion
    
        #region 初始化和实现Area接口基本方法
        /// <summary>
        /// Default values in PropertyMetadata are one object shared by all instances, so each
        /// instance gets its own collections here; SetCurrentValue still lets bindings or local
        /// values replace them.
        /// </summary>
        public DorderixHistogram()
        {
            SetCurrentValue(HistogramTypesProperty, new ObservableCollection<MultiLangItem>());
            SetCurrentValue(DataPointsCollectionProperty, new Dictionary<string, PointCollection>());
            InitializeComponent();
            Init();
        }
        /// <summary>
        /// Connects the delegate to the parameterless handler, so code that invokes
        /// HistogramTypeSelectionChanged applies SelectedHistogramTypeIndex again.
        /// </summary>
        private void Init()
        {
            HistogramTypeSelectionChanged += new HistogramTypeSelectionChangedHandler(cmbHistogramTypes_SelectionChanged);
        }
        bool isDragging = false;
        LanvoTo.ImageView.IArea curControl = null;
        string curType = "";
        /// <summary>
        /// Records which element started the drag and captures the mouse, so moves and the button
        /// release still reach this control's handlers after the pointer leaves it.
        /// </summary>
        public void BeginDrag(FrameworkElement rectangleArea, MouseEventArgs e)
        {
            isDragging = true;
            curType = rectangleArea.Name;
            curControl = rectangleArea as LanvoTo.ImageView.IArea;
            this.CaptureMouse();
        }
        /// <summary>
        /// Ends a drag that BeginDrag started; capture is released only while a drag is active.
        /// </summary>
        private void userControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;
                this.ReleaseMouseCapture();
            }
        }
        bool isLeft = false;
        /// <summary>
        /// Scaled X of the point the label was last placed beside.
        /// </summary>
        double leftPosition = 0;
        /// <summary>
        /// Takes the pointer X in view coordinates, adjusts it by the handle's CurPoint and half
        /// its width, clamps it to 0..255, and lets SetPozision snap it to a data index; with one
        /// point or none, or with maxX 0, nothing moves.
        /// </summary>
        private void userControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                Point pt = e.GetPosition(view);
                double leftDif = 0;
                switch (curType)
                {
                    case "move":
                        leftDif = pt.X - move.CurPoint.X + move.Width / 2;
                        if (leftDif < 0)
                            leftDif = 0;
                        if (leftDif > 255)
                            leftDif = 255;

                        if (DataPoints != null && DataPoints.Count > 1)
                        {
                            if (maxX > 0)
                            {
                                SetPozision(leftDif);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region ComboBox控件事件        
        /// <summary>
        /// Stores the picked index and looks up its key. The key must be present in
        /// DataPointsCollection, since the dictionary indexer throws for a missing key. Assigning
        /// DataPoints redraws through the change callback.
        /// </summary>
        private void cmbHistogramTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string key = string.Empty;
            if (cmbHistogramTypes.SelectedIndex >= 0)
            {
                SelectedHistogramTypeIndex = cmbHistogramTypes.SelectedIndex;
                // When SelectedValue is the MultiLangItem itself, ToString returns its Key.
                key = cmbHistogramTypes.SelectedValue.ToString();
            }

            if (DataPointsCollection.Count > 0 && !string.IsNullOrWhiteSpace(key))
            {
                DataPoints = DataPointsCollection[key];
            }
        }
        
        /// <summary>
        /// Applies SelectedHistogramTypeIndex again without user input. A positive index past the
        /// end is pulled back to the last item, so 5 with three types becomes 2; -1, or 0 with an
        /// empty list, selects nothing.
        /// </summary>
        private void cmbHistogramTypes_SelectionChanged()
        {
            string key = string.Empty;

            if (SelectedHistogramTypeIndex > 0 && SelectedHistogramTypeIndex >= HistogramTypes.Count)
            {
                SelectedHistogramTypeIndex = HistogramTypes.Count - 1;
            }

            if (SelectedHistogramTypeIndex >= 0 && SelectedHistogramTypeIndex < HistogramTypes.Count)
            {
                key = HistogramTypes[SelectedHistogramTypeIndex].Key;
                // Shows the localized name in the ComboBox; the ComboBox is null when this runs
                // before the template is applied.
                if (cmbHistogramTypes != null)
                    cmbHistogramTypes.Text = HistogramTypes[SelectedHistogramTypeIndex].DisplayValue;
            }

            if (DataPointsCollection.Count > 0 && !string.IsNullOrWhiteSpace(key))
            {
                DataPoints = DataPointsCollection[key];
            }
        }


        /// <summary>
        /// Runs once: when the label first gets a size, it applies the pending StartPositionX that
        /// SetPozision skipped while the label height was 0, clears it if there is data, and then
        /// unsubscribes itself.
        /// </summary>
        private void PointLable_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetPozision(StartPositionX);
            if (InnerData.Count > 0)
                StartPositionX = 0;
            PointLable.SizeChanged -= PointLable_SizeChanged;
        }
        #endregion

        public void DoCallBack()
        {

        }

        /// <summary>
        /// Replaces the list with new items that have the same keys and assigns a new collection,
        /// so bindings read DisplayValue again; DisplayValue is looked up fresh on every get, so
        /// the names follow the current language.
        /// </summary>
        private void RefreshHistogramTypes()
        {
            ObservableCollection<MultiLangItem> list = new ObservableCollection<MultiLangItem>();
            foreach (MultiLangItem item in HistogramTypes)
            {
                list.Add(new MultiLangItem(item.Key));
            }
            HistogramTypes = list;
        }

        /// <summary>
        /// The items are replaced before the drop-down shows, so the stored index is assigned again
        /// to keep the same type selected.
        /// </summary>
        private void cmbHistogramTypes_DropDownOpened(object sender, EventArgs e)
        {
            RefreshHistogramTypes();
            ComboBox combo = sender as ComboBox;

            if (combo != null)
            {
                combo.SelectedIndex = SelectedHistogramTypeIndex;
            }
        }
    }    


    /// <summary>
    /// Returns Visible for null or for any value whose integer form is above 1, and Collapsed for 1
    /// or less: 2 shows, 1 hides. A non-numeric value makes System.Convert.ToInt32 throw.
    /// </summary>
    public class ComboxVisbileConverter : System.Windows.Data.IValueConverter
    {

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (System.Convert.ToInt32(value) > 1)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The converter works one way only; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Pairs a localization key with its display text; Key, Name and ToString all return the key.
    /// </summary>
    public class MultiLangItem
    {
        private string key;
        private string displayValue;

        public MultiLangItem(string key)
        {
            this.key = key;
        }

        public string Key
        {
            get{return key;}
            set{key = value;}
        }
        /// <summary>
        /// Looked up on every get and falls back to the key itself when no localized text is found.
        /// </summary>
        public string DisplayValue {
            get
            {
                displayValue = AppLocalizationService.GetLang(key);

                if (string.IsNullOrWhiteSpace(displayValue))
                {
                    return key;
                }
                else
                    return displayValue;
            }
        }
        public string Name
        {
            get{return key;}
        }
        public override string ToString()
        {
            return key;
        }
    }
}
