using FrontendUI.WPF.Controls;
using System.Windows;
using System.Windows.Media;

namespace FrontendUI.WPF.Helper
{
    /// <summary>
    /// Walks up the element trees, using the visual parent for visuals and the logical parent for
    /// everything else.
    /// </summary>
    public class VisualHelper
    {
        /// <summary>
        /// Finds the visual tree root.
        /// </summary>
        /// <param name="initial">
        /// Initial node for searching the visual tree.
        /// </param>
        /// <returns>
        /// The visual tree root.
        /// </returns>
        public static System.Windows.DependencyObject FindVisualTreeRoot(System.Windows.DependencyObject initial)
        {
            var current = initial;
            var result = initial;
            while (current != null)
            {
                result = current;
                if (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
                {
                    current = VisualTreeHelper.GetParent(current);
                }
                else
                {
                    current = LogicalTreeHelper.GetParent(current);
                }
            }
            // Returns the last non-null node reached, or initial itself when it has no parent.
            return result;
        }


        /// <summary>
        /// Finds the nearest RootControl ancestor.
        /// </summary>
        /// <param name="initial">
        /// Initial node for searching the visual tree.
        /// </param>
        /// <returns>
        /// The RootControl ancestor, or null if there is none.
        /// </returns>
        public static RootControl FindVisualTreeFrontendRoot(System.Windows.DependencyObject initial)
        {
            // The starting node itself is never tested; only its ancestors are checked.
            var current = initial;
            RootControl rc = null;
            while (current != null)
            {
                if (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
                {
                    current = VisualTreeHelper.GetParent(current);
                }
                else
                {
                    current = LogicalTreeHelper.GetParent(current);
                }
                if (current is RootControl)
                {
                    rc = current as RootControl;
                    return rc;
                }
            }
            return rc;
        }
    }
}
