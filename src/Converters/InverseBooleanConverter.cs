/*
 * WPF value converter that negates a bool in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelraNor.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is a lifted negation: true gives false, false gives true, and null stays null
            // until the ?? turns it into true. A non-bool value throws InvalidCastException.
            return !(bool?)value ?? true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value returns null here, not true.
            return !(value as bool?);
        }
    }
}
