/*
 * Command that clears the menu content list of the ToggleButtonInfo tagged on a Popup once it
 * closes; it holds no view model and CanExecute always returns true.
 */
using QuikVol.DataStructures;
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QuikVol.Commands
{
  public class PopupMenuClosedCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      if (parameter is Popup p)
      {
        if (p.Tag is ToggleButtonInfo tbinfo)
        {
          tbinfo.SelectionMenuInfo.MenuContents = null;
        }
      }
    }
  }
}
