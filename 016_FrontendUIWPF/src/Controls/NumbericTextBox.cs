/*
 * A text box that accepts only an integer or a decimal, depending on CurrentPattern, with two
 * template buttons that step the number up or down. Every text change, focus loss or pattern
 * change runs Verify, which sets Valid and, when the text parses, stores a normalized copy in
 * Value. The steppers compute from Value rather than the raw text, and the Text they produce goes
 * back through the same check. Verified fires after every check, ValidChanged only when Valid
 * flips, and ValueChanged only when the normalized string differs.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Apps.Log;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Extension;
using static Frontend.Base.Utility.Resource;
using Pattern = Frontend.Base.Utility.Resource.Pattern;

namespace FrontendUI.WPF.Controls
{
    [TemplatePart(Name = "PART_NumUp", Type = typeof(UpDownButton))]
    [TemplatePart(Name = "PART_NumDown", Type = typeof(UpDownButton))]
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class NumbericTextBox : TextBox
    {
        /// <summary>
        /// Last text that passed Verify, in normalized form; invalid input leaves it unchanged, so
        /// the steppers continue from the last good number.
        /// </summary>
        private string _value = "0";
        private UpDownButton _numUpButton;

        private UpDownButton _numDownButton;
        private TextBlock _textBlock;

        public NumbericTextBox()
        {
            // Setting Text here already runs OnTextChanged, so Valid is computed for "0" under the
            // default Int pattern; Value stays "0" and ValueChanged is not raised.
            Text = "0";
        }

        /// <summary>
        ///     使用的模式
        /// </summary>
        public static readonly DependencyProperty CurrentPatternProperty =
            DependencyProperty.Register("CurrentPattern", typeof(Pattern), typeof(NumbericTextBox),
                new PropertyMetadata(Pattern.Int, CurrentPatternCallBack));

        /// <summary>
        ///     判断是否合法
        /// </summary>
        public static readonly DependencyProperty ValidProperty =
            DependencyProperty.Register("Valid", typeof(bool), typeof(NumbericTextBox),
                new PropertyMetadata(true, ValidCallBack));

        /// <summary>
        ///     判断键入是否合法！
        /// </summary>
        public event EventHandler ValidChanged;

        /// <summary>
        ///     文本框内容发生改变事件（整数）
        /// </summary>
        public event EventHandler Verified;

        public event EventHandler ValueChanged;
        /// <summary>
        /// An optional minus followed by digits only, so "+5", " 5" and "1.0" fail in Int mode; the
        /// float form needs digits on both sides of the point, so ".5" and "5." fail too.
        /// </summary>
        private const string Integerpattern = @"^-?\d+$";
        private const string Floatpattern = @"^-?\d+(\.\d+)?$";

        static NumbericTextBox()
        {
            StyleHelper.OverrideMetadata(FrameworkElement.StyleProperty, typeof(UpDownButton));
            StyleHelper.OverrideMetadata(FrameworkElement.StyleProperty, typeof(NumbericTextBox));
           
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var t = Template;
            _numUpButton = (UpDownButton) t.FindName("PART_NumUp", this);
            _numDownButton = (UpDownButton) t.FindName("PART_NumDown", this);
            _textBlock = (TextBlock) t.FindName("PART_TextBlock", this);

            if (_textBlock != null)
            {
                // Sizes each button to half the text block height so the two stacked buttons fill
                // it, e.g. 24 high gives 12 x 12; these handlers are attached only when the text
                // block part exists, and they use both button parts.
                _textBlock.SizeChanged += (s, e) =>
                {
                    _numUpButton.Width = _numDownButton.Width = _numUpButton.Height = _numDownButton.Height =
                        e.NewSize.Height/2;
                };
                //增加按钮事件
                _numUpButton.Click += (s, e) =>
                {
                    bool isIntger = (CurrentPattern == Pattern.Int);
                    double interval = isIntger ? 1d : 0.1;
                    try
                    {
                        // Steps by 1 in Int mode and by 0.1 otherwise, starting from Value, e.g.
                        // "2" becomes "2.1"; a parse error, such as Value still holding "2.1"
                        // after a switch to Int, is logged and Text stays as it was. The new Text
                        // is checked by OnTextChanged, which then updates Value.
                        Text = isIntger ? (int.Parse(Value) + (int) interval).ToString("D") : (double.Parse(Value) + interval).ToString();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.frontedLog.Error(ex);
                    }
                    ChangedFocus();
                };
                //减少按钮事件
                _numDownButton.Click += (s, e) =>
                {
                    bool isIntger = (CurrentPattern == Pattern.Int);
                    double interval = isIntger ? 1d : 0.1;
                    try
                    {
                        Text = isIntger ? (int.Parse(Value) - (int) interval).ToString("d") : (double.Parse(Value) - interval).ToString();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.frontedLog.Error(ex);
                    }
                    ChangedFocus();                  
                };
            }
        }

        /// <summary>
        /// Focuses the box and then clears keyboard focus, so no element keeps keyboard focus after
        /// a step.
        /// </summary>
        private void ChangedFocus()
        {
            this.Focus();
            Keyboard.ClearFocus();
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

        /// <summary>
        /// Verified is raised after every check, whether or not the text passed.
        /// </summary>
        protected virtual void OnVerify()
        {
            Valid = Verify(Text);
            if (Verified != null)
                Verified(this, new EventArgs());
        }

        protected virtual void OnValidChanged()
        {
            if (ValidChanged != null)
            {
                ValidChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Empty text, a pattern mismatch or a failed parse returns false without touching Value; a
        /// string that matches the integer pattern but lies outside the int range, such as
        /// "3000000000", fails TryParse. On success Value gets the reformatted number, e.g. "007"
        /// in Int mode becomes "7".
        /// </summary>
        private bool Verify(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;
            var isIntger = (CurrentPattern == Pattern.Int);
            string pattern = isIntger ? Integerpattern : Floatpattern;
            if (!System.Text.RegularExpressions.Regex.IsMatch(input, pattern))
                return false;
            int _int = 0;
            double _double = 0.0;
            bool isNumber = isIntger ? int.TryParse(input, out _int) : double.TryParse(input, out _double);
            if (isNumber)
                Value = isIntger ? _int.ToString("D") : _double.ToString();
            return isNumber;
        }

        private static void CurrentPatternCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Rechecks the existing text under the new pattern, e.g. "1.5" turns Valid false after
            // a switch to Int.
            var t = sender as NumbericTextBox;
            if (t == null) return;
            t.OnVerify();
        }

        private static void ValidCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when Valid actually changes, since a dependency property callback is
            // skipped when the new value equals the old one.
            var t = sender as NumbericTextBox;
            if (t == null) return;
            t.OnValidChanged();
        }

        /// <summary>
        ///     表示的整数值
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                // Equal strings raise no event; Text is never updated from here.
                if (value == _value) return;
                _value = value;
                //change event
                if (ValueChanged != null)
                    ValueChanged(this, new EventArgs());
            }
        }

        /// <summary>
        ///     使用数值模式
        /// </summary>
        [Editor(typeof(PatternEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PatternConvert))]
        public Pattern CurrentPattern
        {
            get { return (Pattern) GetValue(CurrentPatternProperty); }
            set { SetValue(CurrentPatternProperty, value); }
        }

        /// <summary>
        ///     是否合法
        /// </summary>
        public bool Valid
        {
            get { return (bool) GetValue(ValidProperty); }
            set { SetValue(ValidProperty, value); }
        }
    }
}
