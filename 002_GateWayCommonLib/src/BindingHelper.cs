using System.Windows;
using System.Windows.Data;

namespace LanvoTo.Models
{
    /// <summary>
    /// Binds a dependency property, named as a string, of an element to a property of a model
    /// (the image view's crosshair; it stood in the script editor as BindingHelperShell).
    /// </summary>
    public static class BindingHelper
    {
        /// <summary>
        /// Binds to the static "&lt;dpName&gt;Property" field found on the target's type or a base
        /// type. Returns false, with no binding set, when no such field exists.
        /// </summary>
        public static bool BindingPath(string path, string dpName, object model, BindingMode bindingMode, FrameworkElement targetElement)
        {

            var dependencyProperty = targetElement.GetDependencyProperty($"{dpName}Property");
            if (dependencyProperty == null)
            {
                return false;
            }

            var binding = new Binding
            {
                Source = model,
                Path = new PropertyPath(path),
                Mode = bindingMode,
            };
            targetElement.SetBinding(dependencyProperty, binding);
            return true;
        }

    }
}
