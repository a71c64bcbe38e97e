// Stand-in for the arrange and align commands of the WPF designer (ICSharpCode.WpfDesign.Designer,
// not served). The stand-in selects one item at a time and handles none of them, so running one
// does nothing.
using System.Windows.Input;

namespace ICSharpCode.WpfDesign.Designer
{
    public static class Commands
    {
        public static readonly RoutedCommand BringToFrontCommand = new RoutedCommand();
        public static readonly RoutedCommand ForwardCommand = new RoutedCommand();
        public static readonly RoutedCommand SendToBackCommand = new RoutedCommand();
        public static readonly RoutedCommand BackwardCommand = new RoutedCommand();
        public static readonly RoutedCommand AlignLeftCommand = new RoutedCommand();
        public static readonly RoutedCommand AlignCenterCommand = new RoutedCommand();
        public static readonly RoutedCommand AlignRightCommand = new RoutedCommand();
        public static readonly RoutedCommand AlignTopCommand = new RoutedCommand();
        public static readonly RoutedCommand AlignMiddleCommand = new RoutedCommand();
        public static readonly RoutedCommand AlignBottomCommand = new RoutedCommand();
        public static readonly RoutedCommand HorizSpaceMakeEqual = new RoutedCommand();
        public static readonly RoutedCommand VertSpaceMakeEqual = new RoutedCommand();
    }
}
