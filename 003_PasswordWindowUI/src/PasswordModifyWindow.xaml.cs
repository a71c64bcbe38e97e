/*
 * Lets the user replace a password: the current one comes in through the constructor, and the user
 * enters the old password once and the new one twice. The OK handler checks the old entry against
 * OriginalPassword and the new entry against its repeat, using two CheckPassword overloads. It
 * then shows one of three messages, or closes with IsPasswordOK true and ModifiedPassword set.
 * Three show/hide properties each pair a masked box with a plain text box and copy the entry
 * across on toggling, and shared input handlers keep entries to ASCII letters and digits.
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
    /// PasswordModifyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordModifyWindow : VMControls.BaseWindow
    {
        /// <summary>
        /// Set true only on the path that also fills ModifiedPassword and closes the window; every
        /// other outcome leaves it false.
        /// </summary>
        private bool isPasswordOK = false;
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
                // The equality guard prevents a repeated copy. Copying before swapping visibility
                // keeps the typed entry in whichever control is shown, and the new and repeat
                // entries below follow the same pattern.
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
        private bool ifShowPasswordNew = false;
        public bool IfShowPasswordNew
        {
            get
            {
                return ifShowPasswordNew;
            }
            set
            {
                if (ifShowPasswordNew != value)
                {
                    if (value)
                    {
                        tbPasswordNew.Text = passwordNewBox.Password;
                        tbPasswordNew.Visibility = Visibility.Visible;
                        passwordNewBox.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        passwordNewBox.Password = tbPasswordNew.Text;
                        tbPasswordNew.Visibility = Visibility.Hidden;
                        passwordNewBox.Visibility = Visibility.Visible;
                    }
                    ifShowPasswordNew = value;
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

        public string OriginalPassword { get; set; }
        /// <summary>
        /// Stays empty unless OK succeeds, and a successful value is never blank, so an empty value
        /// after closing means no change was accepted.
        /// </summary>
        public string ModifiedPassword { get; set; } = string.Empty;
        public PasswordModifyWindow(string orgpsw)
        {
            InitializeComponent();
            OriginalPassword = orgpsw;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Each entry is read from the box on show, the text box while its "Show" is ticked.
            string pwdNew = IfShowPasswordNew ? tbPasswordNew.Text : passwordNewBox.Password;
            // Both checks run before any branching, so the messages can reflect the old and new
            // entries together.
            bool? checkResult = CheckPassword(IfShowPassword ? tbPassword.Text : passwordBox.Password);
            bool? checkResultNew = CheckPassword(pwdNew, IfShowPasswordRepeat ? tbPasswordRepeat.Text : passwordBoxRepeat.Password);
            // A blank in any of the three entries takes priority: only the empty-entry message
            // shows, even if the old password is also wrong.
            if (checkResult == null || checkResultNew == null)
            {
                txtPasswordNull.Visibility = Visibility.Visible;
                txtPasswordError.Visibility = Visibility.Hidden;
                txtOldPasswordError.Visibility = Visibility.Hidden;
                isPasswordOK = false;
                return;
            }
            // Success needs a correct old password and a matching non-blank repeat. pwdNew is the
            // value read above, so ModifiedPassword receives exactly the string that was checked.
            if (checkResult == true && checkResultNew == true)
            {
                isPasswordOK = true;
                this.ModifiedPassword = pwdNew;
                this.Close();
            }
            else
            {
                // Example: a correct old entry with new "abc" and repeat "abd" gives true and
                // false here, so the mismatch message shows.
                if (checkResult == true)
                {
                    txtOldPasswordError.Visibility = Visibility.Hidden;
                    txtPasswordNull.Visibility = Visibility.Hidden;
                    txtPasswordError.Visibility = Visibility.Visible;
                    isPasswordOK = false;
                    return;
                }
                else
                {
                    // A wrong old password shows its own message whatever the new entries hold, so
                    // a mismatch in them is not reported at the same time.
                    txtOldPasswordError.Visibility = Visibility.Visible;
                    txtPasswordNull.Visibility = Visibility.Hidden;
                    txtPasswordError.Visibility = Visibility.Hidden;
                    isPasswordOK = false;
                }

            }
        }
        private bool? CheckPassword(string pwd)
        {
            if (string.IsNullOrWhiteSpace(pwd))   //出错，密码不可为空
            {
                return null;
            }
            else if (pwd == OriginalPassword)   //校验密码
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Compares the new entry with its repeat, not with OriginalPassword, so a new password
        /// equal to the old one is accepted. Either entry blank gives null; otherwise an ordinal,
        /// case-sensitive match decides.
        /// </summary>
        private bool? CheckPassword(string pwd, string pwdRepeat)
        {
            if (string.IsNullOrWhiteSpace(pwd) || string.IsNullOrWhiteSpace(pwdRepeat))   //出错，密码不可为空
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

        #region <-----   仅允许输入数字和字母   ----->


        /// <summary>
        /// The pattern is anchored and uses *, so empty text matches and any character outside
        /// ASCII letters and digits fails the whole string.
        /// </summary>
        private Regex re = new Regex("^[0-9a-zA-Z]*$");

        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            // Cancelling the whole composition when any character fails keeps input such as "a-b"
            // out entirely rather than in part.
            e.Handled = !re.IsMatch(e.Text);
        }
        private void text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is also stopped at the key stage, as a second guard alongside the text-input
            // filter.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }


        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute is left at false while the query is marked handled, so the bound command
            // stays unavailable.
            e.Handled = true;
        }
        /// <summary>
        /// Undoes an insertion that leaves the text failing the pattern, covering text that did not
        /// pass through the preview handlers. Only the first change is read: its added run is
        /// removed at its offset and the caret is placed where the run began. The reassignment
        /// re-enters this handler, which then finds matching text and stops.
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
        #endregion
    }
}
