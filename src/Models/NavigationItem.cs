/*
 * Menu entry that pairs text and a Material Design icon with the content type to show.
 */
using MaterialDesignThemes.Wpf;
using System;

namespace SelraNor.Models
{
    public class NavigationItem
    {
        public string Text { get; set; }
        public PackIconKind Icon { get; set; }
        public Type ContentType { get; set; }
    }
}
