using System.Windows;

// The default style of TreeViewCombobox, which sets its own style key, is in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
