/*
 * Handles mouse moves relayed from linked charts like its own, marking every move master before
 * the base cursor sees it.
 */
using System.Windows;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;

namespace CandlestickChart.Tools
{
    public class CursorModifierEx : CursorModifier 
    {
        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            // Relayed events are rebuilt at the same point with no buttons or keys.
            if (!e.IsMaster)
                e = new ModifierMouseArgs(new Point(e.MousePoint.X, e.MousePoint.Y), MouseButtons.None, MouseModifier.None, 0,
                                          true, null);
            e.IsMaster = true;

            base.OnModifierMouseMove(e);
        }
    }
}
