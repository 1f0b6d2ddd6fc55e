/*
 * Command for picking an entry in a toggle button's selection menu. It stores the clicked Button's
 * content as the selected content, closes the menu, clears its content list and then asks the view
 * model to build a series for that toggle button.
 */
using QuikVol.DataStructures;
using QuikVol.ViewModels;
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace QuikVol.Commands
{
  public class MenuContentSelectedCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

    private QuikVolViewModel _VM;

    public MenuContentSelectedCommand(QuikVolViewModel vm)
    {
      _VM = vm;
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      if (parameter is System.Windows.Controls.Button content)
      {
        if (content.Tag is ToggleButtonInfo tbInfo)
        {
          tbInfo.SelectionMenuInfo.SelectedContent = content.Content.ToString();
          tbInfo.SelectionMenuInfo.IsMenuOpen = false;
          tbInfo.SelectionMenuInfo.MenuContents = null;
          _VM.CreateNewSeriesInfo(tbInfo, new Color());
        }
      }
    }
  }
}
