/*
 * Turns a gateway DisplayState into localized status text. On the first conversion it resolves an
 * ILanguageHelper from the Prism Unity container of the running application and caches it in a
 * field for later calls. Each handled state reads one LanguageKeys.Gateway key through that
 * helper, and an unhandled value throws.
 */
using System;
using System.Globalization;
using Ace.Common.Languages;
using Ace.ViewModel.Gateway;
using Unity;
using Prism.Unity;
using Xamarin.Forms;

namespace Ace.Common.ValueConverter.Gateway
{
    public class DisplayStateToTextValueConverter : BaseConverter
    {
        /// <summary>
        /// Null until the first Convert call; it is resolved lazily because the converter is
        /// created by XAML without constructor injection.
        /// </summary>
        private ILanguageHelper _languageHelper;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (_languageHelper == null)
            {
                // Assumes Application.Current is a PrismApplication; any other application type
                // makes this cast throw InvalidCastException.
                var app = (PrismApplication)Application.Current;
                _languageHelper = app.Container.Resolve<ILanguageHelper>();
            }

            // Stops with an exception if no helper was obtained, so the switch below never calls
            // Get on null.
            if (_languageHelper == null)
            {
                throw new Exception("Could not resolve LanguageHelper");
            }

            // Direct unboxing: a null or non-DisplayState value throws here.
            var state = (DisplayState) value;
            // Starting text; every case below either replaces it with a localized string or
            // throws.
            var text = "Missing string";
            switch (state)
            {
                case DisplayState.Connecting:
                    text = _languageHelper.Get(LanguageKeys.Gateway.Connecting);
                    break;
                case DisplayState.ClearingConfiguration:
                    text = _languageHelper.Get(LanguageKeys.Gateway.ClearConfuration);
                    break;
                case DisplayState.Discarding:
                    text = _languageHelper.Get(LanguageKeys.Gateway.Discarding);
                    break;
                case DisplayState.RemovingPreviousBatteries:
                    text = _languageHelper.Get(LanguageKeys.Gateway.RemovingPreviousBatteries);
                    break;
                case DisplayState.AddingInstalledBatteries:
                    text = _languageHelper.Get(LanguageKeys.Gateway.AddingInstalledBatteries);
                    break;
                case DisplayState.GettingCurrentStatus:
                    text = _languageHelper.Get(LanguageKeys.Gateway.GettingCurrentStatus);
                    break;
                case DisplayState.Completed:
                    text = _languageHelper.Get(LanguageKeys.Gateway.Completed);
                    break;
                case DisplayState.WaitingForStatusUpdate:
                    text = _languageHelper.Get(LanguageKeys.Gateway.WaitingForStatusUpdate);
                    break;
                case DisplayState.Failed:
                    text = _languageHelper.Get(LanguageKeys.Gateway.Failed);
                    break;
                case DisplayState.WritingModemConfiguration:
                    text = _languageHelper.Get(LanguageKeys.Gateway.WritingModemConfiguration);
                    break;
                case DisplayState.GettingModemConfiguration:
                    text = _languageHelper.Get(LanguageKeys.Gateway.GettingModemConfiguration);
                    break;
                // Any DisplayState member not listed above throws instead of returning text.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return text;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
