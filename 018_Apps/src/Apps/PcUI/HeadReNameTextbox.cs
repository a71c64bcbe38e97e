/*
 * TextBox that serves as an in-place rename editor driven by the IsReName dependency property.
 * Turning IsReName on focuses the box and selects all of its text. Turning it off, which happens
 * on Enter or when focus leaves, pushes Text to its binding source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Apps.PcUI
{
    public class HeadReNameTextBox : TextBox
    {
        public static readonly DependencyProperty IsReNameProperty =
           DependencyProperty.Register("IsReName", typeof(bool), typeof(HeadReNameTextBox),
                new PropertyMetadata(false, OnIsReNameChanged));

        static HeadReNameTextBox()
        {
            // Points the default style key at this type, so a theme style keyed on
            // HeadReNameTextBox is applied instead of the plain TextBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HeadReNameTextBox), new FrameworkPropertyMetadata(typeof(HeadReNameTextBox)));
        }

        public bool IsReName
        {
            get { return (bool)GetValue(IsReNameProperty); }
            set { SetValue(IsReNameProperty, value); }
        }

        private static void OnIsReNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HeadReNameTextBox titleControl = d as HeadReNameTextBox;

            bool newValue = (bool)e.NewValue;
            bool oldValue = (bool)e.OldValue;

            if (newValue)
            {
                titleControl.Focus();
                titleControl.SelectAll();
            }

            // A change from true to false commits the edit. This needs a binding on Text, because
            // GetBindingExpression returns null when there is none.
            if (oldValue)
            {
                titleControl.GetBindingExpression(TextProperty).UpdateSource();
            }
        }

        public HeadReNameTextBox()
        {
            this.KeyDown += new System.Windows.Input.KeyEventHandler(HeadReNameTextBox_KeyDown);
            this.LostFocus += new System.Windows.RoutedEventHandler(HeadReNameTextBox_LostFocus);
            this.ContextMenu = null;//不显示右键快捷可以看到剪切、黏贴、撤销操作
        }

        void HeadReNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            IsReName = false;
        }

        void HeadReNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                IsReName = false;
            }
        }
    }
}
