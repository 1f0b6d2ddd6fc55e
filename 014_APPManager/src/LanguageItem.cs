/*
 * A clickable list entry that shows a language name and holds a culture value in lang. Clicking
 * the entry or checking its radio button runs SetLang, which leaves only this entry checked among
 * the items of MainContent.page7.stackPanel1 and stores lang as "AppCulture". SetLang then shows a
 * modal dialog and publishes lang on the "AppManager_Command" topic. A true dialog result shows a
 * second window and calls MainContent.ReStartAppManager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APPManager
{
  /// <summary>
  /// LanguageItem.xaml 的交互逻辑
  /// </summary>
  public partial class LanguageItem : UserControl
  {
    public string lang = "";
    public LanguageItem(string name, string value)
    {
      this.InitializeComponent();
      this.text.Text = name;
      this.lang = value;

      this.Loaded += this.LanguageItem_Loaded;

      this.MouseLeftButtonUp += this.LanguageItem_MouseLeftButtonUp;

      this.Cursor = Cursors.Hand;
    }
    private void LanguageItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      this.SetLang();
    }

    private void LanguageItem_Loaded(object sender, RoutedEventArgs e)
    {
      // The handler is attached only once the control is loaded, so checking the radio before
      // Loaded does not reach SetLang.
      this.radio.Checked += this.radio_Checked;
    }

    private void radio_Checked(object sender, RoutedEventArgs e)
    {
      this.SetLang();
    }

    public void SetLang()
    {
      // If the stored culture already equals lang, nothing happens: no dialog opens and nothing is
      // published.
      if (I4Framework.Func.GetAppGlobalPermanentData("AppCulture", "", false) == this.lang) return;

      // The handler is detached so that setting IsChecked below does not re-enter SetLang.
      this.radio.Checked -= this.radio_Checked;
      // Every child of the panel must be a LanguageItem, because the loop casts each child to that
      // type.
      foreach (LanguageItem item in MainContent.page7.stackPanel1.Children)
      {
        if (item != this) item.radio.IsChecked = false;
      }
      this.radio.IsChecked = true;
      this.radio.Checked += this.radio_Checked;

      I4Framework.Func.SetAppGlobalPermanentData("AppCulture", this.lang);

      DialogWindow window = new DialogWindow(
    13,
    true,
    "",
    "",
    true);
      // If reading Application.Current.MainWindow throws, the catch block centres the dialog,
      // shows it in the taskbar and builds its title from resources plus the postfix stored for
      // the current culture.
      try
      {
        if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
        {
          window.Owner = Application.Current.MainWindow;
        }
        if (MainContent.MainWindowPostfix == "4")
        {
          window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
      }
      catch (Exception)
      {
        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        window.ShowInTaskbar = true;
        window.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false);
      }
      window.ShowDialog();

      object result = "";
      // This publish runs after the modal dialog closes, whatever its result.
      MainContent.memberAPI.TopicPublish("AppManager_Command", 3, this.lang, ref result);
      
      // DialogResult is a bool?, so null (the dialog closed without a result) or false skips the
      // restart.
      if (window.DialogResult != null && window.DialogResult == true)
      {
        DialogWindow window2 = new DialogWindow(
            6, true, "",
          "",
          true);
        try
        {
          if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
          {
            window2.Owner = Application.Current.MainWindow;
          }
          if (MainContent.MainWindowPostfix == "4")
          {
            window2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
          }
        }
        catch (Exception)
        {
          window2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        // Show rather than ShowDialog is used, so the call does not block and the restart runs at
        // once.
        window2.Show();
        window2.Activate();

        MainContent.ReStartAppManager();
      }
    }

  }
}
