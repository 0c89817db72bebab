/*
 * Holds one snapshot of a gateway modem configuration run: the current step, optional error text
 * and, when assigned separately, the configuration info read back.
 */
using ReactiveBluetooth;
using Ace.Ble.Gateway;

namespace Ace.Ble.Operation.Gateway
{
    public class GatewayModemConfigurationProgress
    {
        /// <summary>
        /// This constructor leaves ConfigurationInfo unset; callers assign it through the property
        /// afterwards.
        /// </summary>
        public GatewayModemConfigurationProgress(Operation currentOperation, string errorMessage = null)
        {
            CurrentOperation = currentOperation;
            ErrorMessage = errorMessage;
        }

        public GatewayModemConfigurationProgress() {}

        public Operation CurrentOperation { get; set; }
        public ModemConfigurationInfo ConfigurationInfo { get; set; }
        public string ErrorMessage { get; set; }

        public enum Operation
        {
            Connect,
            SetConfiguration,
            GetConfiguration,
            Success,
            Waiting,
            Failed,
        }
    }
}
