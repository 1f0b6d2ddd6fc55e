/*
 * Command that passes the ToggleButtonInfo tagged on a clicked Button to the view model's
 * RemoveTheToggleButtonInfo; any other parameter is ignored, and CanExecute always returns true.
 */
using QuikVol.DataStructures;
using QuikVol.ViewModels;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuikVol.Commands
{
  public class RemoveToggleButtonCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

    private QuikVolViewModel _VM;
    public RemoveToggleButtonCommand(QuikVolViewModel vm)
    {
      _VM = vm;
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      if (parameter is Button btn)
      {
        if (btn.Tag is ToggleButtonInfo info)
        {
          _VM.RemoveTheToggleButtonInfo(info);
        }
      }
    }
  }
}
