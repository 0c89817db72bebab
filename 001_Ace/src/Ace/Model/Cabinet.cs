/*
 * Describes one cabinet's layout and setup answers, and picks where the next battery goes in its
 * series strings. GetNextAvailableString takes the first string whose count of non-empty batteries
 * is not exactly BatteriesPerString. GetNextAvailablePositionInString then returns the lowest free
 * position in that string. Both read the shared Batteries list through GetBatteriesInString, which
 * ignores batteries whose InstallStatus is Empty, so a reset battery frees its position.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Ace.Common;

namespace Ace.Model
{
    public class Cabinet : IPictureDictionaryModel
    {
        #region Constructor, Destructor
        /// <summary>
        /// A new cabinet gets a fresh Id and a default layout of 3 shelves of 4 batteries in 3
        /// strings. BatteriesPerString is not set here and stays 0 until assigned.
        /// </summary>
        public Cabinet()
        {
            Id = Guid.NewGuid();
            Shelves = 3;
            BatteriesPerShelf = 4;
            Strings = 3;
            VentilationTubes = true;
            ActiveCooling = true;
            Placement = PlacementTypes.Outdoor;
            Pictures = new Dictionary<string, Picture>();
            Batteries = new List<Battery>();
        }
        #endregion
        #region Properties
        public Guid Id { get; set; }
        public bool GatewayConfigured { get; set; }
        public string Name { get; set; }
        public DateTimeOffset InstallDate { get; set; }
        public bool VentilationTubes { get; set; }
        public bool ActiveCooling { get; set; }
        public PlacementTypes Placement { get; set; }
        public int Shelves { get; set; }
        public int BatteriesPerShelf { get; set; }
        public int Strings { get; set; }
        public bool InstalledTempSensor { get; set; }
        public bool ElectricalSetupVerifiedTorque { get; set; }
        public CabinetToolTypes ElectricalSetupToolType { get; set; }
        public string ElectricalSetupComment { get; set; }
        public bool VentilationTubesInstalled { get; set; }
        public int BatteriesPerString { get; set; }
        public List<Battery> Batteries { get; set; }
        public Dictionary<string, Picture> Pictures { get; }

        #endregion
        #region Private methods
        public int GetNextAvailableString()
        {
            // Strings are numbered from 1. The fullness test uses equality, so a string holding
            // more than BatteriesPerString batteries is not counted as full.
            for (var i = 1; i <= Strings; i++)
            {
                if (!IsStringFull(BatteriesPerString, i))
                {
                    return i;
                }
            }

            // When every string is full, the result falls back to 1 rather than signalling that
            // nothing is free.
            return 1;
        }

        public int GetNextAvailablePositionInString(int stringNumber)
        {
            // Sorting by position lets the loop find the first gap. Example: positions 1, 2 and 4
            // give 3. Positions 1 and 2 give 3 when BatteriesPerString is 3, and throw when it is
            // 2.
            var batteries = GetBatteriesInString(stringNumber).OrderBy(x => x.PositionInString).ToList();

            // handle case that positions have been skipped
            var expectedPosition = 1;
            foreach (var battery in batteries)
            {
                if (expectedPosition < battery.PositionInString)
                {
                    return expectedPosition;
                }

                expectedPosition++;
            }

            // otherwise provide next
            if (expectedPosition > BatteriesPerString)
            {
                throw new InvalidOperationException("No available positions in string");
            }

            return expectedPosition;
        }

        private bool IsStringFull(int batteriesPerString, int stringNumber)
        {
            var batteries = GetBatteriesInString(stringNumber);
            return batteriesPerString == batteries.Count();
        }

        private List<Battery> GetBatteriesInString(int stringNumber)
        {
            // Index 0 and any index above Strings raise ArgumentOutOfRangeException, which passes
            // up through GetNextAvailablePositionInString.
            if (stringNumber == 0 || stringNumber > Strings)
            {
                throw new ArgumentOutOfRangeException(nameof(stringNumber), "Not a valid string index for cabinet");
            }

            return Batteries.Where(x => x.StringNumber == stringNumber && x.InstallStatus != InstallStatus.Empty).ToList();
        }
        #endregion
    }
}
