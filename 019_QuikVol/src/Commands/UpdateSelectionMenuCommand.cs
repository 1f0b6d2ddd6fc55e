/*
 * Command that keeps a view model; Execute only reacts to a ToggleButton parameter whose Tag holds
 * a ToggleButtonInfo, and CanExecute always returns true.
 */
using QuikVol.DataStructures;
using QuikVol.ViewModels;
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QuikVol.Commands
{
  public class UpdateSelectionMenuCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;
    private QuikVolViewModel _VM;

    public UpdateSelectionMenuCommand(QuikVolViewModel vm)
    {
      _VM = vm;
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      if (parameter is ToggleButton btn)
      {
        if (btn.Tag is ToggleButtonInfo tbInfo)
        {

        }
      }
    }
  }
}
