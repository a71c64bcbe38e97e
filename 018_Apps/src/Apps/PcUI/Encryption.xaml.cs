/*
 * Modal dialog for choosing a new administrator password: the user enters it twice, and Apply
 * accepts it only when it is non-empty and both entries are equal. An accepted password is kept in
 * AccessAdministatorCode and the dialog closes with a true result. Each entry has a masked box and
 * a plain text box, and IfShowSetCode and IfShowCheckCode each swap one pair, copying the value
 * across so the hidden control holds the same value. Input is held to ASCII letters and digits by
 * per-character rejection and a blocked Space key, plus removal, with an error tip, of invalid
 * text that arrives by paste.
 */
using Apps.Localization;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VM.Controls;

namespace Apps.PcUI
{
    /// <summary>
    /// Interaction logic for Encryption.xaml
    /// </summary>
    public partial class Encryption : BaseWindow
    {
        public Encryption()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Flag for the confirmation pair, passwordCheck and textCodeCheck; false means the masked
        /// box is shown.
        /// </summary>
        private bool ifShowCheckCode = false;
        /// <summary>
        /// 是否显示密码
        /// true--显示明文  false--以圆点显示
        /// </summary>
        public bool IfShowCheckCode
        {
            get
            {
                return ifShowCheckCode;
            }
            set
            {
                // Setting the same value does nothing, so the copy between controls runs once per
                // real switch.
                if (ifShowCheckCode != value)
                {
                    if (value)
                    {
                        //显示明文
                        passwordCheck.Text = textCodeCheck.Password;
                        passwordCheck.Visibility = Visibility.Visible;
                        textCodeCheck.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        //显示圆点
                        textCodeCheck.Password = passwordCheck.Text;
                        passwordCheck.Visibility = Visibility.Hidden;
                        textCodeCheck.Visibility = Visibility.Visible;
                        // Both pairs share txtCodeErrorTips, so returning either pair to dots
                        // clears the tip, whichever field raised it.
                        if (txtCodeErrorTips.Visibility == Visibility.Visible)
                        {
                            txtCodeErrorTips.Visibility = Visibility.Hidden;
                        }
                    }
                    ifShowCheckCode = value;
                }
            }
        }

        /// <summary>
        /// Flag for the pair holding the new password, passwordSet and textCodeSet. It is
        /// independent of the confirmation flag, so one pair can be plain while the other is
        /// masked.
        /// </summary>
        private bool ifShowSetCode = false;
        /// <summary>
        /// 是否显示管理员密码
        /// true--显示明文  false--以圆点显示
        /// </summary>
        public bool IfShowSetCode
        {
            get
            {
                return ifShowSetCode;
            }
            set
            {
                if (ifShowSetCode != value)
                {
                    if (value)
                    {
                        //显示明文
                        passwordSet.Text = textCodeSet.Password;
                        passwordSet.Visibility = Visibility.Visible;
                        textCodeSet.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        //显示圆点
                        textCodeSet.Password = passwordSet.Text;
                        passwordSet.Visibility = Visibility.Hidden;
                        textCodeSet.Visibility = Visibility.Visible;
                        if (txtCodeErrorTips.Visibility == Visibility.Visible)
                        {
                            txtCodeErrorTips.Visibility = Visibility.Hidden;
                        }
                    }
                    ifShowSetCode = value;
                }
            }
        }

        /// <summary>
        /// Filled by Apply only with a non-empty, confirmed password, and emptied by Cancel.
        /// Because Apply never stores an empty string, an empty value here after the dialog closes
        /// means it was cancelled.
        /// </summary>
        private string _accessAdministatorCode = string.Empty;
        /// <summary>
        /// 授权管理员密码
        /// </summary>
        public string AccessAdministatorCode
        {
            get { return _accessAdministatorCode; }
        }

        /// <summary>
        /// Event handler for Apply button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplyButtonClick(object sender, RoutedEventArgs e)
        {
            // Order matters: the empty check comes first, then the mismatch check. Both read the
            // boxes on show, the text boxes while "Show" is ticked.
            string code = IfShowSetCode ? passwordSet.Text : textCodeSet.Password;
            // Only an empty entry is rejected here; the character filters already keep spaces and
            // symbols out.
            if (String.IsNullOrEmpty(code))
            {
                txtCodeErrorTips.Text = AppLocalizationService.GetLang("密码为空");
                txtCodeErrorTips.Visibility = Visibility.Visible;
            }
            else if (code != (IfShowCheckCode ? passwordCheck.Text : textCodeCheck.Password))
            {
                // Example: "abc1" in the first field and "abc" in the second reach this branch. A
                // plain field and a masked field holding the same text compare equal, because each
                // side is read from whichever of its controls is visible.
                txtCodeErrorTips.Text = AppLocalizationService.GetLang("Lang_Err") + ": " + AppLocalizationService.GetLang("两次密码不一致");
                txtCodeErrorTips.Visibility = Visibility.Visible;
            }
            else
            {
                this._accessAdministatorCode = code;
                // Closes the dialog with a true result, the same result Cancel gives.
                DialogResult = true;
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Cancel also ends with DialogResult true, so callers tell it apart from Apply only by
            // the emptied code.
            this._accessAdministatorCode = "";
            DialogResult = true;
        }

        /// <summary>
        /// 焦点位于textCodeSet中，输入空格(英文)无效
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void text_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)//空格键
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 输入数字和英文
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)//文本发生改变事件
        {
            // Only ASCII digits and letters pass; any other input is marked handled and never
            // inserted.
            Regex regex1 = new Regex("^[0-9a-zA-Z]*$");
            e.Handled = !regex1.IsMatch(e.Text);
        }

        /// <summary>
        /// 输入框文本发生改变时，删除非数字和英文内容
        /// </summary>
        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Regex regex1 = new Regex("^[0-9a-zA-Z]*$");
            // Checks the full text rather than the change, so invalid text from a paste is caught
            // here; empty text matches.
            if (!regex1.IsMatch(tb.Text))
            {
                //输入框中输入值发生更改时，会启动一个文本更改单元，更改单元中存储了这次操作文本的详细信息
                TextChange[] change = new TextChange[e.Changes.Count];
                //把所有Change应用到的数组中
                e.Changes.CopyTo(change, 0);
                // Only the first entry of the copied change list is reverted.
                DelPasteText(tb, change);
            }
            else
            {
                if (txtCodeErrorTips.Visibility == Visibility.Visible)
                {
                    txtCodeErrorTips.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// 触发粘贴事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enables the bound command and ends the query here, so the box's own state
            // cannot disable it.
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// 删除粘贴的非数字和英文内容
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="change"></param>
        private void DelPasteText(TextBox tb, TextChange[] change)
        {
            // Skips the undo when the added span is longer than the text now in the box, where
            // Remove would run past the end. Example: text "ab" with "c-d" pasted at offset 1
            // gives "ac-db"; Offset 1 and AddedLength 3 make Remove(1, 3) return "ab", and the
            // caret returns to position 1.
            if (tb.Text.Length < change[0].AddedLength)
            {
                return;
            }
            //从增加的文本位置删除长度为粘贴文本长度的一段文字
            int changeIndex = change[0].Offset;
            //增加或删除文本后，重置文本框到新的值
            tb.Text = tb.Text.Remove(changeIndex, change[0].AddedLength);
            //光标停在原粘贴的位置
            tb.Select(changeIndex, 0);

            // Set after the Text assignment, because that assignment raises TextChanged again with
            // valid text, and that pass hides any visible tip.
            txtCodeErrorTips.Text = AppLocalizationService.GetLang("Lang_Err") + ": " + AppLocalizationService.GetLang("Lang_PasteTextError");
            txtCodeErrorTips.Visibility = Visibility.Visible;
        }
    }
}
