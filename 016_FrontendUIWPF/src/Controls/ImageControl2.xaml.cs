/*
 * Shows one main image taken from a solution object, up to three semi-transparent overlay images,
 * and the shapes produced by bound display objects, all on one image view. Values reach
 * P_ValueChanged and go into a "buffer" or "spare" pair of stores, chosen by the run's execute
 * count. A procedure work-status callback then starts UpdateRender, which waits on a background
 * task until the run's data has been sent and swaps the filled stores into the display stores. It
 * then assigns the main image on the dispatcher. When the view raises OnSetImageEnd, the shapes
 * and overlays are drawn from the display stores, which are then cleared, and any render request
 * that was held back meanwhile is replayed.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using Apps.Data;
using Apps.Data.ShapeDefine;
using Apps.Log;
using Apps.XmlParser;
using Apps.XmlParser.ParamTab;
using FrontendUI.WPF.Convert;
using FrontendUI.WPF.Editors;
using LanvoTo.Controls;
using LanvoTo.ImageView;
using Mvvm.Commands;
using Path = Apps.Data.ShapeDefine.Path;
using Point = Apps.Data.ShapeDefine.Point;
using Object = Apps.XmlParser.Object;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using VMControls.Interface;
using VMControls.RenderInterface;
using LogHelper = Apps.Log.LogHelper;
using ImageData = Apps.Data.ImageData;
using ValueEventArgs = VMControls.Interface.ValueEventArgs;
using Image = System.Windows.Controls.Image;
using ImageViewBox = VMBaseControls.ImageViewBox;
using Point2 = System.Windows.Point;
using MvvmCommands = Mvvm.Commands;

namespace FrontendUI.WPF.Controls
{
    public partial class ImageControl2 : BaseControl
    {
        public int _imageIndex;
        public const string CValueType = "image";
        /// <summary>
        /// Execute count last seen by DisplayObject_OnLayerOverlay; when an event carries a
        /// different count, ResetTempSources empties the per-run temporary state.
        /// </summary>
        private uint _executeCount;
        private object _imagedata;
        private bool _isImageArrived;
        /// <summary>
        /// Backing field for ImageDataSource, which UpdateRender fills with the main image of the
        /// run being shown.
        /// </summary>
        private object imageDataSource;
        private string imageSourceInfo;
        private string shapeObjectPath;
        private string tempShapeObjectPath;
        /// <summary>
        /// Cached result of the ShapeList getter, resolved from ShapeObjectPath; it is rebuilt when
        /// the path text changes or the cache is empty.
        /// </summary>
        private IList shapeList;
        /// <summary>
        /// Last tree returned by ShapeSourceList; it is rebuilt on every read of that property.
        /// </summary>
        private IList shapeSourceList;
        private DelegateCommand<IList> shapesConfigCommand;
        /// <summary>
        /// Fallback size used by the store-based UpdateCheckImages when the image view reports a
        /// width or height of 0.
        /// </summary>
        private const int IMAGE_DEFAULT_WIDTH = 920;
        private const int IMAGE_DEFAULT_HEIGHT = 517;
        private string layerOverlayInfo1;
        private string layerOverlayInfo2;
        private string layerOverlayInfo3;
        /// <summary>
        /// Execute count reported by the procedure callback: status 1 sets it from nExecuteCount,
        /// and status 0 corrects it to the callback's count.
        /// </summary>
        private uint executeCount;
        /// <summary>
        /// Execute count whose values the buffer stores are collecting; P_ValueChanged clears those
        /// stores whenever a value with a different count arrives.
        /// </summary>
        private uint bufferExecuteCount;
        /// <summary>
        /// Holds the most recent status-0 callback args that came in while a render was pending or
        /// in progress. Only the latest is kept, and ImageView_OnSetImageEnd replays it and then
        /// clears it.
        /// </summary>
        private object needRenderSignal;
        /// <summary>
        /// ID of the procedure named by the first segment of ImageSourceInfo; UpdateRender and
        /// ImageView_OnSetImageEnd pass it to Object.GetDataSendFinishState.
        /// </summary>
        private uint OwnerProcessID;
        /// <summary>
        /// Set when UpdateRender hands a new main image to the dispatcher and cleared in
        /// ImageView_OnSetImageEnd; while true, new status-0 callbacks are deferred into
        /// needRenderSignal.
        /// </summary>
        private bool isRendering;

        #region SourceLayerOverlay
        /// <summary>
        /// Cleared together with the other temporary per-run data in ResetTempSources.
        /// </summary>
        private List<object> _tempShapeStore = new List<object>();
        private List<object> _toShowShapeStore = new List<object>();

        private readonly object _Lock = new object();
        #endregion

        /// <summary>
        /// Shapes currently drawn on the image view; UpdateShapesWithCallBackData empties it at
        /// each redraw and DrawCurModuleUIResult refills it.
        /// </summary>
        private ObservableCollection<object> oshapeList = new ObservableCollection<object>();

        private string _shapeBindingPath = string.Empty;

        /// <summary>
        /// Backing value for the ShapeBindingPathString editor property.
        /// </summary>
        private ShapeEditorType _ShapeBindingPathString = new ShapeEditorType();
        /// <summary>
        /// Overlay image layers currently added to the view; each one's Uid is the overlay binding
        /// path that owns it, and AddCheckImage caps the count at three.
        /// </summary>
        public ObservableCollection<Image> checkImageList = new ObservableCollection<Image>();

        #region checkImage
        /// <summary>
        /// Three fixed overlay slots: index 0, 1 and 2 belong to LayerOverlayInfo1, 2 and 3. Alpha
        /// falls from 191 to 127 to 63 while ZIndex rises from 100 to 102, so each later overlay
        /// sits above the earlier ones and is fainter. "key" records the path holding a slot. C#
        /// has no octal literals, so 063 is decimal 63.
        /// </summary>
        public ObservableCollection<TransparencyData> imageTransparencyList = new ObservableCollection<TransparencyData>
        {
            new TransparencyData { ImageTransparency = 191, ZIndex = 100, IsUsed = false},
            new TransparencyData { ImageTransparency = 127, ZIndex = 101, IsUsed = false},
            new TransparencyData { ImageTransparency = 063, ZIndex = 102, IsUsed = false},
        };
        /// <summary>
        /// One converter is shared by all overlay layers; it is cleared before each
        /// BuiltBgraImageSource call.
        /// </summary>
        private Byte2ImageSource _byte2Image = new Byte2ImageSource();
        /// <summary>
        /// First image value per full path for the current execute count, filled by
        /// DisplayObject_OnLayerOverlay and emptied by ResetTempSources.
        /// </summary>
        private ConcurrentDictionary<string, object> tempCheckImages = new ConcurrentDictionary<string, object>();
        #endregion
        /// <summary>
        /// Three pairs of stores. "display" is the run being drawn. "buffer" collects the normal
        /// next run. "spare" collects a run that arrives while another run is being fixed.
        /// ExchangeBuffer swaps the references rather than copying the contents. Image stores are
        /// keyed by "SelectedImage" for the main image or by the overlay path; shape stores map
        /// each sender to its latest ValueEventArgs.
        /// </summary>
        private ConcurrentDictionary<string, ImageData> displayImageStore = new ConcurrentDictionary<string, ImageData>();
        private ConcurrentDictionary<object, object> displayShapeStore = new ConcurrentDictionary<object, object>();
        private ConcurrentDictionary<string, ImageData> bufferImageStore = new ConcurrentDictionary<string, ImageData>();
        private ConcurrentDictionary<object, object> bufferShapeStore = new ConcurrentDictionary<object, object>();
        private ConcurrentDictionary<string, ImageData> spareImageStore = new ConcurrentDictionary<string, ImageData>();
        private ConcurrentDictionary<object, object> spareShapeStore = new ConcurrentDictionary<object, object>();

        /// <summary>
        /// OnSetImageEnd is the point where shapes and overlays are drawn for each rendered image.
        /// The Loaded handler puts back any overlay layer that the view no longer reports holding.
        /// </summary>
        public ImageControl2()
        {
            InitializeComponent();
            ValueType = CValueType;
            ImageView.OnSetImageEnd += ImageView_OnSetImageEnd;
            this.Loaded += (s, e) =>
            {
                CheckImageLayer();
            };
        }

        /// <summary>
        /// The three detach calls read the current ImageSourceInfo, ImageSource, ShapeObjectPath
        /// and LayerOverlayInfo values, so those properties must still hold the bound paths when
        /// Dispose runs.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            RemoveImageSource();
            RemoveShapeList();
            RemoveLayerOverlayImageSource();
        }

        protected override void PreInit()
        {
            base.PreInit();
            // Property names handed to the base class through _propertyFilters; a new property is
            // absent from that filter unless its name is added here.
            _propertyFilters = new string[] { "Margin", "BindingPath", "BindingPathString", "Size", "Background", "BorderBrush", "GraphicsBinding", "FitSize", "ShowCross", "CrossThickness", "CrossBrush", "HorizontalOffset", "VerticalOffset", "ShapeBindingPathString", "LayerOverlayInfo1", "LayerOverlayInfo2", "LayerOverlayInfo3" };
        }

        /// <summary>
        /// Detaches every resolved shape object: its output filter is removed and P_ValueChanged is
        /// unsubscribed. Entries that did not resolve to an Object are skipped by OfType.
        /// </summary>
        internal void RemoveShapeList()
        {
            foreach (var item in ShapeList.OfType<Object>())
            {
                if (item != null)
                {
                    item.RemoveOutputFilter();
                    WeakEventManager<Object, EventArgs>.RemoveHandler(item, nameof(item.ValueChanged), P_ValueChanged);
                }
            }
        }

        /// <summary>
        /// Enables output on every resolved shape object and subscribes P_ValueChanged. Removing
        /// the handler before adding it keeps exactly one subscription when this runs repeatedly
        /// for the same path.
        /// </summary>
        internal void UpdateShapeList()
        {
            foreach (var item in ShapeList.OfType<Object>())
            {
                if (item != null)
                {
                    item.SetOutputFilter();
                    WeakEventManager<Object, EventArgs>.RemoveHandler(item, nameof(item.ValueChanged), P_ValueChanged);
                    WeakEventManager<Object, EventArgs>.AddHandler(item, nameof(item.ValueChanged), P_ValueChanged);
                }
            }
        }

        /// <summary>
        /// Subscribes to the owning procedure's work-status callback and to the image object's
        /// value changes. The path must have at least three dot-separated parts, and the first part
        /// names the procedure: for "Flow1.Module.Image" the procedure is "Flow1". A path with
        /// fewer parts returns at once, so in that case the image source is not registered either.
        /// </summary>
        public void UpdateImageSource()
        {
            string sourcePath = ImageSourceInfo;
            if (!string.IsNullOrWhiteSpace(sourcePath))
            {
                string[] pathParts = sourcePath.Split('.');
                if (pathParts.Length < 3) return;
                string procedureName = pathParts[0];
                var procedure = VmSolution.Instance?[procedureName] as IVmProcedure;
                if (procedure != null)
                {
                    // The procedure ID is kept so the render task can ask whether this procedure
                    // has finished sending a given run's data.
                    OwnerProcessID = (procedure as IVmModule).ID;
                    LogHelper.frontedLog.Info(string.Format("ImageControl2 Binding Process [{0}]", OwnerProcessID));
                    // Remove-then-add avoids a second subscription when the binding is refreshed.
                    WeakEventManager<IVmProcedure, EventArgs>.RemoveHandler(procedure, "AsyncWorkStatusCallBack", OnPreduceResultCallBackArrived);
                    WeakEventManager<IVmProcedure, EventArgs>.AddHandler(procedure, "AsyncWorkStatusCallBack", OnPreduceResultCallBackArrived);
                }
            }

            if (ImageSource == null) return;

            (ImageSource as Object)?.SetOutputFilter();
            WeakEventManager<IVmDisplayObject, EventArgs>.RemoveHandler(ImageSource, "ValueChanged", P_ValueChanged);
            WeakEventManager<IVmDisplayObject, EventArgs>.AddHandler(ImageSource, "ValueChanged", P_ValueChanged);
            LogHelper.frontedLog.Info("Register ImageSource OK. Apps.XmlParser.Object[" + (ImageSource as Object)?.FullName + "]");
        }

        public void RemoveImageSource()
        {
            RemoveImageSource(ImageSourceInfo, ImageSource);
        }

        /// <summary>
        /// Takes the path and object as parameters so OnImageSourceChanged can detach the previous
        /// object after the property already holds the new one. It uses the same
        /// at-least-three-parts rule and early return as UpdateImageSource.
        /// </summary>
        private void RemoveImageSource(string sourcePath, IVmDisplayObject imageSource)
        {
            if (!string.IsNullOrWhiteSpace(sourcePath))
            {
                string[] pathParts = sourcePath.Split('.');
                if (pathParts.Length < 3) return;
                string procedureName = pathParts[0];
                var procedure = VmSolution.Instance?[procedureName] as IVmProcedure;
                if (procedure != null)
                {
                    WeakEventManager<IVmProcedure, EventArgs>.RemoveHandler(procedure, "AsyncWorkStatusCallBack", OnPreduceResultCallBackArrived);
                }
            }

            // With no image object there is nothing more to detach after the procedure callback.
            if (imageSource == null) return;

            (imageSource as Object)?.RemoveOutputFilter();
            WeakEventManager<IVmDisplayObject, EventArgs>.RemoveHandler(imageSource, "ValueChanged", P_ValueChanged);
        }

        public static readonly DependencyProperty ShowCrossProperty =
            DependencyProperty.Register(nameof(ShowCross), typeof(bool), typeof(ImageControl2), new PropertyMetadata(default(bool)));
        public static readonly DependencyProperty CrossBrushProperty =
            DependencyProperty.Register(nameof(CrossBrush), typeof(Brush), typeof(ImageControl2), new PropertyMetadata(default(Brush)));
        public static readonly DependencyProperty CrossThicknessProperty =
            DependencyProperty.Register(nameof(CrossThickness), typeof(double), typeof(ImageControl2), new PropertyMetadata(0d));
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register(nameof(HorizontalOffset), typeof(double), typeof(ImageControl2), new PropertyMetadata(0d));
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register(nameof(VerticalOffset), typeof(double), typeof(ImageControl2), new PropertyMetadata(0d));
        public static readonly DependencyProperty ImageControlNameProperty =
            DependencyProperty.Register(nameof(ImageControlName), typeof(string), typeof(ImageControl2), new PropertyMetadata(null));
        /// <summary>
        /// OnImageSourceChanged moves the subscriptions from the old display object to the new one.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(IVmDisplayObject), typeof(ImageControl2), new PropertyMetadata(null, OnImageSourceChanged));
        /// <summary>
        /// Defaults to true; BtnToolLock_Click sets it to false while the lock toggle is checked.
        /// </summary>
        public static readonly DependencyProperty DragAndTransformEanbleProperty =
            DependencyProperty.Register(nameof(DragAndTransformEanble), typeof(bool), typeof(ImageControl2), new PropertyMetadata(true));

        public bool ShowCross { get => (bool)GetValue(ShowCrossProperty); set => SetValue(ShowCrossProperty, value); }
        public Brush CrossBrush { get => (Brush)GetValue(CrossBrushProperty); set => SetValue(CrossBrushProperty, value); }
        /// <summary>
        /// CrossWidthConverter handles conversion of CrossThickness values.
        /// </summary>
        [TypeConverter(typeof(CrossWidthConverter))]
        public double CrossThickness { get => (double)GetValue(CrossThicknessProperty); set => SetValue(CrossThicknessProperty, value); }
        public double HorizontalOffset { get => (double)GetValue(HorizontalOffsetProperty); set => SetValue(HorizontalOffsetProperty, value); }
        public double VerticalOffset { get => (double)GetValue(VerticalOffsetProperty); set => SetValue(VerticalOffsetProperty, value); }
        public string ImageControlName { get => (string)GetValue(ImageControlNameProperty); set => SetValue(ImageControlNameProperty, value); }

        /// <summary>
        /// PropertyChanged fires only when the reference changes; UpdateRender compares the display
        /// store's main image against this value to skip re-assigning the same image.
        /// </summary>
        public object ImageDataSource
        {
            get { return imageDataSource; }
            set
            {
                if (imageDataSource != value)
                {
                    imageDataSource = value;
                    OnPropertyChanged("ImageDataSource");
                }
            }
        }

        public IVmDisplayObject ImageSource { get => (IVmDisplayObject)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        /// <summary>
        /// Runs whenever ImageSource changes, whether it is set directly or through the
        /// ImageSourceInfo setter. The old object is detached using its own full path. The new full
        /// path is written to the field, not the property, so the ImageSourceInfo setter does not
        /// look the object up and assign ImageSource again. UpdateImageSource then registers the
        /// new object.
        /// </summary>
        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var that = (ImageControl2)d;
            var oldDispObj = e.OldValue as IVmDisplayObject;
            var newDispObj = e.NewValue as IVmDisplayObject;
            if (oldDispObj != null)
            {
                that.RemoveImageSource((oldDispObj as IVmFullPath)?.FullPath, oldDispObj);
            }

            // Cleared first so a null new value leaves ImageSourceInfo empty.
            that.imageSourceInfo = null;
            if (newDispObj != null)
            {
                that.imageSourceInfo = (newDispObj as IVmFullPath).FullPath;
                that.UpdateImageSource();
            }
        }

        /// <summary>
        /// Setting a path looks the object up in VmSolution.Instance and assigns ImageSource, and
        /// OnImageSourceChanged then does the subscribing. An empty path, a failed lookup or an
        /// exception all leave ImageSource null, which detaches the previous object.
        /// </summary>
        [Editor(typeof(BindingPathCollectionEditor), typeof(string))]
        public string ImageSourceInfo
        {
            get { return imageSourceInfo; }
            set
            {
                if (imageSourceInfo != value)
                {
                    imageSourceInfo = value;
                    if (!string.IsNullOrEmpty(imageSourceInfo))
                    {
                        try
                        {
                            // VmSolution.Instance's indexer is given the whole path, unlike
                            // UpdateImageSource, which indexes it with only the first segment.
                            ImageSource = VmSolution.Instance?[imageSourceInfo] as Object;
                            if (ImageSource == null) LogHelper.frontedLog.Error("Get ImageSource NG. VmSolution.Instance?[\"" + imageSourceInfo + "\"] == null ");
                            else LogHelper.frontedLog.Info("Get ImageSource OK. VmSolution.Instance?[\"" + imageSourceInfo + "\"] OK.");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.frontedLog.ErrorFormat("VmSolution.Instance?[{0}]_NG", imageSourceInfo);
                            LogHelper.frontedLog.Error(ex);
                            ImageSource = null;
                        }
                    }
                    else
                    {
                        ImageSource = null;
                    }
                }
            }
        }
        /// <summary>
        /// Lock toggle state; false while BtnToolLock is checked.
        /// </summary>
        public bool DragAndTransformEanble { get => (bool)GetValue(DragAndTransformEanbleProperty); set => SetValue(DragAndTransformEanbleProperty, value); }
        /// <summary>
        /// Read-only view of the shapes drawn on the image; its contents are replaced on every
        /// redraw.
        /// </summary>
        public ObservableCollection<object> OShapeList { get => oshapeList; }

        [System.ComponentModel.Browsable(false)]
        public string ShapeObjectPath
        {
            get => shapeObjectPath;
            set
            {
                // Old handlers are removed and new ones added even when the value is unchanged.
                // RemoveShapeList runs before the field is updated, so it works on the list built
                // from the old path.
                string oldShapePath = shapeObjectPath;
                string newShapePath = value;
                if (oldShapePath != null)
                    RemoveShapeList();
                if (value != shapeObjectPath)
                {
                    shapeObjectPath = value;
                    this.SetValueToXaml(nameof(ShapeObjectPath), shapeObjectPath);
                }
                // UpdateShapeList reads ShapeList, which notices the new path differs from
                // tempShapeObjectPath and rebuilds the cache before subscribing.
                if (newShapePath != null)
                    UpdateShapeList();
            }
        }

        /// <summary>
        /// ShapeObjectPath is a ';'-separated list of full paths, and each entry is resolved
        /// through VmSolution.Instance. For example, "F.M.A;F.M.B" gives a two-item list. Entries
        /// that do not resolve remain in the list, and callers filter them out with OfType. A null
        /// path or an exception returns a fresh empty list that is not cached.
        /// </summary>
        [Browsable(false)]
        // 形状绑定列表
        public IList ShapeList
        {
            get
            {
                try
                {
                    bool isChanged = false;
                    // tempShapeObjectPath records the path text the cache was built from, so any
                    // change to the text forces a rebuild.
                    if (tempShapeObjectPath != ShapeObjectPath)
                    {
                        tempShapeObjectPath = ShapeObjectPath;
                        isChanged = true;
                    }
                    string[] pathList = ShapeObjectPath?.Split(';');
                    if (pathList == null || pathList.Count() == 0)
                    {
                        return new List<object>();
                    }

                    // An empty cache is rebuilt on each read as well, so objects that were missing
                    // earlier can be picked up later.
                    if (shapeList == null || shapeList.Count == 0 || isChanged)
                    {
                        var temp = pathList.Select(p => (object)VmSolution.Instance[p]).ToList();
                        shapeList = temp ?? new List<object>();
                    }

                    return shapeList;
                }
                catch (Exception ex)
                {
                    LogHelper.frontedLog.Error(ex);
                    return new List<object>();
                }
            }
        }

        /// <summary>
        /// Builds the tree of shape outputs that the shape editor offers. The flow name is every
        /// BindingPath segment except the last three, and with exactly three segments it is the
        /// first one. For example, "P.M.O" gives "P", "P.X.M.O" gives "P" and "P.Q.X.M.O" gives
        /// "P.Q". Only output objects whose TypeA parses as an ObjectShapeTypeEnum name or value
        /// are kept.
        /// </summary>
        [Browsable(false)]
        public IList ShapeSourceList
        {
            get
            {
                if (string.IsNullOrWhiteSpace(BindingPath)) return null;
                string[] bindingPathes = BindingPath?.Split('.');
                if (bindingPathes == null || bindingPathes.Count() < 3) return null;
                // FlowName 必须在第一个！！！
                var flowName = "";
                if (bindingPathes.Length == 3)
                    flowName = bindingPathes[0];
                else
                {
                    for (int i = 0, count = bindingPathes.Length - 3; i < count; i++)
                    {
                        flowName += bindingPathes[i] + ".";
                    }
                    flowName = flowName.TrimEnd('.');
                }

                if (string.IsNullOrWhiteSpace(flowName)) return null;

                ObjectShapeTypeEnum parsedShapeType;
                shapeSourceList = (VmSolution.Instance?[flowName] as IVmModuleSet)?.GetInternalObjectTree((modu) => { return true; }, "Output", (obj) => { return Enum.TryParse(((ObjectBase)obj).TypeA, out parsedShapeType); });

                var ls = ShapeList; // 如果shapelist为空，则以下操作失效。
                if (ls.Count > 0)
                {
                    // Leaf holders whose target is already in ShapeList are marked OutputEnabled,
                    // so the editor opens with the current selection ticked.
                    GetLeafNode(shapeSourceList)?.Where(p => ls.Contains(p.HolderTarget)).ToList().ForEach(p =>
                    {
                        p.OutputEnabled = true;
                    });
                }

                return shapeSourceList;
            }
        }

        [Browsable(false)]
        public string ShapeBindingPath { get => _shapeBindingPath; set { _shapeBindingPath = value; } }

        /// <summary>
        /// Not serialized to XML; it is edited through ShapeBindingPathEditor.
        /// </summary>
        [XmlIgnore]
        [Editor(typeof(ShapeBindingPathEditor), typeof(string))]
        public virtual ShapeEditorType ShapeBindingPathString
        {
            set
            {
                _ShapeBindingPathString = value;
            }
            get
            {
                return _ShapeBindingPathString;
            }
        }

        /// <summary>
        /// 展示的文本的Holder
        /// </summary>
        [Browsable(false)]
        public IList TextShapeList
        {
            get
            {
                try
                {
                    var temp = ShapeObjectPath?.Split(';').Where(w => w.Contains("[Display].Show Text"))?.Select(p => (object)(VmSolution.Instance[p]))?.ToList();
                    return temp ?? new List<object>();
                }
                catch (Exception ex)
                {
                    LogHelper.frontedLog.Error(ex);
                    return new List<object>();
                }
            }
        }
        /// <summary>
        /// Created lazily on first read, and the same command instance is returned afterwards.
        /// </summary>
        public ICommand ShapesConfigCommand
        {
            get
            {
                return shapesConfigCommand ?? (shapesConfigCommand = new DelegateCommand<IList>(ShapesConfigCommandExecute));
            }
        }

        /// <summary>
        /// Turns the edited tree back into ShapeObjectPath: leaf holders with OutputEnabled are
        /// kept and their targets' full paths are joined with ';'. For example, enabled leaves for
        /// "F.M.A" and "F.M.B" give "F.M.A;F.M.B". Targets that do not implement IVmFullPath are
        /// dropped. Assigning the property re-subscribes the shape objects.
        /// </summary>
        private void ShapesConfigCommandExecute(IList list)
        {
            var listLeafNode = GetLeafNode(list);

            this.ShapeObjectPath = string.Join(";", listLeafNode.Where(p => p.OutputEnabled).Select(p => p.HolderTarget).OfType<IVmFullPath>().Select(p => p.FullPath));
        }

        /// <summary>
        /// Depth-first walk that appends every Holder with no EnumEntrysA to one shared list, in
        /// the order they are visited. Items that are not Holders are ignored, and a null list
        /// returns the accumulator unchanged.
        /// </summary>
        private List<Holder> GetLeafNode(IList list, List<Holder> holders = null)
        {
            if (holders == null)
            {
                holders = new List<Holder>();
            }

            if (list == null)
            {
                return holders;
            }

            foreach (var item in list.OfType<Holder>())
            {
                if (item.EnumEntrysA.Count == 0)
                {
                    holders.Add(item);
                    continue;
                }
                GetLeafNode(item.EnumEntrysA, holders);
            }
            return holders;

        }

        /// <summary>
        /// Overlay bound to slot 0. A rejected value shows a message and returns without touching
        /// the field, so the previous overlay stays in place.
        /// </summary>
        [Editor(typeof(BindingPathCollectionEditor), typeof(string))]
        public string LayerOverlayInfo1
        {
            get { return layerOverlayInfo1; }
            set
            {
                if (layerOverlayInfo1 != value)
                {
                    #region 验证

                    // An overlay is refused while no main image is bound.
                    if (string.IsNullOrWhiteSpace(BindingPath) && (!string.IsNullOrWhiteSpace(value)))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_CheckImageEmptyTip", MessageIcons.Warning);
                        return;
                    }

                    // Refuses a path that already owns an overlay layer, so the same image cannot
                    // appear twice.
                    if (checkImageList.Any(a => a.Uid == value))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_NameRepeat", MessageIcons.Warning);
                        return;
                    }

                    var BindingPathArr = BindingPath?.Split('.');
                    var layerOverlayInfoArr = value?.Split('.');
                    // When both paths have four segments, their first segments must match; a
                    // different first segment means the overlay belongs to another flow.
                    if ((BindingPathArr != null) &&
                        (BindingPathArr.Count() == 4) &&
                        (layerOverlayInfoArr != null) &&
                        (layerOverlayInfoArr.Count() == 4) &&
                        (BindingPathArr[0] != layerOverlayInfoArr[0]))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_DataUnderTheSameFlow", MessageIcons.Warning);
                        return;
                    }
                    #endregion

                    // 移除以前的指向
                    string oldValue = layerOverlayInfo1;
                    // The old layer is removed before the field changes, because RemoveCheckImage
                    // finds the layer by the old path's Uid. Clearing the value therefore only
                    // removes the layer.
                    if (!string.IsNullOrWhiteSpace(oldValue))
                        RemoveCheckImage(oldValue, 0);
                    layerOverlayInfo1 = value;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        AddCheckImage(value, 0);
                        // Subscribes the overlay object, so its values reach P_ValueChanged and
                        // SetImageToStore keys them by this path.
                        UpdateLayerOverlayImageSource(layerOverlayInfo1);
                    }
                }
            }
        }

        /// <summary>
        /// Overlay bound to slot 1; the same validation and replacement steps as LayerOverlayInfo1
        /// apply.
        /// </summary>
        [Editor(typeof(BindingPathCollectionEditor), typeof(string))]
        public string LayerOverlayInfo2
        {
            get { return layerOverlayInfo2; }
            set
            {
                if (layerOverlayInfo2 != value)
                {
                    #region 验证

                    if (string.IsNullOrWhiteSpace(BindingPath) && (!string.IsNullOrWhiteSpace(value)))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_CheckImageEmptyTip", MessageIcons.Warning);
                        return;
                    }

                    if (checkImageList.Any(a => a.Uid == value))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_NameRepeat", MessageIcons.Warning);
                        return;
                    }

                    var BindingPathArr = BindingPath?.Split('.');
                    var layerOverlayInfoArr = value?.Split('.');
                    if ((BindingPathArr != null) &&
                        (BindingPathArr.Count() == 4) &&
                        (layerOverlayInfoArr != null) &&
                        (layerOverlayInfoArr.Count() == 4) &&
                        (BindingPathArr[0] != layerOverlayInfoArr[0]))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_DataUnderTheSameFlow", MessageIcons.Warning);
                        return;
                    }
                    #endregion

                    // 移除以前的指向
                    string oldValue = layerOverlayInfo2;
                    if (!string.IsNullOrWhiteSpace(oldValue))
                        RemoveCheckImage(oldValue, 1);
                    layerOverlayInfo2 = value;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        AddCheckImage(value, 1);
                        UpdateLayerOverlayImageSource(layerOverlayInfo2);
                    }
                }
            }
        }

        /// <summary>
        /// Overlay bound to slot 2; the same validation and replacement steps as LayerOverlayInfo1
        /// apply.
        /// </summary>
        [Editor(typeof(BindingPathCollectionEditor), typeof(string))]
        public string LayerOverlayInfo3
        {
            get { return layerOverlayInfo3; }
            set
            {
                if (layerOverlayInfo3 != value)
                {
                    #region 验证

                    if (string.IsNullOrWhiteSpace(BindingPath) && (!string.IsNullOrWhiteSpace(value)))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_CheckImageEmptyTip", MessageIcons.Warning);
                        return;
                    }

                    if (checkImageList.Any(a => a.Uid == value))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_NameRepeat", MessageIcons.Warning);
                        return;
                    }

                    var BindingPathArr = BindingPath?.Split('.');
                    var layerOverlayInfoArr = value?.Split('.');
                    if ((BindingPathArr != null) &&
                        (BindingPathArr.Count() == 4) &&
                        (layerOverlayInfoArr != null) &&
                        (layerOverlayInfoArr.Count() == 4) &&
                        (BindingPathArr[0] != layerOverlayInfoArr[0]))
                    {
                        VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_DataUnderTheSameFlow", MessageIcons.Warning);
                        return;
                    }
                    #endregion

                    // 移除以前的指向
                    string oldValue = layerOverlayInfo3;
                    if (!string.IsNullOrWhiteSpace(oldValue))
                        RemoveCheckImage(oldValue, 2);
                    layerOverlayInfo3 = value;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        AddCheckImage(value, 2);
                        UpdateLayerOverlayImageSource(layerOverlayInfo3);
                    }
                }
            }
        }

        /// <summary>
        /// inputIndex picks the transparency slot (0 to 2), which supplies the layer's ZIndex and
        /// records the path as the slot's key. The Image's Uid is set to the path, and
        /// UpdateCheckImages and RemoveCheckImage find the layer through it. If three layers
        /// already exist, nothing is added and the slot is left unchanged.
        /// </summary>
        public void AddCheckImage(string strCheckImageName, int inputIndex)
        {
            int zIndex = 0;
            if (checkImageList.Count < 3)
            {
                var item = imageTransparencyList[inputIndex];
                zIndex = item.ZIndex;
                var transparency = item.ImageTransparency;
                item.IsUsed = true;
                item.key = strCheckImageName;

                Image checkImage = new Image();
                checkImage.Uid = strCheckImageName;
                checkImage.MouseLeftButtonDown += checkImage_PreviewMouseLeftButtonDown;
                checkImage.MouseLeftButtonUp += checkImage_PreviewMouseLeftButtonUp;
                checkImage.MouseEnter += checkImage_MouseEnter;
                checkImage.MouseMove += checkImage_MouseMove;
                checkImage.MouseWheel += checkImage_MouseWheel;
                // The layer ignores hit testing; its mouse handlers only re-raise events on the
                // view's SourceImage.
                checkImage.IsHitTestVisible = false;
                checkImage.Focusable = true;
                // Nearest-neighbour scaling keeps the overlay's pixel edges sharp when the view
                // zooms.
                checkImage.SetValue(RenderOptions.BitmapScalingModeProperty, System.Windows.Media.BitmapScalingMode.NearestNeighbor);
                ImageView.AddImageLayer(checkImage);
                Panel.SetZIndex(checkImage, zIndex);

                checkImageList.Add(checkImage);
            }
        }
        /// <summary>
        /// Finds the layer by Uid, detaches the mouse handlers added in AddCheckImage, removes it
        /// from the list and from the view, and then frees slot inputIndex. If no layer has that
        /// Uid, the slot is left untouched.
        /// </summary>
        public void RemoveCheckImage(string strCheckImageName, int inputIndex)
        {
            var find = checkImageList.FirstOrDefault(p => p.Uid == strCheckImageName);
            if (find != null)
            {
                find.MouseLeftButtonDown -= checkImage_PreviewMouseLeftButtonDown;
                find.MouseLeftButtonUp -= checkImage_PreviewMouseLeftButtonUp;
                find.MouseEnter -= checkImage_MouseEnter;
                find.MouseMove -= checkImage_MouseMove;
                find.MouseWheel -= checkImage_MouseWheel;
                checkImageList.Remove(find);

                // find是ObservableCollection的Item，可以将其作为ImageLayer的Item
                ImageView.RemoveImageLayer(find);

                // 处理占用资源
                var imageTranParencyObj = imageTransparencyList[inputIndex];
                if (imageTranParencyObj != null)
                {
                    imageTranParencyObj.key = null;
                    imageTranParencyObj.IsUsed = false;
                }

                find = null;
            }
        }
        /// <summary>
        /// Updates one overlay layer from a single ImageData. Unlike the store-based overload, it
        /// returns when the view reports zero size instead of using the default size. The alpha
        /// comes from the slot whose key matches the layer, or 0 when no slot matches; null data
        /// leaves the current picture in place.
        /// </summary>
        public void UpdateCheckImages(string iVmFullPath, ImageData imageData)
        {
            byte transparency = 0;
            var width = (int)ImageView.GetImageViewWidth();
            var height = (int)ImageView.GetImageViewHeight();

            // 没有图像可展示
            if (width == 0 || height == 0) return;

            var checkImage = checkImageList.FirstOrDefault(f => f.Uid == iVmFullPath);
            if (checkImage == null)
            {
                return;
            }

            if (imageData != null)
            {
                var item = imageTransparencyList.FirstOrDefault(p => p.key == checkImage.Uid);
                if (item != null) transparency = item.ImageTransparency;

                _byte2Image.Clear();
                checkImage.Source = _byte2Image.BuiltBgraImageSource(imageData, width, height, transparency);
            }
        }
        #region UpdateResult

        /// <summary>
        /// Removes every drawn shape from the bound list.
        /// </summary>
        public void ClearShapesE()
        {
            OShapeList.Clear();
        }
        /// <summary>
        /// Removes every overlay layer from the view and frees all three slots; the
        /// LayerOverlayInfo values themselves are kept.
        /// </summary>
        public void ClearImageLayer()
        {
            foreach (var item in checkImageList)
            {
                ImageView.RemoveImageLayer(item);
            }
            checkImageList.Clear();
            foreach (var item in imageTransparencyList)
            {
                item.key = null;
                item.IsUsed = false;
            }
        }
        #endregion

        #region LayerOverlay
        /// <summary>
        /// Re-subscribes all three overlay objects; empty paths are skipped inside the single-path
        /// overload.
        /// </summary>
        private void UpdateLayerOverlayImageSource()
        {
            UpdateLayerOverlayImageSource(LayerOverlayInfo1);
            UpdateLayerOverlayImageSource(LayerOverlayInfo2);
            UpdateLayerOverlayImageSource(LayerOverlayInfo3);
        }
        private void RemoveLayerOverlayImageSource()
        {
            RemoveLayerOverlayImageSource(LayerOverlayInfo1);
            RemoveLayerOverlayImageSource(LayerOverlayInfo2);
            RemoveLayerOverlayImageSource(LayerOverlayInfo3);
        }
        /// <summary>
        /// Enables output on the overlay object and subscribes P_ValueChanged once, using
        /// remove-then-add. A path that does not resolve to an Object is ignored.
        /// </summary>
        private void UpdateLayerOverlayImageSource(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
            {
                var layerOverlayObject = VmSolution.Instance?[Name] as Object;
                if (layerOverlayObject == null) return;

                layerOverlayObject.SetOutputFilter();
                WeakEventManager<Object, EventArgs>.RemoveHandler(layerOverlayObject, nameof(layerOverlayObject.ValueChanged), P_ValueChanged);
                WeakEventManager<Object, EventArgs>.AddHandler(layerOverlayObject, nameof(layerOverlayObject.ValueChanged), P_ValueChanged);

            }
        }

        /// <summary>
        /// Counterpart of UpdateLayerOverlayImageSource: removes the output filter and the
        /// P_ValueChanged handler.
        /// </summary>
        private void RemoveLayerOverlayImageSource(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
            {
                var layerOverlayObject = VmSolution.Instance?[Name] as Object;
                if (layerOverlayObject == null) return;

                layerOverlayObject.RemoveOutputFilter();
                WeakEventManager<Object, EventArgs>.RemoveHandler(layerOverlayObject, nameof(layerOverlayObject.ValueChanged), P_ValueChanged);
            }
        }

        /// <summary>
        /// Collects the first image value per sender path for the current execute count. A new
        /// count resets the temporary state first, and later values for the same path in that run
        /// are ignored. Senders without a full path, and args that are not ValueEventArgs, are
        /// dropped.
        /// </summary>
        private void DisplayObject_OnLayerOverlay(object sender, EventArgs e)
        {
            if (sender == null) return;

            var fullPath = (sender as IVmFullPath)?.FullPath;

            if (string.IsNullOrWhiteSpace(fullPath)) return;

            var valueEventArgs = e as ValueEventArgs;
            if (valueEventArgs != null)
            {
                if (_executeCount != valueEventArgs.ExecuteCount)
                {
                    _executeCount = valueEventArgs.ExecuteCount;
                    ResetTempSources();
                }

                // Both plain "image" and "pixelinfoimage" values count as images.
                if (valueEventArgs.ValueType == CValueType ||       // "image"
                    valueEventArgs.ValueType == "pixelinfoimage")
                {
                    if (tempCheckImages.ContainsKey(fullPath)) return;
                    tempCheckImages.TryAdd(fullPath, valueEventArgs.Value);
                }
            }
        }
        private void ResetTempSources()
        {
            _isImageArrived = false;
            _imagedata = null;
            _tempShapeStore.Clear();

            tempCheckImages.Clear();
        } 
        #endregion

        /// <summary>
        /// Each overlay mouse handler re-raises the same event args on the view's SourceImage.
        /// </summary>
        private void checkImage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ImageView.SourceImage.RaiseEvent(e);
        }
        private void checkImage_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ImageView.SourceImage.RaiseEvent(e);
        }
        private void checkImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ImageView.SourceImage.RaiseEvent(e);
        }
        private void checkImage_MouseMove(object sender, MouseEventArgs e)
        {
            ImageView.SourceImage.RaiseEvent(e);
        }
        private void checkImage_MouseEnter(object sender, MouseEventArgs e)
        {
            ImageView.SourceImage.RaiseEvent(e);
        }

        /// <summary>
        /// Adds back any overlay layer that the view does not report holding; layers already
        /// present are left alone.
        /// </summary>
        private void CheckImageLayer()
        {
            foreach (var item in checkImageList)
            {
                if (!ImageView.CheckImageLayer(item))
                {
                    ImageView.AddImageLayer(item);
                }
            }
        }

        /******快捷操作栏*******/
        void BtnToolRegionScale_Click(object sender, RoutedEventArgs e)
        {
            ImageView.Init();
        }
        /// <summary>
        /// Moves the view, both cross rectangles and tb into the full-screen window. ShowDialog
        /// blocks until that window closes, and then the elements are returned to the grid. Each
        /// element has to leave the grid before FullScreen can parent it. The grid gets them back
        /// in the same order, btnToolBox and popupTools included, and these two are only taken out
        /// and re-added.
        /// </summary>
        void BtnToolFullScreen_Click(object sender, RoutedEventArgs e)
        {
            FullScreen.Instance.DataContext = imageControlGrid.DataContext;
            imageControlGrid.Children.Remove(ImageView);
            imageControlGrid.Children.Remove(rectangleVertical);
            imageControlGrid.Children.Remove(rectangleHorizontal);
            imageControlGrid.Children.Remove(tb);
            imageControlGrid.Children.Remove(btnToolBox);
            imageControlGrid.Children.Remove(popupTools);

            FullScreen.Instance.SetChild(ImageView);
            FullScreen.Instance.SetChild(rectangleVertical);
            FullScreen.Instance.SetChild(rectangleHorizontal);
            FullScreen.Instance.SetChild(tb);
            FullScreen.Instance.ShowDialog();
            FullScreen.Instance.RemoveChild();
            FullScreen.Instance.DataContext = null;

            imageControlGrid.Children.Add(ImageView);
            imageControlGrid.Children.Add(rectangleVertical);
            imageControlGrid.Children.Add(rectangleHorizontal);
            imageControlGrid.Children.Add(tb);
            imageControlGrid.Children.Add(btnToolBox);
            imageControlGrid.Children.Add(popupTools);
        }
        /// <summary>
        /// Does nothing while tb sits inside the full-screen window. Setting IsOpen to false and
        /// then true reopens the popup even when it is already open.
        /// </summary>
        private void Tb_MouseEnter(object sender, MouseEventArgs e)
        {
            if ((tb.Parent as Grid)?.Parent is FullScreen)
            {
                return;
            }
            popupTools.IsOpen = false;
            popupTools.IsOpen = true;
        }
        void BtnToolLock_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as ToggleButton;
            // A checked lock button disables dragging; a null IsChecked counts as unchecked, so
            // dragging is allowed.
            if (btn != null) DragAndTransformEanble = btn.IsChecked != true;
        }
        /******快捷操作栏*******/

        public uint ExecuteCount
        {
            get { return executeCount; }
            set
            {
                if (executeCount != value)
                {
                    executeCount = value;
                }
            }
        }
        /// <summary>
        /// Changed only by P_ValueChanged, which also clears the buffer stores when the count moves
        /// on.
        /// </summary>
        public uint BufferExecuteCount
        {
            get { return bufferExecuteCount; }
            set
            {
                if (bufferExecuteCount != value)
                {
                    bufferExecuteCount = value;
                }
            }
        }
        /// <summary>
        /// Execute count the spare stores are collecting; P_ValueChanged clears those stores when
        /// it changes.
        /// </summary>
        public uint SpareExecuteCount{get; set;}

        /// <summary>
        /// FixedExcuteCount is the run UpdateRender is waiting on. NeedFixed and NeedFixedSpare are
        /// true from the start of UpdateRender until its task has swapped the buffer or spare
        /// stores into display.
        /// </summary>
        private uint FixedExcuteCount;
        private bool NeedFixed;
        private bool NeedFixedSpare;
        /// <summary>
        /// Routes each value to the spare or the buffer stores. Example: while run 5 is fixed
        /// (NeedFixed, FixedExcuteCount 5), a value for run 6 goes to spare, SpareExecuteCount
        /// becomes 6 and the spare stores are emptied. Late values for run 5 still go to buffer.
        /// Later, with NeedFixed false, run 7 goes to buffer, and the buffer stores are emptied
        /// because 7 differs from 5. Any value whose count equals SpareExecuteCount goes to spare.
        /// </summary>
        public void P_ValueChanged(object sender, EventArgs e)
        {
            if (sender == null) return;

            var valueEventArgs = e as ValueEventArgs;
            if (valueEventArgs != null)
            {
                if ((NeedFixed && valueEventArgs.ExecuteCount != FixedExcuteCount) ||    //收到修正执行计划
                    (valueEventArgs.ExecuteCount == SpareExecuteCount)) //收到备用的执行计划
                {
                    if (valueEventArgs.ExecuteCount != SpareExecuteCount)
                    {
                        SpareExecuteCount = valueEventArgs.ExecuteCount;
                        spareImageStore.Clear();
                        spareShapeStore.Clear();
                    }
                    SetRenderDataToStore(sender, valueEventArgs, spareImageStore, spareShapeStore);
                }
                else
                {
                    if (valueEventArgs.ExecuteCount != BufferExecuteCount)
                    {
                        BufferExecuteCount = valueEventArgs.ExecuteCount;
                        bufferImageStore.Clear();
                        bufferShapeStore.Clear();
                    }
                    // Logs when the buffer and spare counts are equal, meaning the same run is
                    // being collected in both stores.
                    if (SpareExecuteCount == BufferExecuteCount)
                    {
                        LogHelper.Error("错误，同一批数据进了两个不同的缓存.BufferExecuteCount = " + BufferExecuteCount);
                    }
                    SetRenderDataToStore(sender, valueEventArgs, bufferImageStore, bufferShapeStore);
                }
            }
        }
        /// <summary>
        /// Image values go to the image store, and only when the sender is an Object. Every other
        /// value type goes to the shape store, where the sender's latest ValueEventArgs replaces
        /// any earlier one.
        /// </summary>
        private void SetRenderDataToStore(object sender, ValueEventArgs valueEventArgs, ConcurrentDictionary<string, ImageData> imageStore, ConcurrentDictionary<object, object> shapeStore)
        {
            if (valueEventArgs.ValueType == CValueType || valueEventArgs.ValueType == "pixelinfoimage")
            {
                var obj = sender as Object;
                if (obj != null)
                {
                    SetImageToStore(imageStore, obj, valueEventArgs);
                }
            }
            else
            {
                if (shapeStore.ContainsKey(sender))
                {
                    shapeStore[sender] = valueEventArgs;
                }
                else
                {
                    shapeStore.TryAdd(sender, valueEventArgs);
                }
            }
        }
        /// <summary>
        /// Decides which binding the sender belongs to by resolving each bound path and comparing
        /// objects. The main image is stored as "SelectedImage", and each overlay under its own
        /// path. The first match wins, and a sender matching none is dropped. A value that is not
        /// ImageData is stored as null.
        /// </summary>
        private void SetImageToStore(ConcurrentDictionary<string, ImageData> store, Object obj, ValueEventArgs valueEventArgs)
        {
            if (VmSolution.Instance?[imageSourceInfo] as Object == obj)
            {
                if (store.ContainsKey("SelectedImage"))
                {
                    store["SelectedImage"] = valueEventArgs.Value as ImageData;

                }
                else
                {
                    store.TryAdd("SelectedImage", valueEventArgs.Value as ImageData);
                }
            }
            else if (VmSolution.Instance?[LayerOverlayInfo1] as Object == obj)
            {
                if (store.ContainsKey(LayerOverlayInfo1))
                {
                    store[LayerOverlayInfo1] = valueEventArgs.Value as ImageData;

                }
                else
                {
                    store.TryAdd(LayerOverlayInfo1, valueEventArgs.Value as ImageData);
                }
            }
            else if (VmSolution.Instance?[LayerOverlayInfo2] as Object == obj)
            {
                if (store.ContainsKey(LayerOverlayInfo2))
                {
                    store[LayerOverlayInfo2] = valueEventArgs.Value as ImageData;

                }
                else
                {
                    store.TryAdd(LayerOverlayInfo2, valueEventArgs.Value as ImageData);
                }
            }
            else if (VmSolution.Instance?[LayerOverlayInfo3] as Object == obj)
            {
                if (store.ContainsKey(LayerOverlayInfo3))
                {
                    store[LayerOverlayInfo3] = valueEventArgs.Value as ImageData;

                }
                else
                {
                    store.TryAdd(LayerOverlayInfo3, valueEventArgs.Value as ImageData);
                }
            }
        }

        /// <summary>
        /// Callback from the procedure's work-status event. Status 0 renders the callback's run,
        /// unless a render is pending or in progress for another run, in which case only the args
        /// are kept in needRenderSignal. Status 1 records the run's execute count. Values that are
        /// not the SDK work-status struct are ignored, and exceptions end in a debug log.
        /// </summary>
        public void OnPreduceResultCallBackArrived(object sender, EventArgs e)
        {
            var args = e as ValueEventArgs;
            if (args != null)
            {
                try
                {
                    if (args.Value is QualavexSdkDefine.QUALAVEX_MODULE_WORK_STAUS)
                    {
                        var workStatus = (QualavexSdkDefine.QUALAVEX_MODULE_WORK_STAUS)args.Value;
                        if (workStatus.nWorkStatus == 0)
                        {
                            if ((NeedFixed || NeedFixedSpare || isRendering) && args.ExecuteCount != FixedExcuteCount)
                            {
                                needRenderSignal = args;
                            }
                            else
                            {
                                if (args.ExecuteCount != executeCount)
                                {
                                    LogHelper.Debug(string.Format("不应该进这个分支.args.ExecuteCount = {0}, ExecuteCount = {1}", args.ExecuteCount, executeCount));
                                    ExecuteCount = args.ExecuteCount;
                                }
                                // The run renders from the spare stores when its count matches
                                // SpareExecuteCount, and from the buffer stores otherwise.
                                var isSpareRender = (args.ExecuteCount == SpareExecuteCount);
                                UpdateRender(args.ExecuteCount, isSpareRender);
                            }
                        }
                        else if (workStatus.nWorkStatus == 1)
                        {
                            ExecuteCount = workStatus.nExecuteCount;
                        }

                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Debug("Set isReadyToRender True in Exception.");
                }
            }
        }
        /// <summary>
        /// FixedExcuteCount and the NeedFixed or NeedFixedSpare flag are set before the task
        /// starts, so P_ValueChanged immediately sends other runs to the spare stores. The task
        /// then swaps in the stores and clears the flag, and it assigns ImageDataSource on the
        /// dispatcher only when the swapped-in main image is a different object.
        /// </summary>
        private void UpdateRender(uint executeCount, bool isSpare = false)
        {
            // No image shown yet, so the rendering flag is cleared.
            if (ImageDataSource == null)
            {
                isRendering = false;
            }
            FixedExcuteCount = executeCount;
            if (isSpare)
            {
                NeedFixedSpare = true;
            }
            else
            {
                NeedFixed = true;
            }

            Task.Run(() =>
            {
                try
                {
                    while (Object.GetDataSendFinishState(OwnerProcessID, executeCount)) System.Threading.Thread.Sleep(3);
                    ExchangeBuffer(isSpare);
                    if (isSpare)
                    {
                        NeedFixedSpare = false;
                    }
                    else
                    {
                        NeedFixed = false;
                    }
                    ImageData image;
                    if (displayImageStore.TryGetValue("SelectedImage", out image) &&
                        (image != ImageDataSource))
                    {
                        // isRendering stays true until ImageView_OnSetImageEnd, so status-0
                        // callbacks arriving meanwhile are deferred.
                        isRendering = true;
                        // Invoke blocks the task until the dispatcher has assigned the image at
                        // Background priority.
                        Dispatcher.Invoke(()=>
                        {
                            ImageDataSource = image;
                        }, DispatcherPriority.Background);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.frontedLog.Error("渲染异常：" + ex.Message + ex.StackTrace);
                }
            });
        }
        /// <summary>
        /// Swaps references: the chosen buffer or spare pair becomes the display pair, and the old
        /// display pair takes its place for reuse. No data is copied.
        /// </summary>
        private void ExchangeBuffer(bool isSpare = false)
        {
            if (isSpare)
            {
                var tempSpareImageSore = displayImageStore;
                var tempSpareShapeSore = displayShapeStore;
                displayImageStore = spareImageStore;
                displayShapeStore = spareShapeStore;
                spareImageStore = tempSpareImageSore;
                spareShapeStore = tempSpareShapeSore;
            }
            else
            {
                var tempImageSore = displayImageStore;
                var tempShapeSore = displayShapeStore;
                displayImageStore = bufferImageStore;
                displayShapeStore = bufferShapeStore;
                bufferImageStore = tempImageSore;
                bufferShapeStore = tempShapeSore;
            }
        }
        /// <summary>
        /// Runs after the view has set an image. It draws the shapes and overlays from the display
        /// stores. The finally block then empties the display stores, clears isRendering and
        /// replays any deferred callback. The replay uses the spare stores if the deferred count
        /// matches SpareExecuteCount, or the buffer stores if it matches BufferExecuteCount.
        /// Otherwise it uses the buffer stores when GetDataSendFinishState returns true for
        /// executeCount. needRenderSignal is cleared in every case.
        /// </summary>
        private void ImageView_OnSetImageEnd(object sender, string msg)
        {
            try
            {
                UpdateShapesWithCallBackData(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error("渲染异常：" + ex.Message + ex.StackTrace);
            }
            finally
            {
                displayImageStore.Clear();
                displayShapeStore.Clear();
                isRendering = false;
                var args = needRenderSignal as ValueEventArgs;
                if (args != null)
                {
                    if (args.ExecuteCount == SpareExecuteCount)
                    {
                        UpdateRender(args.ExecuteCount, true);
                    }
                    else if (args.ExecuteCount == BufferExecuteCount)
                    {
                        UpdateRender(args.ExecuteCount, false);
                    }
                    else if (Object.GetDataSendFinishState(OwnerProcessID, executeCount))
                    {
                        UpdateRender(args.ExecuteCount, false);
                    }
                }
                needRenderSignal = null;
            }
        }
        /// <summary>
        /// Clears the view's extern shapes and OShapeList and then redraws from the given shape
        /// store, or from the display store when none is given. displayShapeStore is always emptied
        /// afterwards. If no "Show Text" object delivered a value this run, text holders are drawn
        /// from their stored values, and those stores are then cleared. Overlays are updated last.
        /// </summary>
        private void UpdateShapesWithCallBackData(ConcurrentDictionary<object, object> shapeStore = null, ConcurrentDictionary<string, ImageData> imageStore = null)
        {
            ConcurrentDictionary<object, object> s = shapeStore ?? displayShapeStore;
            ImageView.ClearExternShapes();
            OShapeList.Clear();
            bool textUpdated = false;
            DrawShapesByStore(s, ref textUpdated);
            displayShapeStore.Clear();
            s = null;
            if (!textUpdated)
            {
                var textHolders = TextShapeList;
                try
                {
                    if (textHolders.Count > 0)
                    {
                        foreach (var item in textHolders.OfType<Object>())
                        {
                            if (item != null && item.IsDisplay)
                            {
                                // The holder's stored value is expected to be a list of shapes;
                                // anything else reaches DrawShapes as null.
                                var enumEntryShapeList = item.GetValue() as List<object>;
                                DrawShapeHelper.DrawShapes(
                                    enumEntryShapeList
                                    , OShapeList
                                    , ImageView
                                    , false);
                                item.ClearValueStore();
                            }
                        }
                        textHolders = null;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.frontedLog.Error(ex);
                }
                finally
                {
                    textHolders = null;
                }
            }

            UpdateCheckImages(imageStore);
        }

        /// <summary>
        /// Fills every overlay layer from the given image store, or from the display store. A zero
        /// view size falls back to 920 by 517. Each layer is matched to LayerOverlayInfo1, 2 or 3
        /// by its Uid and reads the entry stored under that path. A layer with no entry keeps its
        /// current picture.
        /// </summary>
        public void UpdateCheckImages(ConcurrentDictionary<string, ImageData> imageStore = null)
        {
            ConcurrentDictionary<string, ImageData> s = imageStore ?? displayImageStore;
            byte transparency = 0;
            var width = (int)ImageView.GetImageViewWidth();
            var height = (int)ImageView.GetImageViewHeight();

            // 没有图像可展示
            if (width == 0) width = IMAGE_DEFAULT_WIDTH;
            if (height == 0) height = IMAGE_DEFAULT_HEIGHT;


            // 这里不要使用ObservableCollection的索引器，这样会非常耗时。
            foreach (var checkImage in checkImageList)
            {
                ImageData imageData = null;
                if (this.LayerOverlayInfo1 == checkImage.Uid)
                {
                    if (s.Keys.Contains(LayerOverlayInfo1))
                    {
                        imageData = s[LayerOverlayInfo1];
                    }
                }
                else if (this.LayerOverlayInfo2 == checkImage.Uid)
                {
                    if (s.Keys.Contains(LayerOverlayInfo2))
                    {
                        imageData = s[LayerOverlayInfo2];
                    }
                }
                else if (this.LayerOverlayInfo3 == checkImage.Uid)
                {
                    if (s.Keys.Contains(LayerOverlayInfo3))
                    {
                        imageData = s[LayerOverlayInfo3];
                    }
                }
                if (imageData != null)
                {
                    // Alpha comes from the slot whose key equals the layer's Uid.
                    var item = imageTransparencyList.FirstOrDefault(p => p.key == checkImage.Uid);
                    if (item != null) transparency = item.ImageTransparency;

                    _byte2Image.Clear();
                    checkImage.Source = _byte2Image.BuiltBgraImageSource(imageData, width, height, transparency);
                }
            }
            s = null;
        }

        /// <summary>
        /// Works on a ToList snapshot, so values added to the store during drawing are not visited
        /// in this pass. A bare ImageData value is wrapped in a one-item list before drawing.
        /// textUpdated is set when any sender's NameA is "Show Text".
        /// </summary>
        private void DrawShapesByStore(ConcurrentDictionary<object, object> store, ref bool textUpdated)
        {
            foreach (var item in store.ToList())
            {
                var obj = item.Key as Object;
                var valueEventArgs = item.Value as ValueEventArgs;
                if (valueEventArgs != null)
                {
                    var displayObjShapeList = valueEventArgs.Value as List<object>;
                    if (displayObjShapeList == null && valueEventArgs.Value is ImageData)
                        displayObjShapeList = new List<object>() { valueEventArgs.Value };
                    DrawCurModuleUIResult(obj, valueEventArgs.ValueType, displayObjShapeList);
                    if (obj.NameA == "Show Text")
                    {
                        textUpdated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Draws one object's shapes into OShapeList. After each clear, the first call adds a
        /// single MultiPoint with empty point and rectangle collections, and later calls find it
        /// already present. "path" adds an arrow built from all the shapes and then each shape.
        /// "polygon" rebuilds each polygon. Other types go to DrawShapeHelper with the object's
        /// low-quality flag. An exception is logged, and shapes added before it stay in the list.
        /// </summary>
        public void DrawCurModuleUIResult(Object displayobj, String shapeType, List<object> shapes)
        {
            try
            {
                if (!OShapeList.Any(p => p is IMultiPoint))
                {
                    var obj = new MultiPoint();
                    OShapeList.Add(obj);
                    obj.OutlinePoints = new ObservableCollection<IOutlinePoint>();
                    obj.MicroPoints = new ObservableCollection<IMicroPoint>();
                    obj.Rectangles = new ObservableCollection<IRectangle>();
                }

                switch (shapeType)
                {
                    case "path":
                        // A null or empty path list adds nothing, the arrow included.
                        if (shapes != null && shapes.Count > 0)
                        {
                            var arrowPath = Path.GetArrowPath(shapes);
                            OShapeList.Add(arrowPath);
                            foreach (var item in shapes)
                            {
                                OShapeList.Add(item);
                            }
                        }
                        break;
                    case "polygon":
                        // nFlag indexes the coordinate arrays and is declared once for the whole
                        // case.
                        var nFlag = 0;
                        foreach (var item in shapes)
                        {
                            Polygon oldPolygon = item as Polygon;
                            Polygon newPolygon = new Polygon();
                            newPolygon.Opacity = oldPolygon.Opacity;
                            newPolygon.Color = oldPolygon.Color;
                            newPolygon.FillColor = oldPolygon.FillColor;
                            newPolygon.StrokeThickness = oldPolygon.StrokeThickness;
                            newPolygon.Tips = oldPolygon.Tips;
                            // Only polygons with more than two points and both coordinate arrays
                            // present are added; the others are skipped entirely.
                            if (oldPolygon.PointNum > 2 && oldPolygon.PointXArray != null && oldPolygon.PointYArray != null)
                            {
                                for (int j = 0; j < oldPolygon.PointNum; j++)
                                {
                                    // Each point is read by parsing the array element's string
                                    // form. Points stop once nFlag reaches the end of either
                                    // array: with nFlag at 0, PointNum 4 and arrays of length 3,
                                    // three points are added.
                                    if (nFlag < oldPolygon.PointXArray.Length && nFlag < oldPolygon.PointYArray.Length)
                                    {
                                        double x = double.Parse(oldPolygon.PointXArray.GetValue(nFlag).ToString());
                                        double y = double.Parse(oldPolygon.PointYArray.GetValue(nFlag).ToString());
                                        newPolygon.PolygonPoints.Add(new Point2(x, y));
                                        nFlag++;
                                    }

                                }

                                OShapeList.Add(newPolygon);
                            }
                        }
                        break;
                    default:
                        // IsLowQuality of the sending object is passed through to DrawShapeHelper.
                        DrawShapeHelper.DrawShapes(
                            shapes
                            , OShapeList
                            , ImageView
                            , displayobj.IsLowQuality);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        } 

    }
}
