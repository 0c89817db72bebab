/*
 * Converts a Guid to its string form and back. Both directions throw ArgumentException when the
 * input is not of the expected type, including null.
 */
using System;
using System.Globalization;

namespace Ace.Common.ValueConverter
{
    public class GuidToStringConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Guid)
            {
                // Uses the default format: 32 hex digits in hyphen-separated groups.
                return ((Guid)value).ToString();
            }
            throw new ArgumentException("GuidToStringConverter: value is of the wrong type!");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            if (s != null)
            {
                // The Guid constructor throws FormatException for text that does not parse, such
                // as an empty string.
                return new Guid(s);
            }
            throw new ArgumentException("GuidToStringConverter: value is of the wrong type!");
        }
    }
}
