/*
 * Stores a whole site as one SQLite row. Site is marked Ignore, so Serialize must copy it into
 * Data as indented JSON before saving, and Deserialize must rebuild Site from Data after loading.
 */
using System;
using Ace.Common;
using Newtonsoft.Json;
using SQLite;

namespace Ace.Model
{
    public class Report
    {
        #region Constructor, Destructor
        public Report()
        {
            // Each new report gets its own primary key.
            Id = Guid.NewGuid();
        }
        #endregion
        #region Properties
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Data { get; set; }
        public string ReplaceBatterySerialNumber { get; set; }
        public ReportType ReportType { get; set; }
        public string AuthCode { get; set; }
        #endregion
        #region Transients
        [Ignore]
        public Site Site { get; set; }
        #endregion
        #region Public methods
        public void Serialize()
        {
            Data = JsonConvert.SerializeObject(Site, Formatting.Indented);
        }

        public void Deserialize()
        {
            Site = JsonConvert.DeserializeObject<Site>(Data);
        }
        #endregion
    }
}
