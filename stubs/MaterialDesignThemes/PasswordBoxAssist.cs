// Stand-in for the MaterialDesignThemes.Wpf library, written for this project (not the library itself).
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Adds a bindable Password to PasswordBox. The attached value and PasswordBox.Password are
    /// kept equal both ways.
    /// </summary>
    public static class PasswordBoxAssist
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password", typeof(string), typeof(PasswordBoxAssist),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnPasswordChanged, CoercePassword));

        // Marks a PasswordBox whose PasswordChanged event is already handled.
        private static readonly DependencyProperty IsHookedProperty = DependencyProperty.RegisterAttached(
            "IsHooked", typeof(bool), typeof(PasswordBoxAssist), new PropertyMetadata(false));

        // Set while one side is being copied to the other, so the copy does not echo back.
        private static readonly DependencyProperty IsSyncingProperty = DependencyProperty.RegisterAttached(
            "IsSyncing", typeof(bool), typeof(PasswordBoxAssist), new PropertyMetadata(false));

        public static string GetPassword(DependencyObject element) => (string)element.GetValue(PasswordProperty);

        public static void SetPassword(DependencyObject element, string value) => element.SetValue(PasswordProperty, value);

        // Coercion runs whenever a value is applied, even one equal to the old value, so the box
        // gets hooked as soon as a binding is attached.
        private static object CoercePassword(DependencyObject d, object baseValue)
        {
            Hook(d as PasswordBox);
            return baseValue;
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is PasswordBox box)) return;
            Hook(box);
            if ((bool)box.GetValue(IsSyncingProperty)) return;
            string value = (string)e.NewValue ?? string.Empty;
            if (box.Password == value) return;
            box.SetValue(IsSyncingProperty, true);
            try { box.Password = value; }
            finally { box.SetValue(IsSyncingProperty, false); }
        }

        private static void Hook(PasswordBox box)
        {
            if (box == null || (bool)box.GetValue(IsHookedProperty)) return;
            box.SetValue(IsHookedProperty, true);
            box.PasswordChanged += OnBoxPasswordChanged;
        }

        private static void OnBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            if ((bool)box.GetValue(IsSyncingProperty)) return;
            if (GetPassword(box) == box.Password) return;
            box.SetValue(IsSyncingProperty, true);
            // SetCurrentValue keeps the binding and still pushes a TwoWay value to its source.
            try { box.SetCurrentValue(PasswordProperty, box.Password); }
            finally { box.SetValue(IsSyncingProperty, false); }
        }
    }
}
