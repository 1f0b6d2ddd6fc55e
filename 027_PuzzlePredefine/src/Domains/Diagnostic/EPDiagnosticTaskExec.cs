namespace Puzzle.Predefine.Domains.Diagnostic
{
    /// <summary>
    /// The tick an event-platform actor sends itself on its diagnostic timer.
    /// </summary>
    public class EPDiagnosticTaskExec
    {
    }
}
