/*
 * Command that asks the view model to create a new toggle-button entry and then moves the toggle
 * buttons by one step; CanExecute always returns true.
 */
using QuikVol.ViewModels;
using System;
using System.Windows.Input;

namespace QuikVol.Commands
{
  public class AddNewToggleButtonCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

    private QuikVolViewModel _VM;

    public AddNewToggleButtonCommand(QuikVolViewModel vm)
    {
      _VM = vm;
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      _VM.CreateANewToggleButtonInfo();
      _VM.MoveTheToggleButtons(1);
    }
  }
}
