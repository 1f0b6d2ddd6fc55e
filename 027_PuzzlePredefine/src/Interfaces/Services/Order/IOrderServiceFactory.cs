/*
 * Fetches an IOrderService by name or through a parameterless overload.
 */
namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IOrderServiceFactory
    {
        IOrderService FetchOrderService(string name);
        IOrderService FetchOrderService();
    }
}
