// Stand-in for the colour picker of the WPF designer (ICSharpCode.WpfDesign.Designer, not served):
// a toggle button that opens a palette of the named WPF colours; a click picks one and closes it.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace ICSharpCode.WpfDesign.Designer.Resources
{
    public class ColorPicker : ContentControl
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ColorPicker), new PropertyMetadata(false, OnIsOpenChanged));

        public static readonly DependencyProperty ColorPickerToggleButtonVisibilityProperty =
            DependencyProperty.Register("ColorPickerToggleButtonVisibility", typeof(Visibility), typeof(ColorPicker), new PropertyMetadata(Visibility.Visible));

        /// <summary>Raised when the palette closes.</summary>
        public static readonly RoutedEvent ClosedEvent =
            EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));

        public ColorPicker()
        {
            ToggleButton toggle = new ToggleButton { Content = "▼" };
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });
            toggle.SetBinding(VisibilityProperty, new Binding("ColorPickerToggleButtonVisibility") { Source = this });
            WrapPanel palette = new WrapPanel { Width = 220 };
            palette.SetBinding(VisibilityProperty, new Binding("IsOpen") { Source = this, Converter = new BooleanToVisibilityConverter() });
            foreach (PropertyInfo property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                Color color = (Color)property.GetValue(null);
                Button swatch = new Button { Width = 20, Height = 20, Background = new SolidColorBrush(color), ToolTip = property.Name };
                swatch.Click += (s, e) =>
                {
                    SelectedColor = color;
                    IsOpen = false;
                };
                palette.Children.Add(swatch);
            }
            Content = new StackPanel { Children = { toggle, palette } };
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Visibility ColorPickerToggleButtonVisibility
        {
            get { return (Visibility)GetValue(ColorPickerToggleButtonVisibilityProperty); }
            set { SetValue(ColorPickerToggleButtonVisibilityProperty, value); }
        }

        public event RoutedEventHandler Closed
        {
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
                ((ColorPicker)d).RaiseEvent(new RoutedEventArgs(ClosedEvent));
        }
    }
}
