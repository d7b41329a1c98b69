// Stand-in for the MaterialDesignThemes.Wpf library, written for this project (not the library itself).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows its content with a small red badge beside it. The badge is hidden while Badge is
    /// null or an empty string.
    /// </summary>
    public class Badged : ContentControl
    {
        public static readonly DependencyProperty BadgeProperty = DependencyProperty.Register(
            nameof(Badge), typeof(object), typeof(Badged), new PropertyMetadata(null));

        private static readonly ControlTemplate DefaultTemplate = CreateTemplate();

        public Badged()
        {
            // The badge sits in a fixed Crimson rounded border beside the content. The library's
            // Badged gets its look from its theme style and has settings for the badge's
            // background and placement, none of which exist in this stub.
            Template = DefaultTemplate;
        }

        public object Badge
        {
            get => GetValue(BadgeProperty);
            set => SetValue(BadgeProperty, value);
        }

        // Content, then the badge: a rounded red border holding the Badge value.
        private static ControlTemplate CreateTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(content);

            var badge = new FrameworkElementFactory(typeof(Border), "PART_Badge");
            badge.SetValue(Border.BackgroundProperty, Brushes.Crimson);
            badge.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            badge.SetValue(Border.PaddingProperty, new Thickness(5, 0, 5, 0));
            badge.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
            badge.SetValue(FrameworkElement.MinWidthProperty, 16.0);
            badge.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            badge.SetValue(TextElement.ForegroundProperty, Brushes.White);
            badge.SetValue(TextElement.FontSizeProperty, 10.0);
            var badgeContent = new FrameworkElementFactory(typeof(ContentPresenter));
            badgeContent.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(BadgeProperty));
            badgeContent.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            badge.AppendChild(badgeContent);
            panel.AppendChild(badge);

            var template = new ControlTemplate(typeof(Badged)) { VisualTree = panel };
            foreach (object hiddenValue in new object[] { null, string.Empty })
            {
                var trigger = new Trigger { Property = BadgeProperty, Value = hiddenValue };
                trigger.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed, "PART_Badge"));
                template.Triggers.Add(trigger);
            }
            template.Seal();
            return template;
        }
    }
}
