/*
 * Chooses an icon file name for a cabinet battery slot status: Empty, HasBattery, Warning and
 * Error each map to an image. Unlisted members and input of any other type give null, so the
 * converter never throws in Convert.
 */
using System;
using System.Globalization;
using Ace.ViewModel.Install;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter.Install
{
    public class InstallBatteryIconValueConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CabinetBatterySlotStatusTypes)
            {
                // Recovers the typed enum by parsing the value's own name.
                var val = (CabinetBatterySlotStatusTypes)Enum.Parse(typeof(CabinetBatterySlotStatusTypes), value.ToString());

                switch (val)
                {
                    case CabinetBatterySlotStatusTypes.Empty:
                        return "plus48.png";
                    case CabinetBatterySlotStatusTypes.HasBattery:
                        return "green_check48.png";
                    case CabinetBatterySlotStatusTypes.Warning:
                        return "no_conn24.png";
                    case CabinetBatterySlotStatusTypes.Error:
                        return "alert48.png";
                    default:
                        // Unlike the gateway icon converter, an unlisted member returns null (no
                        // image) instead of throwing.
                        return null;
                }
            }

            return null;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
