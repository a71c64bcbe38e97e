/*
 * A content host that picks its ContentTemplate through UserTempConverter. By default the template
 * key is the DataContext's DisplayType. Setting ExternDisplayType to a string rebinds to that
 * value on the control itself, and setting it back to null restores the default binding. When
 * Content comes from an assembly not yet seen, that assembly's ParamUserControlDataTemplate.xaml
 * is merged into the converter's dictionary, so later lookups can find its templates.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Apps.XmlUI
{
    /// <summary>
    /// ParamUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ParamUserControl : ContentControl
    {
        public string ExternDisplayType
        {
            get { return (string)GetValue(ExternDisplayTypeProperty); }
            set { SetValue(ExternDisplayTypeProperty, value); }
        }

        public static readonly DependencyProperty ExternDisplayTypeProperty =
             DependencyProperty.Register("ExternDisplayType", typeof(string), typeof(ParamUserControl), new PropertyMetadata(null, ExternDisplayTypeChanged));

        /// <summary>
        /// One shared converter for every instance; its ResourceDictionary is a static field, so it
        /// sees the same merged templates as the "userTempConverter" resource.
        /// </summary>
        private static UserTempConverter userTempConverter = new UserTempConverter();


        private static void ExternDisplayTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParamUserControl paramUserControl = d as ParamUserControl;
            string type = e.NewValue as string;
            if (type != null)
            {
                // The binding's Source is the control itself, so the key comes from
                // ExternDisplayType instead of the DataContext.
                paramUserControl.SetBinding(ContentTemplateProperty, new Binding("ExternDisplayType") { Converter = userTempConverter, Source = paramUserControl });
            }
            else
            {
                paramUserControl.SetDefaultBinding();
            }
        }

        private void SetDefaultBinding()
        {
            // No Source is set, so the path DisplayType resolves against the DataContext.
            this.SetBinding(ContentTemplateProperty, new Binding("DisplayType") { Converter = userTempConverter });
        }

        public ParamUserControl()
        {
            InitializeComponent();
            // Sets the default binding in the constructor, because the change callback runs only
            // when ExternDisplayType changes from its null default.
            SetDefaultBinding();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContentProperty && Content != null)
            {
                Assembly assembly = Content.GetType().Assembly;
                // Skips Apps.XmlParser and WindowsBase types and assemblies already registered, so
                // each assembly's dictionary is merged at most once per process.
                if (assembly.GetName().Name != "Apps.XmlParser"
                    && assembly.GetName().Name != "WindowsBase"
                    && !UserTempConverter.ExternAssembly.Contains(assembly))
                {
                    // The assembly is recorded before LoadComponent runs, so a load that throws is
                    // not retried for that assembly.
                    UserTempConverter.ExternAssembly.Add(assembly);
                    // Builds a pack-style relative URI such as
                    // "/MyLib;component/DataTemplate/ParamUserControlDataTemplate.xaml"; that
                    // assembly must contain the resource.
                    string uriString = string.Format("/{0};component/DataTemplate/ParamUserControlDataTemplate.xaml", assembly.GetName().Name);
                    (Resources["userTempConverter"] as UserTempConverter).ResourceDictionary.MergedDictionaries.Add(Application.LoadComponent(new System.Uri(uriString, System.UriKind.Relative)) as ResourceDictionary);
                }
            }


        }
    }
}
