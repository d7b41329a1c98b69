// Stand-in for the HandyControl library, written for this project (not the library itself).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HandyControl.Tools.Extension;

namespace HandyControl.Controls
{
    /// <summary>
    /// A text box for a time of day. Text and SelectedTime are kept in step: typed text such as
    /// "08:30" or "08:30:15" sets SelectedTime, and setting SelectedTime writes "HH:mm:ss". Text
    /// that is empty or not a time leaves SelectedTime null.
    /// </summary>
    public class TimePicker : TextBox
    {
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            nameof(SelectedTime), typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TimePicker)d).OnSelectedTimeChanged()));

        // Guards so that writing one side from the other does not loop back.
        private bool writingText;
        private bool readingText;

        public DateTime? SelectedTime
        {
            get => (DateTime?)GetValue(SelectedTimeProperty);
            set => SetValue(SelectedTimeProperty, value);
        }

        private void OnSelectedTimeChanged()
        {
            if (!readingText) WriteText();
        }

        private void WriteText()
        {
            writingText = true;
            try { Text = SelectedTime?.ToString("HH:mm:ss", CultureInfo.InvariantCulture) ?? string.Empty; }
            finally { writingText = false; }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (writingText) return;
            DateTime? time = null;
            // The date part of an earlier value is kept; only the time of day comes from the text.
            if (TextParse.TryParseTime(Text, out TimeSpan t)) time = (SelectedTime?.Date ?? DateTime.Today) + t;
            if (time == SelectedTime) return;
            readingText = true;
            try { SetCurrentValue(SelectedTimeProperty, time); }
            finally { readingText = false; }
        }

        // On leaving the box, a valid time is rewritten in the standard form.
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (SelectedTime.HasValue) WriteText();
        }
    }
}
