namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// DiagnosticCommandBase
    /// </summary>
    public abstract class DiagnosticCommandBase
    {

    }
}
