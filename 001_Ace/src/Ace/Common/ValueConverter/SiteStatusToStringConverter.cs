/*
 * Turns a SiteStatusTypes into an action label: Done shows "Send", Uploaded shows "Uploaded" and
 * InProgress shows "Continue". Any other member, null or another type gives an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter
{
    public class SiteStatusToStringConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SiteStatusTypes)
            {
                switch ((SiteStatusTypes)value)
                {
                    case SiteStatusTypes.Done:
                        return "Send";
                    case SiteStatusTypes.Uploaded:
                        return "Uploaded";
                    case SiteStatusTypes.InProgress:
                        return "Continue";
                    default:
                        return string.Empty;
                }
            }
            return string.Empty;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
