/*
 * Command that passes the Series of a clicked ToggleButton's ToggleButtonInfo to the view model's
 * CheckSeriesEmpty; CanExecute always returns true.
 */
using QuikVol.DataStructures;
using QuikVol.ViewModels;
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QuikVol.Commands
{
  public class CheckSeriesEmptyCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

    private QuikVolViewModel _VM;

    public CheckSeriesEmptyCommand(QuikVolViewModel vm)
    {
      _VM = vm;
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      // Both type checks must pass, so a null parameter, another control or a different Tag does
      // nothing.
      if (parameter is ToggleButton btn)
      {
        if (btn.Tag is ToggleButtonInfo info)
        {
          _VM.CheckSeriesEmpty(info.Series);
        }
      }
    }
  }
}
