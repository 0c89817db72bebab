/*
 * Extracts the decoded text from a ZXing Result. The direct cast makes null or any other type
 * throw. It implements IValueConverter without BaseConverter's markup-extension support.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ZXing;

namespace Ace.Common.ValueConverter.Scanning
{
    public class ScanResultToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((Result) value).Text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
