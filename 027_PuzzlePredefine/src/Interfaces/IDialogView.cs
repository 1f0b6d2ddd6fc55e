/*
 * A view that raises Closed, passing itself, when it closes.
 */
using System;

namespace Puzzle.Predefine.Interfaces
{
    public interface IDialogView
    {
        event Action<IDialogView> Closed;
    }
}
