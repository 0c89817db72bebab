/*
 * Holds a market's id, its language id, name and primary flag.
 */
using System;

namespace Hub.Core.Models
{
    public class Market
    {
        public Guid Id { get; set; }

        public Guid LanguageId { get; set; }

        public string Name { get; set; }

        public bool Primary { get; set; }
    }
}
