/*
 * Attached properties that let a PasswordBox's Password take part in data binding through
 * BoundPassword. Setting BindPassword to true subscribes HandlePasswordChanged, which copies typed
 * text into BoundPassword. Binding-side changes to BoundPassword are written into the box.
 * UpdatingPassword marks changes that came from the box so they are not written back into it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelraNor.Helpers
{
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty BoundPassword =
    DependencyProperty.RegisterAttached(
        "BoundPassword",
        typeof(string),
        typeof(PasswordBoxHelper),
        new PropertyMetadata(string.Empty, OnBoundPasswordChanged)
    );

        public static readonly DependencyProperty BindPassword =
            DependencyProperty.RegisterAttached(
                "BindPassword",
                typeof(bool),
                typeof(PasswordBoxHelper),
                new PropertyMetadata(false, OnBindPasswordChanged)
            );

        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached(
                "UpdatingPassword",
                typeof(bool),
                typeof(PasswordBoxHelper),
                new PropertyMetadata(false)
            );

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is PasswordBox passwordBox))
                return;

            // Changes reach the box only while BindPassword is true, so a BoundPassword value set
            // before BindPassword turns on is never copied into the box.
            if (!GetBindPassword(d))
                return;

            // The handler is detached while Password is assigned so the assignment does not run
            // HandlePasswordChanged and push the value straight back. The -= and += pair leaves
            // exactly one subscription.
            passwordBox.PasswordChanged -= HandlePasswordChanged;

            string password = (string)e.NewValue;

            if (!GetUpdatingPassword(passwordBox))
                passwordBox.Password = password;

            passwordBox.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp,
                                                  DependencyPropertyChangedEventArgs e)
        {
            if (!(dp is PasswordBox passwordBox))
                return;

            bool oldBind = (bool)e.OldValue;
            bool newBind = (bool)e.NewValue;

            // Acting on both the old and the new value keeps the handler subscribed at most once
            // across toggles.
            if (oldBind)
                passwordBox.PasswordChanged -= HandlePasswordChanged;

            if (newBind)
                passwordBox.PasswordChanged += HandlePasswordChanged;
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;

            // OnBoundPasswordChanged runs synchronously inside SetBoundPassword. The flag makes it
            // skip reassigning Password while the change comes from the box itself.
            SetUpdatingPassword(box, true);
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
