/*
 * Holds one battery's shelf slot, its place in a series string, its identity, readings and install
 * progress. Reset clears everything except ShelfNumber and PositionOnShelf, so the physical slot
 * is kept while the battery is removed. Setting InstallStatus to Empty is what makes Cabinet stop
 * counting the battery in its string.
 */
using System;
using Ace.Common;
using Ace.Payload.Gateway;
using Ace.Payload.Install;
using Newtonsoft.Json;

namespace Ace.Model
{
    public class Battery
    {
        public int ShelfNumber { get; set; }
        public int PositionOnShelf { get; set; }
        public int StringNumber { get; set; }
        public int PositionInString { get; set; }
        public string MacAddress { get; set; }
        public string SerialNumber { get; set; }
        public DateTimeOffset InstallationDate { get; set; }
        public InstallStatus InstallStatus { get; set; }
        public bool AddedWithWarning { get; set; }
        public bool ConfirmedGatewayConnection { get; set; }
        public string FirmwareVersion { get; set; }
        public double OCV { get; set; }
        public double Temperature { get; set; }

        public void Reset()
        {
            StringNumber = 0;
            PositionInString = 0;
            MacAddress = "";
            SerialNumber = "";
            // MinValue stands for "no installation date" after a reset.
            InstallationDate = DateTimeOffset.MinValue;
            InstallStatus = InstallStatus.Empty;
            AddedWithWarning = false;
            ConfirmedGatewayConnection = false;
            FirmwareVersion = "";
            OCV = 0;
            Temperature = 0;
        }
    }
}
