/*
 * Maps a ConnectionState to a fixed English status label for one-way display. It implements
 * IValueConverter directly rather than deriving from BaseConverter, so it must be declared as a
 * resource; it cannot be written inline as a markup extension.
 */
using System;
using System.Globalization;
using Ace.ViewModel.Check;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter
{
    public class ConnectionStateToStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Direct unboxing, so a null or differently typed value throws at this cast, before
            // any case is checked.
            switch ((ConnectionState)value)
            {
                case ConnectionState.Disconnected:
                    return "Not Connected";
                case ConnectionState.Disconnecting:
                    return "Disconnecting";
                case ConnectionState.Connecting:
                    return "Connecting";
                case ConnectionState.Connected:
                    return "Connected";
                case ConnectionState.ConnectedFailed:
                    return "Connection Failed";
                case ConnectionState.Scanning:
                    return "Scanning";
                default:
                    // Any enum value outside the six members handled above ends here and throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
