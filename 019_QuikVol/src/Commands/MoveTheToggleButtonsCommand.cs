/*
 * Command that moves the toggle buttons by a step count taken from its parameter; CanExecute
 * always returns true.
 */
using QuikVol.ViewModels;
using System;
using System.Windows.Input;

namespace QuikVol.Commands
{
  public class MoveTheToggleButtonsCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

    private QuikVolViewModel _VM;

    public MoveTheToggleButtonsCommand(QuikVolViewModel vm)
    {
      _VM = vm;
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      // The parameter's text is parsed as an int, so "1" moves by 1 and "-1" by -1; text that does
      // not parse does nothing.
      if (int.TryParse(parameter.ToString(), out int n))
      {
        _VM.MoveTheToggleButtons(n);
      }
    }
  }
}
