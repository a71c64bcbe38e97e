/*
 * Implements a rectangular eraser brush that follows the mouse over a DorderixImageView and
 * reports which image pixels it sweeps. RegisterRoi attaches the control to the view and
 * subscribes to its mouse and scale events, and UnRegisterRoi detaches them. Mouse moves turn the
 * pointer into a clamped pixel center and place the control there. While the left button is held,
 * each change of center calls wipe, which builds a mask of the area swept since the previous
 * center. RemovePoints turns that mask into pixel indices and DoWipe hands them to OnWipe;
 * releasing the button ends the stroke and raises OnRubberFinish.
 */
using LanvoTo.ImageView;

namespace LanvoTo.ImageView
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Shapes;

    using Apps.Localization;

    /// <summary>
    /// 环形区域
    /// </summary>
    public partial class Rubber2 : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The view this eraser is attached to. It is set by RegisterRoi and UnRegisterRoi and read
        /// by the handlers, TWidth/THeight and DoDisplayAreaChange.
        /// </summary>
        private DorderixImageView owner;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// 替换画刷
        /// </summary>
        private static SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFA5C03"));
        public static SolidColorBrush SubstituteBrush
        {
            get
            {
                return brush;
            }
        }



        /// <summary>
        /// 宽
        /// </summary>
        public int DWidth
        {
            get { return (int)GetValue(DWidthProperty); }
            set { SetValue(DWidthProperty, value); }
        }
        /// <summary>
        /// Announces TWidth, which recGeometry's Width is bound to, so the outline resizes with
        /// DWidth; the DHeight callback does the same for THeight.
        /// </summary>
        private static void DWidthChangeCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Rubber2).OnPropertyChanged("TWidth");
        }
        public static readonly DependencyProperty DWidthProperty =
            DependencyProperty.Register("DWidth", typeof(int), typeof(Rubber2), new PropertyMetadata(0, DWidthChangeCallBack));
        /// <summary>
        /// 高
        /// </summary>
        public int DHeight
        {
            get { return (int)GetValue(DHeightProperty); }
            set { SetValue(DHeightProperty, value); }
        }
        private static void DHeightChangeCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Rubber2).OnPropertyChanged("THeight");
        }
        public static readonly DependencyProperty DHeightProperty =
            DependencyProperty.Register("DHeight", typeof(int), typeof(Rubber2), new PropertyMetadata(0, DHeightChangeCallBack));
        /// <summary>
        /// 可以显示区域
        /// </summary>
        public bool IsDisplayArea
        {
            get { return (bool)GetValue(IsDisplayAreaProperty); }
            set { SetValue(IsDisplayAreaProperty, value); }
        }
        private static void IsDisplayAreaChangeCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Rubber2).DoDisplayAreaChange();
        }
        /// <summary>
        /// Adds or removes recGeometry in the owner's mainGrid, so RegisterRoi must have set owner
        /// before IsDisplayArea changes. On add, TWidth and THeight are announced again so the
        /// bound size reflects the owner's current scale values.
        /// </summary>
        private void DoDisplayAreaChange()
        {
            if (IsDisplayArea)
            {
                owner.mainGrid.Children.Add(recGeometry);
                OnPropertyChanged("TWidth");
                OnPropertyChanged("THeight");
            }
            else
            {
                owner.mainGrid.Children.Remove(recGeometry);
            }

        }
        public static readonly DependencyProperty IsDisplayAreaProperty =
            DependencyProperty.Register("IsDisplayArea", typeof(bool), typeof(Rubber2), new PropertyMetadata(false, IsDisplayAreaChangeCallBack));
        /// <summary>
        /// 擦除宽
        /// </summary>
        public double TWidth
        {
            get
            {
                // On-screen width is the brush width in image pixels times Radio, viewScal and
                // ScaleTransform.ScaleX; for example DWidth 10, Radio 1.5, viewScal 2 and ScaleX 1
                // give 30. Without an owner it is 0.
                if(owner!=null)
                return DWidth * owner.Radio * owner.viewScal * owner.ScaleTransform.ScaleX;
                return 0;
            }
        }

        /// <summary>
        /// 擦除高
        /// </summary>
        public double THeight
        {
            get
            {
                if (owner != null)
                return DHeight * owner.Radio * owner.viewScal * owner.ScaleTransform.ScaleY;
                return 0;
            }
        }

        /// <summary>
        /// 每次计算的当前点X
        /// </summary>
        double curX = -1;
        /// <summary>
        /// 每次计算的当前点Y
        /// </summary>
        double curY = -1;
        /// <summary>
        /// 鼠标是否按下，是否在图上移动
        /// </summary>
        bool IsDragging = false;
        /// <summary>
        /// 擦除选择区域
        /// </summary>
        Rectangle recGeometry = new Rectangle();
        /// <summary>
        /// Center used by the previous wipe in the current stroke. -1 means there is no earlier
        /// point, so the next wipe starts from its own position; button release resets it.
        /// </summary>
        double oldEndX = -1;
        double oldEndY = -1;


        /// <summary>
        /// 新建擦除类型控件
        /// </summary>
        public Rubber2()
        {
            InitializeComponent();
            recGeometry.Stroke = SubstituteBrush;
            recGeometry.StrokeThickness = 1;
            // The outline's size follows TWidth and THeight through bindings whose source is this
            // control, set as DataContext below.
            recGeometry.SetBinding(Rectangle.WidthProperty, new Binding("TWidth"));
            recGeometry.SetBinding(Rectangle.HeightProperty, new Binding("THeight"));
            recGeometry.DataContext = this;

        }
        public void SetSize(int width, int height)
        {
            this.DWidth = width;
            this.DHeight = height;
        }

        /// <summary>
        /// 向ImageView注册
        /// </summary>
        /// <param name="imageView"></param>
        public void RegisterRoi(DorderixImageView imageView)
        {
            owner = imageView;
            if (owner != null)
            {
                owner.AddChild(this);
                owner.PrepareRawRoi(RoiUIType.DorderixTool);
                owner.MouseLeftButtonDown += new MouseButtonEventHandler(owner_MouseLeftButtonDown);
                owner.viewbox.MouseLeave += viewbox_MouseLeave;
                owner.OnDrawRoi_MouseMoveChange += owner_OnDrawRoi_MouseMoveChange;
                owner.OnDrawRoi_MouseUpChange += owner_OnDrawRoi_MouseUpChange;
                owner.OnScaleChange += owner_OnScaleChange;
                owner.SourceImage.Cursor = Cursors.None;
                // Dividing by the view's scale keeps the border about 2 screen pixels thick at any
                // zoom; owner_OnScaleChange repeats this on every zoom change.
                bd.BorderThickness = new Thickness(2 / owner.sfr.ScaleX);
            }
        }

        void viewbox_MouseLeave(object sender, MouseEventArgs e)
        {
            bd.Visibility = Visibility.Hidden;
        }

        void owner_OnScaleChange(object sender, object e)
        {
            bd.BorderThickness = new Thickness(2 / (sender as ScaleTransform).ScaleX);
        }
        /// <summary>
        /// 向ImageView反注册
        /// </summary>
        /// <param name="imageView"></param>
        public void UnRegisterRoi(DorderixImageView imageView)
        {
            // owner is taken from the argument, so the handlers are removed from the view passed
            // in here.
            owner = imageView;
            if (owner != null)
            {
                owner.UnPrepareRawRoi();
                owner.RemoveChild(this);
                owner.SourceImage.Cursor = System.Windows.Input.Cursors.Arrow;
                // A fresh delegate still unsubscribes the earlier one, because delegates compare
                // equal by target and method.
                owner.MouseLeftButtonDown -= new MouseButtonEventHandler(owner_MouseLeftButtonDown);
                owner.OnDrawRoi_MouseMoveChange -= owner_OnDrawRoi_MouseMoveChange;
                owner.OnDrawRoi_MouseUpChange -= owner_OnDrawRoi_MouseUpChange;
                owner.OnScaleChange -= owner_OnScaleChange;
                owner.viewbox.MouseLeave -= viewbox_MouseLeave;
            }

        }
        /// <summary>
        /// 按左键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void owner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move and up events arriving while dragging past the image. The wipe
            // uses the last center stored by the move handler, so a click without movement still
            // erases one brush area.
            owner.SourceImage.CaptureMouse();
            IsDragging = true;
            this.wipe(curX, curY);
        }
        public RubberFinish OnRubberFinish;
        public delegate void RubberFinish(object sender, object Data);

        /// <summary>
        /// 松开左键时候处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void owner_OnDrawRoi_MouseUpChange(object sender, MouseEventArgs e)
        {
            // The -1 reset makes the next stroke start fresh instead of joining this stroke's last
            // point.
            owner.SourceImage.ReleaseMouseCapture();
            if (IsDragging)
            {
                IsDragging = false;
                oldEndX = -1;
                oldEndY = -1;
                if (OnRubberFinish != null)
                {
                    OnRubberFinish(this, null);
                }
            }
        }
        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void owner_OnDrawRoi_MouseMoveChange(object sender, MouseEventArgs e)
        {
            double r = owner.Radio;
            Point p = e.GetPosition(owner.SourceImage);
            // Pointer in image pixels: dividing by Radio undoes the display scaling and flooring
            // picks the pixel, e.g. 45.7 with Radio 1.5 gives 30.
            p.X = Math.Floor(p.X / r);
            p.Y = Math.Floor(p.Y / r);
            double width = owner.ImageSourceWidth;
            double height = owner.ImageSourceHeight;
            double xx = (int)(p.X);
            double yy = (int)p.Y;
            // Outside the image only the border is hidden; the clamped center below is still
            // positioned and can still wipe.
            if (xx < 0 || yy < 0 || xx >= width || yy >= height)
            {
                bd.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                bd.Visibility = System.Windows.Visibility.Visible;
            }

            if (DWidth * r != this.Width)
                this.Width = DWidth * r;
            if (DHeight * r != this.Height)
                this.Height = DHeight * r;

            double halfH = DHeight / 2.0;
            double halfW = DWidth / 2.0;

            // Clamps the center so the brush stays inside the image. Ceiling(half - 0.5) equals
            // floor(size / 2), which is 2 for sizes 4 and 5, so the left or top edge never drops
            // below 0. The upper clamps use the exact half, e.g. image width 100 and DWidth 5 give
            // a maximum center of 97.5.
            if ((yy - (Math.Ceiling(halfH - 0.5))) < 0)
                yy = Math.Ceiling(halfH - 0.5);
            if ((xx - (Math.Ceiling(halfW - 0.5))) < 0)
                xx = Math.Ceiling(halfW - 0.5);

            if (yy + halfH > height)
                yy = height - halfH;
            if (xx + halfW > width)
                xx = width - halfW;

           
            // Top-left in display units is the clamped center minus the same floor(size / 2)
            // offset, times Radio; an infinite result is not written.
            double tv = ((xx - (Math.Ceiling(halfW - 0.5))) * r);

            if (!double.IsInfinity(tv) )
            {
                SetValue(Canvas.LeftProperty, tv);
            }
             tv = ((yy - (Math.Ceiling(halfH - 0.5))) * r);

            if (!double.IsInfinity(tv))
            {
                SetValue(Canvas.TopProperty, tv);
            }



            if (IsDragging)
            {
                // Wipes only when the center moved, so repeated events on the same pixel add
                // nothing.
                if (xx!= curX || yy != curY)
                {
                    wipe(xx, yy);
                }
            }
            // Stored on every move, dragging or not, so the button-down handler wipes at the
            // current position.
            curX = xx;
            curY = yy;

        }

        /// <summary>
        /// Bounds the brush at the previous and current centers with a box of DWidth plus the x
        /// distance by DHeight plus the y distance, marks with 1 the two corner triangles outside
        /// the swept band, and erases the cells left at 0. For a 4×4 brush moving from (10,10) to
        /// (12,12), the box runs from 8 to 14, is 6×6, and only cells [5,0] and [0,5] are marked.
        /// </summary>
        private void wipe(double X, double Y)
        {
            double xx = X;
            double yy = Y;
            if (oldEndX == -1)
            {
                oldEndX = xx;
                oldEndY = yy;
            }
            int sx1 = (int)Math.Ceiling(Math.Min(xx, oldEndX) - DWidth / 2.0);
            int sy1 = (int)Math.Ceiling(Math.Min(yy, oldEndY) - DHeight / 2.0);
            int sx2 = (int)Math.Ceiling(Math.Max(xx, oldEndX) + DWidth / 2.0);
            int sy2 = (int)Math.Ceiling(Math.Max(yy, oldEndY) + DHeight / 2.0);
            int width = sx2 - sx1;
            int height = sy2 - sy1;
            byte[,] tempByte = new byte[width, height];
            // A negative product means x and y moved in opposite directions, so the top-left and
            // bottom-right corners are cut. Otherwise the top-right and bottom-left are cut, and
            // when one axis did not move the loops run zero times, leaving the whole box.
            if ((xx - oldEndX) * (yy - oldEndY) < 0)
            {
                for (int i = 0; i < width - DWidth; i++)
                {
                    for (int j = 0; j < height - DHeight; j++)
                    {
                        // Cross-multiplied line test kept in integers; each marked cell is
                        // mirrored through the box center so both opposite corners are cut.
                        if ((height - DHeight + 1) * (width - DWidth - i) > (j + 1) * (width - DWidth + 1))
                        {
                            tempByte[i, j] = 1;
                            tempByte[width - i - 1, height - j - 1] = 1;
                        }
                    }
                }
            }
            else
            {
                for (int i = DWidth; i < width; i++)
                {
                    for (int j = 0; j < height - DHeight; j++)
                    {
                        if ((i - DWidth + 1) * (height - DHeight + 1) > (j + 1) * (width - DWidth + 1))
                        {
                            tempByte[i, j] = 1;
                            tempByte[width - i - 1, height - j - 1] = 1;
                        }
                    }
                }
            }
            // Null means the view has no image; nothing is reported, but the end point still
            // advances.
            int[] valuesList = RemovePoints(sx1, sy1, tempByte);
            if (valuesList != null)
                DoWipe(valuesList);
            oldEndX = xx;
            oldEndY = yy;
        }

        /// <summary>
        /// 移除区域点
        /// </summary>
        public int[] RemovePoints(int sx, int sy, byte[,] tempByte)
        {
            // Clips the mask placed at (sx, sy) to the image and collects row-major indices for
            // its 0 cells. With sx and sy non-negative the loops start at 0 and each index is sx +
            // i + (sy + j) × orgWidth, e.g. orgWidth 100, sx 8, sy 8 and cell [0,0] give 808.
            if (owner.SourceImage.Source == null)
                return null;
            int orgWidth = (int)Math.Floor((double)owner.ImageSourceWidth);
            int orgHeight = (int)Math.Floor((double)owner.ImageSourceHeight);
            int swidth = tempByte.GetLength(0);
            int sheight = tempByte.GetLength(1);
            int sx1 = sx < 0 ? 0 : sx;
            int ex1 = sx + swidth;
            if (ex1 > orgWidth)
                ex1 = orgWidth;
            int sy1 = sy < 0 ? 0 : sy;
            int ey1 = sy + sheight;
            if (ey1 > orgHeight)
                ey1 = orgHeight;

            int width = ex1 - sx1;
            int height = ey1 - sy1;


            int[] tempList = new int[width * height];
            int count = 0;


            for (int i = sx1 - sx; i < width; i++)
            {
                for (int j = sy1 - sy; j < height; j++)
                {
                    if (tempByte[i, j] == 0)
                    {


                        int q = i + sx1 + (sy1 + j) * orgWidth;

                        tempList[count] = q;

                        count++;
                    }
                }
            }
            int[] valuesList = new int[count];
            // Copies only the used prefix; BlockCopy counts bytes, hence count × sizeof(int).
            System.Buffer.BlockCopy(tempList, 0, valuesList, 0, count * sizeof(int));
            return valuesList;
        }
        #region  毗邻区域关键点


        /// <summary>
        /// 擦除
        /// </summary>
        public delegate void Wipe(int[] Indexs,List<Point> bagPoints);
        /// <summary>
        /// 擦除
        /// </summary>
        /// <param name="tempList"></param>
        public void DoWipe(int[] tempList)
        {
            // The point list is always null here; with no subscriber the indices are dropped.
            if (OnWipe != null)
            {
                OnWipe(tempList, null);
            }
        }
        public Wipe OnWipe;

        /// <summary>
        /// Even-odd crossing test: for each edge from the previous vertex p2 to p1, inside flips
        /// when the edge straddles the point's Y and the point lies on the side picked by the
        /// cross-multiplied comparison. An edge counts only when one end is strictly above the
        /// point's Y and the other is not, so a shared vertex is not counted twice. An empty list
        /// gives false.
        /// </summary>
        public static bool IsInPolygon(Point checkPoint, List<Point> polygonPoints)
        {
            bool inside = false;
            int pointCount = polygonPoints.Count;
            Point p1, p2;
            for (int i = 0, j = pointCount - 1; i < pointCount; j = i, i++)
            {
                p1 = polygonPoints[i];
                p2 = polygonPoints[j];
                if (checkPoint.Y < p2.Y)
                {
                    if (p1.Y <= checkPoint.Y)
                    {
                        if ((checkPoint.Y - p1.Y) * (p2.X - p1.X) > (checkPoint.X - p1.X) * (p2.Y - p1.Y))
                        {
                            inside = !inside;
                        }
                    }
                }
                else if (checkPoint.Y < p1.Y)
                {
                    if ((checkPoint.Y - p1.Y) * (p2.X - p1.X) < (checkPoint.X - p1.X) * (p2.Y - p1.Y))
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }
        #endregion
    }
}
