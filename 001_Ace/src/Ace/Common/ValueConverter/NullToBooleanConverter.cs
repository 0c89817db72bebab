/*
 * Returns true for any non-null value and false for null, for example to show an element only once
 * its bound object exists; converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter
{
    public class NullToBooleanConverter : BaseConverter, IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
