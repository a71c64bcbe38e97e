/*
 * Collects a new password entered twice and hands it back through Password when both entries
 * agree. The OK handler reads each entry from whichever of its two controls is visible and checks
 * them with CheckPassword. It then either closes with IsPasswordOK true or shows the blank-entry
 * or mismatch message and stays open. The show/hide properties copy entries between the masked and
 * plain controls, TxtWidth returns one of two constant strings by language setting, and the input
 * handlers keep entries to ASCII letters and digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VM.Controls;
using Apps.Localization;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using VMControls = VM.Controls;
namespace PasswordWindowUI
{
    /// <summary>
    /// PasswordSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordSetWindow : VMControls.BaseWindow
    {

        /// <summary>
        /// Set true only on a successful OK, together with Password; Cancel and failed checks leave
        /// it false and Password unchanged.
        /// </summary>
        private bool isPasswordOK = false;
        public string Password { get; set; }
        public bool IsPasswordOK
        {
            get
            {
                return isPasswordOK;
            }
        }

        private bool ifShowPassword = false;
        public bool IfShowPassword
        {
            get
            {
                return ifShowPassword;
            }
            set
            {
                // Copying before swapping visibility keeps the entry when toggling, and the guard
                // makes repeated sets with the same value do nothing.
                if (ifShowPassword != value)
                {
                    if (value)
                    {
                        tbPassword.Text = passwordBox.Password;
                        tbPassword.Visibility = Visibility.Visible;
                        passwordBox.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        passwordBox.Password = tbPassword.Text;
                        tbPassword.Visibility = Visibility.Hidden;
                        passwordBox.Visibility = Visibility.Visible;
                    }
                    ifShowPassword = value;
                }
            }
        }
        private bool ifShowPasswordRepeat = false;
        public bool IfShowPasswordRepeat
        {
            get
            {
                return ifShowPasswordRepeat;
            }
            set
            {
                if (ifShowPasswordRepeat != value)
                {
                    if (value)
                    {
                        tbPasswordRepeat.Text = passwordBoxRepeat.Password;
                        tbPasswordRepeat.Visibility = Visibility.Visible;
                        passwordBoxRepeat.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        passwordBoxRepeat.Password = tbPasswordRepeat.Text;
                        tbPasswordRepeat.Visibility = Visibility.Hidden;
                        passwordBoxRepeat.Visibility = Visibility.Visible;
                    }
                    ifShowPasswordRepeat = value;
                }
            }
        }
        const string txtChWidth = "50,10,0,0";
        const string txtEnWidth = "20,10,0,0";
        public string TxtWidth
        {
            get
            {
                // Only an exact, case-sensitive "en-us" selects txtEnWidth; any other setting,
                // including "en-US", gets txtChWidth.
                if (AppLocalizationService.GetLangParm() == "en-us")
                {
                    return txtEnWidth;
                }
                else
                {
                    return txtChWidth;
                }
            }
        }

        public PasswordSetWindow()
        {
            InitializeComponent();

        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Each entry is read from the box on show, the text box while "Show" is ticked.
            string pwd = IfShowPassword ? tbPassword.Text : passwordBox.Password;
            // The first entry is held in pwd so that the stored Password is the same string that
            // was compared.
            bool? checkResult = CheckPassword(pwd, IfShowPasswordRepeat ? tbPasswordRepeat.Text : passwordBoxRepeat.Password);
            // A null result shows only the empty-entry message and keeps the window open.
            if (checkResult == null)
            {
                txtPasswordNull.Visibility = Visibility.Visible;
                txtPasswordError.Visibility = Visibility.Hidden;
                isPasswordOK = false;
                return;
            }
            // Example: "abc1" entered twice gives true, so Password becomes "abc1" and the window
            // closes; "abc1" and "abc2" give false and show the mismatch message.
            if (checkResult == true)
            {
                isPasswordOK = true;
                Password = pwd;
                this.Close();
            }
            else
            {
                txtPasswordNull.Visibility = Visibility.Hidden;
                txtPasswordError.Visibility = Visibility.Visible;
                isPasswordOK = false;
                return;
            }
        }
        /// <summary>
        /// Equality is ordinal and case-sensitive, so "Abc" and "abc" count as different entries.
        /// </summary>
        private bool? CheckPassword(string pwd, string pwdRepeat)
        {
            if ((string.IsNullOrWhiteSpace(pwd)) && (string.IsNullOrEmpty(pwdRepeat)))   //出错，密码不可为空
            {
                return null;
            }
            else if (pwd == pwdRepeat)   //校验密码
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Closing through Cancel leaves Password as it was, so callers check IsPasswordOK before
        /// reading it.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            isPasswordOK = false;
            this.Close();
        }


        #region <-----   仅允许输入数字和字母   ----->


        /// <summary>
        /// The pattern is anchored and uses *, so empty text matches and one character outside
        /// ASCII letters and digits fails the whole string.
        /// </summary>
        private Regex re = new Regex("^[0-9a-zA-Z]*$");

        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            // Setting Handled true drops the entire composed text when any of its characters fails
            // the pattern.
            e.Handled = !re.IsMatch(e.Text);
        }
        private void text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is stopped at the key stage as well, as a second guard alongside the
            // text-input filter.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// Example: "12" with "3#" pasted at offset 1 becomes "13#2", which fails, so two
        /// characters are removed at offset 1, leaving "12" with the caret at 1. The reassignment
        /// re-raises this handler, which sees matching text and stops; only the first change is
        /// inspected.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as System.Windows.Controls.TextBox;
            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);
            int offset = change[0].Offset;
            if (change[0].AddedLength > 0)
            {
                if (!re.IsMatch(textBox.Text))
                {
                    textBox.Text = textBox.Text.Remove(offset, change[0].AddedLength);
                    textBox.Select(offset, 0);
                }

            }
        }


        /// <summary>
        /// Marking the query handled without setting CanExecute leaves it false, so the bound
        /// command is reported unavailable.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }
        #endregion
    }
}
