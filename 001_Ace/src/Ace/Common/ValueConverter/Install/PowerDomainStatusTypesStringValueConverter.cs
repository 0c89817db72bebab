/*
 * Maps PowerDomainStatusTypes to display text: InProgress becomes "In Progress" and Done becomes
 * "Done". Any other member, null or another type yields an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter.Install
{
    public class PowerDomainStatusTypesStringValueConverter : BaseConverter, IValueConverter
    {
        /// <summary>
        /// This explicit implementation re-implements IValueConverter, so bindings calling through
        /// the interface reach it. A direct call to the public Convert inherited from BaseConverter
        /// still throws NotImplementedException.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PowerDomainStatusTypes)
            {
                var val = (PowerDomainStatusTypes)value;
                switch (val)
                {
                    case PowerDomainStatusTypes.InProgress:
                        return "In Progress";
                    case PowerDomainStatusTypes.Done:
                        return "Done";
                    default:
                        return string.Empty;
                }
            }
            return string.Empty;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
