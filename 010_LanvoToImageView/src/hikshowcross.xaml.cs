/*
 * Draws a cross marker over a DorderixImageView and keeps it at an offset from the image centre.
 * RegisterRoi links the control to an owner view, subscribes to its scale, ROI mouse-up,
 * left-button-up and mouse-move events, and adds the control as a child once; UnRegisterRoi
 * detaches those handlers. Every change to thickness or offset, and every size change, runs
 * UpdateCross, which recomputes the zoom-corrected thickness and the Canvas position. A left click
 * with no pressed-button movement since the previous button-up moves the centre to the clicked
 * point. BindingModel can tie all these settings to a DorderixShowCrossModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using LanvoTo.Models;

namespace LanvoTo.ImageView
{
    /// http://msdn.microsoft.com/zh-cn/library/bb613578.aspx
    /// http://msdn.microsoft.com/zh-cn/library/system.windows.input.mouse(VS.71).aspx
    /// http://msdn.microsoft.com/zh-cn/library/a8579zk4.aspx
    /// http://msdn.microsoft.com/zh-cn/library/system.windows.uielement.getisvisitable.aspx
    public partial class  DorderixShowCross : UserControl
    {
        /// <summary>
        /// Requested line thickness, default 1.0; any change re-runs UpdateCross so PhysicsThick
        /// and the position follow.
        /// </summary>
        public  static readonly DependencyProperty ThickProperty =
        DependencyProperty.Register("Thick", typeof(double), typeof(DorderixShowCross),
          new PropertyMetadata(1.0, new PropertyChangedCallback(OnThicknessChanged)));
        public double Thick
        {
            set { this.SetValue(ThickProperty, value); }
            get { return (double)this.GetValue(ThickProperty); }
        }

        private static void OnThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixShowCross myControl = d as DorderixShowCross;
            myControl.UpdateCross();
        }

        /// <summary>
        /// Derived thickness, written only by UpdateCross as Thick divided by the current zoom, so
        /// the drawn line keeps the same on-screen width while the owner zooms; Thick 3 at scale 3
        /// gives 1.
        /// </summary>
        public  static readonly DependencyProperty PhysicsThickProperty  =
        DependencyProperty.Register("PhysicsThick", typeof(double), typeof(DorderixShowCross),
          new PropertyMetadata(1.0, new PropertyChangedCallback(OnPhysicsThickChanged)));
        public double PhysicsThick
        {
            private set { this.SetValue(PhysicsThickProperty, value); }
            get { return (double)this.GetValue(PhysicsThickProperty); }
        }

        private static void OnPhysicsThickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixShowCross myControl = d as DorderixShowCross;
            myControl.UpdateCross();
        }

        /// <summary>的偏离 X 方向（列）
        /// 
        /// </summary>
        public  static readonly DependencyProperty CenterXOffProperty =
        DependencyProperty.Register("CenterXOff", typeof(double), typeof(DorderixShowCross),
          new PropertyMetadata((double)0, new PropertyChangedCallback(OnCenterXOffChanged)));
        /// <summary>
        /// Horizontal offset of the cross centre from the image centre, in units that UpdateCross
        /// multiplies by the owner's Radio and that a click sets by dividing by it.
        /// </summary>
        public double CenterXOff
        {
            set { this.SetValue(CenterXOffProperty, value); }
            get { return (double)this.GetValue(CenterXOffProperty); }
        }

        private static void OnCenterXOffChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixShowCross myControl = d as DorderixShowCross;
            myControl.UpdateCross();
        }

        /// <summary>的偏离 Y 方向（行）
        /// 
        /// </summary>
        public  static readonly DependencyProperty CenterYOffProperty =
        DependencyProperty.Register("CenterYOff", typeof(double), typeof(DorderixShowCross),
          new PropertyMetadata((double)0, new PropertyChangedCallback(OnCenterYOffChanged)));
        public double CenterYOff
        {
            set { this.SetValue(CenterYOffProperty, value); }
            get { return (double)this.GetValue(CenterYOffProperty); }
        }

        private static void OnCenterYOffChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DorderixShowCross myControl = d as DorderixShowCross;
            myControl.UpdateCross();
        }

        /// <summary>
        /// Defaults to red; it has no change callback, so setting it only restyles and never moves
        /// the cross.
        /// </summary>
        public static readonly DependencyProperty FillBrushProperty = DependencyProperty.Register("FillBrush", typeof(Brush), typeof(DorderixShowCross), new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        public Brush FillBrush
        {
            get { return (Brush)GetValue(FillBrushProperty); }
            set { SetValue(FillBrushProperty, value); }
        }

        /// http://msdn.microsoft.com/zh-cn/library/bb613540.aspx
        /// http://msdn.microsoft.com/zh-cn/library/bb613560.aspx        
        private double width = 30;
        /// <summary>
        /// Starting size of the control, applied in the constructor until SizeChanged or a binding
        /// replaces it.
        /// </summary>
        private double height = 30;

        /// <summary>
        /// Guards AddChild so calling RegisterRoi again does not add the control to the owner a
        /// second time.
        /// </summary>
        private bool IsAdded = false;
        /// <summary>
        /// Combined zoom factor from owner_OnScaleChange; stays 1.0 until the first scale event, so
        /// PhysicsThick equals Thick before then.
        /// </summary>
        private double scale = 1.0;
        private DorderixImageView owner;
        /// <summary>
        /// Short history of mouse events: true for a move with the left button pressed, false for a
        /// button-up; a button-up recentres only if neither of the last two entries is true.
        /// </summary>
        private List<bool> dragstatus;
        
        public DorderixShowCross()
        {
            InitializeComponent();
            dragstatus = new List<bool>();
            this.Width = width;
            this.Height = height;
            // Changing size moves the middle of the cross, so the position is recomputed from the
            // new size.
            this.SizeChanged += DorderixShowCross_SizeChanged;
        }
        private void DorderixShowCross_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Copies the new size into Width and Height, which UpdateCross reads to subtract half
            // the control's size.
            this.Width = e.NewSize.Width;
            this.Height = e.NewSize.Height;
            UpdateCross();
        }

        /// <summary>
        /// Passing null only stores null, which later makes UpdateCross fall back to positioning
        /// from the offsets alone.
        /// </summary>
        public void RegisterRoi(DorderixImageView imageView)
        {
            owner = imageView;
            if (owner != null)
            {
                owner.PrepareRawRoi(RoiUIType.DorderixShowTool);
                // Each handler is removed before it is added, so repeated calls leave exactly one
                // subscription per event.
                owner.OnDrawRoi_MouseUpChange -= new DorderixImageView.DrawRoi_MouseUpChange(owner_OnDrawRoi_MouseUpChange);
                owner.OnDrawRoi_MouseUpChange += new DorderixImageView.DrawRoi_MouseUpChange(owner_OnDrawRoi_MouseUpChange);
                owner.OnScaleChange -= new DorderixImageView.ScaleChanged(owner_OnScaleChange);
                owner.OnScaleChange += new DorderixImageView.ScaleChanged(owner_OnScaleChange);

                owner.MouseLeftButtonUp -= owner_MouseLeftButtonUp;
                owner.MouseLeftButtonUp += owner_MouseLeftButtonUp;

                owner.MouseMove -= owner_MouseMove;
                owner.MouseMove += owner_MouseMove;

                if (!IsAdded)
                {
                    owner.AddChild(this);
                    IsAdded = true;
                }
            }
        }

        private void owner_MouseMove(object s, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Trimming before the add caps the list at three entries during a drag.
                while (dragstatus.Count > 2)
                {
                    dragstatus.RemoveAt(0);
                }
                dragstatus.Add(true);
            }
        }

        /// <summary>
        /// Detaches the raw ROI and the mouse-up, scale, button-up and move handlers.
        /// </summary>
        public void UnRegisterRoi()
        {
            if (owner != null)
            {
                owner.UnPrepareRawRoi();
                owner.OnDrawRoi_MouseUpChange -= new DorderixImageView.DrawRoi_MouseUpChange(owner_OnDrawRoi_MouseUpChange);
                owner.OnScaleChange -= new DorderixImageView.ScaleChanged(owner_OnScaleChange);
                owner.MouseLeftButtonUp -= owner_MouseLeftButtonUp;
                owner.MouseMove -= owner_MouseMove;
            }
        }

        /// <summary>
        /// Places the control with Canvas.Left and Canvas.Top so its middle sits on the offset
        /// point.
        /// </summary>
        public void UpdateCross()
        {
            PhysicsThick = Thick / scale;
            if(owner != null)
            {
                double radio = owner.Radio;

                // Without an image source the owner's own size defines the centre; with one,
                // ImageSourceWidth and ImageSourceHeight do. Example: ImageSourceWidth 400,
                // CenterXOff 50, Radio 0.5, Width 30 gives Left (200 + 50) * 0.5 - 15 = 110.
                if (owner.SourceImage.Source == null)
                {
                    this.SetValue(Canvas.LeftProperty, (owner.ActualWidth / 2.0 + CenterXOff - this.Width / 2.0) * radio);
                    this.SetValue(Canvas.TopProperty, (owner.ActualHeight / 2.0 + CenterYOff - this.Height / 2.0) * radio);
                }
                else
                {
                    this.SetValue(Canvas.LeftProperty, (owner.ImageSourceWidth / 2.0 + CenterXOff) * radio - this.Width / 2.0);
                    this.SetValue(Canvas.TopProperty, (owner.ImageSourceHeight / 2.0 + CenterYOff)*radio - this.Height / 2.0);
                }
            }
            else
            {
                // Without an owner the offsets are treated as the centre point itself.
                this.SetValue(Canvas.LeftProperty, CenterXOff - this.Width / 2.0);
                this.SetValue(Canvas.TopProperty, CenterYOff - this.Height / 2.0);
            }
        }

        /// <summary>
        /// Two-way links ColorBrush, Thickness, Height, Width, OffsetX and OffsetY on the model to
        /// FillBrush, Thick, Height, Width, CenterXOff and CenterYOff, so model edits reposition
        /// the cross through the change callbacks and clicks write offsets back; a null model
        /// leaves the control unbound.
        /// </summary>
        public void BindingModel(DorderixShowCrossModel model)
        {
            if (model == null)
                return;
            LanvoTo.Models.BindingHelper.BindingPath("ColorBrush", "FillBrush", model, BindingMode.TwoWay, this);
            LanvoTo.Models.BindingHelper.BindingPath("Thickness", "Thick", model, BindingMode.TwoWay, this);
            LanvoTo.Models.BindingHelper.BindingPath("Height", "Height", model, BindingMode.TwoWay, this);
            LanvoTo.Models.BindingHelper.BindingPath("Width", "Width", model, BindingMode.TwoWay, this);
            LanvoTo.Models.BindingHelper.BindingPath("OffsetX", "CenterXOff", model, BindingMode.TwoWay, this);
            LanvoTo.Models.BindingHelper.BindingPath("OffsetY", "CenterYOff", model, BindingMode.TwoWay, this);
        }

        /// <summary>
        /// The zoom is the sender's ScaleX times an optional double in Tag; for example ScaleX 2
        /// and Tag 1.5 give scale 3.
        /// </summary>
        private void owner_OnScaleChange(object sender, object Tag)
        {
            double otherScale = 1.0;
            if(Tag is double)
            {
                otherScale = (double)Tag;
            }

            scale = (sender as ScaleTransform).ScaleX * otherScale;
            UpdateCross();
        }

        /// <summary>
        /// Releases the image's mouse capture once an ROI drawing gesture ends on the owner.
        /// </summary>
        private void owner_OnDrawRoi_MouseUpChange(object sender, MouseEventArgs e)
        {
            owner.SourceImage.ReleaseMouseCapture();
        }

        void owner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Example: a drag leaves [true, false], so no recentring; a later plain click adds
            // false and trims to [false, false], so it recentres.
            dragstatus.Add(false);
            while (dragstatus.Count > 2)
            {
                dragstatus.RemoveAt(0);
            }

            if (owner.SourceImage.Source != null)
            {
                if (!dragstatus.Contains(true))
                {
                    double w = owner.SourceImage.ActualWidth;
                    double h = owner.SourceImage.ActualHeight;
                    // The point is taken relative to the image and clamped to its bounds, so the
                    // offset never exceeds half the image size divided by Radio.
                    Point p = e.GetPosition(owner.SourceImage);

                    // 修正
                    if (p.X < 0)
                        p.X = 0;
                    if (p.Y < 0)
                        p.Y = 0;
                    if (p.X > owner.SourceImage.ActualWidth)
                        p.X = owner.SourceImage.ActualWidth;
                    if (p.Y > owner.SourceImage.ActualHeight)
                        p.Y = owner.SourceImage.ActualHeight;

                    double r = owner.Radio;
                    // Converts the click into offsets from the image centre; with width 400, X 300
                    // and Radio 2, CenterXOff becomes (300 - 200) / 2 = 50.
                    CenterXOff = (p.X - w / 2.0) / r;
                    CenterYOff = (p.Y - h / 2.0) / r;
                }
            }
        }
    }
}
