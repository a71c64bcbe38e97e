/*
 * Text box that checks its text on every change and every focus loss: text is valid when non-empty
 * and at most 256 bytes in UTF-8. Valid text becomes Value and raises ValueChanged, while invalid
 * text leaves Value at the last valid string. The Valid dependency property reports the result and
 * raises ValidChanged when it flips, and Verified fires after every check.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using FrontendUI.WPF.Extension;

namespace FrontendUI.WPF.Controls
{
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class StringTextBox : TextBox
    {
        /// <summary>
        /// 用Textbox 模板重利用
        /// </summary>
        private TextBlock _textBlock;

        public event EventHandler ValidChanged;

        public event EventHandler Verified;

        public event EventHandler ValueChanged;

        /// <summary>
        /// 字符串值
        /// </summary>
        private string _value = "0";
        /// <summary>
        /// Assigned only by Verify; an equal string raises no ValueChanged.
        /// </summary>
        public string Value
        {
            get => _value;
            private set
            {
                if (value == _value)
                {
                    return;
                }
                _value = value;
                ValueChanged?.Invoke(this, new EventArgs());
            }
        }

        private const string StringPattern = "^\\S$";
        /// <summary>
        /// A byte limit, not a character limit: 256 ASCII letters pass, but 86 CJK characters (3
        /// bytes each, 258 bytes) fail.
        /// </summary>
        private const uint MaxLengthUTF8 = 256;

        public static readonly DependencyProperty ValidProperty;

        static StringTextBox()
        {

            // Defaults to true; the change callback runs only when the value actually changes, so
            // ValidChanged fires on flips only.
            ValidProperty = DependencyProperty.Register("Valid", typeof(bool), typeof(StringTextBox), 
                new PropertyMetadata(true, ValidCallBack));
            StyleHelper.OverrideMetadata(StyleProperty, typeof(StringTextBox));
        }

        public StringTextBox()
        {
            // Starts at "0", matching _value, so the check this triggers finds no change and
            // raises no ValueChanged.
            Text = "0";
        }

        public bool Valid
        {
            get { return (bool)GetValue(ValidProperty); }
            set { this.SetValue(ValidProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ControlTemplate template = this.Template;
            _textBlock = (TextBlock)template.FindName("PART_TextBlock", this);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            OnVerify();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            OnVerify();
        }

        protected virtual void OnVerify()
        {
            // Verified is raised after every check, whether it passed or not.
            Valid = Verify(Text);

            Verified?.Invoke(this, new EventArgs());
        }

        /// <returns>true:合法  false:非法 </returns>
        private bool Verify(string input)
        {
            // Null or empty text is invalid and leaves Value unchanged.
            if (String.IsNullOrEmpty(input))
            {
                return false;
            }
            var length = Encoding.UTF8.GetByteCount (input);
            if(length <= MaxLengthUTF8)
            {
                this.Value = input;
                return true;
            }
            return false;
        }

        protected virtual void OnValidChanged()
        {
            ValidChanged?.Invoke(this, new EventArgs());
        }

        private static void CurrentPatternCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            StringTextBox instance = sender as StringTextBox;
            if (instance == null) return;
            instance.OnVerify();
        }
        private static void ValidCallBack(DependencyObject sender,DependencyPropertyChangedEventArgs e)
        {
            StringTextBox instance = sender as StringTextBox;
            if (instance == null) return;
            instance.OnValidChanged();
        }
    }

}
