/*
 * Declares the dependency properties, delegate types and image lock data of a WPF image view that
 * shows an image with ROI overlays, shape layers and edge points, and acts as an IRoiOwner.
 * Several properties register change callbacks, such as SourceChanged, OnRoiListChanged,
 * OnShapeListChanged and OnPointsDataChanged, so setting them from XAML or a binding routes into
 * those handlers. ImageLockData bundles a lock flag, scale, offsets, centre and image size.
 * RoiUnLock turns ROI interaction back on through ROIHitTestVisible, whose callback then runs.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Apps.Data;
using Apps.Interface;
using Apps.Localization;
using LanvoTo;
using LanvoTo.ImageView;
using VMControls.RenderInterface;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace LanvoTo.ImageView
{
    public partial class DorderixImageView : UserControl, INotifyPropertyChanged, IRoiOwner
    {
        #region UI操作相关属性
        /// <summary>
        /// The defaults 30.0 and 14.0 must be doubles. WPF throws at registration if a default's
        /// type differs from the registered type, for example an int 30.
        /// </summary>
        public static readonly DependencyProperty SizePanelHeightProperty = DependencyProperty.Register("SizePanelHeight", typeof(double), typeof(DorderixImageView), new PropertyMetadata(30.0));
        public static readonly DependencyProperty SizePanelFontSizeProperty = DependencyProperty.Register("SizePanelFontSize", typeof(double), typeof(DorderixImageView), new PropertyMetadata(14.0));

        /// <summary>
        /// Empty metadata leaves the default at null, and no callback runs on change.
        /// </summary>
        public static readonly DependencyProperty TopContentProperty = DependencyProperty.Register("TopContent", typeof(object), typeof(DorderixImageView), new PropertyMetadata());

        //是否绘制图像中心十字准星
        public static readonly DependencyProperty IsShowAssistCrossProperty =
            DependencyProperty.Register("IsShowAssistCross", typeof(bool), typeof(DorderixImageView), new PropertyMetadata(false, IsShowAssistCrossChanged));

        /// <summary>
        /// Defaults to null, so the control starts with no command bound.
        /// </summary>
        public static readonly DependencyProperty ROIChangedCommandProperty =
          DependencyProperty.Register("ROIChangedCommand", typeof(ICommand), typeof(DorderixImageView), new PropertyMetadata(null));
        #endregion

        #region 图像相关属性

        #region ROI相关属性
        //绘制控件类型

        public static readonly DependencyProperty DrawRoiUITypeProperty =
            DependencyProperty.Register("DrawRoiUIType", typeof(RoiUIType), typeof(DorderixImageView), new PropertyMetadata(RoiUIType.Default, OnDrawRoiUITypeCahnged));

        /// <summary>
        /// ROI是否显示
        /// </summary>
        public static readonly DependencyProperty ROIVisibleProperty = DependencyProperty.Register("ROIVisible", typeof(bool), typeof(DorderixImageView), new PropertyMetadata(true));

        /// <summary>
        /// ROI是否可操作
        /// </summary>
        public static readonly DependencyProperty ROIHitTestVisibleProperty = DependencyProperty.Register("ROIHitTestVisible", typeof(bool), typeof(DorderixImageView), new PropertyMetadata(true, ROIHitTestVisibleChanged));

        /// <summary>
        /// ROI是否允许复制
        /// </summary>
        public static readonly DependencyProperty PastCopyEnableProperty = DependencyProperty.Register("PastCopyEnable", typeof(bool), typeof(DorderixImageView), new PropertyMetadata(true));


        /// <summary>
        /// 拖拽复制 方案是否允许 拖拽复制
        /// </summary>
        public static readonly DependencyProperty DragCopyEanbleProperty = DependencyProperty.Register("DragCopyEanble", typeof(bool), typeof(DorderixImageView), new PropertyMetadata(false));
        #endregion

        #region 清晰度显示的属性
        /// <summary>
        /// 保存了寻边
        /// </summary>
        public static readonly DependencyProperty PointsDataProperty = DependencyProperty.Register("PointsData", typeof(ObservableCollection<MVBPATMATCH_EDGEPOINT_OUT>), typeof(DorderixImageView), new PropertyMetadata(null, OnPointsDataChanged));
        #endregion

        #region 形状图层

        /// <summary>
        /// WPF calls OnShapeListChanged only when a different list instance is assigned. Adding
        /// items to the same IList does not call it.
        /// </summary>
        public static readonly DependencyProperty ShapeListProperty =
            DependencyProperty.Register("ShapeList", typeof(IList), typeof(DorderixImageView), new PropertyMetadata(null, OnShapeListChanged));
        #endregion

        #region ROI系列属性
        /// <summary>
        /// 提供接口数据给外部插件进行绘制
        /// </summary>
        public static readonly DependencyProperty RoiListProperty = DependencyProperty.Register("RoiList",
            typeof(ObservableCollection<object>), typeof(DorderixImageView),
            new PropertyMetadata(new ObservableCollection<object>(), OnRoiListChanged));

        /// <summary>
        /// A single BrushConverter is shared by every DorderixImageView instance.
        /// </summary>
        private static BrushConverter brushConverter = new BrushConverter();
        //OK/NG颜色对应的整数

        public static int DefaultNgColor = 0 | 255 << 8 | 255 << 16; // 黄色 红+绿


        /// <summary>
        /// Channels are packed as c0 | c1&lt;&lt;8 | c2&lt;&lt;16. Here 0 | 65280 | 0 = 65280
        /// (0x00FF00), and the NG value above is 65280 | 16711680 = 16776960 (0xFFFF00). Both are
        /// static and writable, so changing one affects every instance.
        /// </summary>
        public static int DefaultOkColor = 0 | 255 << 8 | 0 << 16; // 绿色 绿
        #endregion

        #endregion

        #region 委托
        public delegate void SetImageEnd(object sender, string msg);

        /// <summary>
        /// Takes integer coordinates, so fractional image positions must be converted before a
        /// call.
        /// </summary>
        public delegate void PixelChange(int X, int Y);

        public delegate void ScaleChanged(object sender, object Tag);
        #endregion

        #region 依赖属性

        /// <summary>
        /// Defaults to false and has no callback, so changing it triggers nothing by itself. Code
        /// has to read it when needed.
        /// </summary>
        public static readonly DependencyProperty IsBindSourceProperty =
           DependencyProperty.Register("IsBindSource", typeof(bool), typeof(DorderixImageView), new PropertyMetadata(false,null));


        /// <summary>
        /// There are two image inputs: this ImageSource, handled by SourceChanged, and the
        /// ImageData below. ImageSourceChanged belongs to ImageDataSource, not to Source, despite
        /// its name.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(DorderixImageView),
                new PropertyMetadata(default(ImageSource), SourceChanged));

        public static readonly DependencyProperty ImageDataSourceProperty =
          DependencyProperty.Register("ImageDataSource", typeof(ImageData), typeof(DorderixImageView),
              new PropertyMetadata(default(ImageData), ImageSourceChanged));


        private static int OffSet = 4; // 偏移量

        /// <summary>
        /// Defaults to Visible and has no callback, so it acts only through whatever binds to it.
        /// </summary>
        public static readonly DependencyProperty ElementsVisibilityProperty = DependencyProperty.Register(
          "ElementsVisibility",
          typeof(Visibility), typeof(DorderixImageView), new PropertyMetadata(Visibility.Visible));

      
        #endregion



        #region 事件
        public delegate void Roi_Click(object sender, System.Windows.Input.MouseEventArgs e);

        public delegate void ControlAlert(object sender, string msg);

        public delegate void DrawRoi_MouseDownChange(object sender, System.Windows.Input.MouseEventArgs e);
        public delegate void DrawRoi_MouseMoveChange(object sender, System.Windows.Input.MouseEventArgs e);
        public delegate void DrawRoi_MouseUpChange(object sender, System.Windows.Input.MouseEventArgs e);
        public delegate void DrawRoi_RightMouseUpChange(object sender, System.Windows.Input.MouseEventArgs e);

        public delegate void RoiSizeChange(RoiDate Date);
        
        /// <summary>
        /// The EventArgs parameter defaults to null, so callers may pass just the ROI.
        /// </summary>
        public delegate void RoiCountChanged(object Roi, EventArgs e = null);
        public delegate void RoiDeCountChanged(object Roi);
        public delegate void RoiParamChange(object Date);
        public delegate void FreshExtendContent(object sender, object Tag);

        /// <summary>
        /// This is the only delegate here that returns a value: handlers supply a RoiParameter for
        /// the requested RoiUIType. With several handlers attached, a multicast call keeps only the
        /// last handler's result.
        /// </summary>
        public delegate RoiParameter GetExtendROIParam(object sender, RoiUIType ROIType);

        public delegate void SelectedBaseROIChange(object sender, object Data);


        #endregion

        /// <summary>
        /// A mutable holder with public fields. CheckDataValid is its only validation, and it looks
        /// at the size alone.
        /// </summary>
        public class ImageLockData
        {
            public bool _bLocked;
            public double _dScale;
            public Point _tltOffset;
            public Point _offsetPoint;
            public Point _centerPonit;
            public Size _imageSize;

            /// <summary>
            /// The default state is unlocked, scale 1, zero points and an empty size, and
            /// CheckDataValid rejects that size because width and height are 0.
            /// </summary>
            public ImageLockData()
            {
                _bLocked = false;
                _dScale = 1;
                _tltOffset = new Point();
                _offsetPoint = new Point();
                _centerPonit = new Point();
                _imageSize = new Size();
            }

            /// <summary>
            /// The parameter order differs from the field order: offsetPoint and centerPoint come
            /// before tltOffset, and positional callers must follow this signature.
            /// </summary>
            public ImageLockData(bool bLocked, double dScale, Point offsetPoint, Point centerPoint, Point tltOffset, Size imageSize)
            {
                _bLocked = bLocked;
                _dScale = dScale;
                _tltOffset = tltOffset;
                _offsetPoint = offsetPoint;
                _centerPonit = centerPoint;
                _imageSize = imageSize;
            }

            public bool CheckDataValid()
            {
                // Only the size is checked. For example, 1920x0 returns false, while a scale of 0
                // with 1920x1080 returns true.
                return (_imageSize.Width > 0 && _imageSize.Height > 0);
            }
        }
        /// <summary>
        /// 解除ROI图层锁定
        /// </summary>
        public void RoiUnLock()
        {
            // Setting true re-enables ROI hit testing. ROIHitTestVisibleChanged runs only if the
            // value was false before.
            this.ROIHitTestVisible = true;
        }
    }
}
