/*
 * Exposes the host IMdiWindow as a getter-only property; through this contract it can be assigned
 * only by SetMdiWindow.
 */
using Puzzle.Predefine.Interfaces.Infrastructure;

namespace Puzzle.Predefine.Interfaces
{
    public interface IWidget
    {
        IMdiWindow MdiWindow { get;}

        void       SetMdiWindow(IMdiWindow mdiWindow);
    }
}
