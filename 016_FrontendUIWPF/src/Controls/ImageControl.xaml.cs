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
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VM.Core;
using VM.Controls;
using VMBaseControls;
using VMControls.Interface;
using VMControls.RenderInterface;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// ImageControl.xaml 的交互逻辑
    /// </summary>
    public partial class ImageControl : BaseControl
    {
        #region Const
        /// <summary>
        /// Value type that SetRenderDataToStore treats as an image, together with "pixelinfoimage";
        /// every other value type is stored as shape data.
        /// </summary>
        public const string CValueType = "image";
        /// <summary>
        /// Fallback view size used by the store-based UpdateCheckImages when ImageView reports a
        /// width or height of 0; the single-layer overload returns instead of falling back.
        /// </summary>
        private const int IMAGE_DEFAULT_WIDTH = 920;
        private const int IMAGE_DEFAULT_HEIGHT = 517;
        #endregion
        #region Fields
        /////////////////////////////////////////////////////
        #region 渲染的数据结构隔断
        //displayStore：正在显示的数据
        private ConcurrentDictionary<string, ImageData> displayImageStore = new ConcurrentDictionary<string, ImageData>();
        /// <summary>
        /// Shape stores are keyed by the sender object and hold the last ValueEventArgs that sender
        /// delivered. The display pair is what the next draw reads. ExchangeBuffer swaps whole
        /// dictionary references between the pairs, so a store object can take each role in turn.
        /// </summary>
        private ConcurrentDictionary<object, object> displayShapeStore = new ConcurrentDictionary<object, object>();
        //bufferStore：下一列数据
        private ConcurrentDictionary<string, ImageData> bufferImageStore = new ConcurrentDictionary<string, ImageData>();
        /// <summary>
        /// Buffer pair collects the batch numbered BufferExecuteCount during normal operation.
        /// </summary>
        private ConcurrentDictionary<object, object> bufferShapeStore = new ConcurrentDictionary<object, object>();
        //sparestore，再下一列数据
        private ConcurrentDictionary<string, ImageData> spareImageStore = new ConcurrentDictionary<string, ImageData>();
        /// <summary>
        /// Spare pair collects the batch numbered SpareExecuteCount, which arrives while NeedFixed
        /// holds another batch for rendering.
        /// </summary>
        private ConcurrentDictionary<object, object> spareShapeStore = new ConcurrentDictionary<object, object>();
        #endregion
        ///////////////////////////////////////  
        uint executeCount;
        uint bufferExecuteCount;
        /// <summary>
        /// Batch number taken from a work status of 1. It is overwritten when a completion for a
        /// different batch arrives. No notification is raised on change.
        /// </summary>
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
        /// Batch number whose values are going into the buffer stores; P_ValueChanged clears those
        /// stores whenever a value with a new number arrives.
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
        /// Batch number whose values are going into the spare stores;
        /// OnPreduceResultCallBackArrived compares against it to decide whether a completed batch
        /// is rendered from spare.
        /// </summary>
        public uint SpareExecuteCount { get; set; }
        /// <summary>
        /// Last completion ValueEventArgs that arrived while a batch was fixed or rendering. Only
        /// one is kept, so a later one replaces an earlier one. It is consumed and cleared in
        /// ImageView_OnSetImageEnd.
        /// </summary>
        object needRenderSignal;

        /// <summary>
        /// ID of the procedure that owns the image source, set in UpdateImageSource and passed to
        /// GetDataSendFinishState while UpdateRender waits.
        /// </summary>
        private uint OwnerProcessID;
        /// <summary>
        /// Set when a new image is dispatched to ImageDataSource and cleared in
        /// ImageView_OnSetImageEnd; while true, completions for other batches are deferred.
        /// </summary>
        private bool isRendering = false;
        /// <summary>
        /// Batch number handed to the latest UpdateRender call; completions carrying this number
        /// are never deferred.
        /// </summary>
        private uint FixedExcuteCount = 0;
        /// <summary>
        /// Raised by UpdateRender on the buffer path and lowered after the swap; while raised,
        /// P_ValueChanged sends values of any other batch to the spare stores.
        /// </summary>
        private bool NeedFixed = false; //是否锁住不刷新
        /// <summary>
        /// Counterpart of NeedFixed for the spare path; only the completion handler consults it,
        /// and P_ValueChanged does not.
        /// </summary>
        private bool NeedFixedSpare = false;
        //是否缺省显示图片
        private bool _KeepLastResult = true;

        /// <summary>
        /// Full path of the main image object. SetImageToStore resolves it to decide which incoming
        /// image is stored under "SelectedImage".
        /// </summary>
        private string imageSourceInfo;
        /// <summary>
        /// Semicolon-separated list of shape object paths whose values are drawn over the image.
        /// </summary>
        private string shapeObjectPath;
        /// <summary>
        /// Path that ShapeList last saw; a difference from ShapeObjectPath forces the cached list
        /// to be rebuilt.
        /// </summary>
        private string tempShapeObjectPath;
        /// <summary>
        /// Cached objects resolved from ShapeObjectPath; it is rebuilt only when the path changes
        /// or the cache is null or empty.
        /// </summary>
        private System.Collections.IList shapeList;
        private System.Collections.IList shapeSourceList;

        /// <summary>
        /// OnSetImageEnd drives the shape and overlay drawing for every displayed image. On each
        /// Loaded event, any overlay image that ImageView no longer holds is added back.
        /// </summary>
        public ImageControl()
        {
            InitializeComponent();
            ImageView.OnSetImageEnd += ImageView_OnSetImageEnd;
            this.Loaded += (s, e) =>
            {
                CheckImageLayer();
            };
        }

        /// <summary>
        /// Routes one incoming value into a store pair. Example: NeedFixed is true with
        /// FixedExcuteCount 5, and a value for batch 6 arrives. SpareExecuteCount becomes 6, the
        /// spare stores are cleared and the value goes there. Later values of batch 6 also go to
        /// spare through the equality test. Once NeedFixed drops and batch 7 starts,
        /// BufferExecuteCount becomes 7, the buffer stores are cleared and batch 7 fills them.
        /// </summary>
        public void P_ValueChanged(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            if (e is ValueEventArgs valueEventArgs)
            {
                // && binds tighter than ||, so this reads (NeedFixed and a batch other than the
                // fixed one) or (a batch already routed to spare).
                if (NeedFixed && valueEventArgs.ExecuteCount != FixedExcuteCount || valueEventArgs.ExecuteCount == SpareExecuteCount)
                {
                    // Spare stores are cleared only on the first value of a new batch, so values
                    // of the same batch accumulate across calls.
                    if (valueEventArgs.ExecuteCount != SpareExecuteCount)
                    {
                        SpareExecuteCount = valueEventArgs.ExecuteCount;
                        spareImageStore.Clear();
                        spareShapeStore.Clear();
                    }
                    SetRenderDataToStore(sender, valueEventArgs, spareImageStore, spareShapeStore);
                    return;
                }
                //正常分支 
                if (valueEventArgs.ExecuteCount != BufferExecuteCount)
                {
                    BufferExecuteCount = valueEventArgs.ExecuteCount;
                    bufferImageStore.Clear();
                    bufferShapeStore.Clear();
                }
                // Spare and buffer holding the same batch number is only logged; the value is
                // still written to the buffer.
                if (SpareExecuteCount == BufferExecuteCount)
                {
                    LogHelper.Error($"错误，同一批数据进了两个不同的缓存.{nameof(BufferExecuteCount)} = {BufferExecuteCount}");
                }
                SetRenderDataToStore(sender, valueEventArgs, bufferImageStore, bufferShapeStore);
            }
        }

        /// <summary>
        /// Image-typed values are filed by role through SetImageToStore, and only when the sender
        /// is an Apps.XmlParser.Object. All other values are keyed by their sender, so each shape
        /// object keeps only its latest value within a batch.
        /// </summary>
        private void SetRenderDataToStore(object sender, ValueEventArgs valueEventArgs, ConcurrentDictionary<string, ImageData> imageStore, ConcurrentDictionary<object, object> shapeStore)
        {
            if (valueEventArgs.ValueType == CValueType || valueEventArgs.ValueType == "pixelinfoimage")
            {
                if (sender is Apps.XmlParser.Object obj)
                {
                    SetImageToStore(imageStore, obj, valueEventArgs);
                }
            }
            else
            {
                // An existing entry is overwritten and a new one added, so duplicates from the
                // same sender end up with the last value.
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
        /// Chooses the store key by matching the sender against the objects resolved from
        /// imageSourceInfo and the three overlay paths, in that order, and the first match wins.
        /// The main image is stored under "SelectedImage". Each overlay is stored under its own
        /// path, which equals the Uid given to its check image in AddCheckImage. A sender that
        /// matches none is not stored. A value that is not ImageData is stored as null because of
        /// the as cast.
        /// </summary>
        private void SetImageToStore(ConcurrentDictionary<string, ImageData> store, Apps.XmlParser.Object obj, ValueEventArgs valueEventArgs)
        {
            if (VmSolution.Instance?[imageSourceInfo] is Apps.XmlParser.Object imageSource && imageSource == obj)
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
            else if (VmSolution.Instance?[LayerOverlayInfo1] is Apps.XmlParser.Object LayerOverlayInfo1Source && LayerOverlayInfo1Source == obj)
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
            else if (VmSolution.Instance?[LayerOverlayInfo2] is Apps.XmlParser.Object LayerOverlayInfo2Source && LayerOverlayInfo2Source == obj)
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
            else if (VmSolution.Instance?[LayerOverlayInfo3] is Apps.XmlParser.Object LayerOverlayInfo3Source && LayerOverlayInfo3Source == obj)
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
        /// 根据回调类型通知UI渲染 
        /// </summary>
        public void OnPreduceResultCallBackArrived(object sender, EventArgs e)
        {
            if (e is ValueEventArgs args)
            {
                try
                {
                    // Only work-status payloads are handled; any other value passed through this
                    // event is ignored.
                    if (args.Value is VM.PlatformSDKCS.QualavexSdkDefine.QUALAVEX_MODULE_WORK_STAUS muduleState)
                    {
                        //nWorkStatus进程，手动模式，0，同一批数据处理完成通知；1，批首数据处理完成通知
                        //本意：批首数据处理完毕，就显示当前ExecuteCount的数据；nWorkStatus值有改变，就在当前批数据显示结束后更新为新的ExecuteCount
                        if (muduleState.nWorkStatus == 0)
                        {
                            // While a store is held or an image is still rendering, a completion
                            // for a different batch is parked instead of rendered. Example: batch
                            // 5 is rendering and completion 6 arrives; it waits in
                            // needRenderSignal until OnSetImageEnd replays it.
                            if ((NeedFixed || NeedFixedSpare || isRendering) && args.ExecuteCount != FixedExcuteCount)
                            {
                                needRenderSignal = args;
                                return;
                            }
                            // If the completed batch differs from ExecuteCount, the logged
                            // mismatch is resolved by adopting the completed batch number.
                            if (args.ExecuteCount != ExecuteCount)
                            {
                                LogHelper.Debug($"不应该进这个分支.args.ExecuteCount = {args.ExecuteCount}, {nameof(ExecuteCount)} = {ExecuteCount}");
                                ExecuteCount = args.ExecuteCount;
                            }
                            // A completed batch is rendered from spare exactly when its values
                            // were routed there by P_ValueChanged; otherwise the buffer is used.
                            var isSpare = args.ExecuteCount == SpareExecuteCount;
                            UpdateRender(args.ExecuteCount, isSpare);
                        }
                        else if (muduleState.nWorkStatus == 1)
                        {
                            //进程首数据处理完成,更新当前显示批次ExecuteCount为这批数据号，更新Render不是这批数据
                            ExecuteCount = muduleState.nExecuteCount;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception here is logged at debug level and swallowed, and no render
                    // state is changed.
                    LogHelper.Debug("Set isReadyToRender True in Exception.");
                }
            }
        }

        /// <summary>
        /// Fixes the batch on the calling thread before the task starts, so values of other batches
        /// that arrive afterwards go to spare at once. The waiting, swapping and image hand-off
        /// then run on a pool thread, with only the ImageDataSource assignment marshalled to the UI
        /// thread.
        /// </summary>
        private void UpdateRender(uint executeCount, bool isSpare = false)
        {
            // With no image currently shown, isRendering is reset before the new batch is fixed.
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

            // The polling loop runs off the UI thread, since sleeping there would freeze the
            // dispatcher for the whole wait.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    //一定要避免等UI渲染成功 图像显示花屏（数据层MATCH XML显示，渲染层显示Image发生竞态，同时发生自然会固定时间花屏四屏、三屏、两屏、一屏,杜绝图像界面花屏的可能性）
                    while (Apps.XmlParser.Object.GetDataSendFinishState(OwnerProcessID, executeCount))
                    {
                        //一定要用
                        System.Threading.Thread.Sleep(3);
                    }
                    //数据发送完毕
                    ExchangeBuffer(isSpare);
                    // Dropping the flag after the swap means values of the next batch go back to
                    // the buffer path.
                    if (isSpare)
                    {
                        NeedFixedSpare = false;
                    }
                    else
                    {
                        NeedFixed = false;
                    }
                    // A new selected image sets isRendering and is assigned at Background
                    // priority. Invoke blocks this task until the UI thread has run it. If the
                    // batch carries the same image reference already shown, nothing is dispatched.
                    if (displayImageStore.TryGetValue("SelectedImage", out ImageData newImage))
                    {
                        if (newImage != ImageDataSource)
                        {
                            isRendering = true;
                            this.Dispatcher.Invoke(() =>
                            {
                                ImageDataSource = newImage;
                            }, System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                    else if (!_KeepLastResult && !isRendering && newImage == null && newImage == null && newImage != ImageDataSource)
                    {
                        isRendering = true;
                        this.Dispatcher.Invoke(() =>
                        {
                            ImageDataSource = newImage;
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
                catch (Exception ex)
                {
                    // Render failures are logged with their stack trace; the flags set before the
                    // failure are not reset here.
                    LogHelper.frontedLog.Error("渲染异常：" + ex.Message + ex.StackTrace);
                }
            }
            );
        }

        /// <summary>
        /// 图像更新完成
        /// </summary>
        private void ExchangeBuffer(bool isSpare = false)
        {
            //交换buffer
            if (isSpare)
            {
                // Only the dictionary references are exchanged. The old display stores become the
                // spare stores and are cleared by P_ValueChanged when the next spare batch starts.
                var tempImageStore = displayImageStore;
                var tempShapeStore = displayShapeStore;
                displayImageStore = spareImageStore;
                displayShapeStore = spareShapeStore;
                spareImageStore = tempImageStore;
                spareShapeStore = tempShapeStore;
            }
            else
            {
                // The buffer path is the same exchange; the previous display dictionaries become
                // the buffer for the next batch.
                var tempImageStore = displayImageStore;
                var tempShapeStore = displayShapeStore;
                displayImageStore = bufferImageStore;
                displayShapeStore = bufferShapeStore;
                bufferImageStore = tempImageStore;
                bufferShapeStore = tempShapeStore;
            }
        }

        /// <summary>
        /// Runs after ImageView finishes setting an image. It draws shapes and overlays from the
        /// display stores, and the finally block always clears them, releases isRendering and
        /// replays a parked completion, even when drawing throws.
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

                //渲染结束再发送下一批数据不会闪烁
                if (needRenderSignal is ValueEventArgs args)
                {
                    if (args.ExecuteCount == SpareExecuteCount)
                    {
                        UpdateRender(args.ExecuteCount, true);
                    }
                    else if (args.ExecuteCount == BufferExecuteCount)
                    {
                        UpdateRender(args.ExecuteCount, false);
                    }
                    else if (Apps.XmlParser.Object.GetDataSendFinishState(OwnerProcessID, executeCount))
                    {
                        UpdateRender(args.ExecuteCount);
                    }

                }
                // The parked signal is dropped whether or not it was replayed, so each one is
                // acted on at most once.
                needRenderSignal = null;
            }
        }

        /// <summary>
        /// 图片渲染结束
        /// </summary>
        /// <param name="shapeStore"></param>
        /// <param name="imageStore"></param>
        private void UpdateShapesWithCallBackData(ConcurrentDictionary<object, object> shapeStore = null, ConcurrentDictionary<string, ImageData> imageStore = null)
        {
            // A null argument selects the display shape store. ImageView's external shapes and
            // OShapeList are emptied first, so every render rebuilds the overlay from scratch.
            var storeShape = shapeStore ?? displayShapeStore;
            ImageView.ClearExternShapes();
            OShapeList.Clear();
            var textUpdated = false;
            DrawShapesByStore(storeShape, out textUpdated);
            // The display shape store is cleared here even when a different store was passed in.
            displayShapeStore.Clear();
            storeShape = null;
            // Text objects are redrawn from their own current values only when the store held no
            // "Show Text" object; each displayed one is drawn at full quality and its value store
            // is then cleared.
            if (!textUpdated)
            {
                var textShapeList = TextShapeList;
                try
                {
                    //统一刷新文字
                    if (textShapeList.Count > 0)
                    {
                        foreach (Apps.XmlParser.Object obj in from p in textShapeList.OfType<object>() where p is Apps.XmlParser.Object select p)
                        {
                            if (obj != null && obj.IsDisplay)
                            {
                                DrawShapeHelper.DrawShapes(obj.GetValue() as List<object>, OShapeList, ImageView, isLowQuality: false);
                                obj.ClearValueStore();
                            }
                        }
                    };
                }
                catch (Exception ex)
                {
                    LogHelper.frontedLog.Error(ex);
                }
                finally
                {
                    textShapeList = null;
                }
            }

            //绑定外置图片
            UpdateCheckImages(imageStore);
        }
        /// <summary>
        /// For each check image, the image in the store whose key equals the image's Uid is looked
        /// up. It is rendered as a BGRA source at the view's size with that layer's transparency
        /// byte. Layers with no matching entry keep their current Source.
        /// </summary>
        public void UpdateCheckImages(ConcurrentDictionary<string, ImageData> imageStore = null)
        {
            var storeImage = imageStore ?? displayImageStore;
            // Declared outside the loop, so a layer without a TransparencyData entry reuses the
            // byte from the previous layer, or 0 for the first.
            byte imageTransparency = 0;
            int width = (int)ImageView.GetImageViewWidth();
            int height = (int)ImageView.GetImageViewHeight();
            // Example: a view reporting 0 by 300 is treated as 920 by 300; each dimension falls
            // back on its own.
            if (width == 0)
            {
                width = IMAGE_DEFAULT_WIDTH;
            }
            if (height == 0)
            {
                height = IMAGE_DEFAULT_HEIGHT;
            }
            foreach (System.Windows.Controls.Image checkImage in checkImageList)
            {
                ImageData imageData = null; 
                if (LayerOverlayInfo1 == checkImage.Uid)
                {
                    if (storeImage.Keys.Contains(LayerOverlayInfo1))
                    {
                        imageData = storeImage[LayerOverlayInfo1];
                    }
                }
                else if (LayerOverlayInfo2 == checkImage.Uid)
                {
                    if (storeImage.Keys.Contains(LayerOverlayInfo2))
                    {
                        imageData = storeImage[LayerOverlayInfo2];
                    }
                }
                else if (LayerOverlayInfo3 == checkImage.Uid)
                {
                    if (storeImage.Keys.Contains(LayerOverlayInfo3))
                    {
                        imageData = storeImage[LayerOverlayInfo3];
                    }
                }
                if (imageData != null)
                {
                    var transparencyData = imageTransparencyList.FirstOrDefault(p => p.key == checkImage.Uid);
                    if (transparencyData != null) imageTransparency = transparencyData.ImageTransparency;

                    // The shared converter is cleared before every layer, so each layer is built
                    // through the same instance in turn.
                    _byte2Image.Clear();
                    checkImage.Source = _byte2Image.BuiltBgraImageSource(imageData, width, height, imageTransparency);
                }
            }
            storeImage = null;
        }
        /// <summary>
        /// Draws every sender's latest value from a copied list of the store, skipping entries
        /// whose key is not an Apps.XmlParser.Object or whose value is not ValueEventArgs. A bare
        /// ImageData value is wrapped into a one-item list. textUpdated reports whether any drawn
        /// object was named "Show Text".
        /// </summary>
        private void DrawShapesByStore(ConcurrentDictionary<object, object> store, out bool textUpdated)
        {
            bool tempTextUpdated = false;
            
            foreach (var kv in store.ToList())
            {
                if (kv.Key is Apps.XmlParser.Object displayobj  && kv.Value is ValueEventArgs e)
                {
                    var shapes = e.Value as List<object>;
                    if (shapes == null && e.Value is ImageData tempdata)
                    {
                        shapes = new List<object> { tempdata };
                    }
                    DrawCurModuleUIResult(displayobj, e.ValueType, shapes);
                    if (displayobj.NameA == "Show Text")
                    {
                        tempTextUpdated = true;
                    }
                }
            }
            textUpdated = tempTextUpdated;
        }

        /// <summary>
        /// Makes sure OShapeList holds one MultiPoint with empty point and rectangle collections,
        /// then adds the shapes by type. "path" gets an arrow path followed by the shapes,
        /// "polygon" is rebuilt into fresh Polygon objects, and everything else goes through
        /// DrawShapeHelper at the object's quality setting. An exception is logged, and shapes
        /// added before it stay in the list.
        /// </summary>
        public void DrawCurModuleUIResult(Apps.XmlParser.Object displayobj, string shapeType, List<object> shapes)
        {
            try
            {
                if (!OShapeList.Any(p => p is IMultiPoint))
                {
                    var multiPoint = new Apps.Data.ShapeDefine.MultiPoint();
                    OShapeList.Add(multiPoint);
                    multiPoint.OutlinePoints = new ObservableCollection<IOutlinePoint>();
                    multiPoint.MicroPoints = new ObservableCollection<IMicroPoint>();
                    multiPoint.Rectangles = new ObservableCollection<IRectangle>();
                }
                // A null or empty path list adds nothing, not even the arrow path.
                if (shapeType == "path")
                {
                    if (shapes != null && shapes.Count > 0)
                    {
                        var arrowPath = Apps.Data.ShapeDefine.Path.GetArrowPath(shapes);
                        OShapeList.Add(arrowPath);
                        foreach (var shape in shapes)
                        {
                            OShapeList.Add(shape);
                        }
                    }
                }
                else if (shapeType == "polygon")
                {
                    // Every polygon of a result holds the result's whole pair of point arrays, so
                    // pointIndex runs on from one polygon into the next.
                    int pointIndex = 0;
                    foreach (var shape in shapes)
                    {
                        var sourcePolygon = shape as Apps.Data.ShapeDefine.Polygon;
                        var polygon = new Apps.Data.ShapeDefine.Polygon();
                        polygon.Opacity = sourcePolygon.Opacity;
                        polygon.Color = sourcePolygon.Color;
                        polygon.FillColor = sourcePolygon.FillColor;
                        polygon.StrokeThickness = sourcePolygon.StrokeThickness;
                        polygon.Tips = sourcePolygon.Tips;
                        // A polygon with 2 or fewer points or a missing array is not added and
                        // does not advance pointIndex. Example: two polygons of 4 points over
                        // arrays of length 8 read indexes 0–3 and then 4–7. If the arrays run out
                        // first, the polygon is still added with the points read so far.
                        if (sourcePolygon.PointNum > 2 && sourcePolygon.PointXArray != null && sourcePolygon.PointYArray != null)
                        {
                            for (int i = 0; i < sourcePolygon.PointNum; i++)
                            {
                                if (pointIndex < sourcePolygon.PointXArray.Length && pointIndex < sourcePolygon.PointYArray.Length)
                                {
                                    // Elements are parsed through their string form with the
                                    // current culture, so any element type whose text parses as a
                                    // double is accepted; a parse failure ends the whole call in
                                    // the catch.
                                    double x = double.Parse(sourcePolygon.PointXArray.GetValue(pointIndex).ToString());
                                    double y = double.Parse(sourcePolygon.PointYArray.GetValue(pointIndex).ToString());
                                    polygon.PolygonPoints.Add(new System.Windows.Point(x, y));
                                    pointIndex++;
                                }
                            }
                            OShapeList.Add(polygon);
                        }
                    }
                }
                else
                {
                    DrawShapeHelper.DrawShapes(shapes, OShapeList, ImageView, displayobj.IsLowQuality);
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }
        #region 缓存


        //launch base cahce image
        #region imageCache

        //the field _byte2Image uses to transorm byte data to a tempBitampImageSource and caches it
        Byte2ImageSource _byte2Image = new Byte2ImageSource();
        #endregion
        #endregion

        #region layerControl

        // 外部图片控件集合
        public ObservableCollection<System.Windows.Controls.Image> checkImageList = new ObservableCollection<System.Windows.Controls.Image>() { };
        /// <summary>
        /// One slot per overlay property: index 0, 1 and 2 serve LayerOverlayInfo1, 2 and 3. Each
        /// slot supplies the alpha byte passed to BuiltBgraImageSource and a ZIndex, so layer 3
        /// (ZIndex 102) stacks above layers 1 and 2. While a slot is in use, its key holds the
        /// layer's path.
        /// </summary>
        public ObservableCollection<TransparencyData> imageTransparencyList = new ObservableCollection<TransparencyData>()
        {
            new TransparencyData (){ImageTransparency = 191, ZIndex =100,IsUsed = false},
            new TransparencyData (){ImageTransparency = 127, ZIndex =101,IsUsed = false},
            new TransparencyData (){ImageTransparency = 63,  ZIndex =102,IsUsed = false},
        };

        #endregion
        #endregion
        /// <summary>
        /// The bound display object for the main image; every change runs OnImageSourceChanged,
        /// which moves the subscriptions.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(IVmDisplayObject), typeof(ImageControl), new PropertyMetadata(null, OnImageSourceChanged));
        public IVmDisplayObject ImageSource
        {
            get { return (IVmDisplayObject)GetValue(ImageSourceProperty); }
            set { this.SetValue(ImageSourceProperty, value); }
        }
        /// <summary>
        /// The old source is unregistered using its own full path. The path is
        /// reset only afterwards and then set from the new object's full path.
        /// </summary>
        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var imageControl = (ImageControl)d;

            // The old object's own path is used because the ImageSourceInfo setter has already
            // written the new path into imageSourceInfo before assigning ImageSource.
            if (e.OldValue is IVmDisplayObject oldImageSource)
            {
                imageControl.RemoveImageSource((oldImageSource as IVmFullPath)?.FullPath, oldImageSource);
            }

            // If the new value is null or not an IVmDisplayObject, imageSourceInfo stays null and
            // SetImageToStore no longer recognises a main image.
            imageControl.imageSourceInfo = null;

            if (e.NewValue is IVmDisplayObject newImageSource)
            {
                // UpdateImageSource takes its flow name from this path, so the field has to be set
                // before the call.
                imageControl.imageSourceInfo = (newImageSource as IVmFullPath)?.FullPath;
                imageControl.UpdateImageSource();
            }
        }
        /// <summary>
        /// 图像数据源
        /// </summary>
        public object ImageDataSource
        {
            get { return imageDataSource; }
            set
            {
                // A reference comparison, so PropertyChanged fires only for a different object;
                // UpdateRender assigns it through the dispatcher.
                if (imageDataSource != value)
                {
                    imageDataSource = value;
                    OnPropertyChanged("ImageDataSource");
                }
            }
        }
        object imageDataSource = null;

        [System.ComponentModel.Editor(typeof(BindingPathCollectionEditor), typeof(string))]

        public string ImageSourceInfo
        {
            get { return imageSourceInfo; }
            set
            {
                if (imageSourceInfo != value)
                {
                    // In design mode, clearing the image path also clears the shape path and all
                    // overlay paths. Setting a path drops every linked path that does not start
                    // with the new path's flow name. Example: "Flow1.Mod.Out.Img" gives flowName
                    // "Flow1", so a ShapeObjectPath beginning with "Flow2" is cleared.
                    if (IsDesignMode)
                    {
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            if (!string.IsNullOrWhiteSpace(ShapeObjectPath))
                            {
                                this.ShapeObjectPath = string.Empty;
                            }
                            if (!string.IsNullOrWhiteSpace(LayerOverlayInfo1))
                            {
                                LayerOverlayInfo1 = null;
                            }
                            if (!string.IsNullOrWhiteSpace(LayerOverlayInfo2))
                            {
                                LayerOverlayInfo2 = null;
                            }
                            if (!string.IsNullOrWhiteSpace(LayerOverlayInfo3))
                            {
                                LayerOverlayInfo3 = null;
                            }
                        }
                        else
                        {
                            // The flow name is the text before the first dot; a value without a
                            // dot leaves it empty and nothing is cleared.
                            string flowName = string.Empty;
                            int index = value.IndexOf('.');
                            if (index > -1)
                            {
                                flowName = value.Substring(0, index);
                            }
                            if (!string.IsNullOrWhiteSpace(flowName))
                            {
                                if (!string.IsNullOrWhiteSpace(ShapeObjectPath) && !ShapeObjectPath.StartsWith(flowName))
                                {
                                    this.ShapeObjectPath = string.Empty;
                                }
                                if (!string.IsNullOrWhiteSpace(LayerOverlayInfo1) && !LayerOverlayInfo1.StartsWith(flowName))
                                {
                                    LayerOverlayInfo1 = null;
                                }
                                if (!string.IsNullOrWhiteSpace(LayerOverlayInfo2) && !LayerOverlayInfo2.StartsWith(flowName))
                                {
                                    LayerOverlayInfo2 = null;
                                }
                                if (!string.IsNullOrWhiteSpace(LayerOverlayInfo3) && !LayerOverlayInfo3.StartsWith(flowName))
                                {
                                    LayerOverlayInfo3 = null;
                                }
                            }
                        }
                    }
                    // If ImageSource then actually changes, OnImageSourceChanged rewrites this
                    // field to null and then to the new object's FullPath, so afterwards it holds
                    // the resolved path. If ImageSource stays the same, the typed value remains.
                    imageSourceInfo = value;

                    //设置ImageSource
                    if (!string.IsNullOrEmpty(imageSourceInfo))
                    {
                        try
                        {
                            // A failed lookup only logs and leaves ImageSource null; an exception
                            // also sets it to null.
                            ImageSource = VmSolution.Instance?[imageSourceInfo] as Apps.XmlParser.Object;
                            if (ImageSource == null)
                            {
                                LogHelper.frontedLog.Error($"Get ImageSource NG. {nameof(VmSolution) }.{nameof(VmSolution.Instance)}?[\"{imageSourceInfo}\"] == null ");
                            }
                            else
                            {
                                LogHelper.frontedLog.Info($"Get ImageSource OK. {nameof(VmSolution) }.{nameof(VmSolution.Instance)}?[\"{imageSourceInfo}\"] OK.");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.frontedLog.ErrorFormat($"VmSolution.Instance?[{{0}}]_NG{imageSourceInfo}");
                            LogHelper.frontedLog.Error(ex);
                            ImageSource = null;
                        }
                    }
                    else
                    {
                        ImageSource = null;
                    }

                    // PropertyChanged is raised only in design mode.
                    if (IsDesignMode)
                    {
                        OnPropertyChanged("ImageSourceInfo");
                    }
                }
            }
        }
        #region KeepLastResult

        /// <summary>
        /// Defaults to true. The callback mirrors the value into _KeepLastResult, which
        /// UpdateRender's pool-thread task reads, because a DependencyObject's values can only be
        /// read on its own thread.
        /// </summary>
        public static readonly DependencyProperty KeepLastResultProperty =
            DependencyProperty.Register(nameof(KeepLastResult), typeof(bool), typeof(ImageControl), new PropertyMetadata(true, OnKeepLastResultChanged));

        private static void OnKeepLastResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageControl imageControl = (ImageControl)d;
            if (e.NewValue != null)
            {
                // The new value goes through ToString and bool.TryParse, so a value that does not
                // parse leaves false in _KeepLastResult.
                bool.TryParse(e.NewValue.ToString(), out imageControl._KeepLastResult);
            }
        }

        /// <summary>
        /// 为假时，在运行时流程中重新勾选复选框时（disable状态改为enable状态）会显示空白图
        /// 为真时，重新勾选沿用原来的值
        /// </summary>
        public bool KeepLastResult
        {
            get { return (bool)GetValue(KeepLastResultProperty); }
            set { this.SetValue(KeepLastResultProperty, value); }
        }

        #endregion
        /// <summary>
        /// Registered on ShowStatusBar: it copies the new boolean into
        /// ImageView.IsDisplayPixelAuto.
        /// </summary>
        private static void OnShowToolsBarValueChaned(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageControl imageContorl = (ImageControl)d;
            if ((bool)(e).NewValue)
            {
                imageContorl.ImageView.IsDisplayPixelAuto = true;
            }
            else
            {
                imageContorl.ImageView.IsDisplayPixelAuto = false;
            }
        }

        /// <summary>
        /// Defaults to true; each change runs OnShowToolsBarValueChaned.
        /// </summary>
        public static readonly DependencyProperty ShowStatusBarProperty =
            DependencyProperty.Register(nameof(ShowStatusBar), typeof(bool), typeof(ImageControl), new PropertyMetadata(true, OnShowToolsBarValueChaned));
        public bool ShowStatusBar
        {
            get { return (bool)GetValue(ShowStatusBarProperty); }
            set { this.SetValue(ShowStatusBarProperty, value); }
        }
        public static readonly DependencyProperty ShowToolsBarProperty =
            DependencyProperty.Register(nameof(ShowToolsBar), typeof(bool), typeof(ImageControl), new PropertyMetadata(true));
        public bool ShowToolsBar
        {
            get { return (bool)GetValue(ShowToolsBarProperty); }
            set { this.SetValue(ShowToolsBarProperty, value); }
        }

        public static readonly DependencyProperty ShowCrossProperty =
            DependencyProperty.Register(nameof(ShowCross), typeof(bool), typeof(ImageControl), new PropertyMetadata(false));
        public bool ShowCross
        {
            get { return (bool)GetValue(ShowCrossProperty); }
            set { this.SetValue(ShowCrossProperty, value); }
        }

        public static readonly DependencyProperty CrossBrushProperty =
            DependencyProperty.Register(nameof(CrossBrush), typeof(System.Windows.Media.Brush), typeof(ImageControl), new PropertyMetadata(null));
        public System.Windows.Media.Brush CrossBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(CrossBrushProperty); }
            set { this.SetValue(CrossBrushProperty, value); }
        }

        public static readonly DependencyProperty CrossThicknessProperty =
            DependencyProperty.Register(nameof(CrossThickness), typeof(double), typeof(ImageControl), new PropertyMetadata(0d));
        /// <summary>
        /// The design-time value of the cross thickness is converted through CrossWidthConverter.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(CrossWidthConverter))]
        public double CrossThickness
        {
            get { return (double)GetValue(CrossThicknessProperty); }
            set { this.SetValue(CrossThicknessProperty, value); }
        }

        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register(nameof(HorizontalOffset), typeof(double), typeof(ImageControl), new PropertyMetadata(0d));
        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { this.SetValue(HorizontalOffsetProperty, value); }
        }

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register(nameof(VerticalOffset), typeof(double), typeof(ImageControl), new PropertyMetadata(0d));
        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { this.SetValue(VerticalOffsetProperty, value); }
        }

        /// <summary>
        /// Defaults to true; BtnToolLock_Click sets it to false while the lock toggle is checked.
        /// </summary>
        public static readonly DependencyProperty DragAndTransformEanbleProperty =
            DependencyProperty.Register(nameof(DragAndTransformEanble), typeof(bool), typeof(ImageControl), new PropertyMetadata(true));
        public bool DragAndTransformEanble
        {
            get { return (bool)GetValue(DragAndTransformEanbleProperty); }
            set { this.SetValue(DragAndTransformEanbleProperty, value); }
        }

        /// <summary>
        /// One collection instance for the control's lifetime; each render clears and refills it
        /// rather than replacing it.
        /// </summary>
        private ObservableCollection<object> oshapeList = new ObservableCollection<object> { };

        /// <summary>
        /// 渲染图形——同时items允许增减
        /// </summary>
        public ObservableCollection<object> OShapeList
        {
            get { return oshapeList; }
        }

        public static readonly DependencyProperty ShapeObjectPathSourceProperty =
            DependencyProperty.Register(nameof(ShapeObjectPathSource), typeof(object), typeof(ImageControl), new PropertyMetadata(null, OnShapeObjectPathSourceChanged));
        public object ShapeObjectPathSource
        {
            get { return (object)GetValue(ShapeObjectPathSourceProperty); }
            set { this.SetValue(ShapeObjectPathSourceProperty, value); }
        }
        /// <summary>
        /// The field is switched to the old path so RemoveShapeList, which reads ShapeList,
        /// resolves and unsubscribes the old objects. It is then switched to the new path. Because
        /// ShapeList rebuilds whenever the path differs from tempShapeObjectPath, each switch
        /// yields the objects of the path in place at that moment. Example: "A.x" to "B.y"
        /// unsubscribes the objects of "A.x", then subscribes those of "B.y".
        /// </summary>
        private static void OnShapeObjectPathSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ic = (ImageControl)d;
            var oldShapePathSource = e.OldValue;
            var newShapePathSource = e.NewValue;
            if (oldShapePathSource != null)
            {
                ic.shapeObjectPath = oldShapePathSource.ToString();
                ic.RemoveShapeList();
            }
            if (newShapePathSource != null)
            {
                ic.shapeObjectPath = newShapePathSource.ToString();
                // The ShapeObjectPath change notification is raised only when a new non-null
                // source is present.
                ic.OnPropertyChanged("ShapeObjectPath");
                ic.UpdateShapeList();
            }
            else
            {
                // A null new value leaves the path null after the old objects are released.
                ic.shapeObjectPath = null;
            }
        }
        [System.ComponentModel.Editor(typeof(ShapeBindingPathEditor), typeof(string))]
        public string ShapeObjectPath
        {
            get { return shapeObjectPath; }
            set
            {
                // The field is set before ShapeObjectPathSource; the change callback puts the old
                // path back to release the old objects, then takes the new one. The value is also
                // written back to the XAML.
                var oldValue = shapeObjectPath;
                if (value == oldValue)
                {
                    return;
                }
                this.shapeObjectPath = value;
                ShapeObjectPathSource = value;
                this.SetValueToXaml(nameof(ShapeObjectPath), shapeObjectPath);
            }
        }

        /// <summary>
        /// Resolves each ';'-separated part through VmSolution.Instance. Example: "F.A.Out;F.B.Out"
        /// gives two lookups in order. The result is cached until the path changes or the cache is
        /// null or empty. A failure is logged, and an empty list is returned without touching the
        /// cache.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Collections.IList ShapeList
        {
            get
            {
                try
                {
                    bool isPath = false;
                    // Reading this property records the current path, so the next read reuses the
                    // cache unless the path moves on.
                    if (this.tempShapeObjectPath != this.ShapeObjectPath)
                    {
                        this.tempShapeObjectPath = this.ShapeObjectPath;
                        isPath = true;
                    }
                    var arr = ShapeObjectPath?.Split(';');
                    if (arr == null || arr.Count() == 0)
                    {
                        return new List<object>();
                    }
                    if (shapeList == null || shapeList.Count == 0 || isPath == true)
                    {
                        shapeList = (arr.Select(p => (object)VmSolution.Instance[p]).ToList()) ?? new List<object>();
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
        private string layerOverlayInfo1;
        private string layerOverlayInfo2;
        private string layerOverlayInfo3;

        public static readonly DependencyProperty LayerOverlayInfo1SourceProperty =
            DependencyProperty.Register(nameof(LayerOverlayInfo1Source), typeof(IVmDisplayObject), typeof(ImageControl), new PropertyMetadata(null, OnLayerOverlayInfo1SourceChanged));
        public IVmDisplayObject LayerOverlayInfo1Source
        {
            get { return (IVmDisplayObject)GetValue(LayerOverlayInfo1SourceProperty); }
            set { this.SetValue(LayerOverlayInfo1SourceProperty, value); }
        }
        /// <summary>
        /// The old object is unsubscribed and its check image removed from slot 0. The new object
        /// gets a check image in slot 0, with slot 0's transparency and ZIndex, and is subscribed.
        /// The field ends up as the new object's FullPath, or null.
        /// </summary>
        private static void OnLayerOverlayInfo1SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var imageViewBox = (ImageControl)d;
            if (e.OldValue is IVmDisplayObject oldImageSource)
            {
                var name = (oldImageSource as IVmFullPath)?.FullPath;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    imageViewBox.RemoveLayerOverlayImageSource(name);
                    imageViewBox.RemoveCheckImage(name, 0);
                }
            }
            // Reset before the new value is read, so a new object without a FullPath leaves layer
            // 1 unset, with no check image and no subscription.
            imageViewBox.layerOverlayInfo1 = null;
            if (e.NewValue is IVmDisplayObject newImageSource)
            {
                imageViewBox.layerOverlayInfo1 = (newImageSource as IVmFullPath)?.FullPath;
                if (!string.IsNullOrWhiteSpace(imageViewBox.layerOverlayInfo1))
                {
                    imageViewBox.AddCheckImage(imageViewBox.layerOverlayInfo1, 0);
                    imageViewBox.UpdateLayerOverlayImageSource(imageViewBox.layerOverlayInfo1);
                }
            }
        }

        public static readonly DependencyProperty LayerOverlayInfo2SourceProperty =
            DependencyProperty.Register(nameof(LayerOverlayInfo2Source), typeof(IVmDisplayObject), typeof(ImageControl), new PropertyMetadata(null, OnLayerOverlayInfo2SourceChanged));
        public IVmDisplayObject LayerOverlayInfo2Source
        {
            get { return (IVmDisplayObject)GetValue(LayerOverlayInfo2SourceProperty); }
            set { this.SetValue(LayerOverlayInfo2SourceProperty, value); }
        }
        /// <summary>
        /// The same sequence as layer 1, using slot 1.
        /// </summary>
        private static void OnLayerOverlayInfo2SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var imageViewBox = (ImageControl)d;
            if (e.OldValue is IVmDisplayObject oldImageSource)
            {
                var name = (oldImageSource as IVmFullPath)?.FullPath;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    imageViewBox.RemoveLayerOverlayImageSource(name);
                    imageViewBox.RemoveCheckImage(name, 1);
                }
            }
            imageViewBox.layerOverlayInfo2 = null;
            if (e.NewValue is IVmDisplayObject newImageSource)
            {
                imageViewBox.layerOverlayInfo2 = (newImageSource as IVmFullPath)?.FullPath;
                if (!string.IsNullOrWhiteSpace(imageViewBox.layerOverlayInfo2))
                {
                    imageViewBox.AddCheckImage(imageViewBox.layerOverlayInfo2, 1);
                    imageViewBox.UpdateLayerOverlayImageSource(imageViewBox.layerOverlayInfo2);
                }
            }
        }

        public static readonly DependencyProperty LayerOverlayInfo3SourceProperty =
            DependencyProperty.Register(nameof(LayerOverlayInfo3Source), typeof(IVmDisplayObject), typeof(ImageControl), new PropertyMetadata(null, OnLayerOverlayInfo3SourceChanged));
        public IVmDisplayObject LayerOverlayInfo3Source
        {
            get { return (IVmDisplayObject)GetValue(LayerOverlayInfo3SourceProperty); }
            set { this.SetValue(LayerOverlayInfo3SourceProperty, value); }
        }
        /// <summary>
        /// The same sequence as layer 1, using slot 2.
        /// </summary>
        private static void OnLayerOverlayInfo3SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var imageViewBox = (ImageControl)d;
            if (e.OldValue is IVmDisplayObject oldImageSource)
            {
                var name = (oldImageSource as IVmFullPath)?.FullPath;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    imageViewBox.RemoveLayerOverlayImageSource(name);
                    imageViewBox.RemoveCheckImage(name, 2);
                }
            }
            imageViewBox.layerOverlayInfo3 = null;
            if (e.NewValue is IVmDisplayObject newImageSource)
            {
                imageViewBox.layerOverlayInfo3 = (newImageSource as IVmFullPath)?.FullPath;

                if (!string.IsNullOrWhiteSpace(imageViewBox.layerOverlayInfo3))
                {
                    imageViewBox.AddCheckImage(imageViewBox.layerOverlayInfo3, 2);
                    imageViewBox.UpdateLayerOverlayImageSource(imageViewBox.layerOverlayInfo3);
                }
            }
        }

        [System.ComponentModel.Editor(typeof(BindingPathCollectionEditor), typeof(string))]
        public string LayerOverlayInfo1
        {
            get { return layerOverlayInfo1; }
            set
            {
                // A rejected value (design mode only) leaves the field, the XAML and the source
                // unchanged. An accepted one is written to the field and the XAML, then resolved.
                // The source's change callback then overwrites the field with the object's
                // FullPath.
                if (layerOverlayInfo1 != value)
                {
                    if (!LayerOverlayInfoCheck(value, nameof(LayerOverlayInfo1)))
                    {
                        return;
                    }
                    layerOverlayInfo1 = value;
                    this.SetValueToXaml(nameof(LayerOverlayInfo1), layerOverlayInfo1);
                    if (!string.IsNullOrEmpty(layerOverlayInfo1))
                    {
                        LayerOverlayInfo1Source = VmSolution.Instance?[layerOverlayInfo1] as Apps.XmlParser.Object;
                    }
                    else
                    {
                        LayerOverlayInfo1Source = null;
                    }
                }
            }
        }
        [System.ComponentModel.Editor(typeof(BindingPathCollectionEditor), typeof(string))]
        public string LayerOverlayInfo2
        {
            get { return layerOverlayInfo2; }
            set
            {
                // Same sequence as LayerOverlayInfo1, for layer 2.
                if (layerOverlayInfo2 != value)
                {
                    if (!LayerOverlayInfoCheck(value, nameof(LayerOverlayInfo2)))
                    {
                        return;
                    }
                    layerOverlayInfo2 = value;
                    this.SetValueToXaml(nameof(LayerOverlayInfo2), layerOverlayInfo2);
                    if (!string.IsNullOrEmpty(layerOverlayInfo2))
                    {
                        LayerOverlayInfo2Source = VmSolution.Instance?[layerOverlayInfo2] as Apps.XmlParser.Object;
                    }
                    else
                    {
                        LayerOverlayInfo2Source = null;
                    }
                }
            }
        }
        [System.ComponentModel.Editor(typeof(BindingPathCollectionEditor), typeof(string))]
        public string LayerOverlayInfo3
        {
            get { return layerOverlayInfo3; }
            set
            {
                // Same sequence as LayerOverlayInfo1, for layer 3.
                if (layerOverlayInfo3 != value)
                {
                    if (!LayerOverlayInfoCheck(value, nameof(LayerOverlayInfo3)))
                    {
                        return;
                    }
                    layerOverlayInfo3 = value;
                    this.SetValueToXaml(nameof(LayerOverlayInfo3), layerOverlayInfo3);
                    if (!string.IsNullOrEmpty(layerOverlayInfo3))
                    {
                        LayerOverlayInfo3Source = VmSolution.Instance?[layerOverlayInfo3] as Apps.XmlParser.Object;
                    }
                    else
                    {
                        LayerOverlayInfo3Source = null;
                    }
                }
            }
        }

        /// <summary>
        /// Outside design mode every value passes. In design mode it rejects an overlay set with no
        /// image source, a path already used by another overlay, and a four-part path whose first
        /// segment differs from a four-part image path. Each rejection raises a validation event
        /// and shows a warning. Example: image "F1.a.b.c" and overlay "F2.a.b.c" is rejected;
        /// three-part paths are not compared.
        /// </summary>
        private bool LayerOverlayInfoCheck(string value, string propertyName)
        {
            if (IsDesignMode)
            {
                if (string.IsNullOrWhiteSpace(ImageSourceInfo) && !string.IsNullOrWhiteSpace(value))
                {
                    ICSharpCode.WpfDesign.XamlDom.XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new ICSharpCode.WpfDesign.XamlDom.PropertyTransValidateEventArgs(propertyName));
                    VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_CheckImageEmptyTip", VM.Controls.MessageIcons.Warning, true);
                    return false;
                }
                // Check image Uids are the overlay paths set in AddCheckImage, so this catches the
                // same path bound to two overlay properties.
                if (checkImageList.Any(a => a.Uid == value))
                {
                    ICSharpCode.WpfDesign.XamlDom.XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new ICSharpCode.WpfDesign.XamlDom.PropertyTransValidateEventArgs(propertyName));
                    VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_NameRepeat", VM.Controls.MessageIcons.Warning, true);
                    return false;
                }
                string[] flows = ImageSourceInfo?.Split('.');
                string[] flowLays = value?.Split('.');
                if (flows != null && flows.Count() == 4 && flowLays != null && flowLays.Count() == 4 && (flows[0] != flowLays[0]))
                {
                    ICSharpCode.WpfDesign.XamlDom.XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new ICSharpCode.WpfDesign.XamlDom.PropertyTransValidateEventArgs(propertyName));
                    VM.Controls.DorderixMessageBox.Show("Lang_InfoTips", "Lang_DataUnderTheSameFlow", VM.Controls.MessageIcons.Warning, true);
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Adds nothing once three check images exist. Otherwise it marks slot inputIndex as used
        /// under this name and creates an image whose Uid is the name. That Uid later selects the
        /// store entry in UpdateCheckImages. The image is added as a layer of ImageView at the
        /// slot's ZIndex.
        /// </summary>
        public void AddCheckImage(string strCheckImageName, int inputIndex)
        {
            int indexZ = 0;
            if (checkImageList.Count < 3)
            {
                var data = imageTransparencyList[inputIndex];
                indexZ = data.ZIndex;
                byte transparency = data.ImageTransparency;
                data.IsUsed = true;
                data.key = strCheckImageName;

                System.Windows.Controls.Image checkImage = new System.Windows.Controls.Image();
                checkImage.Uid = strCheckImageName;
                //New event handler      
                checkImage.MouseLeftButtonDown += checkImage_PreviewMouseLeftButtonDown;
                checkImage.MouseLeftButtonUp += checkImage_PreviewMouseLeftButtonUp;
                checkImage.MouseEnter += checkImage_MouseEnter;
                checkImage.MouseMove += checkImage_MouseMove;
                checkImage.MouseWheel += checkImage_MouseWheel;

                // A non-hit-testable element receives no mouse hits, so clicks pass through to
                // what lies beneath the layer.
                checkImage.IsHitTestVisible = false;
                checkImage.Focusable = true;
                // Nearest-neighbour scaling keeps individual pixels sharp when the view is zoomed.
                checkImage.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);

                ImageView.AddImageLayer(checkImage);
                Panel.SetZIndex(checkImage, indexZ);
                checkImageList.Add(checkImage);
            }
        }
        /// <summary>
        /// Finds the layer by Uid, detaches its handlers, removes it from the list and the view,
        /// and frees slot inputIndex. If no image has that Uid, the slot is left as it is.
        /// </summary>
        public void RemoveCheckImage(string strCheckImageName, int inputIndex)
        {
            var checkImage = checkImageList.FirstOrDefault(p => p.Uid == strCheckImageName);
            if (checkImage != null)
            {
                //Remove event handler
                checkImage.MouseLeftButtonDown -= checkImage_PreviewMouseLeftButtonDown;
                checkImage.MouseLeftButtonUp -= checkImage_PreviewMouseLeftButtonUp;
                checkImage.MouseEnter -= checkImage_MouseEnter;
                checkImage.MouseMove -= checkImage_MouseMove;
                checkImage.MouseWheel -= checkImage_MouseWheel;

                checkImageList.Remove(checkImage);
                ImageView.RemoveImageLayer(checkImage);

                var data = imageTransparencyList[inputIndex];
                if (data != null)
                {
                    data.key = null;
                    data.IsUsed = false;
                }

                checkImage = null;
            }
        }
        /// <summary>
        /// Updates one overlay directly rather than from a store. Unlike the store overload, a zero
        /// view width or height makes it return without drawing. A null imageData, or a path
        /// without a check image, leaves the layer unchanged.
        /// </summary>
        public void UpdateCheckImages(string iVmFullPath, ImageData imageData)
        {
            //外部图片透明度默认为0                       
            byte imageTransparency = 0;

            int width = (int)ImageView.GetImageViewWidth();
            int height = (int)ImageView.GetImageViewHeight();

            if (width == 0 || height == 0) return;

            var checkImage = checkImageList.FirstOrDefault(f => f.Uid == iVmFullPath);
            if (checkImage == null)
                return;

            if (imageData != null)
            {
                var transparencyData = imageTransparencyList.FirstOrDefault(p => p.key == checkImage.Uid);
                if (transparencyData != null) imageTransparency = transparencyData.ImageTransparency;

                _byte2Image.Clear();
                checkImage.Source = _byte2Image.BuiltBgraImageSource(imageData, width, height, imageTransparency);
            }
        }

        /// <summary>
        /// Detaches every layer from ImageView, empties the list and frees all three transparency
        /// slots.
        /// </summary>
        public void ClearImageLayer()
        {
            foreach (var checkimage in checkImageList)
            {
                ImageView.RemoveImageLayer(checkimage);
            }
            checkImageList.Clear();
            foreach (TransparencyData data in imageTransparencyList)
            {
                data.key = null;
                data.IsUsed = false;
            }
        }

        /// <summary>
        /// Applies to all three overlay paths; empty paths are skipped inside the single-path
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
        /// Removing before adding means repeated calls leave one subscription. Delegates built from
        /// the same target and method compare equal, so the fresh delegate removes the earlier one.
        /// </summary>
        private void UpdateLayerOverlayImageSource(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
            {
                if (VmSolution.Instance?[Name] is not Apps.XmlParser.Object LayerOverlayInfoSource)
                {
                    return;
                }
                LayerOverlayInfoSource.SetOutputFilter();
                WeakEventManager<Apps.XmlParser.Object, EventArgs>.RemoveHandler(LayerOverlayInfoSource, nameof(LayerOverlayInfoSource.ValueChanged), new EventHandler<EventArgs>(this.P_ValueChanged));
                WeakEventManager<Apps.XmlParser.Object, EventArgs>.AddHandler(LayerOverlayInfoSource, nameof(LayerOverlayInfoSource.ValueChanged), new EventHandler<EventArgs>(this.P_ValueChanged));
            }
        }

        /// <summary>
        /// Undoes UpdateLayerOverlayImageSource for one path: the output filter is removed and the
        /// handler detached. An empty or unresolved path does nothing.
        /// </summary>
        private void RemoveLayerOverlayImageSource(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
            {

                if (VmSolution.Instance?[Name] is not Apps.XmlParser.Object LayerOverlayInfoSource)
                {
                    return;
                }
                LayerOverlayInfoSource.RemoveOutputFilter();
                WeakEventManager<Apps.XmlParser.Object, EventArgs>.RemoveHandler(LayerOverlayInfoSource, nameof(LayerOverlayInfoSource.ValueChanged), new EventHandler<EventArgs>(this.P_ValueChanged));
            }
        }

        /// <summary>
        /// Each forwarding handler re-raises the same event args on ImageView.SourceImage.
        /// </summary>
        private void checkImage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ImageView.SourceImage.RaiseEvent(e);
        }

        private void checkImage_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ImageView.SourceImage.RaiseEvent(e);
        }

        private void checkImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.ImageView.SourceImage.RaiseEvent(e);
        }

        private void checkImage_MouseMove(object sender, MouseEventArgs e)
        {
            this.ImageView.SourceImage.RaiseEvent(e);
        }
        private void checkImage_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ImageView.SourceImage.RaiseEvent(e);
        }

        private void BtnToolZoomOut_Click(object sender, RoutedEventArgs e)
        {
            ImageView.Enlarge();
        }

        private void BtnToolZoomIn_Click(object sender, RoutedEventArgs e)
        {
            ImageView.Shrink();
        }

        private void BtnToolRegionScale_Click(object sender, RoutedEventArgs e)
        {
            ImageView.Init();
        }

        /// <summary>
        /// A WPF element can have only one parent, so ImageView and the cross lines are removed
        /// from the grid before being placed in the full-screen window. ShowDialog blocks until
        /// that window closes, then the elements come back. The tool strip is taken out during full
        /// screen and not shown there.
        /// </summary>
        private void BtnToolFullScreen_Click(object sender, RoutedEventArgs e)
        {
            var fs = LanvoTo.Controls.FullScreen.Instance;
            fs.DataContext = this.imageControlGrid.DataContext;

            // Adding ImageView to the full-screen window while it still sits in this grid would
            // throw, so this removal has to come first.
            this.imageControlGrid.Children.Remove(ImageView);//very important
            this.imageControlGrid.Children.Remove(this.uniformGridTools);
            this.imageControlGrid.Children.Remove(this.rectangleVertical);
            this.imageControlGrid.Children.Remove(this.rectangleHorizontal);

            fs.SetChild(ImageView);
            fs.SetChild(this.rectangleVertical);
            fs.SetChild(this.rectangleHorizontal);

            fs.ShowDialog();

            fs.RemoveChild();
            fs.DataContext = null;

            this.imageControlGrid.Children.Add(ImageView);
            this.imageControlGrid.Children.Add(this.uniformGridTools);
            this.imageControlGrid.Children.Add(this.rectangleVertical);
            this.imageControlGrid.Children.Add(this.rectangleHorizontal);
        }

        private void BtnToolLock_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleButton button)
            {
                // A checked lock toggle disables dragging and transforming; unchecked or
                // indeterminate re-enables it.
                DragAndTransformEanble = (button.IsChecked != true);
            }
        }

        private DelegateCommand<System.Collections.IList> shapesConfigCommand;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand ShapesConfigCommand
        {
            get
            {
                return shapesConfigCommand ?? (shapesConfigCommand = new DelegateCommand<System.Collections.IList>(ShapesConfigCommandExecute));
            }
        }
        /// <summary>
        /// Flattens the picker tree to its leaf holders and keeps the ones with OutputEnabled set.
        /// Their targets' FullPaths are joined with ';' into ShapeObjectPath, which resubscribes
        /// the shape objects. Example: enabled leaves "F.A.Out" and "F.B.Out" give
        /// "F.A.Out;F.B.Out"; none enabled gives an empty string.
        /// </summary>
        private void ShapesConfigCommandExecute(System.Collections.IList list)
        {
            var holders = GetLeafNode(list);
            ShapeObjectPath = string.Join(";", holders?.Where(p => p.OutputEnabled).Select(p => p.HolderTarget).OfType<VMControls.Interface.IVmFullPath>().Select(p => p.FullPath));
        }
        /// <summary>
        /// Depth-first walk that collects holders whose EnumEntrysA is empty into one shared list.
        /// Holders with children are descended into, and items that are not Holder are skipped. A
        /// null list returns the list gathered so far.
        /// </summary>
        private System.Collections.Generic.List<Holder> GetLeafNode(System.Collections.IList list, System.Collections.Generic.List<Holder> holders = null)
        {
            if (holders == null)
            {
                holders = new System.Collections.Generic.List<Holder>();
            }
            if (list == null)
            {
                return holders;
            }
            var items = list.OfType<Holder>();
            foreach (var item in items)
            {
                if (item == null)
                {
                    continue;
                }
                if (((ObservableCollection<object>)item.EnumEntrysA).Count == 0)
                {
                    holders.Add(item);
                    continue;
                }
                GetLeafNode((ObservableCollection<object>)item.EnumEntrysA, holders);
            }
            return holders;
        }

        /// <summary>
        /// Builds the picker tree for the flow that owns the image. The flow name is every segment
        /// except the last three: "F.M.O" and "F.M.O.I" give "F", and "A.B.M.O.I" gives "A.B". An
        /// empty path or one with fewer than three parts returns null.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Collections.IList ShapeSourceList
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ImageSourceInfo))
                {
                    return null;
                }
                string[] arr = ImageSourceInfo?.Split('.');
                if (arr == null || arr.Count() < 3)
                {
                    return null;
                }
                string flowStr = "";
                if (arr.Length == 3)
                {
                    flowStr = arr[0];
                }
                else
                {
                    for (int index = 0; index < arr.Length - 3; index++)
                    {
                        flowStr += arr[index] + ".";
                    }

                    flowStr = flowStr.TrimEnd('.');
                }
                if (string.IsNullOrWhiteSpace(flowStr))
                {
                    return null;
                }
                // Only outputs whose TypeA parses as ObjectShapeTypeEnum are included; a flow that
                // does not resolve to IVmModuleSet gives null.
                shapeSourceList = VmSolution.Instance?[flowStr] is IVmModuleSet flow ? flow.GetInternalObjectTree(p => true, "Output", p => Enum.TryParse(p.TypeA, out ObjectShapeTypeEnum temp), false, false, true) : null;
                var ls = ShapeList;
                // Leaves whose target is already in ShapeList are marked OutputEnabled, so the
                // picker opens with the current selection ticked.
                if (ls != null && ls.Count > 0)
                {
                    var holders = GetLeafNode(shapeSourceList);
                    if (holders == null)
                    {
                        return shapeSourceList;
                    }
                    holders.Where(p => ls.Contains(p.HolderTarget)).ToList().ForEach(p =>
                    {
                        p.OutputEnabled = true;
                    });
                }
                return shapeSourceList;

            }
        }

        /// <summary>
        /// Picks the ShapeObjectPath parts containing "[Display].Show Text" and resolves them again
        /// on each read, with no caching. A null path or a failure gives an empty list.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Collections.IList TextShapeList
        {
            get
            {
                try
                {
                    var textList = this.ShapeObjectPath?.Split(';').Where(w => w.Contains("[Display].Show Text")).Select(p => (object)VmSolution.Instance[p]).ToList();
                    if (textList == null)
                    {
                        textList = new List<object>();
                    }
                    return textList;
                }
                catch (Exception ex)
                {
                    LogHelper.frontedLog.Error(ex);
                    return new List<object>();
                }
            }
        }

        #region Overrides of BaseControl
        /// <summary>
        /// After the base disposal, the main image, the shape objects and the overlay objects are
        /// all unsubscribed.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            RemoveImageSource();

            RemoveShapeList();

            RemoveLayerOverlayImageSource();
        }
        #region PreInit

        /// <summary>
        /// base.PreInit runs first, then _propertyFilters is replaced with this control's list of
        /// property names.
        /// </summary>
        protected override void PreInit()
        {
            base.PreInit();
            _propertyFilters = new string[] {
                nameof(Margin),
                nameof(ImageSourceInfo),
                nameof(Size),
                nameof(Background),
                nameof(BorderBrush),
                "GraphicsBinding",
                nameof(FitSize),
                nameof(ShowCross),
                nameof(CrossThickness),
                nameof(CrossBrush),
                nameof(HorizontalOffset),
                nameof(VerticalOffset),
                nameof(ShapeObjectPath),
                nameof(LayerOverlayInfo1),
                nameof(LayerOverlayInfo2),
                nameof(LayerOverlayInfo3),
                nameof(this.KeepLastResult),
                nameof(this.ShowToolsBar),
                nameof(this.ShowStatusBar),
            };
        }
        #endregion

        #region 控件接口

        #region ShapeList

        /// <summary>
        /// 自动移除容器中内容。
        /// </summary>
        internal void RemoveShapeList()
        {
            // Works on whatever ShapeList resolves from the current shapeObjectPath, which is why
            // the source-change callback restores the old path before calling it.
            var list = ShapeList;
            if (list == null)
            {
                return;
            }
            foreach (var p in list.OfType<Apps.XmlParser.Object>())
            {
                if (p != null)
                {
                    p.RemoveOutputFilter();
                    WeakEventManager<Apps.XmlParser.Object, EventArgs>.RemoveHandler(p, nameof(p.ValueChanged), new EventHandler<EventArgs>(P_ValueChanged));
                }
            }
        }

        /// <summary>
        /// 自动生成容器中内容，并且可以刷新。
        /// </summary>
        internal void UpdateShapeList()
        {
            // Each resolved object gets its output filter and one P_ValueChanged subscription;
            // removing before adding keeps repeated refreshes from doubling it.
            var List = ShapeList;
            if (List == null)
            {
                return;
            }
            foreach (var p in List.OfType<Apps.XmlParser.Object>())
            {
                if (p != null)
                {
                    p.SetOutputFilter();
                    WeakEventManager<Apps.XmlParser.Object, EventArgs>.RemoveHandler(p, nameof(p.ValueChanged), new EventHandler<EventArgs>(this.P_ValueChanged));
                    WeakEventManager<Apps.XmlParser.Object, EventArgs>.AddHandler(p, nameof(p.ValueChanged), new EventHandler<EventArgs>(this.P_ValueChanged));
                }
            }
        }
        #endregion
        /// <summary>
        /// The first path segment is taken as the flow. If it resolves to a procedure, its ID
        /// becomes OwnerProcessID and its work-status callback is routed to
        /// OnPreduceResultCallBackArrived. The image object is then subscribed to ValueChanged.
        /// Example: "Flow1.Mod.Out" uses "Flow1". A path with fewer than three parts returns before
        /// the image object is subscribed.
        /// </summary>
        public void UpdateImageSource()
        {
            var iVmFullPath = this.ImageSourceInfo;
            if (!string.IsNullOrWhiteSpace(iVmFullPath))
            {
                string[] arr = iVmFullPath.Split('.');
                if (arr == null || arr.Length < 3)
                {
                    return;
                }
                string flow = arr[0];
                IVmModule moduleflow = VmSolution.Instance?[flow] as IVmModule;

                if (moduleflow != null && moduleflow is IVmProcedure procedure)
                {
                    OwnerProcessID = (procedure as IVmModule).ID;
                    LogHelper.frontedLog.Info($"ImageControl Binding Process [{OwnerProcessID}]");
                    // Remove-then-add keeps a single callback subscription when this method runs
                    // again for the same procedure.
                    WeakEventManager<IVmProcedure, EventArgs>.RemoveHandler(procedure, nameof(procedure.AsyncWorkStatusCallBack), new EventHandler<EventArgs>(this.OnPreduceResultCallBackArrived));
                    WeakEventManager<IVmProcedure, EventArgs>.AddHandler(procedure, nameof(procedure.AsyncWorkStatusCallBack), new EventHandler<EventArgs>(this.OnPreduceResultCallBackArrived));
                }
            }

            if (this.ImageSource == null)
            {
                return;
            }
            (this.ImageSource as Apps.XmlParser.Object)?.SetOutputFilter();
            WeakEventManager<IVmDisplayObject, EventArgs>.RemoveHandler(this.ImageSource, "ValueChanged", new EventHandler<EventArgs>(this.P_ValueChanged));
            WeakEventManager<IVmDisplayObject, EventArgs>.AddHandler(this.ImageSource, "ValueChanged", new EventHandler<EventArgs>(this.P_ValueChanged));
            LogHelper.frontedLog.Info($"Register ImageSource OK. Apps.XmlParser.Object[{(ImageSource as Apps.XmlParser.Object)?.FullName}]");
        }
        public void RemoveImageSource()
        {
            RemoveImageSource(this.ImageSourceInfo, this.ImageSource);
        }
        /// <summary>
        /// Mirrors UpdateImageSource with explicit arguments, so a caller can release an object
        /// that is no longer current. A path with fewer than three parts returns before the image
        /// object is unsubscribed.
        /// </summary>
        private void RemoveImageSource(string iVmFullPath, IVmDisplayObject imageSource)
        {
            if (!string.IsNullOrWhiteSpace(iVmFullPath))
            {
                string[] arr = iVmFullPath.Split('.');
                if (arr == null || arr.Length < 3)
                {
                    return;
                }
                string flow = arr[0];
                IVmModule moduleflow = VmSolution.Instance?[flow] as IVmModule;

                if (moduleflow != null && moduleflow is IVmProcedure procedure)
                {
                    WeakEventManager<IVmProcedure, EventArgs>.RemoveHandler(procedure, nameof(procedure.AsyncWorkStatusCallBack), new EventHandler<EventArgs>(this.OnPreduceResultCallBackArrived));
                }
            }
            if (imageSource == null)
            {
                return;
            }
            (imageSource as Apps.XmlParser.Object)?.RemoveOutputFilter();
            WeakEventManager<IVmDisplayObject, EventArgs>.RemoveHandler(imageSource, "ValueChanged", new EventHandler<EventArgs>(this.P_ValueChanged));
        }
        #endregion

        #region Overrides of BaseControl
        /// <summary>
        /// Runs on Loaded and adds back any overlay image that ImageView does not report as a
        /// current layer.
        /// </summary>
        private void CheckImageLayer()
        {
            foreach (var checkImage in checkImageList)
            {
                if (!ImageView.CheckImageLayer(checkImage))
                {
                    ImageView.AddImageLayer(checkImage);
                }
            }
        }
        #endregion
        #endregion
    }
}
