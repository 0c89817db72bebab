/*
 * One-way binding converter that returns true only for an int above zero.
 */
using System;
using System.Globalization;
using Ace.Common.ValueConverter;

namespace Ace.Page.Battery
{
    public class StringsToVisibleConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-int value becomes a null int?, and the lifted comparison null > 0 is false. So
            // 3 gives true, while 0 and "3" give false.
            return value as int? > 0;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
