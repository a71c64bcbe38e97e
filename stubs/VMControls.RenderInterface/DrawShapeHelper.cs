// Plain stand-in for the vision platform's VMControls.RenderInterface.DrawShapeHelper, which turns
// a module's result shapes into the drawings of its image view. The platform's drawing is not
// rebuilt: the shapes are added to the view's shape list as they are, and nothing is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace VMControls.RenderInterface
{
    public static class DrawShapeHelper
    {
        public static void DrawShapes(List<object> shapes, ObservableCollection<object> shapeList, UIElement imageView, bool isLowQuality)
        {
            if (shapes == null)
            {
                return;
            }
            foreach (object shape in shapes)
            {
                shapeList.Add(shape);
            }
        }
    }
}
