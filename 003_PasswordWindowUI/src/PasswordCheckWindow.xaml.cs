/*
 * Asks for a password and compares it with OriginalPassword, which has to be set before OK is
 * pressed. The OK handler reads the entry from whichever control is visible and passes it to
 * CheckPassword. On a match it closes with IsPasswordOK true; otherwise it shows the blank-entry
 * or mismatch message and stays open. The input handlers keep entries to ASCII letters and digits,
 * and the IfShowPassword setter copies the entry across when switching between the masked box and
 * the plain text box.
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
    /// PasswordCheckWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordCheckWindow : VMControls.BaseWindow
    {
        /// <summary>
        /// Becomes true only on a matching OK; Cancel, a failed check or closing the window another
        /// way leaves it false, so callers read IsPasswordOK after the window closes.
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
                // The entry is copied into the control about to be shown, so what was typed
                // survives the switch; the guard skips the copy when the value is unchanged.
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

        public string OriginalPassword { get; set; }

        public PasswordCheckWindow()
        {
            InitializeComponent();

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            isPasswordOK = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The entry is read from the box on show, the text box while "Show" is ticked.
            bool? checkResult = CheckPassword(IfShowPassword ? tbPassword.Text : passwordBox.Password);
            // A blank entry shows only the empty-entry message and keeps the window open.
            if (checkResult == null)
            {
                txtPasswordNull.Visibility = Visibility.Visible;
                txtPasswordError.Visibility = Visibility.Hidden;
                isPasswordOK = false;
                return;
            }
            if (checkResult == true)
            {
                isPasswordOK = true;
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



        #region <-----   仅允许输入数字和字母   ----->


        /// <summary>
        /// The pattern is anchored and uses *, so it accepts the empty string and rejects any
        /// string holding a character other than an ASCII letter or digit; "a1" matches, while "a
        /// 1" and "é" do not.
        /// </summary>
        private Regex re = new Regex("^[0-9a-zA-Z]*$");

        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            // Setting Handled true cancels the input, so one disallowed character in the composed
            // text blocks all of it.
            e.Handled = !re.IsMatch(e.Text);
        }
        private void text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// Catches text that bypasses the preview filter, such as pasted text. Example: "ab" with
        /// "c d" pasted at offset 2 gives "abc d", which fails the pattern, so the three added
        /// characters are removed and the caret returns to offset 2. Setting Text raises this
        /// handler again, but the restored text matches and nothing more changes. Only the first
        /// change is examined.
        /// </summary>
        private void tbPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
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
        /// Marks the query handled without setting CanExecute, which stays false, so the bound
        /// command is reported unavailable.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

        #region 校验密码
        /// <summary>
        /// Null, empty or whitespace-only input returns null. Otherwise the result is an ordinal,
        /// case-sensitive equality test with OriginalPassword, so "abc" against "ABC" gives false.
        /// </summary>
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
        #endregion
    }
}
