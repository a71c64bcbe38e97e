using System.Windows;

// The default styles of the controls that set their own style key (HeadReNameTextBox,
// ConfirmBaseWindow) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
