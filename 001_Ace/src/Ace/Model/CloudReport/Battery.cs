/*
 * Flat JSON shape of a battery for the cloud report. The install date is a long and the status a
 * string instead of the model's types. Only temperature, serial number and firmware version get
 * renamed JSON keys through JsonProperty; every other property keeps its C# name.
 */
using Newtonsoft.Json;

namespace Ace.Model.CloudReport
{
    public class Battery
    {
        public double Voltage { get; set; }

        // PROPERTIES
        [JsonProperty(PropertyName = "temp")]
        public double Temperature { get; set; }
        public int ShelfNumber { get; set; }
        public int PositionOnShelf { get; set; }
        public int StringNumber { get; set; }
        public int PositionInString { get; set; }
        [JsonProperty(PropertyName = "serial_number")]
        public string SerialNumber { get; set; }
        public bool AddedWithWarning { get; set; }
        public bool ConfirmedGatewayConnection { get; set; }
        [JsonProperty(PropertyName = "bb_fw_version")]
        public string FirmwareVersion { get; set; }
        public long InstallDate { get; set; }
        public string MacAddress { get; set; }
        public string Status { get; set; }
    }
}
