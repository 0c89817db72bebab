/*
 * Chooses an icon file name for a gateway battery slot status. Connected, Error and NotABattByte
 * each map to one image. Input that is not a GatewayBatterySlotStatusTypes, including null, gives
 * null, and any other member of the enum throws.
 */
using System;
using System.Globalization;
using Ace.ViewModel.Install;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter.Install
{
    public class ConfigureGatewayBatteryIconValueConverter : BaseConverter, IValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is GatewayBatterySlotStatusTypes)
            {
                // Recovers the typed enum by parsing the value's own name, which yields the same
                // member for any named value.
                var val = (GatewayBatterySlotStatusTypes) Enum.Parse(typeof (GatewayBatterySlotStatusTypes), value.ToString());

                switch (val)
                {
                    case GatewayBatterySlotStatusTypes.Connected:
                        return "green_check48.png";
                    case GatewayBatterySlotStatusTypes.Error:
                        return "alert48.png";
                    case GatewayBatterySlotStatusTypes.NotABattByte:
                        return "no_conn24.png";
                    default:
                        // Unlisted members throw here, whereas InstallBatteryIconValueConverter
                        // returns null for the same case.
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Null leaves a bound Image with no source.
            return null;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
