/*
 * WPF converter that turns a selected index into whether anything is selected. The binding can
 * only be one-way, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelraNor.Converters
{
    public class SelectedIndexToBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This throws only when the binding's target type is int; any other target type
            // continues.
            if (targetType == typeof(int))
                throw new InvalidOperationException("The target must be an int");
            // -1 gives false, while 0 or higher gives true. A null or non-int value throws on the
            // cast.
            return (int)value >= 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
