/*
 * Flat JSON shape of a cabinet for the cloud report, nested under a power domain and holding its
 * batteries. Compared with the model, the install date is a long and the tool type and placement
 * are strings. Batteries per shelf is renamed NumberOfBatteriesPerShelf, and there is no
 * batteries-per-string count or picture dictionary.
 */
using System;
using System.Collections.Generic;

namespace Ace.Model.CloudReport
{
    public class Cabinet
    {
        // PROPERTIES
        public Guid Id { get; set; }
        public string Name { get; set; }
        public long InstallDate { get; set; }
        public bool VentilationTubes { get; set; }
        public bool ActiveCooling { get; set; }
        public bool InstalledTempSensor { get; set; }
        public bool ElectricalSetupVerifiedTorque { get; set; }
        public string ElectricalSetupToolType { get; set; }
        public string ElectricalSetupComment { get; set; }
        public bool VentilationTubesInstalled { get; set; }
        public bool GatewayConfigured { get; set; }
        public string Placement { get; set; }
        public int Shelves { get; set; }
        public int Strings { get; set; }
        public int NumberOfBatteriesPerShelf { get; set; }
        public List<Battery> Batteries { get; set; }
    }
}
