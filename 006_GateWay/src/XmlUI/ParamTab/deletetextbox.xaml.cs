/*
 * A text box derived from DorderixTextBox. Releasing the Delete key clears its whole text. It can
 * be limited to numeric characters, and it reports text, focus and caret position through
 * OnTBFoucsChanged when the selection collapses. In numeric mode three things happen: the input
 * method editor is turned off, typed text is filtered in PreviewTextInput, and commands routed to
 * CommandBinding_CanExecute are disabled. Mouse-down events are marked handled so they do not
 * reach parent elements.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GateWay.XmlParser.ParamTab;
using GateWay.XmlUI.ParamTabControl;
using GateWay.Xml.Controls;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// DeleteTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteTextBox : DorderixTextBox
    {

        /// <summary>
        /// Defaults to false. Each change runs OnIsNumberOnlyPropertyChanged to toggle the input
        /// method.
        /// </summary>
        public static readonly DependencyProperty IsNumberOnlyProperty =
                DependencyProperty.Register("IsNumberOnly", typeof(bool), typeof(DeleteTextBox), new PropertyMetadata(false, IsNumberOnlyPropertyChanged));


        public bool IsNumberOnly
        {
            get { return (bool)GetValue(IsNumberOnlyProperty); }
            set { SetValue(IsNumberOnlyProperty, value); }
        }


        /// <summary>
        /// 输入的Text只能是数字
        /// </summary>
        private static void IsNumberOnlyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DeleteTextBox).OnIsNumberOnlyPropertyChanged();
        }
        private void OnIsNumberOnlyPropertyChanged()
        {
            // The input method is disabled while only numbers are accepted and enabled again
            // otherwise.
            this.SetValue(InputMethod.IsInputMethodEnabledProperty, !IsNumberOnly);
        }


        public static readonly DependencyProperty IsMutipleEditProperty =
            DependencyProperty.Register("IsMutipleEdit", typeof(bool), typeof(DeleteTextBox), new PropertyMetadata(false, IsMutipleEditChanged));

        public bool IsMutipleEdit
        {
            get { return (bool)GetValue(IsMutipleEditProperty); }
            set { SetValue(IsMutipleEditProperty, value); }
        }

        private static void IsMutipleEditChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DeleteTextBox).OnIsMutipleEditChanged();
        }
        private void OnIsMutipleEditChanged()
        {
            // Any change of IsMutipleEdit, including back to false, sets Stretch; nothing here
            // restores the previous alignment.
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }

        public DeleteTextBox()
        {
            InitializeComponent();

            // Acts on key-up rather than key-down, and replaces the entire text, not one
            // character.
            this.KeyUp += (s, e) =>
            {
                if (e.Key == Key.Delete)
                    Text = null;
            };
        }

        public event TBFoucsChanged OnTBFoucsChanged;

        /// <summary>
        /// The event is raised with a null sender. IsFocused and SelectionStart are read at the
        /// moment of the call.
        /// </summary>
        private void DoFocusChange()
        {
            if (OnTBFoucsChanged != null)
            {
                TextBoxFocusEventArgs eventArg = new TextBoxFocusEventArgs();
                eventArg.Text = Text;
                eventArg.IsFocus = this.IsFocused;
                eventArg.SelectionStart = SelectionStart;
                OnTBFoucsChanged(null, eventArg);
            }
        }


        private void tb_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Fires only when nothing is selected, that is, when the caret is placed rather than a
            // range being selected.
            if (SelectedText.Length == 0)
            {
                DoFocusChange();
            }
        }

        /// <summary>
        /// 当触发MouseDoubleClick的时候，将父节点（xmltreeview）中的双击事件挂起
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it bubbling, so an ancestor such as the tree view
            // does not see the click.
            e.Handled = true;
        }

        /// <summary>
        /// 预输入事件，预判断文本框当前值
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            if (IsNumberOnly)
            {
                // Rejects input that contains any character other than digits, '.' or '-'.
                // Positions are not checked, so "1-2.3.4" can still be built up key by key, while
                // "a" is dropped.
                Regex regex = new Regex("[^0-9.-]+");
                e.Handled = regex.IsMatch(e.Text);
            }
        }


        public delegate void TBFoucsChanged(object sender, TextBoxFocusEventArgs e);

        /// <summary>
        /// 粘贴等禁用操作需要禁用
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // While IsNumberOnly is true, every command routed here reports that it cannot
            // execute, which also blocks paste.
            if (IsNumberOnly)
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }
    }
}
