namespace Puzzle.Predefine.Interfaces.Services.PositionService
{
    /// <summary>
    /// A position service that a factory hands out per channel; its users reach it through events.
    /// </summary>
    public interface IPositionService
    {
    }
}
