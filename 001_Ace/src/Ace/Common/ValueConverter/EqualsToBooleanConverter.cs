using System;
using System.Globalization;

namespace Ace.Common.ValueConverter
{
    /// <summary>
    /// True when the value's name equals the converter parameter, e.g. a DisplayState shown by state.
    /// </summary>
    public class EqualsToBooleanConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == parameter as string;
        }
    }
}
