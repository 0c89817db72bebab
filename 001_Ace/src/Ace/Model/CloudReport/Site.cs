/*
 * Root of the cloud report tree, which runs from site to power domains to cabinets to batteries.
 * Times are longs, and Modified and both ids may be null. Completion is a bool rather than a
 * status, and the App fields describe the reporting app and device.
 */
using System;
using System.Collections.Generic;

namespace Ace.Model.CloudReport
{
    public class Site
    {
        // PROPERTIES
        public Guid Id { get; set; }
        public Guid? CustomerId { get; set; }
        public Guid? UserId { get; set; }
        public string Name { get; set; }
        public long Created { get; set; }
        public bool Complete { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Comment { get; set; }
        public string ReportType { get; set; }
        public string AppVersion { get; set; }
        public string AppPlatform { get; set; }
        public string AppDeviceModel { get; set; }
        public List<PowerDomain> PowerDomains { get; set; }
        public long? Modified { get; set; }
    }
}
