/*
 * Modal dialog that asks for a solution's password, checks it through the solution manager and, on
 * success, keeps it in AccessAdministatorCode and closes with a true result. The password lives in
 * a pair of controls, a masked box and a plain text box, and IfShowCode swaps which one is
 * visible, copying the value across on each switch so both agree. Typed characters are filtered to
 * ASCII letters and digits and Space is swallowed at key level. Text that still gets in, such as a
 * paste, is cut back out by the TextChanged handler, which shows an error tip.
 */
using Apps.Localization;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VM.Controls;
using VM.PlatformSDKCS;

namespace Apps.PcUI
{
    /// <summary>
    /// Interaction logic for Decryption.xaml
    /// </summary>
    public partial class Decryption : BaseWindow
    {
        public Decryption()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backing flag for IfShowCode; it starts false, so the masked box is the one shown first.
        /// </summary>
        private bool ifShowCode = false;
        /// <summary>
        /// 是否显示管理员密码
        /// true--显示明文  false--以圆点显示
        /// </summary>
        public bool IfShowCode
        {
            get
            {
                return ifShowCode;
            }
            set
            {
                // Only a real change swaps the controls, so setting the same value twice never
                // overwrites one box with the other's stale text.
                if (ifShowCode != value)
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
                        // Leaving plain view clears any error tip, whether it came from the paste
                        // filter or from a rejected password.
                        if (txtCodeErrorTips.Visibility == Visibility.Visible)
                        {
                            txtCodeErrorTips.Visibility = Visibility.Hidden;
                        }
                    }
                    ifShowCode = value;
                }
            }
        }

        /// <summary>
        /// Stays empty until a password passes CheckPassword; callers read it after a true
        /// DialogResult.
        /// </summary>
        private string _accessAdministatorCode = string.Empty;
        /// <summary>
        /// 管理员密码
        /// </summary>
        public string AccessAdministatorCode
        {
            get { return _accessAdministatorCode; }
        }

        public string SolutionPath
        {
            get;
            set;
        }

        public double TextWidth
        {
            get
            {
                // Width for the label text: 153 when the language setting is English, 125 for any
                // other value.
                return AppLocalizationService.GetLang("Language") == "English" ? 153 : 125;
            }
        }

        /// <summary>
        /// Event handler for Apply button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplyButtonClick(object sender, RoutedEventArgs e)
        {
            int isCorrect = 0;
            // The code is read from the box on show, the text box while "Show" is ticked.
            string code = IfShowCode ? passwordSet.Text : textCodeSet.Password;
            // CheckPassword reports through isCorrect, which starts at 0; a 0 after the call means
            // the password was rejected, and any other value means it was accepted.
            ServerSDKManager.serverSDKManager.mSolutionManager.CheckPassword(SolutionPath, code, ref isCorrect);
            if (isCorrect == 0)
            {
                txtCodeErrorTips.Text = AppLocalizationService.GetLang("密码输入错误");
                txtCodeErrorTips.Visibility = Visibility.Visible;
            }
            else
            {
                this._accessAdministatorCode = code;
                // Reached only after a successful check; setting DialogResult closes a dialog
                // opened with ShowDialog.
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
            // A false result closes the dialog and leaves AccessAdministatorCode unchanged.
            DialogResult = false;
        }

        /// <summary>
        /// 输入数字和英文
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)//文本发生改变事件
        {
            // Only ASCII digits and letters match; marking a non-matching input handled drops it
            // before it reaches the box.
            Regex regex1 = new Regex("^[0-9a-zA-Z]*$");
            e.Handled = !regex1.IsMatch(e.Text);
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


        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Regex regex1 = new Regex("^[0-9a-zA-Z]*$");
            // The whole text is tested rather than the change, so this catches input that skipped
            // the character filter; an empty box matches and counts as valid.
            if (!regex1.IsMatch(tb.Text))
            {
                //输入框中输入值发生更改时，会启动一个文本更改单元，更改单元中存储了这次操作文本的详细信息
                TextChange[] change = new TextChange[e.Changes.Count];
                //把所有Change应用到的数组中
                e.Changes.CopyTo(change, 0);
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
            // Guard for an added span longer than the current text, where Remove would run past
            // the end. Example: text "ab" with "c-d" pasted at offset 1 becomes "ac-db"; change[0]
            // has Offset 1 and AddedLength 3, Remove(1, 3) gives "ab", and the caret returns to 1.
            // Only the first change is undone.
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

            // The tip is set after the Text assignment because that assignment raises TextChanged
            // again with valid text, and that pass hides any visible tip.
            txtCodeErrorTips.Text = AppLocalizationService.GetLang("Lang_PasteTextError");
            txtCodeErrorTips.Visibility = Visibility.Visible;
        }
    }
}
