/*
 * Property-grid support for a Pattern value. PatternEditor offers a two-row drop-down of the
 * localized int and float texts and casts the chosen row index to Pattern, while PatternConvert
 * turns Pattern into those texts and back. Each class caches the texts in static fields, set by
 * its static constructor and refreshed only by its own Rest. Because rows are cast by index, row 0
 * becomes Pattern value 0 and row 1 becomes value 1.
 */
using Apps.Localization;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Policy;
using System.Windows.Forms.Design;
using Frontend.Base;
using Frontend.Base.Interface;
using static Frontend.Base.Utility.Resource;
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Helper;
using Action = System.Action;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = VM.Controls.DorderixMessageBox;
using VM.Controls;
using System.Windows.Threading;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// 格式下拉框编辑类
    /// </summary>
    public class PatternEditor: UITypeEditor
    {
        /// <summary>
        /// Kept for each EditValue call so the selection handler can close the open drop-down.
        /// </summary>
        private IWindowsFormsEditorService _edSvc;
        private static string _float;
        private static string _int;
        static PatternEditor()
        {
            Rest();
        }

        public static void Rest()
        {
            _float = AppLocalizationService.GetLang("float");
            _int = AppLocalizationService.GetLang("int");
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        private void SelectedValueChanged(object sender, EventArgs e)
        {
            if (_edSvc != null)
                _edSvc.CloseDropDown();
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
                return base.EditValue(context, null, value);
            _edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (context == null)
                return base.EditValue(null, provider, value);
            var binding = context.Instance as IBinding;
            // No value type, or a value type of "readonly", leaves the value to the base editor.
            if (binding?.ValueType == null || binding.ValueType == "readonly")
                return base.EditValue(context, null, value);
            if (_edSvc == null)
                return base.EditValue(context, provider, value);

            var listBox = new System.Windows.Forms.ListBox { SelectionMode = System.Windows.Forms.SelectionMode.One };
            listBox.Items.Add(_int);
            listBox.Items.Add(_float);
            listBox.SelectedValueChanged += SelectedValueChanged;

            // Blocks until the drop-down closes; picking a row closes it through
            // SelectedValueChanged.
            _edSvc.DropDownControl(listBox);
            listBox.SelectedValueChanged -= SelectedValueChanged;
            // value must be a Pattern for this cast; it is returned unchanged if the drop-down
            // closes with no row chosen.
            var temp = (Pattern)value;
            if (listBox.SelectedIndex >= 0)
                temp = (Pattern)listBox.SelectedIndex;

            listBox.Dispose();
            return temp;
        }
    }

    /// <summary>
    /// Pattern属性转换
    /// </summary>
    public class PatternConvert : TypeConverter
    {
        private static string _float;
        private static string _int;
        static PatternConvert()
        {
            Rest();
        }

        public static void Rest()
        {
            // This is separate from PatternEditor.Rest, so both must be called for the displayed
            // text and the drop-down rows to match.
            _float = AppLocalizationService.GetLang("float");
            _int = AppLocalizationService.GetLang("int");
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value,
            Type destinationType)
        {
            // Any value other than Float, including numbers outside the enum, displays as the int
            // text; destinationType is not consulted.
            var cmd = (Pattern)value;
            if (cmd != Pattern.Float)
                return _int;
            return _float;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // A null value formats as an empty string, which fails TryParse and leaves the Pattern
            // value 0.
            string result = string.Format("{0}", value);
            Pattern pattern = Pattern.Int;
            // Example: the localized float text gives Float, the int text keeps the Int default,
            // and the literal text "Float" is parsed by member name.
            if (result != _float && result != _int)
            {
                System.Enum.TryParse(result, out pattern);
            }
            else if (result == _float)
            {
                pattern = Pattern.Float;
            }
            return pattern;
        }
    }
}
