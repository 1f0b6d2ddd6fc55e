/*
 * Exposes separate receive and send IEventPlatform instances, plus an initialisation call.
 */
using Puzzle.Interfaces.Infrastructure;

namespace Puzzle.Predefine.Interfaces
{
    public interface IProcessMessageService
    {
        IEventPlatform GetReceiveEventPlatform();

        IEventPlatform GetSendEventPlatform();

        void InitializeProcessMessageService();
    }
}
