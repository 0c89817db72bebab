/*
 * Holds an asset's id, file name, public URL and last-modified time.
 */
using System;

namespace Hub.Core.Models
{
    public class Asset
    {
        public Guid Id { get; set; }

        public string Filename { get; set; }

        public string PublicUrl { get; set; }

        public DateTime LastModified { get; set; }
    }
}
