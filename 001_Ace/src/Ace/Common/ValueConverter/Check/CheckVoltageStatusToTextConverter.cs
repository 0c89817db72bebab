/*
 * Turns a VoltageStatus into localized install text. It resolves the language helper from the
 * Prism Unity container on first use and keeps it for later calls. Statuses other than the three
 * handled ones convert to null, and converting back is not supported.
 */
using System;
using System.Globalization;
using Ace.Common.Languages;
using Ace.ViewModel.Check;
using Unity;
using Prism.Unity;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter.Check
{
    public class CheckVoltageStatusToTextConverter : IValueConverter
    {
        private ILanguageHelper _languageHelper;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var voltageStatus = (VoltageStatus) value;

            // Application.Current must already be a PrismApplication at the first conversion, or
            // this cast throws.
            if (_languageHelper == null) {
                _languageHelper = ((PrismApplication) Application.Current).Container.Resolve<ILanguageHelper>();
            }

            if (_languageHelper == null) {
                throw new Exception("Language helper not found in container");
            }

            switch (voltageStatus) {
                case VoltageStatus.DontInstall:
                    return _languageHelper.Get(LanguageKeys.Check.InstallStatusDontInstall);
                case VoltageStatus.Charge:
                    return _languageHelper.Get(LanguageKeys.Check.InstallStatusCharge);
                case VoltageStatus.Ok:
                    return _languageHelper.Get(LanguageKeys.Check.InstallStatusOk);
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
