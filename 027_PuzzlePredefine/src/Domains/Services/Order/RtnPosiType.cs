namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// What a position update carries, stored as int in Position.iUpdateType.
    /// </summary>
    public enum RtnPosiType
    {
        Sim,
        Base,
        Position,
        Review
    }
}
