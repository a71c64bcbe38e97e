/*
 * Holds one color rule of a table column: a background color, a comparison operator and a value to
 * compare against, checked against the column's value type. CompareValue is either literal text,
 * validated on set by length and by a pattern picked from ValueType, or a dotted binding path that
 * the getter resolves to a live value while the frontend window runs or previews. The binding-path
 * command opens a path picker and sends the chosen path through the same setter. ValueType should
 * be set before CompareValue, since the setter reads it to choose the pattern.
 */
using FrontendUI.WPF.Editors;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using VM.Controls;
using VM.Core;
using VM.Utility;
using Mvvm.Commands;
using VMControls.Interface;


namespace FrontendUI.WPF.Controls
{
    public class ColorConditionInfo : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Longest literal compare text accepted; longer input shows a warning and is dropped.
        /// </summary>
        private const int MaxLen = 28;
        private const uint GlobalModuleID = 13000;
        private const string Integerpattern = @"^-?\d+$";
        private const string Floatpattern = @"^-?\d+(\.\d+)?$";
        /// <summary>
        /// Accepts CJK ideographs, underscore, ASCII letters and digits only, with no spaces or
        /// signs.
        /// </summary>
        private const string StringPattern = @"^[\u4e00-\u9fa5_a-zA-Z0-9]+$";

        /// <summary>
        /// 颜色值(背景色)
        /// </summary>
        public string ColorValue { get; set; }

        private string _CompareValue;
        /// <summary>
        /// 比较的值
        /// </summary>
        public string CompareValue 
        {
            get
            {
                // Only dotted text is treated as a path, and only in running or preview mode;
                // otherwise the stored text comes back as is.
                if (_CompareValue?.Contains(".")==true)
                {
                    if (FrontendWindowInstanceHelper.GetWindow()?.DisplayMode == DisplayModeEnum.Running|| FrontendWindowInstanceHelper.StartPreview)
                    {
                        // Global outputs are matched as module name plus dot plus output name,
                        // e.g. a module named G with output Count matches G.Count, and are read
                        // from the SDK under a GlobalScipt- prefixed parameter name.
                        var global = ((IVmSolution)VmSolution.Instance).GetAllModule().FirstOrDefault(f => f.ID == GlobalModuleID);
                        if (global != null)
                        {
                            foreach (VmIO io in global.Outputs)
                            {
                                if (global.Name + "." + io.Name == _CompareValue)
                                {
                                    string result = null;
                                    string name = "GlobalScipt-" + io.Name;
                                    VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(GlobalModuleID, name, ref result, false);
                                    return result != null ? result.ToString() : null;
                                }
                            }
                        }
                        // Not a global output: look the path up in the solution and return the
                        // first element of its value sequence as text, or fall through to the raw
                        // path when nothing is found or the sequence is empty.
                        var destInput = VmSolution.Instance[_CompareValue] as VmIO;
                        if (destInput != null)
                        {
                            var obj = destInput.Value as System.Collections.IEnumerable;
                            if (obj != null)
                            {
                                foreach (var o in obj)
                                {
                                    return o?.ToString();
                                }
                            }
                        }
                    }
                }
                return _CompareValue;
            }
            set
            {
                // Dotted text is stored as a binding path without length or pattern checks, and
                // this is the only case that raises PropertyChanged.
                if (value?.Contains(".") == true)
                {
                    _CompareValue = value;
                    OnPropertyChanged("CompareValue");
                    return;
                }
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                if (value.Length > MaxLen)
                {
                    VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Warning, true);
                    return;
                }
                string regularExpStr = null;
                // The pattern depends on ValueType; e.g. with int, -3 passes and abc fails. Any
                // other ValueType skips the pattern check.
                if (ValueType == "string")
                {
                    regularExpStr = StringPattern;
                }
                else if (ValueType == "int")
                {
                    regularExpStr = Integerpattern;
                }
                else if (ValueType == "float")
                {
                    regularExpStr = Floatpattern;
                }
                if (!string.IsNullOrWhiteSpace(regularExpStr) && !Regex.IsMatch(value, regularExpStr))
                {
                    VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_IlgChar", MessageIcons.Error, true);
                    return;
                }
                if (_CompareValue == value)
                {
                    return;
                }
                _CompareValue = value;
            }
        }

        /// <summary>
        /// 比较类型
        /// </summary>
        public string CompareType { get; set; }

        /// <summary>
        /// 比较类型枚举源
        /// </summary>
        public string[] CompareTypeSources
        {
            // string values offer only equality and inequality; every other type also gets the
            // four ordering operators. A new array is built on each read.
            get
            {
                if (ValueType == "string")
                {
                    return new[]
                                {
                                    "==",
                                    "<>"
                                };
                }
                else
                {
                    return new[]
                                {
                                    "==",
                                    "<>",
                                    ">",
                                    "<",
                                    ">=",
                                    "<=",
                                };
                }
            }
        }

        /// <summary>
        /// 值类型
        /// </summary>
        public string ValueType { get; set; }

        /// <summary>
        /// 属性改变时
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 发出属性改变的信号
        /// </summary>
        /// <param name="name">属性名字</param>
        public virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        private DelegateCommand _BindingPathCommand;
        /// <summary>
        /// 绑定路径列命令
        /// </summary>
        public ICommand BindingPathCommand
        {
            get
            {
                return _BindingPathCommand
                    ?? (_BindingPathCommand = new DelegateCommand(BindingPathCmdExecute));
            }
        }

        //绑定路径列命令-命令事件
        private void BindingPathCmdExecute()
        {
            var dialog = new BindingPathCollectionTreeView(ValueType,false,true,false,true, false);
            var dlgResult = dialog.ShowDialog();
            // A null dialog result counts as confirmation, the same as true.
            if (dlgResult ?? true)
            {
                string bindingPath = dialog.SelectedItem.BindingPathString;
                // A path ending in a dot is ignored and leaves CompareValue unchanged.
                if (bindingPath.EndsWith(@"."))
                {
                    return;
                }
                CompareValue = bindingPath;
            }
        }
    }
}
