/*
 * Maps a signal strength double to one of five bar images in steps of 0.2. Non-double input
 * throws, and converting back throws too.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter
{
    public class SignalStrengthToImageConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                var val = (double)value;

                // Each band includes its upper bound: 0.2 gives image 1 and 0.21 gives image 2.
                // Zero and negative values also give image 1, and anything above 0.8, including
                // values above 1, falls through to image 5.
                if (val <= 0.2 )
                {
                    return ImageSource.FromFile("signal24_1.png");
                }
                if (val > 0.2 && val <= 0.4)
                {
                    return ImageSource.FromFile("signal24_2.png");
                }
                if (val > 0.4 && val <= 0.6)
                {
                    return ImageSource.FromFile("signal24_3.png");
                }
                if (val > 0.6 && val <= 0.8)
                {
                    return ImageSource.FromFile("signal24_4.png");
                }

                return ImageSource.FromFile("signal24_5.png");
            }

            // A boxed int or float is not a double, so such values throw here as well.
            throw new Exception("SignalStrengthToImageConverter: value was not a double!");
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
