/*
 * Settings for configuring BattByte devices on a gateway, identified by MAC address and serial
 * number. They list which BattBytes to add and which to remove, say whether to clear the existing
 * configuration, and give the layout as strings per system and batteries per string. All values
 * are stored unchanged and exposed read-only.
 */
using Ace.Ble.Common;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ace.Ble.Gateway
{
    public class BattByteConfigurationInfo : ConfigurationInfo
    {
        /// <summary>
        /// This constructor never sets RemoveBattByteInfos, so it stays null; readers must not
        /// assume a remove list exists.
        /// </summary>
        public BattByteConfigurationInfo(string macAddress, string serialNumber, List<BattByteInfo> addBattByteInfos, bool clearConfiguration, int stringsPerSystem, int batteriesPerString)
            : base(macAddress, serialNumber)
        {
            // The caller's list is kept by reference, not copied, so later changes to it are
            // visible through this property.
            AddBattByteInfos = addBattByteInfos;
            ClearConfiguration = clearConfiguration;
            StringsPerSystem = stringsPerSystem;
            BatteriesPerString = batteriesPerString;
        }

        public BattByteConfigurationInfo(string macAddress, string serialNumber, List<BattByteInfo> addedBattBytes, List<BattByteInfo> removedBattBytes, bool clearConfiguration, int stringsPerSystem, int batteriesPerString)
            : base(macAddress, serialNumber)
        {
            AddBattByteInfos = addedBattBytes;
            RemoveBattByteInfos = removedBattBytes;
            ClearConfiguration = clearConfiguration;
            StringsPerSystem = stringsPerSystem;
            BatteriesPerString = batteriesPerString;
        }

        public bool ClearConfiguration { get; }        
        public List<BattByteInfo> AddBattByteInfos { get; }
        public List<BattByteInfo> RemoveBattByteInfos { get; }
        public int BatteriesPerString { get; }
        public int StringsPerSystem { get; }
    }
}
