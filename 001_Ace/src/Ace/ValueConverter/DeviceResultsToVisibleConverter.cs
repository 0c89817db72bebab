/*
 * Binding converter that returns true only for a string with at least one non-whitespace
 * character. Any other value, including a non-string, gives false. ConvertBack throws, so it only
 * suits one-way bindings.
 */
using System;
using System.Globalization;
using Ace.Common.ValueConverter;

namespace Ace.Page.Battery
{
    public class DeviceResultsToVisibleConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value such as a number becomes null here and so yields false.
            string testString = value as string;

            if (testString == null)
            {
                return false;
            }

            return !string.IsNullOrWhiteSpace(testString);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
