namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// A simulated position: a symbol and a quantity the user set, handled like a position.
    /// </summary>
    public class SimPosition : Position
    {
    }
}
