// Stand-in for the HandyControl library, written for this project (not the library itself).
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HandyControl.Tools.Extension;

namespace HandyControl.Controls
{
    /// <summary>
    /// A text box holding a number. Typed text that reads as a number sets Value; the Up and Down
    /// keys add or take one.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumericUpDown)d).OnValueChanged()));

        // True while Value is set from typed text, so the text being typed is not rewritten.
        private bool readingText;

        public NumericUpDown()
        {
            Text = "0";
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private void OnValueChanged()
        {
            if (!readingText) Text = Value.ToString(TextParse.Culture);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!double.TryParse(Text, NumberStyles.Float, TextParse.Culture, out double number) || number == Value) return;
            readingText = true;
            try { SetCurrentValue(ValueProperty, number); }
            finally { readingText = false; }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                SetCurrentValue(ValueProperty, Value + (e.Key == Key.Up ? 1 : -1));
                e.Handled = true;
            }
        }

        // On leaving the box, the text is rewritten from Value, dropping anything not a number.
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Text = Value.ToString(TextParse.Culture);
        }
    }
}
