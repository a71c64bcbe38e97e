using System.Windows;

// The default styles of the controls that set their own style key (BaseControl, FrontTabControl,
// FrontTabItem, UpDownButton) are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
