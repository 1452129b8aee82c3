using System;
using System.Collections.Generic;

namespace Agent.Core.Data
{
    /// <summary>
    /// The agent's record of an object's condition: the final condition and each supported state flag.
    /// </summary>
    public class EntityState
    {
        public Guid Id { get; set; }

        public string FinalState { get; set; }

        public IDictionary<string, bool> States { get; } = new Dictionary<string, bool>();
    }
}
