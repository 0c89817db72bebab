/*
 * Picks the slot text colour: black for Empty and white for every other status, using the same
 * Empty-versus-other split as InstallBatteryBackgroundValueConverter. Input that is not a
 * CabinetBatterySlotStatusTypes gets Aqua.
 */
using System;
using System.Globalization;
using Ace.ViewModel.Install;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter.Install
{
    public class InstallBatteryTextColorValueConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CabinetBatterySlotStatusTypes)
            {
                var val = (CabinetBatterySlotStatusTypes) Enum.Parse(typeof (CabinetBatterySlotStatusTypes), value.ToString());
                return val == CabinetBatterySlotStatusTypes.Empty ? Color.Black : Color.White;
            }

            return Color.Aqua;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
