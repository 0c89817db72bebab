using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter
{
    /// <summary>
    /// Turns an Entry's TextChanged event arguments into the (old text, new text) pair its command takes.
    /// </summary>
    public class TextChangedEventArgsConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var args = value as TextChangedEventArgs;
            return args == null ? null : Tuple.Create(args.OldTextValue, args.NewTextValue);
        }
    }
}
