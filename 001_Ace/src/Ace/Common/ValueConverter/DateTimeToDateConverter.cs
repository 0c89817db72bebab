/*
 * Formats a DateTime as a four-digit year, two-digit month and two-digit day joined by hyphens.
 * Null or any other type gives an empty string, and converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter
{
    public class DateTimeToDateConverter : BaseConverter, IValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
               // The custom format drops the time of day, and the culture argument is not passed
               // on.
               return ((DateTime)value).ToString("yyyy-MM-dd");
            }

            return string.Empty;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
