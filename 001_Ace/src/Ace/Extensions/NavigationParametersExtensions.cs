/*
 * Returns the "Payload" entry as T, or null when the parameters are null, the key is absent, or
 * the value is not a T.
 */
using Ace.Payload;
using Prism.Navigation;

namespace Ace.Extensions
{
    public static class NavigationParametersExtensions
    {
        public static T GetPayload<T>(this NavigationParameters navigationParameters) where T : Payload.Payload
        {
            if (navigationParameters != null && navigationParameters.ContainsKey("Payload"))
            {
                return navigationParameters["Payload"] as T;
            }

            return null;
        }
    }
}
