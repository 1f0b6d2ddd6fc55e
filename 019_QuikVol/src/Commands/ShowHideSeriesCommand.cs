/*
 * Command that toggles the visibility of the series tagged on a clicked Button through the view
 * model; CanExecute accepts only a Button.
 */
using QuikVol.ViewModels;
using SciChart.Charting.Model.ChartSeries;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuikVol.Commands
{
  public class ShowHideSeriesCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

    private QuikVolViewModel _VM;

    public ShowHideSeriesCommand(QuikVolViewModel vm)
    {
      _VM = vm;
    }

    public bool CanExecute(object parameter)
    {
      if (parameter is Button)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public void Execute(object parameter)
    {
      if (parameter is Button btn)
      {
        if (btn.Tag is IRenderableSeriesViewModel series)
        {
          // The current IsVisible value is negated, so a visible series is hidden and a hidden one
          // is shown.
          _VM.ShowOrHideSeries(series, !series.IsVisible);
        }
      }
    }
  }
}
