using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Apps.Localization;
using Apps.PcUI.Common;
using VM.Core;

namespace Apps.XmlUI.ParamTab
{
    /// <summary>
    /// The global-variable picker that the parameter items (024's ButtonSelecter) create by name.
    /// </summary>
    public class GlobalVarDlgHelper
    {
        /// <summary>ID of the solution's global-variable module.</summary>
        private const uint GlobalVariableModuleId = 13000;

        /// <summary>
        /// Lists the outputs of the global-variable module whose type is one of types (all with
        /// none given) and gives the name of the one picked (OK or a double click), or null. The
        /// dialog is always modal: its caller (with true) waits for the name.
        /// </summary>
        public string ShowGlobalVarSelectDlg(bool isModal, string[] types)
        {
            VmModule module = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == GlobalVariableModuleId);
            var names = module == null ? new string[0] : module.Outputs
                .Where(io => types == null || types.Contains(io.TypeName, StringComparer.OrdinalIgnoreCase))
                .Select(io => io.Name).ToArray();
            var list = new ListBox { ItemsSource = names, MinWidth = 240, MinHeight = 200 };
            var dialog = new ConfirmBaseWindow { Title = AppLocalizationService.GetLang("全局变量"), Content = list, Owner = Application.Current?.MainWindow };
            list.MouseDoubleClick += (sender, e) => { if (list.SelectedItem != null) dialog.DialogResult = true; };
            return dialog.ShowDialog() == true ? list.SelectedItem as string : null;
        }
    }
}
