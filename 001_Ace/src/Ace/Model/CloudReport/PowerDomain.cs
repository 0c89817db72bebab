/*
 * Cloud report shape of a power domain: the gateway's identity, an install date as a long, two
 * reserve-time integers and the cabinets. Unlike the model, it carries no status and no pictures.
 */
using System;
using System.Collections.Generic;

namespace Ace.Model.CloudReport
{
    public class PowerDomain
    {
        // PROPERTIES
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string GatewayMacAddress { get; set; }
        public string GatewayDeviceName { get; set; }
        public string GatewaySerialNumber { get; set; }
        public string GatewayFirmwareVersion { get; set; }
        public long InstallDate { get; set; }
        public int ReserveTimeMin { get; set; }
        public int ReserveTimeDesign { get; set; }
        public List<Cabinet> Cabinets { get; set; }
    }
}
