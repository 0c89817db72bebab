/*
 * Shows a TimeSpan as uptime text, with a day count only when there are whole days: 2 days 7 h 45
 * min gives "2 days 7:45", and 3 h 45 min gives "3:45". Converting back defers to BaseConverter.
 */
using System;
using System.Globalization;

namespace Ace.Common.ValueConverter
{
    public class TimespanUpTimeConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var timeSpan = (TimeSpan) value;

            if (timeSpan.Days > 0) {
                return $"{timeSpan.Days} days {timeSpan.Hours:##}:{timeSpan.Minutes:##}";
            }

            return $"{timeSpan.Hours}:{timeSpan.Minutes}";
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return base.ConvertBack(value, targetType, parameter, culture);
        }
    }
}
