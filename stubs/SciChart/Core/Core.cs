// Stands in for the SciChart chart library: core helpers (SciChart.Core.*).
using System.Windows;

namespace SciChart.Core.Extensions
{
    public static class DoubleExtensions
    {
        public static bool IsNaN(this double value)
        {
            return double.IsNaN(value);
        }
    }
}

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseButtons
    {
        None = 0,
    }

    public enum MouseModifier
    {
        None = 0,
        Ctrl = 1,
    }

    /// <summary>A mouse event as chart modifiers receive it.</summary>
    public class ModifierMouseArgs
    {
        public ModifierMouseArgs(Point mousePoint, MouseButtons mouseButtons, MouseModifier modifier, int wheelDelta,
                                 bool isMaster, object source)
        {
            MousePoint = mousePoint;
            Modifier = modifier;
            IsMaster = isMaster;
        }

        public Point MousePoint { get; private set; }
        public MouseModifier Modifier { get; set; }
        /// <summary>False when the event was passed on from a linked chart.</summary>
        public bool IsMaster { get; set; }
    }
}
