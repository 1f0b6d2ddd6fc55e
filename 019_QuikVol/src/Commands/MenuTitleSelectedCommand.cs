/*
 * Command for picking a title in a toggle button's selection menu. It holds no view model: it
 * clears the selection on every other title, records the clicked title and loads that title's
 * contents into the menu.
 */
using QuikVol.DataStructures;
using System;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QuikVol.Commands
{
  public class MenuTitleSelectedCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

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
          foreach (var menuTitle in tbInfo.SelectionMenuInfo.MenuTitles)
          {
            // The clicked title itself is skipped, so its IsSelected value is left as the binding
            // set it.
            if (menuTitle.Title != Convert.ToString(btn.Content))
            {
              menuTitle.IsSelected = false;
            }
          }
          tbInfo.SelectionMenuInfo.SelectedTitle = Convert.ToString(btn.Content);
          // The button's content has to match a title in MenuTitles; if none matches,
          // FirstOrDefault yields null and reading MenuContents throws.
          tbInfo.SelectionMenuInfo.MenuContents = tbInfo.SelectionMenuInfo.MenuTitles.Where(p => p.Title == Convert.ToString(btn.Content)).FirstOrDefault().MenuContents;
        }
      }
    }
  }
}
