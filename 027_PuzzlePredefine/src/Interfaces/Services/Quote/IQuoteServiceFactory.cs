/*
 * Fetches an IQuoteService by name or through a parameterless overload.
 */
namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    /// <summary>
    /// 更改服务为N+1措施
    /// </summary>
    public interface IQuoteServiceFactory
    {
        IQuoteService FetchQuoteService(string name);
        IQuoteService FetchQuoteService();
    }
}
