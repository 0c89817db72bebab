/*
 * Holds a language's id, its name and whether it is primary.
 */
using System;

namespace Hub.Core.Models
{
    public class LanguageModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Primary { get; set; }
    }
}
