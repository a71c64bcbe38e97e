using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VeldeDor.Controls
{
    /// <summary>Text that reads like a TextBlock but can be selected and copied.</summary>
    public class SelectAbleTextBlock : TextBox
    {
        public SelectAbleTextBlock()
        {
            IsReadOnly = true;
            BorderThickness = new Thickness(0);
            Background = Brushes.Transparent;
        }
    }
}
