/*
 * Groups the cabinets behind one gateway and records that gateway's identity, the domain's status
 * and its photos.
 */
using System.Collections.Generic;
using System;
using Ace.Common;

namespace Ace.Model
{
    public class PowerDomain : IPictureDictionaryModel
    {
        #region Constructor, Destructor
        public PowerDomain()
        {
            // Gateway serial and MAC start as empty strings rather than null. Both collections
            // exist from the start, so cabinets and pictures can be added at once.
            Id = Guid.NewGuid();
            GatewaySerialNumber = "";
            GatewayMacAddress = "";
            Cabinets = new List<Cabinet>();
            Pictures = new Dictionary<string, Picture>();
        }
        #endregion
        #region Properties
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string GatewayMacAddress { get; set; }
        public string GatewaySerialNumber { get; set; }
        public string GatewayFirmwareVersion { get; set; }
        public DateTimeOffset InstallDate { get; set; }
        public PowerDomainStatusTypes Status { get; set; }
        public List<Cabinet> Cabinets { get; set; }
        public Dictionary<string, Picture> Pictures { get; }
        #endregion
    }
}
