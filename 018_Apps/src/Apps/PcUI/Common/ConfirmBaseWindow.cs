using System.Windows;
using System.Windows.Controls;
using VM.Controls;

namespace Apps.PcUI.Common
{
    /// <summary>
    /// A dialog whose content stands above an OK and a Cancel button (Themes/Generic.xaml): OK
    /// closes it with DialogResult true, Cancel with false.
    /// </summary>
    public class ConfirmBaseWindow : BaseWindow
    {
        static ConfirmBaseWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConfirmBaseWindow), new FrameworkPropertyMetadata(typeof(ConfirmBaseWindow)));
        }

        public ConfirmBaseWindow()
        {
            // Not a dependency property, so no style can set it.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_OK") is Button ok)
                ok.Click += (sender, e) => DialogResult = true;
            if (GetTemplateChild("PART_Cancel") is Button cancel)
                cancel.Click += (sender, e) => DialogResult = false;
        }
    }
}
