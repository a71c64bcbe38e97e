using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Apps.Data;
using Apps.Localization;
using Mvvm.Commands;
using VMControls.RenderInterface;

namespace LanvoTo.ImageView
{
    /// <summary>
    /// The image, its zoom and pan, and the ROI layer. Coordinates: an image pixel x is drawn at
    /// (x + 0.5) * Radio in the view's own grid (VGrid), which the viewbox shows scaled by
    /// ViewScale (the fit of the image into the control) times sfr.ScaleX (the zoom); the ROI
    /// controls and their handles divide their sizes by that product to keep a screen size.
    /// </summary>
    public partial class DorderixImageView
    {
        /// <summary>Zoom limits of the mouse wheel, relative to the fitted image.</summary>
        private const double MinZoom = 0.2;
        private const double MaxZoom = 100;
        private const double WheelStep = 1.2;

        public static readonly DependencyProperty SizePanelProperty = DependencyProperty.Register("SizePanel", typeof(object), typeof(DorderixImageView), new PropertyMetadata(null, OnPanelChanged));
        public static readonly DependencyProperty InfoPanelProperty = DependencyProperty.Register("InfoPanel", typeof(object), typeof(DorderixImageView), new PropertyMetadata(null, OnPanelChanged));
        public static readonly DependencyProperty MousePanelProperty = DependencyProperty.Register("MousePanel", typeof(object), typeof(DorderixImageView), new PropertyMetadata(null));

        /// <summary>How the ROI controls are drawn and which of them Delete and Ctrl+C act on.</summary>
        public static readonly DependencyProperty ROITypeUIProperty = DependencyProperty.Register("ROITypeUI", typeof(ROITypeUIEnum), typeof(DorderixImageView), new PropertyMetadata(ROITypeUIEnum.Cover));

        #region 委托字段
        /// <summary>Raised with sfr and ViewScale whenever the screen scale of the image changes.</summary>
        public ScaleChanged OnScaleChange;
        public DrawRoi_MouseDownChange OnDrawRoi_MouseDownChange;
        public DrawRoi_MouseMoveChange OnDrawRoi_MouseMoveChange;
        public DrawRoi_MouseUpChange OnDrawRoi_MouseUpChange;
        public DrawRoi_RightMouseUpChange OnDrawRoi_RightMouseUpChange;
        public ControlAlert OnControlAlert;
        /// <summary>Gives the parameter a newly drawn ROI fills; without it the view makes a plain one.</summary>
        public GetExtendROIParam OnGetExtendROIParam;
        public Roi_Click OnRoi_Click;
        public SelectedBaseROIChange OnSelectedBaseROIChange;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public double viewScal = 1;
        private readonly Byte2ImageSource byte2Image = new Byte2ImageSource();
        private readonly Dictionary<RoiParameter, FrameworkElement> roiControls = new Dictionary<RoiParameter, FrameworkElement>();
        private readonly List<Shape> shapeElements = new List<Shape>();
        private Path assistCross;
        private ObservableCollection<object> observedRoiList;
        private bool isDrawRoi;
        private bool drawing;
        private RoiUIType drawingType;
        private bool changingDrawType;
        private bool panning;
        private bool panMoved;
        private Point panStart;
        private Point panOffset;
        private Point pastePoint;

        public DorderixImageView()
        {
            InitializeComponent();
            Focusable = true;
            SelectionService = new SelectionService(this);
            sImage.HorizontalAlignment = HorizontalAlignment.Left;
            sImage.VerticalAlignment = VerticalAlignment.Top;
            sImage.Stretch = Stretch.Fill;
            pointsImage.HorizontalAlignment = HorizontalAlignment.Left;
            pointsImage.VerticalAlignment = VerticalAlignment.Top;
            pointsImage.Stretch = Stretch.Fill;
            SizePanel.Opacity = 0.6;
            SizePanel.Visibility = Visibility.Collapsed;
            // Each view gets its own list; the metadata default is one list shared by all views.
            SetCurrentValue(RoiListProperty, new ObservableCollection<object>());
            // The image's menu (Paste) opens only on the empty image, where mView_MouseRightButtonUp fills it.
            VGrid.ContextMenuOpening += (s, e) =>
            {
                if (e.OriginalSource != mView)
                {
                    VGrid.ContextMenu.Items.Clear();
                }
            };
            InputBindings.Add(new KeyBinding(new DelegateCommand(() => Paste(MousePointOnImage())), Key.V, ModifierKeys.Control));
        }

        #region CLR包装
        public double SizePanelHeight { get { return (double)GetValue(SizePanelHeightProperty); } set { SetValue(SizePanelHeightProperty, value); } }
        public double SizePanelFontSize { get { return (double)GetValue(SizePanelFontSizeProperty); } set { SetValue(SizePanelFontSizeProperty, value); } }
        public object TopContent { get { return GetValue(TopContentProperty); } set { SetValue(TopContentProperty, value); } }
        public object InfoPanel { get { return GetValue(InfoPanelProperty); } set { SetValue(InfoPanelProperty, value); } }
        public bool IsShowAssistCross { get { return (bool)GetValue(IsShowAssistCrossProperty); } set { SetValue(IsShowAssistCrossProperty, value); } }
        public ICommand ROIChangedCommand { get { return (ICommand)GetValue(ROIChangedCommandProperty); } set { SetValue(ROIChangedCommandProperty, value); } }
        public RoiUIType DrawRoiUIType { get { return (RoiUIType)GetValue(DrawRoiUITypeProperty); } set { SetValue(DrawRoiUITypeProperty, value); } }
        public bool ROIVisible { get { return (bool)GetValue(ROIVisibleProperty); } set { SetValue(ROIVisibleProperty, value); } }
        public bool ROIHitTestVisible { get { return (bool)GetValue(ROIHitTestVisibleProperty); } set { SetValue(ROIHitTestVisibleProperty, value); } }
        public bool PastCopyEnable { get { return (bool)GetValue(PastCopyEnableProperty); } set { SetValue(PastCopyEnableProperty, value); } }
        public bool DragCopyEanble { get { return (bool)GetValue(DragCopyEanbleProperty); } set { SetValue(DragCopyEanbleProperty, value); } }
        public ObservableCollection<MVBPATMATCH_EDGEPOINT_OUT> PointsData { get { return (ObservableCollection<MVBPATMATCH_EDGEPOINT_OUT>)GetValue(PointsDataProperty); } set { SetValue(PointsDataProperty, value); } }
        public IList ShapeList { get { return (IList)GetValue(ShapeListProperty); } set { SetValue(ShapeListProperty, value); } }
        public ObservableCollection<object> RoiList { get { return (ObservableCollection<object>)GetValue(RoiListProperty); } set { SetValue(RoiListProperty, value); } }
        public bool IsBindSource { get { return (bool)GetValue(IsBindSourceProperty); } set { SetValue(IsBindSourceProperty, value); } }
        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public ImageData ImageDataSource { get { return (ImageData)GetValue(ImageDataSourceProperty); } set { SetValue(ImageDataSourceProperty, value); } }
        public Visibility ElementsVisibility { get { return (Visibility)GetValue(ElementsVisibilityProperty); } set { SetValue(ElementsVisibilityProperty, value); } }
        public ROITypeUIEnum ROITypeUI { get { return (ROITypeUIEnum)GetValue(ROITypeUIProperty); } set { SetValue(ROITypeUIProperty, value); } }
        #endregion

        #region 图像与缩放
        /// <summary>The displayed image element.</summary>
        public Image SourceImage { get { return sImage; } }

        /// <summary>The zoom (1: the image fits the control).</summary>
        public ScaleTransform ScaleTransform { get { return sfr; } }

        /// <summary>The scale that fits the image into the control.</summary>
        public double ViewScale { get { return viewScal; } }

        /// <summary>Size of the shown image in pixels (0 without an image).</summary>
        public int ImageSourceWidth { get; private set; }
        public int ImageSourceHeight { get; private set; }

        /// <summary>Display units of the view's grid per image pixel.</summary>
        public double Radio
        {
            get { return ImageSourceWidth > 0 && sImage.Width > 0 ? sImage.Width / ImageSourceWidth : 1; }
        }

        /// <summary>Most vertices a drawn polygon may have.</summary>
        public int MaxPolygonPointNum { get; set; } = 1000;

        /// <summary>With it, Ctrl or Shift adds to the ROI selection and Delete removes all selected.</summary>
        public bool IsSelectMulRoiEnable { get; set; }

        public SelectionService SelectionService { get; private set; }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageSource source = e.NewValue as ImageSource;
            BitmapSource bitmap = source as BitmapSource;
            int width = bitmap != null ? bitmap.PixelWidth : source != null ? (int)source.Width : 0;
            int height = bitmap != null ? bitmap.PixelHeight : source != null ? (int)source.Height : 0;
            ((DorderixImageView)d).ShowImage(source, width, height);
        }

        private static void ImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixImageView view = (DorderixImageView)d;
            ImageData image = e.NewValue as ImageData;
            view.ShowImage(image == null ? null : view.byte2Image.BuiltImageSourceA(image), image == null ? 0 : image.Width, image == null ? 0 : image.Height);
        }

        /// <summary>Shows the image at one display unit per pixel; a new size fits it into the control again.</summary>
        private void ShowImage(ImageSource source, int width, int height)
        {
            if (source == null)
            {
                width = 0;
                height = 0;
            }
            bool sizeChanged = width != ImageSourceWidth || height != ImageSourceHeight;
            sImage.Source = source;
            ImageSourceWidth = width;
            ImageSourceHeight = height;
            sImage.Width = width;
            sImage.Height = height;
            if (sizeChanged)
            {
                NotifyPropertyChanged("ImageSourceWidth");
                NotifyPropertyChanged("ImageSourceHeight");
                FitImage();
                DrawAssistCross();
                DrawPointsData();
            }
        }

        /// <summary>Zoom 1, the image fitted and centred.</summary>
        private void FitImage()
        {
            double width = sImage.Width, height = sImage.Height;
            if (!(width > 0 && height > 0 && mainGrid.ActualWidth > 0 && mainGrid.ActualHeight > 0))
            {
                return;
            }
            viewScal = Math.Min(mainGrid.ActualWidth / width, mainGrid.ActualHeight / height);
            SetZoom(1, new Point((mainGrid.ActualWidth - width * viewScal) / 2, (mainGrid.ActualHeight - height * viewScal) / 2));
        }

        /// <summary>Sizes and places the viewbox for a zoom and the offset of the image's corner in the control.</summary>
        private void SetZoom(double zoom, Point offset)
        {
            if (sfr.ScaleX != zoom || sfr.ScaleY != zoom)
            {
                sfr.ScaleX = zoom;
                sfr.ScaleY = zoom;
            }
            viewbox.Width = sImage.Width * viewScal * zoom;
            viewbox.Height = sImage.Height * viewScal * zoom;
            Canvas.SetLeft(viewbox, offset.X);
            Canvas.SetTop(viewbox, offset.Y);
        }

        private Point ViewOffset
        {
            get
            {
                double left = Canvas.GetLeft(viewbox), top = Canvas.GetTop(viewbox);
                return new Point(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top);
            }
        }

        /// <summary>Keeps the view's own lines one screen pixel wide and tells the ROI controls (OnScaleChange).</summary>
        private void RaiseScaleChange()
        {
            double scale = sfr.ScaleX * viewScal;
            if (scale > 0)
            {
                foreach (Shape shape in shapeElements)
                {
                    shape.StrokeThickness = 1 / scale;
                }
                if (assistCross != null)
                {
                    assistCross.StrokeThickness = 1 / scale;
                }
            }
            OnScaleChange?.Invoke(sfr, viewScal);
        }

        private void sfr_Changed(object sender, EventArgs e)
        {
            RaiseScaleChange();
        }

        /// <summary>Wheel: zoom in or out about the image point under the mouse.</summary>
        private void Viewbox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sImage.Width > 0 && sImage.Height > 0))
            {
                return;
            }
            double zoom = sfr.ScaleX;
            double newZoom = Math.Max(MinZoom, Math.Min(MaxZoom, e.Delta > 0 ? zoom * WheelStep : zoom / WheelStep));
            Point mouse = e.GetPosition(mapcanvas);
            Vector fromCorner = (mouse - ViewOffset) / (viewScal * zoom);
            SetZoom(newZoom, mouse - fromCorner * (viewScal * newZoom));
            e.Handled = true;
        }

        /// <summary>A new control size fits the image again, keeping the zoom and the image point at the centre.</summary>
        private void mainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = sImage.Width, height = sImage.Height;
            if (!(width > 0 && height > 0 && e.NewSize.Width > 0 && e.NewSize.Height > 0))
            {
                return;
            }
            if (!(e.PreviousSize.Width > 0 && e.PreviousSize.Height > 0))
            {
                FitImage();
                return;
            }
            double zoom = sfr.ScaleX;
            Point oldCentre = new Point(e.PreviousSize.Width / 2, e.PreviousSize.Height / 2);
            Vector centre = (oldCentre - ViewOffset) / (viewScal * zoom);
            viewScal = Math.Min(e.NewSize.Width / width, e.NewSize.Height / height);
            SetZoom(zoom, new Point(e.NewSize.Width / 2, e.NewSize.Height / 2) - centre * (viewScal * zoom));
        }

        private void viewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RaiseScaleChange();
        }

        private void viewbox_MouseMove(object sender, MouseEventArgs e)
        {
            if (panning && mView.IsMouseCaptured)
            {
                Vector moved = e.GetPosition(mapcanvas) - panStart;
                if (moved.Length > 0)
                {
                    panMoved = true;
                    Canvas.SetLeft(viewbox, panOffset.X + moved.X);
                    Canvas.SetTop(viewbox, panOffset.Y + moved.Y);
                }
            }
            if (IsDrawRoi)
            {
                OnDrawRoi_MouseMoveChange?.Invoke(this, e);
            }
        }

        /// <summary>Width and height of a text as it is drawn.</summary>
        public static Size GetTextDisplaySize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
        {
            if (string.IsNullOrEmpty(text) || !(fontSize > 0))
            {
                return new Size(0, 0);
            }
            FormattedText formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily, fontStyle, fontWeight, fontStretch), fontSize, Brushes.Black, 1.0);
            return new Size(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
        }
        #endregion

        #region 鼠标
        /// <summary>A press on the empty image (ROI editing mode): starts a pan; a release without a move clears the ROI selection.</summary>
        private void mView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Focus();
            panStart = e.GetPosition(mapcanvas);
            panOffset = ViewOffset;
            panMoved = false;
            panning = mView.CaptureMouse();
        }

        private void mView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!panning)
            {
                return;
            }
            panning = false;
            mView.ReleaseMouseCapture();
            if (!panMoved)
            {
                SelectionService.ClearSelection();
                ChangeSelectedBaseROI(null);
            }
        }

        /// <summary>Opens the image's menu: Paste, when something was copied.</summary>
        private void mView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContextMenu menu = VGrid.ContextMenu;
            menu.Items.Clear();
            pastePoint = new Point(e.GetPosition(sImage).X / Radio, e.GetPosition(sImage).Y / Radio);
            if (Past_Enable)
            {
                MenuItem paste = new MenuItem { Header = AppLocalizationService.GetLang("粘贴") };
                paste.Click += (s, args) => Paste(pastePoint);
                menu.Items.Add(paste);
            }
        }

        /// <summary>
        /// Presses on the image reach it while drawing (the ROI layer's empty canvas lets them
        /// through), when it holds the mouse, or when an ROI control hands them on. The first press
        /// of a drawing starts the type's sketch; later ones go to OnDrawRoi_MouseDownChange.
        /// </summary>
        private void mouseLBDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsDrawRoi)
            {
                return;
            }
            if (drawing || !IsSketchType(DrawRoiUIType))
            {
                OnDrawRoi_MouseDownChange?.Invoke(this, e);
                return;
            }
            if (sImage.Source == null)
            {
                return;
            }
            Point point = e.GetPosition(sImage);
            drawing = true;
            drawingType = DrawRoiUIType;
            switch (drawingType)
            {
                case RoiUIType.Polygon:
                    DorderixPolygon.InitSubstitute(this, point);
                    break;
                case RoiUIType.DorderixXY:
                    DorderixXY.InitSubstitute(this, point);
                    break;
                default:
                    DorderixCoverSubstitute.InitSubstitute(this, point, drawingType);
                    break;
            }
            sImage.CaptureMouse();
        }

        private void mouseLBUp(object sender, MouseButtonEventArgs e)
        {
            if (IsDrawRoi)
            {
                OnDrawRoi_MouseUpChange?.Invoke(this, e);
            }
        }

        /// <summary>While drawing, a right click undoes (the polygon's last vertex); before the first press it leaves drawing.</summary>
        private void sImage_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            VGrid.ContextMenu.Items.Clear();
            if (!IsDrawRoi)
            {
                return;
            }
            if (!drawing && IsSketchType(DrawRoiUIType))
            {
                IsDrawRoi = false;
                return;
            }
            OnDrawRoi_RightMouseUpChange?.Invoke(this, e);
        }

        /// <summary>Leaving the image without holding the mouse ends a press-and-drag sketch or tool stroke.</summary>
        private void sImage_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsDrawRoi && !sImage.IsMouseCaptured)
            {
                OnDrawRoi_MouseUpChange?.Invoke(this, e);
            }
        }

        private void SizePanel_MouseEnter(object sender, MouseEventArgs e)
        {
            SizePanel.Opacity = 1;
        }

        private void SizePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            SizePanel.Opacity = 0.6;
        }

        /// <summary>The band at the image's bottom shows only while a size or info panel is set: empty, it would hide those rows and take their presses.</summary>
        private static void OnPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (DorderixImageView)d;
            view.SizePanel.Visibility = view.GetValue(SizePanelProperty) == null && view.InfoPanel == null ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        #region 绘制ROI
        /// <summary>
        /// True while a drawing or a tool (PrepareRawRoi) holds the image's mouse: the empty
        /// canvas above the image and the ROI controls then let presses through to the image.
        /// Ending it ends the drawing type too.
        /// </summary>
        public bool IsDrawRoi
        {
            get { return isDrawRoi; }
            set
            {
                if (isDrawRoi == value)
                {
                    return;
                }
                isDrawRoi = value;
                mView.IsHitTestVisible = !value;
                mROIView.IsHitTestVisible = ROIHitTestVisible && !value;
                if (value)
                {
                    sImage.Cursor = IsSketchType(DrawRoiUIType) ? Cursors.Cross : sImage.Cursor;
                }
                else
                {
                    drawing = false;
                    sImage.ReleaseMouseCapture();
                    sImage.Cursor = null;
                    if (!changingDrawType && DrawRoiUIType != RoiUIType.Default)
                    {
                        SetCurrentValue(DrawRoiUITypeProperty, RoiUIType.Default);
                    }
                }
                NotifyPropertyChanged("IsDrawRoi");
            }
        }

        private static bool IsSketchType(RoiUIType type)
        {
            return type == RoiUIType.Rect || type == RoiUIType.Circle || type == RoiUIType.Polygon || type == RoiUIType.DorderixXY;
        }

        /// <summary>A drawing type arms the view: the next press on the image starts its sketch. Default leaves drawing.</summary>
        private static void OnDrawRoiUITypeCahnged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixImageView view = (DorderixImageView)d;
            view.changingDrawType = true;
            try
            {
                view.CancelSketch();
                view.IsDrawRoi = (RoiUIType)e.NewValue != RoiUIType.Default;
            }
            finally
            {
                view.changingDrawType = false;
            }
        }

        private void CancelSketch()
        {
            if (!drawing)
            {
                return;
            }
            drawing = false;
            switch (drawingType)
            {
                case RoiUIType.Polygon:
                    DorderixPolygon.DoFinishSubstitute();
                    break;
                case RoiUIType.DorderixXY:
                    DorderixXY.DoFinishSubstitute();
                    break;
                default:
                    DorderixCoverSubstitute.DoFinishSubstitute();
                    break;
            }
        }

        /// <summary>A tool (the rubber, the crosshair) takes the image's mouse.</summary>
        public void PrepareRawRoi(RoiUIType type)
        {
            SetCurrentValue(DrawRoiUITypeProperty, type);
            IsDrawRoi = true;
        }

        public void UnPrepareRawRoi()
        {
            IsDrawRoi = false;
        }

        public RoiParameter DoGetExtendROIParam(RoiUIType type)
        {
            return OnGetExtendROIParam?.Invoke(this, type);
        }

        /// <summary>Sketches and ROI controls, on the ROI layer.</summary>
        public void AddROIChild(UIElement element)
        {
            mROIView.Children.Add(element);
        }

        public void RemoveROIChild(UIElement element)
        {
            mROIView.Children.Remove(element);
        }

        /// <summary>Tools, above the ROI layer.</summary>
        public void AddChild(UIElement element)
        {
            ExtenAbove.Children.Add(element);
        }

        public void RemoveChild(UIElement element)
        {
            ExtenAbove.Children.Remove(element);
        }
        #endregion

        #region ROI控件
        private static void ROIHitTestVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixImageView view = (DorderixImageView)d;
            view.mROIView.IsHitTestVisible = (bool)e.NewValue && !view.IsDrawRoi;
        }

        private static void OnRoiListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixImageView view = (DorderixImageView)d;
            if (view.observedRoiList != null)
            {
                view.observedRoiList.CollectionChanged -= view.RoiList_CollectionChanged;
            }
            view.RemoveAllRoiControls();
            view.observedRoiList = e.NewValue as ObservableCollection<object>;
            if (view.observedRoiList != null)
            {
                view.observedRoiList.CollectionChanged += view.RoiList_CollectionChanged;
                view.AddRoiControls(view.observedRoiList);
            }
        }

        private void RoiList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                RemoveAllRoiControls();
                AddRoiControls(observedRoiList);
                return;
            }
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    RemoveRoiControl(item as RoiParameter);
                }
            }
            if (e.NewItems != null)
            {
                AddRoiControls(e.NewItems);
            }
        }

        private void AddRoiControls(IList items)
        {
            foreach (object item in items)
            {
                RoiParameter roi = item as RoiParameter;
                if (roi != null && !roiControls.ContainsKey(roi))
                {
                    FrameworkElement control = CreateRoiControl(roi);
                    if (control != null)
                    {
                        roiControls.Add(roi, control);
                        mROIView.Children.Add(control);
                    }
                }
            }
        }

        /// <summary>
        /// The control of an ROI parameter type (rectangle, circle, polygon, polyline, four
        /// rectangles, coordinate frame; other parameters get none), its DataContext the
        /// parameter, each of its dependency properties bound two-way to the parameter's property
        /// of the same name or, for a T-prefixed one (TWidth), of the name without the T.
        /// </summary>
        private FrameworkElement CreateRoiControl(RoiParameter roi)
        {
            Type type = roi.GetType();
            FrameworkElement control;
            if (type == typeof(DorderixCoverRoiParameter)) control = new DorderixCover();
            else if (type == typeof(DorderixCoverCircleRoiParameter)) control = new DorderixCoverCircle();
            else if (type == typeof(DorderixPolygonRoiParameter)) control = new DorderixPolygon();
            else if (type == typeof(DorderixPolylineRoiParameter)) control = new DorderixPath();
            else if (type == typeof(DorderixQuadraCoverRoiParameter)) control = new DorderixQuadraCover();
            else if (type == typeof(DorderixXYParameter)) control = new DorderixXY();
            else return null;

            DorderixROIBase roiBase = control as DorderixROIBase;
            if (roiBase != null)
            {
                roiBase.owner = this;
                roiBase.ownerCanvas = mROIView;
                roiBase.SetROITypeUI(ROITypeUI);
            }
            DorderixQuadraCover quadra = control as DorderixQuadraCover;
            if (quadra != null)
            {
                quadra.owner = this;
                quadra.SetROITypeUI(ROITypeUI);
                quadra.Init();
                quadra.OnTheSizeChange += OnRoiDataChanged;
            }
            // Handles are sized for the current scale before the bindings draw the shape.
            if (control is DorderixPolygon polygon)
            {
                polygon.Init();
                polygon.OnScaleChange(sfr, viewScal);
                polygon.OnTheSizeChange += OnRoiDataChanged;
            }
            else if (control is DorderixXY xy)
            {
                xy.Init();
                xy.OnScaleChange(sfr, viewScal);
                xy.OnTheSizeChange += OnRoiDataChanged;
            }
            else if (control is DorderixCover cover)
            {
                cover.Init();
                cover.OnTheSizeChange += OnRoiDataChanged;
            }
            else if (control is DorderixCoverCircle circle)
            {
                circle.Init();
                circle.OnTheSizeChange += OnRoiDataChanged;
            }
            else if (control is DorderixPath path)
            {
                path.Init();
                path.OnTheSizeChange += OnRoiDataChanged;
            }
            control.DataContext = roi;
            PropertyInfo[] sourceProperties = type.GetProperties();
            for (Type controlType = control.GetType(); controlType != null && controlType.Assembly == typeof(DorderixImageView).Assembly; controlType = controlType.BaseType)
            {
                foreach (FieldInfo field in controlType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    DependencyProperty property = field.GetValue(null) as DependencyProperty;
                    if (property == null)
                    {
                        continue;
                    }
                    PropertyInfo source = sourceProperties.FirstOrDefault(p => p.Name == property.Name)
                        ?? (property.Name.StartsWith("T") ? sourceProperties.FirstOrDefault(p => p.Name == property.Name.Substring(1)) : null);
                    if (source != null && source.CanRead && source.GetIndexParameters().Length == 0)
                    {
                        control.SetBinding(property, new Binding(source.Name) { Mode = source.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay });
                    }
                }
            }
            return control;
        }

        private void RemoveRoiControl(RoiParameter roi)
        {
            FrameworkElement control;
            if (roi == null || !roiControls.TryGetValue(roi, out control))
            {
                return;
            }
            roiControls.Remove(roi);
            (control as IDisposable)?.Dispose();
            // Whatever of the control still follows the scale (a frame's handles) lets go too.
            if (OnScaleChange != null)
            {
                foreach (Delegate handler in OnScaleChange.GetInvocationList())
                {
                    DependencyObject target = handler.Target as DependencyObject;
                    if (target != null && (target == control || (target is Visual && control.IsAncestorOf(target))))
                    {
                        OnScaleChange -= (ScaleChanged)handler;
                    }
                }
            }
            mROIView.Children.Remove(control);
        }

        private void RemoveAllRoiControls()
        {
            foreach (RoiParameter roi in roiControls.Keys.ToList())
            {
                RemoveRoiControl(roi);
            }
        }

        /// <summary>An ROI control finished an edit: the parameter's and the view's commands learn of it.</summary>
        private void OnRoiDataChanged(object param)
        {
            ICommand command = (param as IROI)?.DataChangedCommand;
            if (command != null && command.CanExecute(param))
            {
                command.Execute(param);
            }
            if (ROIChangedCommand != null && ROIChangedCommand.CanExecute(param))
            {
                ROIChangedCommand.Execute(param);
            }
        }

        public void DoRoiClick(object sender, MouseEventArgs e)
        {
            OnRoi_Click?.Invoke(sender, e);
        }

        public void ChangeSelectedBaseROI(object roi)
        {
            OnSelectedBaseROIChange?.Invoke(this, roi);
        }
        #endregion

        #region 复制粘贴
        /// <summary>What Ctrl+C copied, with the image point it was copied at.</summary>
        public Dictionary<RoiParameter, Point> Past_List { get; } = new Dictionary<RoiParameter, Point>();

        public bool Past_Enable
        {
            get { return PastCopyEnable && Past_List.Count > 0; }
        }

        private Point? MousePointOnImage()
        {
            Point point = Mouse.GetPosition(sImage);
            if (point.X < 0 || point.Y < 0 || point.X > sImage.ActualWidth || point.Y > sImage.ActualHeight)
            {
                return null;
            }
            return new Point(point.X / Radio, point.Y / Radio);
        }

        /// <summary>Pastes the copied ROIs centred on an image point (else where they were copied) and selects them.</summary>
        private void Paste(Point? centre)
        {
            if (!Past_Enable)
            {
                return;
            }
            SelectionService.ClearSelection();
            foreach (KeyValuePair<RoiParameter, Point> copied in Past_List)
            {
                RoiParameter roi = PasteRoi(copied.Key, centre ?? copied.Value);
                if (roi != null)
                {
                    SelectionService.AddToSelection(roi);
                }
            }
        }

        /// <summary>A copy of the ROI moved to the centre and added to RoiList; null for a type that cannot be pasted.</summary>
        private RoiParameter PasteRoi(RoiParameter source, Point centre)
        {
            RoiParameter roi = source.Clone<RoiParameter>();
            roi.Tag = source.Tag;
            roi.IsSelected = false;
            DorderixPolygonRoiParameter polygon = roi as DorderixPolygonRoiParameter;
            if (polygon != null)
            {
                // A copy not read from XML shares the point lists of its source: give it its own.
                polygon.PolygonPoints = new ObservableCollection<PolygonPoint>(polygon.PolygonPoints.Select(p => new PolygonPoint { x = p.x, y = p.y }));
                ((IPolygonROI)polygon).PolygonPoints = new ObservableCollection<Point>(polygon.PolygonPoints.Select(p => new Point(p.x, p.y)));
            }
            try
            {
                roi.PastROI(centre);
            }
            catch (NotImplementedException)
            {
                return null;
            }
            RoiList.Add(roi);
            return roi;
        }

        /// <summary>An ROI control dragged with Ctrl (DragCopyEanble) is pasted where it is dropped.</summary>
        private void VGrid_Drop(object sender, DragEventArgs e)
        {
            RoiParameter source = e.Data.GetData(typeof(RoiParameter)) as RoiParameter;
            if (source == null || !DragCopyEanble)
            {
                return;
            }
            Point point = e.GetPosition(sImage);
            PasteRoi(source, new Point(point.X / Radio, point.Y / Radio));
            e.Handled = true;
        }
        #endregion

        #region 形状、边缘点、辅助十字
        private static void IsShowAssistCrossChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DorderixImageView)d).DrawAssistCross();
        }

        /// <summary>Two lines through the image centre, across the whole image.</summary>
        private void DrawAssistCross()
        {
            if (assistCross != null)
            {
                above.Children.Remove(assistCross);
                assistCross = null;
            }
            double width = sImage.Width, height = sImage.Height;
            if (!IsShowAssistCross || !(width > 0 && height > 0))
            {
                return;
            }
            GeometryGroup lines = new GeometryGroup();
            lines.Children.Add(new LineGeometry(new Point(0, height / 2), new Point(width, height / 2)));
            lines.Children.Add(new LineGeometry(new Point(width / 2, 0), new Point(width / 2, height)));
            double scale = sfr.ScaleX * viewScal;
            assistCross = new Path { Data = lines, Stroke = Brushes.Red, StrokeThickness = scale > 0 ? 1 / scale : 1, IsHitTestVisible = false };
            above.Children.Add(assistCross);
        }

        private static void OnShapeListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DorderixImageView)d).DrawShapes();
        }

        /// <summary>The visible rectangle shapes of ShapeList, turned about their centres, in the OK colour.</summary>
        private void DrawShapes()
        {
            foreach (Shape shape in shapeElements)
            {
                above.Children.Remove(shape);
            }
            shapeElements.Clear();
            if (ShapeList == null)
            {
                return;
            }
            double radio = Radio, scale = sfr.ScaleX * viewScal;
            Brush brush = new SolidColorBrush(Color.FromRgb((byte)(DefaultOkColor >> 16), (byte)(DefaultOkColor >> 8), (byte)DefaultOkColor));
            foreach (DorderixRectangleShapeParameter rect in ShapeList.OfType<DorderixRectangleShapeParameter>().Where(p => p.TIsVisible))
            {
                double width = rect.Width * radio, height = rect.Height * radio;
                Rectangle shape = new Rectangle
                {
                    Width = Math.Max(0, width),
                    Height = Math.Max(0, height),
                    Stroke = brush,
                    StrokeThickness = scale > 0 ? 1 / scale : 1,
                    IsHitTestVisible = false,
                    RenderTransform = new RotateTransform(rect.Angle, width / 2, height / 2),
                };
                Canvas.SetLeft(shape, (rect.CenterPoint.X + 0.5) * radio - width / 2);
                Canvas.SetTop(shape, (rect.CenterPoint.Y + 0.5) * radio - height / 2);
                shapeElements.Add(shape);
                above.Children.Add(shape);
            }
        }

        private static void OnPointsDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DorderixImageView)d).DrawPointsData();
        }

        /// <summary>The edge points as single pixels in the OK colour, in a layer over the image.</summary>
        private void DrawPointsData()
        {
            double width = sImage.Width, height = sImage.Height;
            if (PointsData == null || PointsData.Count == 0 || !(width >= 1 && height >= 1))
            {
                pointsImage.Source = null;
                return;
            }
            int pixelWidth = (int)Math.Ceiling(width), pixelHeight = (int)Math.Ceiling(height);
            int[] pixels = new int[pixelWidth * pixelHeight];
            // Bgra32 read as an int is 0xAARRGGBB, the packing of DefaultOkColor.
            int colour = unchecked((int)0xFF000000) | DefaultOkColor;
            double radio = Radio;
            foreach (MVBPATMATCH_EDGEPOINT_OUT point in PointsData)
            {
                int x = (int)((point.x + 0.5) * radio), y = (int)((point.y + 0.5) * radio);
                if (x >= 0 && y >= 0 && x < pixelWidth && y < pixelHeight)
                {
                    pixels[y * pixelWidth + x] = colour;
                }
            }
            WriteableBitmap bitmap = new WriteableBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Bgra32, null);
            bitmap.WritePixels(new Int32Rect(0, 0, pixelWidth, pixelHeight), pixels, pixelWidth * 4, 0);
            pointsImage.Source = bitmap;
            pointsImage.Width = width;
            pointsImage.Height = height;
        }
        #endregion
    }
}
