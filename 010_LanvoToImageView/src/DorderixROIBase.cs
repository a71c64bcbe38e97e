/*
 * Base control for ROI shapes drawn over an image view. Selecting an ROI gives it keyboard focus,
 * so Delete removes it through the owner view's or the ROI container's SelectionService. Ctrl+C
 * puts a clone of its RoiParameter into the owner's paste list, and a Ctrl-held press can start a
 * drag copy. TIsVisible maps onto WPF Visibility. The class also holds GDI+ helpers that work out
 * a rotated bounding box and draw a bitmap rotated about its centre.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WpfColor = System.Windows.Media.Color;
using GdiColor = System.Drawing.Color;
using Mvvm.Commands;

namespace LanvoTo.ImageView
{
    public class DorderixROIBase : UserControl
    {
        public const double MinMoveDistance = 0.0001;
        /// <summary>
        /// Static brushes are shared by every ROI instance, so changing one changes all of them;
        /// the back brush is the same colour at half opacity.
        /// </summary>
        private static SolidColorBrush brush = new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString("#0F6AF3"));
        private static SolidColorBrush Backbrush = new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString("#0F6AF3")) { Opacity = 0.5 };

        public DorderixROIBase()
        {
            // Selecting an ROI focuses it, so that Delete and Ctrl+C reach it.
            Focusable = true;
            // The binding reads CtrlCCommand, whose getter creates the command on first use, so
            // the command exists before any key press arrives.
            KeyBinding CtrlCkeyBinding = new KeyBinding(CtrlCCommand, new KeyGesture(Key.C, ModifierKeys.Control, "Ctrl+C"));
            this.InputBindings.Add(CtrlCkeyBinding);
        }

        protected bool IsParamChanged { get; set; }

        public DorderixImageView owner { get; set; }

        public Canvas ownerCanvas { get; set; }

        protected bool isDragging { get; set; }

        public FrameworkElement parent { get; set; }
        public static SolidColorBrush SubstituteBrush { get { return brush; } }
        public static SolidColorBrush SubstituteBackBrush { get { return Backbrush; } }

        public static readonly DependencyProperty SignProperty =
            DependencyProperty.Register("Sign", typeof(bool?), typeof(DorderixROIBase), new PropertyMetadata(true));

        public bool? Sign
        {
            get { return (bool?)GetValue(SignProperty); }
            set { SetValue(SignProperty, value); }
        }

        /// <summary>
        /// The callback focuses the control when this becomes true; setting it to false does
        /// nothing, so focus stays wherever it was.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(DorderixROIBase), new PropertyMetadata(false, OnPropertyChangedCallback));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as DorderixROIBase;
            if ((bool)e.NewValue)
            {
                view.Focus();
            }
        }


        /// <summary>
        /// Defaults to Cover and is changed only through SetROITypeUI; Delete and Ctrl+C both read
        /// it to decide what is allowed.
        /// </summary>
        protected static readonly DependencyProperty ROITypeUIProperty =
            DependencyProperty.Register("ROITypeUI", typeof(ROITypeUIEnum), typeof(DorderixROIBase), new PropertyMetadata(ROITypeUIEnum.Cover));
        protected ROITypeUIEnum ROITypeUI
        {
            get { return (ROITypeUIEnum)GetValue(ROITypeUIProperty); }
            set { SetValue(ROITypeUIProperty, value); }
        }

        /// <summary>
        /// The callback maps true to Visible and false to Collapsed, so a hidden ROI also gives up
        /// its layout space.
        /// </summary>
        public static readonly DependencyProperty TIsVisibleProperty =
      DependencyProperty.Register("TIsVisible", typeof(Boolean), typeof(DorderixROIBase), new PropertyMetadata(true, OnIsVisibleChanged));
        public bool TIsVisible
        {
            get { return (bool)GetValue(TIsVisibleProperty); }
            set { SetValue(TIsVisibleProperty, value); }
        }

        private static  void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
          (d as DorderixROIBase).ChangeIsVisible();
        }

        public static readonly DependencyProperty LableTextProperty =
            DependencyProperty.Register("LableText", typeof(string), typeof(DorderixROIBase));
        public string LableText
        {
            get { return (string)GetValue(LableTextProperty); }
            set { SetValue(LableTextProperty, value); }
        }

        private void ChangeIsVisible()
        {
            if (TIsVisible == true)
            {
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Delete is refused only in Cover mode when the Tag is null or equals Single; for example
        /// Cover with Tag Mul deletes, and Cover with a null Tag does not. Marking the key handled
        /// stops it from travelling further.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            RoiParameter roi = this.DataContext as RoiParameter;
            if (ROITypeUI != ROITypeUIEnum.Cover || ((roi != null && roi.Tag != null && roi.Tag.ToString() != CustomROITypeUIEnum.Single)))
            {
                if (e.Key == Key.Delete)
                {
                    this.DeleteSelf();
                    e.Handled = true;
                }
            }
           
            
        }

        //删除ROI 
        public void DeleteSelf()
        {

            // The owner path runs only when the owner's RoiList holds this DataContext, and focus
            // then returns to the owner so later keys still reach the view; otherwise deletion
            // falls back to an ROIContainer parent canvas.
            if (owner != null && owner.RoiList != null &&
                owner.RoiList.Contains(this.DataContext))
            {
                owner.SelectionService.DeleteItem(this.DataContext as RoiParameter);
                owner.Focus();
            }
            else
            {
                if (ownerCanvas is ROIContainer)
                {
                    if ((ownerCanvas as ROIContainer).RoiList != null)
                        (ownerCanvas as ROIContainer).SelectionService.DeleteItem(this.DataContext as RoiParameter);
                }
            }

        }

        /// <summary>
        /// 计算角度旋转后图像大小
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public System.Drawing.Rectangle GetRotateRectangle(int width, int height, float angle)
        {
            // Bounding size of a width by height rectangle turned by angle degrees; for 100x50 at
            // 90 degrees cos is about 0 and sin is 1, giving 50x100. The cast truncates, so
            // 100x100 at 45 degrees gives 141, not 141.42.
            double radian = angle * System.Math.PI / 180;
            double cos = System.Math.Cos(radian);
            double sin = System.Math.Sin(radian);

            //只考虑宽度和高度大于0的情况  
            int newWidth = (int)(System.Math.Max(System.Math.Abs(width * cos - height * sin),
                System.Math.Abs(width * cos + height * sin)));
            int newHeight = (int)(System.Math.Max(System.Math.Abs(width * sin - height * cos),
                System.Math.Abs(width * sin + height * cos)));

            return new System.Drawing.Rectangle(0, 0, newWidth, newHeight);
        }

        public System.Drawing.Bitmap GetRotateImage(System.Drawing.Bitmap sr, int angle)
        {
            // Drawing uses a copy, not sr itself. The modulo keeps the sign, so -450 becomes -90.
            System.Drawing.Bitmap res = new System.Drawing.Bitmap(sr);

            angle = angle % 360;

            int width = res.Width;
            int height = res.Height;

            System.Drawing.Rectangle rect = GetRotateRectangle(width, height, angle);

            int newWidth = rect.Width;
            int newHeight = rect.Height;

            System.Drawing.Bitmap ret = null;
            System.Drawing.Graphics graphics = null;

            try
            {
                ret = new System.Drawing.Bitmap(newWidth, newHeight);

                graphics = System.Drawing.Graphics.FromImage(ret);

                //平移，将图像的坐标原点移到图像中点  
                System.Drawing.Point originPoint = new System.Drawing.Point(newWidth / 2, newHeight / 2);
                graphics.TranslateTransform((float)originPoint.X, (float)originPoint.Y);

                //旋转
                graphics.RotateTransform(angle);

                //平移，将图像的坐标原点移到图像左上角  
                graphics.TranslateTransform((float)-originPoint.X, (float)-originPoint.Y);

                // Centres the source in the larger canvas; for 100x50 at 90 degrees the canvas is
                // 50x100 and the image is drawn at (-25, 25) before rotation.
                System.Drawing.Point drawPoint = new System.Drawing.Point((newWidth - width) / 2, (newHeight - height) / 2);
                graphics.DrawImage(res, new System.Drawing.Rectangle(drawPoint.X, drawPoint.Y, width, height));

                //重置绘图  
                graphics.ResetTransform();

                graphics.Save();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Graphics is always released, even on failure; the returned bitmap belongs to the
                // caller.
                if (graphics != null) graphics.Dispose();
            }

            return ret;
        }

        public void SetROITypeUI(ROITypeUIEnum ROITypeUI)
        {
            this.ROITypeUI = ROITypeUI;
        }

        DelegateCommand _CtrlCCommand = null;
        public ICommand CtrlCCommand
        {
            get
            {
                if (null == _CtrlCCommand)
                {
                    _CtrlCCommand = new DelegateCommand(CtrlCCommandCmdExecute);
                }
                return _CtrlCCommand;
            }
        }
        /// <summary>
        /// Needs owner, a RoiParameter DataContext and parent; in Cover mode only a Mul tag may be
        /// copied. The list is cleared first, so it never holds more than one entry.
        /// </summary>
        public void CtrlCCommandCmdExecute()
        {
            if (owner != null &&
                this.DataContext is RoiParameter
                && parent != null)
            {
                object tag = (this.DataContext as RoiParameter).Tag;
                if (owner.ROITypeUI == ROITypeUIEnum.Cover)
                {
                    if (tag == null || tag.ToString() != CustomROITypeUIEnum.Mul)
                        return;
                }
                    
                owner.Past_List.Clear();
                RoiParameter roi = (this.DataContext as RoiParameter).Clone<RoiParameter>();
                // The tag is set on the clone directly, so the pasted ROI keeps the source's
                // Cover-mode rules.
                roi.Tag = tag;
                Point MosPoint = Mouse.GetPosition(parent);
                // Stores the mouse position in image units; a mouse at (200, 100) with Radio 2 is
                // stored as (100, 50).
                owner.Past_List.Add(roi, new Point(MosPoint.X / owner.Radio, MosPoint.Y / owner.Radio));

                owner.NotifyPropertyChanged("Past_Enable");
            }

        }

        /// <summary>
        /// Takes effect only when the owner allows drag copy and Ctrl is held. parent must be set,
        /// because its Parent becomes the drag target. The original press is then raised again as a
        /// new PreviewMouseDown, and a true return tells the caller a copy drag replaced the normal
        /// move.
        /// </summary>
        public bool DoDragROI(MouseButtonEventArgs e)
        {
            if(owner!=null && owner.DragCopyEanble)
            { 
                if ((Keyboard.Modifiers & ModifierKeys.Control)==ModifierKeys.Control)
                {
                    Commom.CommomDragHelper dragObject =new Commom.CommomDragHelper(this, parent.Parent as FrameworkElement);
                    MouseButtonEventArgs new_e = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
                    new_e.RoutedEvent = Mouse.PreviewMouseDownEvent;
                    RaiseEvent(new_e);
                    isDragging = false;
                    return true;
                }
            }
            return false;
        }

    }

    /// <summary>
    /// String tags compared against RoiParameter.Tag.ToString() in the Delete and Ctrl+C rules.
    /// </summary>
    public class CustomROITypeUIEnum
    {
        public static string Avoid = "Avoid";
        public static string Mul = "Mul";
        public static string Single = "Single";

    }
}
