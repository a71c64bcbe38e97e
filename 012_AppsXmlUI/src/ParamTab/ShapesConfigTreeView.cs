using System.Windows;
using System.Windows.Data;

namespace Apps.XmlUI.ParamTab
{
    /// <summary>
    /// The shapes tree of the front-end designer's shape dialog (016's ShapesConfig): the same
    /// ticked tree, over the list the dialog window edits (its ItemsSource) unless one is bound.
    /// </summary>
    public class ShapesConfigTreeView : OutputConfigTreeView
    {
        public ShapesConfigTreeView()
        {
            SetBinding(ItemsSourceProperty, new Binding("ItemsSource") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1) });
        }
    }
}
