/*
 * Records a photo's id, the view it belongs to and whether it has been uploaded; models keep these
 * in Pictures dictionaries keyed by string.
 */
using System;
using Ace.Common;
using SQLite;

namespace Ace.Model
{
    public class Picture
    {
        public Picture()
        {
        }
        /// <summary>
        /// A null view leaves ViewId and ViewTitle null. The parameterless constructor leaves Id as
        /// Guid.Empty.
        /// </summary>
        public Picture(AceView photoVmAceView)
        {
            Id = Guid.NewGuid();
            ViewId = photoVmAceView?.Id;
            ViewTitle = photoVmAceView?.Title;
        }
        #region Properties
        public Guid Id { get; set; }
        public string ViewId { get; set; }
        public string ViewTitle { get; set; }
        public bool Uploaded { get; set; }
        #endregion
    }
}
