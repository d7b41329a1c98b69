// Stand-in for the MaterialDesignThemes.Wpf library, written for this project (not the library itself).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// A text box for a time of day. Text and SelectedTime are kept in step: typed text such as
    /// "08:30" or "08:30:15" sets SelectedTime, and setting SelectedTime writes its text in the
    /// form chosen by Is24Hours and WithSeconds. Text that is empty or not a time leaves
    /// SelectedTime null.
    /// </summary>
    public class TimePicker : TextBox
    {
        private static readonly string[] ParseFormats =
        {
            "H:mm", "H:mm:ss", "h:mm tt", "h:mm:ss tt", "h:mmtt", "h:mm:sstt",
        };

        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            nameof(SelectedTime), typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TimePicker)d).OnSelectedTimeChanged()));

        public static readonly DependencyProperty Is24HoursProperty = DependencyProperty.Register(
            nameof(Is24Hours), typeof(bool), typeof(TimePicker),
            new PropertyMetadata(false, (d, e) => ((TimePicker)d).OnFormatChanged()));

        public static readonly DependencyProperty WithSecondsProperty = DependencyProperty.Register(
            nameof(WithSeconds), typeof(bool), typeof(TimePicker),
            new PropertyMetadata(false, (d, e) => ((TimePicker)d).OnFormatChanged()));

        // True while Text is written from SelectedTime, so that text is not parsed back (which
        // would drop the parts the format leaves out, such as seconds or milliseconds).
        private bool writingText;
        // True while SelectedTime is set from typed text, so the text being typed is not rewritten.
        private bool readingText;

        public DateTime? SelectedTime
        {
            get => (DateTime?)GetValue(SelectedTimeProperty);
            set => SetValue(SelectedTimeProperty, value);
        }

        public bool Is24Hours
        {
            get => (bool)GetValue(Is24HoursProperty);
            set => SetValue(Is24HoursProperty, value);
        }

        public bool WithSeconds
        {
            get => (bool)GetValue(WithSecondsProperty);
            set => SetValue(WithSecondsProperty, value);
        }

        private string Format => (Is24Hours ? "HH:mm" : "hh:mm") + (WithSeconds ? ":ss" : "") + (Is24Hours ? "" : " tt");

        private void OnSelectedTimeChanged()
        {
            if (!readingText) WriteText();
        }

        private void OnFormatChanged()
        {
            if (SelectedTime.HasValue) WriteText();
        }

        private void WriteText()
        {
            writingText = true;
            try { Text = SelectedTime?.ToString(Format, CultureInfo.InvariantCulture) ?? string.Empty; }
            finally { writingText = false; }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (writingText) return;
            DateTime? time = null;
            if (DateTime.TryParseExact(Text?.Trim(), ParseFormats, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out DateTime parsed))
            {
                // The date part of an earlier value is kept; only the time of day comes from the text.
                DateTime day = SelectedTime?.Date ?? DateTime.Today;
                time = day + parsed.TimeOfDay;
            }
            if (time == SelectedTime) return;
            readingText = true;
            try { SetCurrentValue(SelectedTimeProperty, time); }
            finally { readingText = false; }
        }

        // On leaving the box, a valid time is rewritten in the standard form.
        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (SelectedTime.HasValue) WriteText();
        }
    }
}
