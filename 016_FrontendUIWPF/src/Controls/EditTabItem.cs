/*
 * Holds a tab name that is only replaced by a validated value and raises a change notification
 * when it is. The setter ignores a repeat, null or empty value, rejects names that are too long or
 * that fail the pattern with a message box, and otherwise stores the name and notifies.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ICSharpCode.WpfDesign.XamlDom;
using System.Windows.Controls;
using ICSharpCode.WpfDesign;
using System.Xml.Serialization;
using System.Windows.Markup;
using VM.Controls;
using Apps.Log;
using FrontendUI.WPF.Extension;
using System.Windows.Media.Animation;
using VM.Utility;
using VM.Core;
using System.CodeDom.Compiler;
using VM.CodeBuild;
using System.Runtime.CompilerServices;
using VMControls.Interface;
using System.Text.RegularExpressions;

namespace FrontendUI.WPF.Controls
{
    public class EditTabItem : INotifyPropertyChanged
    {
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default is a fresh GUID in "N" form, assigned to the field directly, so it skips the
        /// length and pattern checks in the setter.
        /// </summary>
        private string _tabItemname = Guid.NewGuid().ToString("N");
        private static readonly char[] InvalidChar = new char[] { '^', '(', ')', '.', '/', '[', ']', '{', '}' };
        /// <summary>
        /// 最多28个字符（包含汉字）
        /// </summary>
        private const int MaxLen = 28;

        /// <summary>
        /// 只能由汉字、字母、数字、下划线组成
        /// </summary>
        private const string NamePattern = @"^[\u4e00-\u9fa5_a-zA-Z0-9]+$";

        public string TabItemName
        {
            get { return _tabItemname; }
            set 
            {
                if (_tabItemname == value)
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // Length counts UTF-16 code units, and each CJK character in the pattern range is
                // one unit, so 28 Chinese characters still pass.
                if (value.Length > MaxLen)
                {
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Error, true);
                    return;
                }

                // The pattern is anchored at both ends, so the whole string must match: "Tab_1"
                // passes, while "Tab 1" or "Tab-1" is rejected and the old name is kept.
                if (!Regex.IsMatch(value, NamePattern))
                {
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_IlgChar", MessageIcons.Warning, true);
                    return;
                }

                _tabItemname = value;
                if (null != PropertyChanged)
                {
                    // An empty property name tells listeners that every property may have changed.
                    PropertyChanged(this, new PropertyChangedEventArgs(""));
                }
            }
        }
    }
}
