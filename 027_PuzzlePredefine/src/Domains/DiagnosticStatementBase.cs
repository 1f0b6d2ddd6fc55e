/*
 * Abstract shape of one diagnostic record: a group, an update time, a key, a parent name and an
 * array of content lines, all settable. Subclasses supply the storage and a clone that returns a
 * DiagnosticStatementBase.
 */
using System;
using Puzzle.Predefine.Enum.Diagnostic;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// DiagnosticStatementBase
    /// </summary>
    public abstract class DiagnosticStatementBase
    {
        public abstract DiagnosticStatmentGroup DiagnosticGroup
        {
            get;
            set;
        }
        public abstract DateTime UpdateDateTime
        {
            get;
            set;
        }

        public abstract string Key
        {
            get;
            set;
        }

        public abstract string Parent
        {
            get;
            set;
        }

        public abstract string[] Content
        {
            get;
            set;
        }

        public abstract DiagnosticStatementBase clone();

    }
}
