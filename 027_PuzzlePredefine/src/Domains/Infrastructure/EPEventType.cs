/*
 * Tags a message as a request (0) or a reply (1).
 */
namespace Puzzle.Predefine.Domains.Infrastructure
{
    public enum EPEventType
    {
        Request = 0,

        Reply = 1
    }
}
