using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Infrastructure
{
    /// <summary>
    /// An event for a dedicated event service: the service routes it by Key, and runs its own
    /// DedicateTask when it carries one, else the task registered for its type.
    /// </summary>
    public abstract class EPDedicatedEventBase
    {
        public abstract string Key { get; set; }

        public abstract object Value { get; set; }

        public abstract Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }
}
