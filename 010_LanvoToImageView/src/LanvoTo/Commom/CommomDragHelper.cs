using System;
using System.Windows;
using System.Windows.Input;

namespace LanvoTo.Commom
{
    /// <summary>
    /// One drag of an element's DataContext onto a container: the press the element raises after
    /// making the helper marks the start, a move past the system drag distance starts a copy drag
    /// (data format RoiParameter's, when the DataContext is one), and the container's Drop handler
    /// takes it. The helper lets go of the element after that drag or when the button is released.
    /// </summary>
    public class CommomDragHelper
    {
        private readonly FrameworkElement element;
        private readonly FrameworkElement container;
        private Point startPoint;
        private bool pressed;

        public CommomDragHelper(FrameworkElement element, FrameworkElement container)
        {
            this.element = element;
            this.container = container;
            if (container != null)
            {
                container.AllowDrop = true;
            }
            element.PreviewMouseDown += Element_PreviewMouseDown;
            element.PreviewMouseMove += Element_PreviewMouseMove;
            element.PreviewMouseUp += Element_PreviewMouseUp;
        }

        private void Element_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(element);
            pressed = true;
        }

        private void Element_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!pressed || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition(element) - startPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            Detach();
            object data = element.DataContext;
            if (data != null && container != null)
            {
                DataObject dataObject = data is ImageView.RoiParameter ? new DataObject(typeof(ImageView.RoiParameter), data) : new DataObject(data);
                DragDrop.DoDragDrop(element, dataObject, DragDropEffects.Copy);
            }
        }

        private void Element_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Detach();
        }

        private void Detach()
        {
            pressed = false;
            element.PreviewMouseDown -= Element_PreviewMouseDown;
            element.PreviewMouseMove -= Element_PreviewMouseMove;
            element.PreviewMouseUp -= Element_PreviewMouseUp;
        }
    }
}
