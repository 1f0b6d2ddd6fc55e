/*
 * Makes the mouse wheel pan while Ctrl alone is held and zoom otherwise, by setting the inherited
 * ActionType on every wheel event before the base handler runs.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;

namespace CandlestickChart.Tools
{
    public class CandlestickChartMouseWheelZoomModifier: MouseWheelZoomModifier
    {
        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            var mod = e.Modifier;
            if (mod == MouseModifier.Ctrl)
            {
                this.ActionType = ActionType.Pan;
            }
            else
            {
                this.ActionType = ActionType.Zoom;
            }
            // The base handler then sees no key held.
            e.Modifier = MouseModifier.None;
            base.OnModifierMouseWheel(e);
        }
    }
}
