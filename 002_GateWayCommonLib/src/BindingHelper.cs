using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace LanvoTo.Models
{
    /// <summary>
    /// Binds a dependency property, named as a string, of an element to a property of a model
    /// (the image view's crosshair and the script editor's shell bind this way).
    /// </summary>
    public static class BindingHelper
    {
        /// <summary>
        /// Binds the static "&lt;dpName&gt;Property" field found on the target's type or a base
        /// type to the model's path. Returns false, with no binding set, when no such field exists.
        /// </summary>
        public static bool BindingPath(string path, string dpName, object model, BindingMode bindingMode, FrameworkElement targetElement)
        {
            DependencyProperty property = null;
            for (Type type = targetElement.GetType(); type != null && property == null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(dpName + "Property", BindingFlags.Static | BindingFlags.Public);
                property = field?.GetValue(null) as DependencyProperty;
            }
            if (property == null)
            {
                return false;
            }
            targetElement.SetBinding(property, new Binding
            {
                Source = model,
                Path = new PropertyPath(path),
                Mode = bindingMode,
            });
            return true;
        }
    }
}
