/*
 * Gives a control type a default value for a dependency property, such as its style, taken from a
 * resource dictionary named after that type.
 */
using System;
using System.Linq;
using System.Windows;

namespace FrontendUI.WPF.Extension
{
    static class StyleHelper
    {
        /// <summary>
        /// 从控件对应的样式资源字典中读取默认样式并覆盖元数据
        /// </summary>
        internal static void OverrideMetadata(this DependencyProperty styleProperty, Type controlType)
        {
            try
            {   
                // Loads /Controls/Styles/{TypeName}.xaml from this assembly and uses its entry
                // keyed by the type name. A missing file, a missing key or any exception leaves
                // the metadata unchanged.
                ResourceDictionary dictionary = new ResourceDictionary() { Source = new Uri(string.Format(@"/FrontendUI.WPF;component/Controls/Styles/{0}.xaml", controlType.Name), UriKind.Relative) };
                if (dictionary.Contains(controlType.Name))
                {
                    styleProperty.OverrideMetadata(controlType, new FrameworkPropertyMetadata(dictionary[controlType.Name]));
                }
            }
            catch { }
        }
    }
}
