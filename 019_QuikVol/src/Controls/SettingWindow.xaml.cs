/*
 * Settings dialog that is centered on the desktop work area and shows the view model's current
 * value mode as two check boxes. It can be closed with a button and dragged by its grid.
 */
using QuikVol.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuikVol.Controls
{
  public partial class SettingWindow : Window
  {
    private QuikVolViewModel _QuikVolViewModel;
    private Enums.ValueModeEnum ValueMode;

    public SettingWindow(QuikVolViewModel quikVolViewModel)
    {
      InitializeComponent();
      var screen = SystemParameters.WorkArea;
      // Centering uses the work area: with a work area 1920 wide starting at 0 and a window 400
      // wide, Left = (1920 - 400) / 2 + 0 = 760.
      this.Left = (screen.Width - this.Width) / 2 + screen.Left;
      this.Top = (screen.Height - this.Height) / 2 + screen.Top;

      _QuikVolViewModel = quikVolViewModel;
      // Any mode other than RawData checks the percentage box, so exactly one of the two boxes
      // starts checked.
      if (_QuikVolViewModel.ValueMode == Enums.ValueModeEnum.RawData)
      {
        ckb_Raw.IsChecked = true;
        ckb_Percentage.IsChecked = false;
      }
      else
      {
        ckb_Raw.IsChecked = false;
        ckb_Percentage.IsChecked = true;
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // DragMove only works while the left button is held, so only a left press on the grid starts
      // the drag.
      if (sender is Grid && e.ChangedButton == MouseButton.Left)
      {
        DragMove();
      }
    }
  }
}
