/*
 * Lets any payload be handed to Prism navigation by wrapping it under the "Payload" key of a new
 * NavigationParameters.
 */
using Prism.Navigation;

namespace Ace.Payload
{
    public class Payload
    {
        public static implicit operator NavigationParameters(Payload payload)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Payload", payload);
            return parameters;
        }
    }
}
