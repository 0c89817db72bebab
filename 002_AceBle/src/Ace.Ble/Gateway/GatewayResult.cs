/*
 * Outcome of a gateway operation. It holds a success flag or an ErrorCode, which becomes the base
 * Result's type-and-number error, and can also hold a received packet. Only the constructors that
 * take an ErrorCode keep the enum in GatewayErrorCode; the tuple and bool constructors leave it at
 * the enum's default.
 */
using Ace.Ble.Common;
using Ace.Ble.Gateway.Packet;
using System;

namespace Ace.Ble.Gateway
{
    public class GatewayResult : Result
    {
        public GatewayResult(bool result) : base(result) { }

        public GatewayResult(Packet.Packet packet)
        {
            Packet = packet;
        }

        public GatewayResult(ErrorCode gatewayErrorCode) 
            : base(gatewayErrorCode.ToError())
        {
            GatewayErrorCode = gatewayErrorCode;
        }

        public GatewayResult(ErrorCode gatewayErrorCode, Packet.Packet packet)
            : base(gatewayErrorCode.ToError())
        {
            GatewayErrorCode = gatewayErrorCode;
            Packet = packet;
        }

        public GatewayResult(Tuple<Type, int> gatewayErrorCode) : base(gatewayErrorCode) { }

        public GatewayResult(bool success, Packet.Packet packet) : base(success)
        {
            Packet = packet;
        }

        public ErrorCode GatewayErrorCode { get; }
        public Packet.Packet Packet { get; }

        /// <summary>
        /// Uses an as cast, so it returns null instead of throwing when no packet is stored or the
        /// packet is not a TPacket.
        /// </summary>
        public TPacket GetPacket<TPacket>()
  where TPacket : Packet.Packet
        {
            return Packet as TPacket;
        }
    }
}
