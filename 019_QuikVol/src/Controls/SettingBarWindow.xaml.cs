using System.Windows;
using System.Windows.Input;

namespace QuikVol.Controls
{
  public partial class SettingBarWindow : Window
  {
    public SettingBarWindow()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Pressing the left button anywhere on the window starts a drag that moves it.
    /// </summary>
    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
        DragMove();
    }
  }
}
