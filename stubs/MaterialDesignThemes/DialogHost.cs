// Stand-in for the MaterialDesignThemes.Wpf library, written for this project (not the library itself).
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// A host area for dialogs, named by Identifier. Here it only shows its content; with no
    /// content and no background it draws nothing and lets clicks through.
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public object Identifier
        {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }
    }
}
