/*
 * Exception that carries a whole GatewayResult, so the catcher can inspect its error and packet.
 */
using System;

namespace Ace.Ble.Gateway
{
    public class GatewayResultException : Exception
    {
        public GatewayResultException(GatewayResult gatewayResult)
        {
            GatewayResult = gatewayResult;
        }

        public GatewayResult GatewayResult { get; }
    }
}
