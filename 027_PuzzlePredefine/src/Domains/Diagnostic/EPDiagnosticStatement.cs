/*
 * Keeps the five overridden members of a diagnostic statement as plain settable properties, and
 * clone gives a copy whose Content can be changed apart from the original.
 */
using System;
using Puzzle.Predefine.Enum.Diagnostic;

namespace Puzzle.Predefine.Domains.Diagnostic
{
    /// <summary>
    /// A diagnostic statement that an event-platform actor reports about itself.
    /// </summary>
    public class EPDiagnosticStatement : DiagnosticStatementBase
    {
        public override DiagnosticStatmentGroup DiagnosticGroup { get; set; }

        public override DateTime UpdateDateTime { get; set; }

        public override string Key { get; set; }

        public override string Parent { get; set; }

        public override string[] Content { get; set; }

        public override DiagnosticStatementBase clone()
        {
            // MemberwiseClone shares the Content array; cloning it stops element edits on the copy
            // from reaching the original, and a null Content stays null through ?.
            var copy = (EPDiagnosticStatement)MemberwiseClone();
            copy.Content = (string[])Content?.Clone();
            return copy;
        }
    }
}
