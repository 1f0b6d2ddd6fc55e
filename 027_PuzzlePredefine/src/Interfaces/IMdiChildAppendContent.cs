/*
 * MDI child content that can take focus, carries two settable flags and resets its state.
 */
using System;

namespace Puzzle.Predefine.Interfaces
{
    public interface IMdiChildAppendContent : IWidget, IChannelObject, IDisposable
    {
        void SetFocus();

        bool IsAppendContent { get; set; }
        bool IsAddNewTab { get; set; }
        void ResetState();
    }
}
