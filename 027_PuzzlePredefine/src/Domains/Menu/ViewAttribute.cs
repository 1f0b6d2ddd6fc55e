using System;

namespace Puzzle.Predefine.Domains.Menu
{
    /// <summary>
    /// Marks a widget view class; a module may look it up on its view type before it registers
    /// the menu entry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewAttribute : Attribute
    {
    }
}
