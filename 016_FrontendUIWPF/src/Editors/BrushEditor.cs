/*
 * A WinForms property-grid type editor for WPF brushes: it shows a WPF ColorPicker in an
 * ElementHost as a drop-down, returns the chosen color as a new SolidColorBrush, and paints a
 * color swatch for SolidColorBrush values.
 */
using ICSharpCode.WpfDesign.Designer.Resources;
using System;
using System.ComponentModel;
using System.Drawing;
using Drawing = System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using VM.Controls;
using Media = System.Windows.Media;

namespace FrontendUI.WPF.Editors
{
    public class BrushEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a provider, a context or an editor service there is no way to show a
            // drop-down, so editing falls back to the base editor.
            if (provider == null)
            {
                return base.EditValue(context, provider, value);
            }
            IWindowsFormsEditorService edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (context == null)
            {
                return base.EditValue(null, provider, value);
            }
            else if (edSvc == null)
            {
                return base.EditValue(context, provider, value);
            }

            var host = new ElementHost
            {
                Height = -10
            };


            var ctl = new ColorPicker
            {
                ColorPickerToggleButtonVisibility = Visibility.Collapsed,               
            };
            
            host.Child = ctl;
            // The picker is opened before it is handed to the editor service, so its popup shows
            // as soon as the drop-down appears.
            ctl.IsOpen = true;

            if (value is SolidColorBrush)
            {
                ctl.SelectedColor = ((SolidColorBrush)value).Color;
            }

            // DropDownControl blocks until CloseDropDown is called; closing the picker triggers
            // that call, and the handler is removed once the call returns.
            RoutedEventHandler handler = (s, e) =>
            {
                edSvc.CloseDropDown();
            };
            ctl.Closed += handler;
            edSvc.DropDownControl(host);
            ctl.Closed -= handler;
            // Always returns a new brush: with no color selected it is Transparent, and a starting
            // value that is not a SolidColorBrush is replaced.
            return new SolidColorBrush(ctl.SelectedColor ?? Media.Colors.Transparent);
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            var brush = e.Value as Media.SolidColorBrush;
            if (brush == null)
                return;

            // Copies the WPF color's alpha, red, green and blue channels into a GDI+ color and
            // fills the swatch bounds; other brush types paint nothing.
            using (var b = new Drawing.SolidBrush(System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B)))
                e.Graphics.FillRectangle(b, e.Bounds);
        }
    }
}
