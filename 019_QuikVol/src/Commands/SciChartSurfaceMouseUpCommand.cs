/*
 * Command run on mouse-up over a SciChartSurface; it reads the first X axis's visible range and
 * the first series' X extent. CanExecute always returns true.
 */
using QuikVol.ViewModels;
using SciChart.Charting.Visuals;
using System;
using System.Windows.Input;

namespace QuikVol.Commands
{
  public class SciChartSurfaceMouseUpCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

    private QuikVolViewModel _VM;

    public SciChartSurfaceMouseUpCommand(QuikVolViewModel vm)
    {
      _VM = vm;
    }
    
    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      var surface = parameter as SciChartSurface;

      {
        var xaxis = surface?.XAxes;

        // The as-cast gives null for any parameter that is not a SciChartSurface, and then xaxis
        // is null too, so this guard skips all the work.
        if (surface != null && xaxis != null && xaxis[0] != null)
        {
          // The visible range bounds are cast to int, which drops any fractional part.
          var maxRange = (int)xaxis[0].VisibleRange.Max;
          var minRange = (int)xaxis[0].VisibleRange.Min;
          // Only when the visible minimum is at most 1 is the first renderable series' X range
          // read as DateTime, so that series must exist.
          if (minRange <= 1)
          {
            var minVisibleRange = (DateTime)surface.RenderableSeries[0].DataSeries.XMin;
            var maxVisibleRange = (DateTime)surface.RenderableSeries[0].DataSeries.XMax;
          }
        }
      }
    }
  }
}
