/*
 * Abstract base for value converters that also serve as XAML markup extensions. ProvideValue hands
 * back the converter instance itself, so XAML can create it inline. Convert and ConvertBack throw
 * NotImplementedException unless a subclass overrides them.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Common.ValueConverter
{
    public abstract class BaseConverter : IMarkupExtension, IValueConverter
    {
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
