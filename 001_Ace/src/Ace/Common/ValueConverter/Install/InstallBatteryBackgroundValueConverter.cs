/*
 * Picks the background colour of a cabinet battery slot. Empty slots get one fixed hex colour and
 * every other status gets another. Input that is not a CabinetBatterySlotStatusTypes, including
 * null, gets Aqua.
 */
using System;
using System.Globalization;
using Ace.ViewModel.Install;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter.Install
{
    public class InstallBatteryBackgroundValueConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CabinetBatterySlotStatusTypes)
            {
                // Parses the value's name back to the typed enum before comparing it.
                var val = (CabinetBatterySlotStatusTypes) Enum.Parse(typeof (CabinetBatterySlotStatusTypes), value.ToString());

                return val == CabinetBatterySlotStatusTypes.Empty ? Color.FromHex("#e6e9e9") : Color.FromHex("#082732");
            }

            return Color.Aqua;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
