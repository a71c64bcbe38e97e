/*
 * Property-grid support for a CommandType value. CommandTypeEditor shows a two-row drop-down of
 * localized texts and casts the chosen row index to CommandType. CommandTypeConvert maps between
 * the enum and those same texts for display and parsing. Each class caches the two texts in static
 * fields, filled by its static constructor and refreshed only when its own Rest is called.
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
    /// 命令类型下拉框编辑类
    /// </summary>
    public class CommandTypeEditor : UITypeEditor
    {
        /// <summary>
        /// Set on each EditValue call so that SelectedValueChanged can close the drop-down that
        /// call opened.
        /// </summary>
        private IWindowsFormsEditorService _edSvc;
        private static string _paramCfg;
        private static string _paramReSet;
        static CommandTypeEditor()
        {
            Rest();
        }

        public static void Rest()
        {
            _paramCfg = AppLocalizationService.GetLang("Lang_ParamSet");
            _paramReSet = AppLocalizationService.GetLang("参数重置");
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
            // Each guard below falls back to the base UITypeEditor, which by default returns value
            // unchanged.
            if (provider == null)
                return base.EditValue(context, null, value);
            _edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (context == null)
                return base.EditValue(null, provider, value);
            var binding = context.Instance as IBinding;
            // A bound object with no value type, or one whose value type is "readonly", is not
            // edited.
            if (binding?.ValueType == null || binding.ValueType == "readonly")
                return base.EditValue(context, null, value);
            if (_edSvc == null)
                return base.EditValue(context, provider, value);

            var listBox = new System.Windows.Forms.ListBox { SelectionMode = System.Windows.Forms.SelectionMode.One };
            listBox.Items.Add(_paramCfg);
            listBox.Items.Add(_paramReSet);
            listBox.SelectedValueChanged += SelectedValueChanged;

            // DropDownControl blocks until the drop-down closes; picking a row raises
            // SelectedValueChanged, which closes it.
            _edSvc.DropDownControl(listBox);
            listBox.SelectedValueChanged -= SelectedValueChanged;
            // value must be a CommandType for this cast; if the drop-down closes with no row
            // chosen, it is returned as is.
            var temp = (CommandType)value;
            // The row index becomes the enum value, so row 0 gives CommandType value 0 and row 1
            // gives value 1; the rows must stay in the same order as the enum's numbers.
            if (listBox.SelectedIndex >= 0)
                temp = (CommandType)listBox.SelectedIndex;

            listBox.Dispose();
            return temp;
        }
    }

    /// <summary>
    /// CommandType属性转换
    /// </summary>
    public class CommandTypeConvert : TypeConverter
    {
        private static string _paramCfg;
        private static string _paramReSet;
        static CommandTypeConvert()
        {
            Rest();
        }

        public static void Rest()
        {
            // This is separate from CommandTypeEditor.Rest, so both must be called for the
            // displayed text and the drop-down rows to stay in the same language.
            _paramCfg = AppLocalizationService.GetLang("Lang_ParamSet");
            _paramReSet = AppLocalizationService.GetLang("参数重置");
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value,
            Type destinationType)
        {
            // ParameterConfiguration shows the parameter-set text and every other member shows the reset text;
            // destinationType is ignored.
            var cmd = (CommandType)value;
            if (cmd != CommandType.ParameterConfiguration)
                return _paramReSet;
            return _paramCfg;
        }

        /// <summary>
        /// Display texts map back to ParameterConfiguration or ParameterReset; other text is parsed as a member name. A
        /// failed parse gives the member with value 0.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // string.Format turns a null value into an empty string instead of throwing; the empty
            // string then fails TryParse.
            string result = string.Format("{0}", value);
            CommandType cmd = CommandType.ParameterConfiguration;
            // Example: the localized reset text gives ParameterReset, the parameter-set text keeps
            // the ParameterConfiguration default, and the literal text "ParameterReset" is parsed
            // by member name.
            if (result != _paramCfg && result != _paramReSet)
            {
                System.Enum.TryParse(result, out cmd);
            }
            else if (result == _paramReSet)
            {
                cmd = CommandType.ParameterReset;
            }
            return cmd;
        }
    }
}
