/*
 * Chooses a colour for a SiteStatusTypes value: Done gives yellow, Uploaded green and InProgress
 * red. Null or any other type stays black. It implements IValueConverter directly, so it is not
 * usable as a markup extension.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter.History
{
    public class SiteStatusTypesToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = Color.Black;
            // Input that is not a SiteStatusTypes, including null, skips the switch and keeps the
            // black default.
            if (value is SiteStatusTypes)
            {
                switch ((SiteStatusTypes)value)
                {
                    case SiteStatusTypes.Done:
                        color = Color.Yellow;
                        break;
                    case SiteStatusTypes.Uploaded:
                        color = Color.Green;
                        break;
                    case SiteStatusTypes.InProgress:
                        color = Color.Red;
                        break;
                    default:
                        // An enum value outside the three handled members throws rather than
                        // falling back to black.
                        throw new ArgumentOutOfRangeException($"Value {nameof(value)} not handeled");
                }
            }
            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back returns null instead of throwing.
            return null;
        }
    }
}
