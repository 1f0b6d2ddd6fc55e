namespace Puzzle.Predefine.Domains.Infrastructure
{
    /// <summary>
    /// The tick an event-platform actor sends itself on its step-task timer.
    /// </summary>
    public class EPBackGroundTaskExec
    {
    }
}
