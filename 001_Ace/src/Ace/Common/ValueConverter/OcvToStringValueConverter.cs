/*
 * Formats a double with exactly three decimals and no forced leading zero in the current culture,
 * so 12.5 gives "12.500" and 0.25 gives ".250".
 */
using System;
using System.Globalization;

namespace Ace.Common.ValueConverter
{
    public class OcvToStringValueConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((double) value).ToString("##.000");
        }
    }
}
