/*
 * Root of the install model: a site owns power domains, each power domain owns cabinets and each
 * cabinet owns batteries. Every level except batteries carries a Pictures dictionary.
 */
using System.Collections.Generic;
using System;
using Ace.Common;

namespace Ace.Model
{
    public class Site : IPictureDictionaryModel
    {
        #region Constructor
        /// <summary>
        /// A new site starts InProgress with a fresh Id, Created set to the current local time and
        /// empty collections. Modified stays null until it is assigned.
        /// </summary>
        public Site()
        {
            Id = Guid.NewGuid();
            Status = SiteStatusTypes.InProgress;
            PowerDomains = new List<PowerDomain>();
            Pictures = new Dictionary<string, Picture>();
            Created = DateTimeOffset.Now;
        }
        #endregion
        #region Properties
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public DateTimeOffset Created { get; set; }
        public SiteStatusTypes Status { get; set; }
        public double PositionLatitude { get; set; }
        public double PositionLongitude { get; set; }
        public string Comment { get; set; }
        public ReportType ReportType { get; set; }
        public Guid? CustomerId { get; set; }
        public DateTimeOffset? Modified { get; set; }
        public List<PowerDomain> PowerDomains { get; set; }
        public Dictionary<string, Picture> Pictures { get; }
        #endregion
    }
}
