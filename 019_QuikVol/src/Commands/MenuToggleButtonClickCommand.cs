/*
 * Command that, when a ToggleButton tagged with a ToggleButtonInfo is clicked, hands that info's
 * SelectionMenuInfo to the view model's UpdateTheSelectionMenu; CanExecute always returns true.
 */
using QuikVol.DataStructures;
using QuikVol.ViewModels;
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QuikVol.Commands
{
  public class MenuToggleButtonClickCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

    private QuikVolViewModel _VM;

    public MenuToggleButtonClickCommand(QuikVolViewModel vm)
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
          _VM.UpdateTheSelectionMenu(tbInfo.SelectionMenuInfo);
        }
      }
    }
  }
}
