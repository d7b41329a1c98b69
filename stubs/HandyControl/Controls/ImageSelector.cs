// Stand-in for the HandyControl library, written for this project (not the library itself).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace HandyControl.Controls
{
    /// <summary>
    /// A box for picking an image file. Clicking it while empty opens a file dialog and holds the
    /// picked file in Uri, with the image shown through PreviewBrush. Clicking it while it holds an
    /// image clears it. Setting Uri from code does the same as picking.
    /// </summary>
    public class ImageSelector : Button
    {
        public static readonly DependencyPropertyKey UriPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Uri), typeof(Uri), typeof(ImageSelector),
            new PropertyMetadata(null, (d, e) => ((ImageSelector)d).OnUriChanged()));

        public static readonly DependencyProperty UriProperty = UriPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey HasValuePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(HasValue), typeof(bool), typeof(ImageSelector),
            new PropertyMetadata(false, (d, e) => ((ImageSelector)d).plus.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible));

        public static readonly DependencyProperty HasValueProperty = HasValuePropertyKey.DependencyProperty;

        public static readonly DependencyPropertyKey PreviewBrushPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(PreviewBrush), typeof(Brush), typeof(ImageSelector),
            new PropertyMetadata(null, (d, e) => ((ImageSelector)d).preview.Background = (Brush)e.NewValue));

        public static readonly DependencyProperty PreviewBrushProperty = PreviewBrushPropertyKey.DependencyProperty;

        // The content: a border painted with the preview, holding a "+" while empty.
        private readonly Border preview = new Border();
        private readonly TextBlock plus = new TextBlock
        {
            Text = "+",
            FontSize = 24,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };

        public ImageSelector()
        {
            preview.Child = plus;
            Content = preview;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }

        /// <summary>The picked image file, or null.</summary>
        public Uri Uri
        {
            get => (Uri)GetValue(UriProperty);
            set => SetValue(UriPropertyKey, value);
        }

        public bool HasValue => (bool)GetValue(HasValueProperty);

        /// <summary>Paints the picked image, or null while empty.</summary>
        public Brush PreviewBrush => (Brush)GetValue(PreviewBrushProperty);

        private void OnUriChanged()
        {
            Uri uri = Uri;
            SetValue(HasValuePropertyKey, uri != null);
            SetValue(PreviewBrushPropertyKey, uri == null ? null : LoadBrush(uri));
        }

        // An unreadable file gives no preview but still counts as the held value.
        private static Brush LoadBrush(Uri uri)
        {
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the file now, so it is not kept open.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = uri;
                bitmap.EndInit();
                bitmap.Freeze();
                return new ImageBrush(bitmap) { Stretch = Stretch.Uniform };
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is NotSupportedException
                                       || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return null;
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (HasValue)
            {
                Uri = null;
                return;
            }
            var dialog = new OpenFileDialog
            {
                Filter = "Image files|*.jpg;*.jpeg;*.png;*.bmp;*.gif|All files|*.*",
            };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
                Uri = new Uri(dialog.FileName, UriKind.Absolute);
        }
    }
}
