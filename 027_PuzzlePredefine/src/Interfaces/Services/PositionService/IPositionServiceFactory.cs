/*
 * Fetches an IPositionService by name or through a parameterless overload.
 */
namespace Puzzle.Predefine.Interfaces.Services.PositionService
{
    public interface IPositionServiceFactory
    {
        IPositionService FetchPositionService(string name);
        IPositionService FetchPositionService();
    }
}
