/*
 * Command that keeps a view model but always reports CanExecute as false, so a control bound to it
 * treats it as disabled.
 */
using QuikVol.ViewModels;
using System;
using System.Windows.Input;

namespace QuikVol.Commands
{
  class SciChartSurfaceMouseLeaveCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;
    private QuikVolViewModel _VM;

    public SciChartSurfaceMouseLeaveCommand(QuikVolViewModel vm)
    {
      _VM = vm;
    }

    public bool CanExecute(object parameter)
    {
      return false;
    }

    public void Execute(object parameter)
    {
    }
  }
}
