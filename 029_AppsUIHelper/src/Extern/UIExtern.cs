using System.ComponentModel;
using System.Windows;

namespace Apps.UIHelper.Extern
{
    public static class UIExtern
    {
        /// <summary>True while the element is shown in a designer rather than in the running program.</summary>
        public static bool IsInDesignMode(this DependencyObject element)
        {
            return DesignerProperties.GetIsInDesignMode(element);
        }
    }
}
