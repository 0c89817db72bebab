/*
 * One-way binding converter that shows a count as a label with the number in parentheses, so 3
 * becomes "Batteries (3)". The cast throws unless the bound value is a boxed int, and ConvertBack
 * is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter.Check
{
    public class BatteryCountToStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var count = (int)value;

            return $"Batteries ({count})";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
