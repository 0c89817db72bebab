/*
 * Abstract base that gives each configuration operation an error list and a Cancelled flag.
 */
using System;
using System.Collections.Generic;

namespace Ace.Ble.Services
{
    public abstract class ConfigurationOperation
    {
        protected ConfigurationOperation()
        {
            // Errors has no setter, so it is never null.
            Errors = new List<Tuple<Type, int>>();
        }

        public List<Tuple<Type, int>> Errors { get; }

        public bool Cancelled { get; set; }
    }
}
