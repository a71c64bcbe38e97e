/*
 * A WPF control that lays out up to nine ImageControl2 panels in a grid, using a chosen split of
 * rows and columns. It binds each panel to one DataMultiImageItem of a collection and lets one
 * panel be shown alone or full screen. The constructor builds the panels into DictPanel and
 * records the grid. Changing NumberOfScreens rebuilds the grid and then either creates default
 * items (InitMultiImage) or deserializes them from the Base64 text in MultiImageData
 * (InitMultiImageFromData). In design mode, any change to the collection is serialized back into
 * MultiImageData and into the XAML element's attribute. The combo list always starts with the
 * all-screens entry: picking a named screen moves its panel into showSingelPage, and picking all
 * screens moves it back to the position stored in that element's Tag.
 */
using Apps.Localization;
using Apps.Log;
using Apps.PcUI;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Helper;
using FrontendUI.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using VM.Utility;
using static FrontendUI.WPF.Controls.MultiImageControl;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// 不同的图像显示
    /// </summary>
    public partial class MultiImageControl : BaseControl
    {
        /// <summary>
        /// Number of panels InitGrid builds. It is static, so every instance shares it and each
        /// InitGrid call overwrites it; the constructor passes 9. Dispose loops over this many
        /// keys.
        /// </summary>
        private static int MaxNums = 9;
        //Cross线条颜色
        private static Brush _crossBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFF3C00"));
        //保存每一路图像的控件
        public Dictionary<int, ImageControl2> DictPanel = null;
        /// <summary>
        /// Assigned to ValueType in the constructor.
        /// </summary>
        public const string CValueType = "image";//类型
        //记录最原始的Grid
        private Grid OriginalGrid;
        #region Bingding SourcePropety

        /// <summary>
        /// Every panel binds its own CrossBrush to this property in InitMultiImageSources, so one
        /// value colours the crosses of all panels.
        /// </summary>
        public static readonly DependencyProperty CrossBrushProperty = DependencyProperty.Register(
            "CrossBrush", typeof(Brush), typeof(MultiImageControl), new PropertyMetadata(_crossBrush));
        /// <summary>
        /// A change passes the new value's string form to MultiImageData through
        /// OnMultiImageDataSourceChanged.
        /// </summary>
        public static readonly DependencyProperty MultiImageDataSourceProperty = DependencyProperty.Register(
            "MultiImageDataSource", typeof(object), typeof(MultiImageControl), new PropertyMetadata(null, OnMultiImageDataSourceChanged));
        /// <summary>
        /// A change is mapped to a layout by SplitStringToEnumConvert and applied through the
        /// NumberOfScreens setter.
        /// </summary>
        public static readonly DependencyProperty NumberOfScreensSourceProperty = DependencyProperty.Register(
            "NumberOfScreensSource", typeof(object), typeof(MultiImageControl), new PropertyMetadata(null, OnNumberOfScreensSourceChanged));
        #endregion
        /// <summary>
        /// The numeric values are not panel counts; SetCurrentModel maps each one to rows and
        /// columns. For example, Split2x3H = 9 maps to 2 rows by 3 columns, which is six panels.
        /// </summary>
        public enum ImageViewBoxSplit
        {
            /// <summary>
            /// 1屏
            /// </summary>
            Split1H = 1,
            /// <summary>
            /// 1行2列
            /// </summary>
            Split1x2H = 2,
            /// <summary>
            /// 1行3列
            /// </summary>
            Split1x3H = 3,
            /// <summary>
            /// 1行4列
            /// </summary>
            Split1x4H = 4,
            /// <summary>
            /// 1行5列
            /// </summary>
            Split1x5H = 5,
            /// <summary>
            /// 1行6列
            /// </summary>
            Split1x6H = 6,
            /// <summary>
            /// 2行1列
            /// </summary>
            Split2x1V =7,

            /// <summary>
            /// 2行2列
            /// </summary>
            Split2x2H=8,

            /// <summary>
            /// 2行3列
            /// </summary>
            Split2x3H=9,
            /// <summary>
            /// 3行1列
            /// </summary>
            Split3x1V=10,
            /// <summary>
            /// 3行2列
            /// </summary>
            Split3x2V=11,
            /// <summary>
            /// 3行3列
            /// </summary>
            Split3x3=12,
            /// <summary>
            /// 4行1列
            /// </summary>
            Split4x1V =13,
            /// <summary>
            /// 5行1列
            /// </summary>
            Split5x1V = 14,
            /// <summary>
            /// 6行1列
            /// </summary>
            Split6x1V = 15,
        }

        /// <summary>
        /// Backing field for NumberOfScreens. OnNumberOfScreensSourceChanged writes it directly
        /// when the source is null, which skips the relayout done in the setter.
        /// </summary>
        public ImageViewBoxSplit _numberOfScreens = ImageViewBoxSplit.Split1H;
        /// <summary>
        /// Starts as an empty collection, so the property is non-null until OnLoaded,
        /// deserialization or Dispose replaces it.
        /// </summary>
        private ExpandableCollection<DataMultiImageItem> _multiImageSources = new ExpandableCollection<DataMultiImageItem>();
        /// <summary>
        /// Handed out by BindingPathMultiImageSources after its MultiImageSources is refreshed from
        /// the current collection.
        /// </summary>
        private MultiImageSourcesEditorType _BindingPathMultiImageSources = new MultiImageSourcesEditorType();


        /// <summary>
        /// 默认的选择框List
        /// </summary>
        private List<ImageInfo> _imageNameList = new List<ImageInfo>
        {
            new ImageInfo(){ImageName = AppLocalizationService.GetLang("Lang_AllScreens")},
            new ImageInfo(){ImageName = AppLocalizationService.GetLang("Lang_Screen")+1.ToString() }
        };
        /// <summary>
        /// Stays -1 until CurSelectedIndex is first set.
        /// </summary>
        private int _curSelectedIndex = -1;

        /// <summary>
        /// Base64 text of the serialized item collection. Null or empty makes OnLoaded and
        /// NumberOfScreens build default items instead.
        /// </summary>
        private string _MultiImageData;
        /// <summary>
        /// Null until the ImageNameList setter selects the first entry.
        /// </summary>
        private ImageInfo _curSelectedImageName = null;

        public MultiImageControl()
        {
            // Creates the named elements used below, such as multiImageGrid, showSingelPage and
            // multiImageNameCmb. InitGrid must run before SetCurrentModel, because SetCurrentModel
            // does nothing while OriginalGrid is null.
            InitializeComponent();
            ValueType = CValueType;
            //默认生成9屏的Grid
            InitGrid(multiImageGrid,MaxNums);
            //默认1个模型
            SetCurrentModel(this._numberOfScreens);

        }
        /// <summary>
        /// Disposes each panel in DictPanel, then detaches this control's handlers from the item
        /// collection before disposing and dropping it.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (DictPanel != null  && DictPanel.Count>0)
            {
                // Uses the indexer, so every key below MaxNums must exist; InitGrid creates
                // exactly those keys.
                for (int i=0;i<MaxNums;i++)
                {
                    ImageControl2 cc = DictPanel[i];
                    if (cc != null)
                    {
                        cc.Dispose(true);
                    }
                }
            }
            if (this.MultiImageSources != null)
            {
                // Setting the property to null afterwards leaves ImageNameList as it was, because
                // the setter only rebuilds the list for a non-null value.
                this.MultiImageSources.PropertyChanged -= MultiImageSources_PropertyChanged;
                this.MultiImageSources.CollectionChanged -= MultiImageSources_CollectionChanged;
                this.MultiImageSources.Dispose();
                this.MultiImageSources = null;
            }

        }

        /// <summary>
        /// Only when there is no serialized data does this build one default item per panel now in
        /// the grid and attach the change handlers. When data exists, nothing is built here.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            if (string.IsNullOrEmpty(this.MultiImageData))
            {
                try
                {
                    InitMultiImage();
                }
                catch (Exception ex)
                {
                    // Falls back to an empty collection if building the defaults throws, so the
                    // handler wiring below has an object to attach to.
                    this.MultiImageSources = new ExpandableCollection<DataMultiImageItem>();
                    LogHelper.frontedLog.Error(ex);
                }
                if (this.MultiImageSources == null)
                {
                    this.MultiImageSources = new ExpandableCollection<DataMultiImageItem>();
                }
                //数据改变事件
                MultiImageSources.PropertyChanged -= MultiImageSources_PropertyChanged;
                // Removing each handler before adding it keeps a single subscription even if
                // OnLoaded runs more than once.
                MultiImageSources.PropertyChanged += MultiImageSources_PropertyChanged;
                MultiImageSources.CollectionChanged -= MultiImageSources_CollectionChanged;
                MultiImageSources.CollectionChanged += MultiImageSources_CollectionChanged;
            }

            // Index 0 is the all-screens entry in every list this control builds.
            multiImageNameCmb.SelectedIndex = 0;
        }
        /// <summary>
        /// Unless IsNeedLoadOrUnLoad is false, resets the selection to the all-screens name and
        /// puts any panel shown alone back into the grid. The field is written directly, so neither
        /// ScreenSwitching nor change notification runs.
        /// </summary>
        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
            if (!IsNeedLoadOrUnLoad)
            {
                return;
            }
            _curSelectedImageName = new ImageInfo() { ImageName = AppLocalizationService.GetLang("Lang_AllScreens") };
            RecoverShowSingelPage();
        }
        /// <summary>
        /// Works in design mode only. It serializes the whole collection to XML, Base64-encodes it,
        /// and stores the text both in MultiImageData and in the MultiImageData attribute of the
        /// XAML element. In design mode the MultiImageData setter does not deserialize, so this
        /// write does not rebuild the items.
        /// </summary>
        private void MultiImageSources_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!IsDesignMode)
            {
                return;
            }
            MultiImageData = Base64Helper.String2Base64(SerializationHelper.ToXml<ExpandableCollection<DataMultiImageItem>>(MultiImageSources, true));
            if (XamlObject != null)
            {
                XamlObject.XmlElement.SetAttribute("MultiImageData", string.Empty, MultiImageData);
            }
        }

        /// <summary>
        /// Same persistence as MultiImageSources_CollectionChanged, run when a collection property
        /// changes instead of its membership.
        /// </summary>
        private void MultiImageSources_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!IsDesignMode)
            {
                return;
            }

            MultiImageData = Base64Helper.String2Base64(SerializationHelper.ToXml<ExpandableCollection<DataMultiImageItem>>(MultiImageSources, true));
            if (XamlObject != null)
            {
                XamlObject.XmlElement.SetAttribute("MultiImageData", string.Empty, MultiImageData);
            }
        }
        private void ElementDisplayChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// A double-click in the grid opens the control's ImageView in a borderless, topmost window
        /// the size of the primary screen. ShowDialog blocks until that window closes; the view then
        /// goes back into its control.
        /// </summary>
        private void DorderixImageView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender != null && sender is ImageControl2)
            {
                ImageControl2 dorderixImgView = sender as ImageControl2;
                if (dorderixImgView == null || dorderixImgView.Tag == null)
                {
                    return;
                }
                // Tag holds the panel's key from InitGrid. The parsed value is used only when the
                // panel is already hosted by a window.
                bool bParse = int.TryParse(dorderixImgView.Tag?.ToString(), out int result);

                // In this case the panel itself is the window's content. It goes back into the
                // grid at the position in its Tag, provided that position is not past the last
                // child.
                if (dorderixImgView.Parent is Window)
                {
                    if (bParse && result <= multiImageGrid.Children.Count)
                    {
                        Window window = (dorderixImgView.Parent as Window);
                        window.Content = null;
                        multiImageGrid.Children.Insert(result, dorderixImgView);
                        window.MouseDoubleClick -= FullScreenWindow_MouseDoubleClick;
                        window.Close();
                        return;
                    }
                }
                else
                {
                    // The view has to leave its current parent first, because a WPF element can
                    // have only one logical parent and cannot become window content while it still
                    // has one.
                    dorderixImgView.imageControlGrid.Children.Remove(dorderixImgView.ImageView);
                    Window win = new Window
                    {
                        Tag = dorderixImgView.Tag,
                        Content = dorderixImgView.ImageView,
                        WindowState = WindowState.Normal,
                        WindowStyle = WindowStyle.None,
                        ResizeMode = ResizeMode.NoResize,
                        Topmost = true,
                        Left = 0,
                        Top = 0,
                        Width = System.Windows.SystemParameters.PrimaryScreenWidth,
                        Height = System.Windows.SystemParameters.PrimaryScreenHeight,
                    };
                    win.MouseDoubleClick += FullScreenWindow_MouseDoubleClick;
                    win.ShowDialog();
                    // Clears the window's content so the view has no parent again, then puts it
                    // back as the first child of its own panel grid.
                    win.Content = null;
                    dorderixImgView.imageControlGrid.Children.Insert(0, dorderixImgView.ImageView);
                }
            }
        }

        /// <summary>
        /// Closes the full-screen window on double-click when the window's Tag parses to an index
        /// no greater than the grid's child count. Closing lets ShowDialog return in
        /// DorderixImageView_MouseDoubleClick, which then puts the view back.
        /// </summary>
        private void FullScreenWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            bool bParse = int.TryParse((sender as Window).Tag?.ToString(), out int result);
            if (bParse && result <= multiImageGrid.Children.Count)
            {
                var element = (sender as Window).Content;
                (sender as Window).MouseDoubleClick -= FullScreenWindow_MouseDoubleClick;
                (sender as Window).Close();
            }
        }


        protected override void PreInit()
        {
            base.PreInit();
            // Replaces _propertyFilters with the names listed here, which include this control's
            // CrossBrush, NumberOfScreens and BindingPathMultiImageSources.
            _propertyFilters = new string[] { "Margin", "Size", "Background", "BorderBrush", "FitSize", "CrossBrush", "NumberOfScreens", "BindingPathMultiImageSources" };
        }
        /// <summary>
        /// Copies each item's source, shape path and three overlay settings to the panel at the
        /// same position: item i goes to DictPanel[i]. With 4 items and 9 panels, panels 0 to 3 are
        /// set and panels 4 to 8 keep their values; items beyond the panel count are ignored.
        /// </summary>
        private void InitImageControl()
        {
            int i = 0;
            foreach (var item in MultiImageSources)
            {
                if (DictPanel == null || DictPanel.Count <= i)
                {
                    return;
                }
                ImageControl2 imageControl = DictPanel[i];
                imageControl.BindingPath = item.ImageSourceInfo;
                imageControl.ImageSourceInfo = item.ImageSourceInfo;
                imageControl.ShapeObjectPath = item.ShapeObjectPath;
                imageControl.LayerOverlayInfo1 = item.LayerOverlayInfo1;
                imageControl.LayerOverlayInfo2 = item.LayerOverlayInfo2;
                imageControl.LayerOverlayInfo3 = item.LayerOverlayInfo3;
                ++i;
            }
        }

        /// <summary>
        /// Decodes MultiImageData from Base64, drops the first character of the decoded text,
        /// parses the rest as XML and deserializes it into a new collection. It then wires up
        /// items, panels and handlers. Any failure is logged, and the previous collection remains
        /// unless the assignment had already happened.
        /// </summary>
        private void InitMultiImageFromData()
        {
            try
            {

                //反序列化
                MultiImageSources =
                    SerializationHelper.DeSerialization<ExpandableCollection<DataMultiImageItem>>(System.Xml.Linq.XElement.Parse(Base64Helper.Base64StringToString(MultiImageData).Substring(1)));
                // Binds by grid child position, so the collection needs at least as many items as
                // the grid has panels; otherwise the indexer throws and the exception is logged.
                InitMultiImageSources(MultiImageSources);
                InitImageControl();
                //数据改变事件
                MultiImageSources.PropertyChanged -= MultiImageSources_PropertyChanged;
                MultiImageSources.PropertyChanged += MultiImageSources_PropertyChanged;
                MultiImageSources.CollectionChanged -= MultiImageSources_CollectionChanged;
                MultiImageSources.CollectionChanged += MultiImageSources_CollectionChanged;
            }
            catch (Exception ex)
            {

                LogHelper.frontedLog.Error(ex);
            }

        }
        /// <summary>
        /// Replaces DictPanel with nums new panels keyed 0 to nums-1, each with Tag and _imageIndex
        /// set to its key. The panels are not added to the grid here; SetModelByColumnAndRow does
        /// that.
        /// </summary>
        public void InitGrid(Grid grid,int nums)
        {
            this.OriginalGrid = grid;//记录原始Grid
            MaxNums = nums;
            DictPanel = new Dictionary<int, ImageControl2>();
            for (int i = 0; i < MaxNums; i++)
            {
                ImageControl2 tempImgControl = new ImageControl2();
                tempImgControl.Tag = i;
                tempImgControl._imageIndex = i;
        
                DictPanel.Add(i, tempImgControl);
            }
        }

        /// <summary>
        /// Turns a layout into a row and column count for SetModelByColumnAndRow; for example,
        /// Split3x2V gives 3 rows and 2 columns, six panels. A value outside the enum hits the
        /// default case and leaves the grid unchanged.
        /// </summary>
        public void SetCurrentModel(ImageViewBoxSplit imageViewBoxSplit)
        {
            switch (imageViewBoxSplit)
            {
                case ImageViewBoxSplit.Split1H:
                    SetModelByColumnAndRow(1, 1);

                    break;
                case ImageViewBoxSplit.Split1x2H:
                    SetModelByColumnAndRow(1, 2);
                    break;
                case ImageViewBoxSplit.Split2x1V:
                    SetModelByColumnAndRow(2, 1);
                    break;
                case ImageViewBoxSplit.Split2x2H:
                    SetModelByColumnAndRow(2, 2);
                    break;
                case ImageViewBoxSplit.Split2x3H:
                    SetModelByColumnAndRow(2, 3);
                    break;
                case ImageViewBoxSplit.Split3x2V:
                    SetModelByColumnAndRow(3, 2);
                    break;
                case ImageViewBoxSplit.Split1x3H:
                    SetModelByColumnAndRow(1, 3);
                    break;
                case ImageViewBoxSplit.Split1x4H:
                    SetModelByColumnAndRow(1, 4);
                    break;
                case ImageViewBoxSplit.Split1x5H:
                    SetModelByColumnAndRow(1, 5);
                    break;
                case ImageViewBoxSplit.Split1x6H:
                    SetModelByColumnAndRow(1, 6);
                    break;
                case ImageViewBoxSplit.Split3x1V:
                    SetModelByColumnAndRow(3, 1);
                    break;
                case ImageViewBoxSplit.Split4x1V:
                    SetModelByColumnAndRow(4, 1);
                    break;
                case ImageViewBoxSplit.Split5x1V:
                    SetModelByColumnAndRow(5, 1);
                    break;
                case ImageViewBoxSplit.Split6x1V:
                    SetModelByColumnAndRow(6, 1);
                    break;
                case ImageViewBoxSplit.Split3x3:
                    SetModelByColumnAndRow(3, 3);
                    break;
                default:
                    break;
            }
            
        }
        /// <summary>
        /// Accepts either the short "RxC" form or the enum name. The layouts 1x3 to 1x6 and 3x1 to
        /// 6x1 match by name only, for example "2x3" gives Split2x3H but "1x4" falls through. Any
        /// text not matched returns Split1H.
        /// </summary>
        private static ImageViewBoxSplit SplitStringToEnumConvert(string input)
        {
            ImageViewBoxSplit imageViewBoxSplit = ImageViewBoxSplit.Split1H;
            switch (input)
            {
                case "1":
                case "Split1H":
                    imageViewBoxSplit = ImageViewBoxSplit.Split1H;
                    break;
                case "1x2":
                case "Split1x2H":
                    imageViewBoxSplit = ImageViewBoxSplit.Split1x2H;
                    break;
                case "2x1":
                case "Split2x1V":
                    imageViewBoxSplit = ImageViewBoxSplit.Split2x1V;
                    break;
                case "2x2":
                case "Split2x2H":
                    imageViewBoxSplit = ImageViewBoxSplit.Split2x2H;
                    break;
                case "2x3":
                case "Split2x3H":
                    imageViewBoxSplit = ImageViewBoxSplit.Split2x3H;
                    break;
                case "3x2":
                case "Split3x2V":
                    imageViewBoxSplit = ImageViewBoxSplit.Split3x2V;
                    break;
                case "Split1x3H":
                    imageViewBoxSplit = ImageViewBoxSplit.Split1x3H;
                    break;
                case "Split1x4H":
                    imageViewBoxSplit = ImageViewBoxSplit.Split1x4H;
                    break;
                case "Split1x5H":
                    imageViewBoxSplit = ImageViewBoxSplit.Split1x5H;
                    break;
                case "Split1x6H":
                    imageViewBoxSplit = ImageViewBoxSplit.Split1x6H;
                    break;
                case "Split3x1V":
                    imageViewBoxSplit = ImageViewBoxSplit.Split3x1V;
                    break;
                case "Split4x1V":
                    imageViewBoxSplit = ImageViewBoxSplit.Split4x1V;
                    break;
                case "Split5x1V":
                    imageViewBoxSplit = ImageViewBoxSplit.Split5x1V;
                    break;
                case "Split6x1V":
                    imageViewBoxSplit = ImageViewBoxSplit.Split6x1V;
                    break;
                case "3x3":
                case "Split3x3":
                    imageViewBoxSplit = ImageViewBoxSplit.Split3x3;
                    break;
            }
            return imageViewBoxSplit;
        }

        /// <summary>
        /// Clears the grid, adds row by column equal-size cells, and fills them row by row from
        /// DictPanel keys 0 upward. With row=2 and column=3, keys 0 to 2 fill row 0 and keys 3 to 5
        /// fill row 1. If DictPanel holds fewer than row*column panels, the grid is left with empty
        /// cells and no children.
        /// </summary>
        public void SetModelByColumnAndRow(int row, int column)
        {
            if (OriginalGrid == null)
            {
                return;
            }

            // Without this, a panel still hosted in showSingelPage would be added to the grid
            // below while it keeps that parent, which WPF rejects. It also collapses the
            // single-panel view.
            RecoverShowSingelPage();
            this.Clear();
            CreateColumnAndRow(OriginalGrid, row, column);

            //根据这个模型调整相应的位置
            if (DictPanel == null || DictPanel.Count < row * column)
            {
                return;
            }
            int nums = 0;
            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < column; j++)
                {
                    ImageControl2 tempImageView = DictPanel[nums];
                    Grid.SetColumn(tempImageView, j);
                    Grid.SetRow(tempImageView, i);
                    OriginalGrid.Children.Add(tempImageView);
                    ++nums;

                }
            }
        }
        /// <summary>
        /// 设置相应的列
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        private static void CreateColumnAndRow(Grid grid, int row, int column)
        {
            // Definitions are only appended, so callers must clear old ones first, as
            // SetModelByColumnAndRow does through Clear.
            if (grid == null)
            {
                return;
            }

            for (int i = 0; i < row; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }

            for (int i = 0; i < column; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
        }
        /// <summary>
        /// Builds one item per panel now in the grid, named with the Lang_Screen text plus its
        /// 1-based position. It then rebuilds the combo list, copies item settings to the panels
        /// and binds the panels to the items. For a 2x2 layout this gives four items and a
        /// five-entry list headed by all screens. Exceptions are logged rather than thrown.
        /// </summary>
        private void InitMultiImage()
        {
            try
            {
                if (OriginalGrid == null)
                {
                    return;
                }
                if (MultiImageSources == null)
                {
                    MultiImageSources = new ExpandableCollection<DataMultiImageItem>();
                }
                else if (MultiImageSources.Count > 0)
                {
                    // Keeps the same collection instance, so handlers already attached to it stay
                    // attached.
                    MultiImageSources.Clear();
                }
                for (int j = 0; j < OriginalGrid.Children.Count; j++)
                {
                    string imageName = AppLocalizationService.GetLang("Lang_Screen") + (j + 1).ToString();
                    MultiImageSources.Add(new DataMultiImageItem { ImageName = imageName });
                }
                var imageNames = new List<ImageInfo>(){
                    new ImageInfo { ImageName = AppLocalizationService.GetLang("Lang_AllScreens") }
                };
                imageNames.AddRange(from s in MultiImageSources
                                    select new ImageInfo { ImageName = s.ImageName });
                // Setting the list selects its first entry, the all-screens item, which runs
                // ScreenSwitching.
                ImageNameList = imageNames;
                InitImageControl();
                InitMultiImageSources(MultiImageSources);
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }
        /// <summary>
        /// The parameter shadows the property of the same name. Each item gets the collection and
        /// DictPanel as its Parent and DictPanel. Each grid child i then gets its DataContext set
        /// to item i, so there must be at least as many items as children.
        /// </summary>
        private void InitMultiImageSources(ExpandableCollection<DataMultiImageItem> MultiImageSources)
        {


            foreach (DataMultiImageItem item in MultiImageSources)
            {
                item.Parent = MultiImageSources;
                item.DictPanel = DictPanel;
            }

            //绑定
            for (int i = 0; i < OriginalGrid.Children.Count; i++)
            {
                Binding bindingShowCross = new Binding
                {
                    Path = new PropertyPath("ShowCross"),
                    Mode = BindingMode.OneWay,
                };
                Binding bindingCrossThickness = new Binding
                {
                    Path = new PropertyPath("CrossThickness"),
                    Mode = BindingMode.OneWay,
                };
                Binding bindingHorizontalOffset = new Binding
                {
                    Path = new PropertyPath("HorizontalOffset"),
                    Mode = BindingMode.OneWay,
                };
                Binding bindingVerticalOffset = new Binding
                {
                    Path = new PropertyPath("VerticalOffset"),
                    Mode = BindingMode.OneWay,
                };
                Binding bindingImageControlName = new Binding
                {
                    Path = new PropertyPath("ImageName"),
                    Mode = BindingMode.OneWay,
                };
                ImageControl2 tempImgView = OriginalGrid.Children[i] as ImageControl2;
                tempImgView.SetBinding(ImageControl2.ShowCrossProperty, bindingShowCross);
                tempImgView.SetBinding(ImageControl2.CrossThicknessProperty, bindingCrossThickness);
                tempImgView.SetBinding(ImageControl2.HorizontalOffsetProperty, bindingHorizontalOffset);
                tempImgView.SetBinding(ImageControl2.VerticalOffsetProperty, bindingVerticalOffset);
                tempImgView.SetBinding(ImageControl2.ImageControlNameProperty, bindingImageControlName);
                // The five bindings above have no Source, so they resolve against this item. The
                // CrossBrush binding below names this control as its Source and ignores the
                // DataContext.
                tempImgView.DataContext = MultiImageSources[i];
                Binding bindingCrossBrush = new Binding
                {
                    Path = new PropertyPath("CrossBrush"),
                    Source = this
                };
                tempImgView.SetBinding(ImageControl2.CrossBrushProperty, bindingCrossBrush);
            }
        }
        /// <summary>
        /// Removes the row and column definitions and the children from the grid; the panels
        /// themselves stay in DictPanel.
        /// </summary>
        private void Clear()
        {
            if (OriginalGrid == null)
            {
                return;
            }
            OriginalGrid.RowDefinitions.Clear();
            OriginalGrid.ColumnDefinitions.Clear();
            OriginalGrid.Children.Clear();
        }

        /// <summary>
        /// If a panel is shown alone, puts it back into the grid at the index stored in
        /// showSingelPage's Tag, which is the panel's _imageIndex. For example, with key 2 shown
        /// alone, the grid holds keys 0, 1 and 3, and inserting at 2 restores the order.
        /// </summary>
        private void RecoverShowSingelPage()
        {
            if (this.showSingelPage.Visibility == System.Windows.Visibility.Visible
                 && this.showSingelPage.Content != null
                 && int.TryParse(this.showSingelPage.Tag.ToString(), out int result))
            {
                var element = this.showSingelPage.Content as ImageControl2;
                this.showSingelPage.Content = null;
                this.showSingelPage.Tag = null;
                this.showSingelPage.Visibility = System.Windows.Visibility.Collapsed;
                OriginalGrid.Children.Insert(result, element);
            }

        }

        /// <summary>
        /// For a screen name, first puts back any panel shown alone, then finds the first item with
        /// that name and moves the grid child at the same index into showSingelPage. For the
        /// all-screens name, it moves the shown panel back to its stored index. Exceptions are
        /// logged.
        /// </summary>
        private void ScreenSwitching(ImageInfo _curSelectedImageName)
        {
            try
            {
                if (showSingelPage == null || _curSelectedImageName == null || string.IsNullOrWhiteSpace(_curSelectedImageName.ImageName))
                {
                    return;
                }
                // The comparison uses the localized text, so the all-screens name must match the
                // current language string exactly.
                if (!_curSelectedImageName.ImageName.Equals(AppLocalizationService.GetLang("Lang_AllScreens")))
                {
                    RecoverShowSingelPage();
                    int ConIndex = -1;
                    for (int i = 0; i < MultiImageSources.Count; i++)
                    {
                        if (MultiImageSources[i].ImageName.Equals(_curSelectedImageName.ImageName))
                        {
                            ConIndex = i;
                            break;
                        }
                    }
                    if (ConIndex <= -1)
                    {
                        return;
                    }
                    // Item index and grid child index line up here because RecoverShowSingelPage
                    // has just restored the full row-by-row order.
                    var multiImgcontrol = this.OriginalGrid.Children[ConIndex];
                    if (multiImgcontrol != null && multiImgcontrol is ImageControl2)
                    {
                        this.OriginalGrid.Children.Remove(multiImgcontrol);
                        this.showSingelPage.Content = multiImgcontrol;
                        this.showSingelPage.Tag = (multiImgcontrol as ImageControl2)._imageIndex;
                        this.showSingelPage.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    if (this.showSingelPage.Visibility != System.Windows.Visibility.Visible
                    || this.showSingelPage.Content == null)
                    {
                        return;
                    }
                    int Index;
                    if (int.TryParse(this.showSingelPage.Tag.ToString(), out Index))
                    {
                        var element = this.showSingelPage.Content as ImageControl2;
                        this.showSingelPage.Content = null;
                        this.showSingelPage.Tag = null;
                        this.showSingelPage.Visibility = System.Windows.Visibility.Collapsed;
                        OriginalGrid.Children.Insert(Index, element);
                    }
                }
            }
            catch (Exception ex)
            {

                LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the relayout synchronously on the control's thread, so it
        /// finishes before the change notification. In design mode the default items are always
        /// rebuilt, discarding the current ones. Otherwise serialized data is used when present.
        /// </summary>
        public ImageViewBoxSplit NumberOfScreens
        {
            get { return _numberOfScreens; }
            set
            {
                if (_numberOfScreens == value)
                {
                    return;
                }
                _numberOfScreens = value;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    //切换模型
                    SetCurrentModel(_numberOfScreens);
                    //根据模式初始化不同的图像资源
                    if (IsDesignMode)
                    {
                        InitMultiImage();
                    }
                    else
                    {
                        //这里需要根据分屏数量来
                        if (string.IsNullOrEmpty(MultiImageData))
                        {
                            InitMultiImage();
                        }
                        else
                        {
                            InitMultiImageFromData();
                        }
                    }
                }));
                OnPropertyChanged("NumberOfScreens");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.ComponentModel.Editor(typeof(MultiImageSourcesEditor), typeof(MultiImageSourcesEditorType))]
        /// <summary>
        /// 绑定路径，重写
        /// </summary>
        public MultiImageSourcesEditorType BindingPathMultiImageSources
        {
            // Each read refreshes the wrapper's MultiImageSources from the current collection
            // before returning the same wrapper object.
            get
            {
                _BindingPathMultiImageSources.MultiImageSources = MultiImageSources;
                return _BindingPathMultiImageSources;
            }
            set
            {
                _BindingPathMultiImageSources = value;
            }
        }
        /// <summary>
        /// Compares by reference. A non-null collection rebuilds ImageNameList from the item names,
        /// headed by the all-screens entry, which selects entry 0. Change handlers are not attached
        /// here; callers attach them after assigning.
        /// </summary>
        public ExpandableCollection<DataMultiImageItem> MultiImageSources
        {
            get { return _multiImageSources; }
            set
            {
                if (_multiImageSources == value)
                {
                    return;
                }
                _multiImageSources = value;
                if (_multiImageSources != null)
                {
                    var imageNames = new List<ImageInfo>(){
                        new ImageInfo { ImageName = AppLocalizationService.GetLang("Lang_AllScreens") }
                    };

                    imageNames.AddRange(from s in _multiImageSources
                                        select new ImageInfo { ImageName = s.ImageName });
                    ImageNameList = new List<ImageInfo>(imageNames);
                    imageNames = null;
                }
                OnPropertyChanged("MultiImageSources");
            }
        }

        /// <summary>
        /// Outside design mode every new value is deserialized at once through
        /// InitMultiImageFromData. In design mode the value is only stored, and NumberOfScreens and
        /// OnLoaded check whether it is empty.
        /// </summary>
        public string MultiImageData
        {
            get { return _MultiImageData; }
            set
            {
                if (_MultiImageData == value)
                {
                    return;
                }
                _MultiImageData = value;
                if (!IsDesignMode)
                {
                    InitMultiImageFromData();
                }
            }
        }

        /// <summary>
        /// The setter also raises OnPropertyChanged, alongside the dependency-property change that
        /// the panel bindings follow.
        /// </summary>
        public Brush CrossBrush
        {
            get
            {
                return (Brush)GetValue(CrossBrushProperty);
            }
            set
            {
                SetValue(CrossBrushProperty, value);
                OnPropertyChanged("CrossBrush");
            }
        }

        /// <summary>
        /// Compares by reference. Assigning a non-empty list selects its first entry.
        /// </summary>
        public List<ImageInfo> ImageNameList
        {
            get { return _imageNameList; }
            set
            {
                if (_imageNameList == value)
                {
                    return;
                }
                _imageNameList = value;
                if (_imageNameList != null && _imageNameList.Count > 0)
                {
                    this.CurSelectedImageName = _imageNameList[0];
                }
                OnPropertyChanged("ImageNameList");
            }
        }

        /// <summary>
        /// Compares by reference, so a new ImageInfo with the same name still triggers
        /// ScreenSwitching. Null is ignored and the current selection kept.
        /// </summary>
        public ImageInfo CurSelectedImageName
        {
            get { return _curSelectedImageName; }
            set
            {
                if (_curSelectedImageName == value ||value == null)
                {
                    return;
                }
                _curSelectedImageName = value;
                OnPropertyChanged("CurSelectedImageName");
                this.ScreenSwitching(this._curSelectedImageName);
            }
        }
        /// <summary>
        /// Only when the current selection has a blank name does the index choose an entry from
        /// ImageNameList. Otherwise the value is just stored and announced.
        /// </summary>
        public int CurSelectedIndex
        {
            get { return _curSelectedIndex; }
            set
            {
                if (string.IsNullOrWhiteSpace(this._curSelectedImageName.ImageName) && value < this.ImageNameList.Count)
                {
                    this.CurSelectedImageName = this.ImageNameList[value];
                }
                if (_curSelectedIndex == value)
                {
                    return;
                }
                _curSelectedIndex = value;
                OnPropertyChanged("CurSelectedIndex");
            }
        }


        /// <summary>
        /// Holds the display name of one combo entry and raises no change notifications.
        /// </summary>
        public class ImageInfo
        {
            private string _imageName;
            
            public string ImageName
            {
                get
                {
                    return _imageName;
                }
                set
                {
                    _imageName = value;
                }
            }
        }

        public object MultiImageDataSource
        {
            get { return GetValue(MultiImageDataSourceProperty); }
            set { SetValue(MultiImageDataSourceProperty, value); }
        }
        /// <summary>
        /// Any non-null value is converted with ToString, so the source can be any object whose
        /// string form is the Base64 data. Null clears MultiImageData.
        /// </summary>
        private static void OnMultiImageDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiImageControl sender = (MultiImageControl)d;
            var oldValue = e.OldValue;
            var newValue = e.NewValue;
            if (newValue != null)
            {
                sender.MultiImageData = newValue.ToString();
            }
            else
            {
                sender.MultiImageData = null;
            }
        }

        public object NumberOfScreensSource
        {
            get { return GetValue(NumberOfScreensSourceProperty); }
            set
            {
                SetValue(NumberOfScreensSourceProperty, value);
            }
        }
        /// <summary>
        /// A non-null value such as "3x3" becomes Split3x3 and goes through the NumberOfScreens
        /// setter, rebuilding the grid as 3 by 3.
        /// </summary>
        private static void OnNumberOfScreensSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiImageControl sender = (MultiImageControl)d;
            var oldValue = e.OldValue;
            var newValue = e.NewValue;
            if (newValue != null)
            {
                sender.NumberOfScreens = SplitStringToEnumConvert(newValue.ToString());
            }
            else
            {
                // Null only resets the field, without relayout or change notification.
                sender._numberOfScreens = ImageViewBoxSplit.Split1H;
            }
        }
    }
}
