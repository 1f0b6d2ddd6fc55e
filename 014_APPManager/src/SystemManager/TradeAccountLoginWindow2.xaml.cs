/*
 * Shows a form that binds a trade account to a broker connection. The Loaded handler fills the
 * group combo box from the BrokerList2 dictionaries. Picking a group refills the connection combo
 * box with that group's session keys and names. A login starts from the button, from Enter in the
 * account or password box, or from the popup keyboard's "return" key. It checks trade-count
 * limits, required fields and duplicate accounts in the same broker group, then sends the account
 * through memberAPI.AddTradeAccount and starts a timer that later reveals a cancel button. The
 * result arrives as the "BindingTradeAccountResult" framework message, which the constructor
 * registers and OnFrameworkMessageEx turns into an overlay or a closing dialog.
 */
using I4Framework;
using static I4Framework.Define;
using PopupKeyboard;
using ReadINI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ww = System.Windows;

namespace APPManager.SystemManager
{
  /// <summary>
  /// Interaction logic for TradeAccountLoginWindow2.xaml
  /// </summary>
  public partial class TradeAccountLoginWindow2 : ww.Window
  {
    /// <summary>
    /// Serves as the window's DataContext, so the XAML bindings read it; the constructor turns on
    /// its ConnectTypeVisibility.
    /// </summary>
    public TradeAccountLoginData loginData = new TradeAccountLoginData();

    //BrokerList
    private BrokerList2 brokerList = new BrokerList2();

    //ConnectType1 ConnectType2 在ConnectionWindow2設定的，用來做連線判斷
    private string ConnectType1 = "";
    /// <summary>
    /// Both are filled in the Loaded handler from the common properties of the same names,
    /// defaulting to an empty string.
    /// </summary>
    private string ConnectType2 = "";

    /// <summary>
    /// Each login attempt creates a new timer in this field; its Tick shows btn_cancel once, then
    /// stops the timer and clears the field.
    /// </summary>
    private DispatcherTimer showCancelTimer;
    
    /// <summary>
    /// Created on the first click of the keyboard icon and tied to textBox_pwd; later clicks reuse
    /// it.
    /// </summary>
    PopupKeyboard.Keyboard keyboard0;

    public TradeAccountLoginWindow2()
    {
      InitializeComponent();
      this.DataContext = loginData;

      loginData.ConnectTypeVisibility = Visibility.Visible;
      this.Loaded += TradeAccountLoginWindow2_Loaded;
      this.Closed += TradeAccountLoginWindow2_Closed;

      textBox_account.GotKeyboardFocus += textBox_account_GotKeyboardFocus;
      textBox_pwd.GotKeyboardFocus += textBox_pwd_GotKeyboardFocus;

      textBox_account.KeyDown += textBox_account_KeyDown;
      textBox_pwd.KeyDown += textBox_pwd_KeyDown;
      btn_login.Click += btn_login_Click;
      btn_cancel.Click += btn_cancel_Click;

      // Hooks the templated close button and hides the template icon; if the template is not
      // applied yet, GetTemplateChild returns null and the null checks skip that wiring.
      OnApplyTemplate();
      // Must be registered before any login so that OnFrameworkMessageEx receives the binding
      // result sent after AddTradeAccount.
      Func.RegisterMessage(this, "BindingTradeAccountResult");

      if (MainContent.AppExtendedResources == "Dark")
      {
        this.Style = Func.GetResource("BlackWindow") as Style;
      }
      // Any error while reading the setting or loading the icon image is swallowed, so the icon
      // keeps whatever visibility and source it already had.
      try
      {
        // The keyboard icon appears only when the permanent setting is exactly "1"; a missing
        // setting reads as "0".
        if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
        {
          img_keyboard0.Visibility = Visibility.Visible;
        }
        else
        {
          img_keyboard0.Visibility = Visibility.Collapsed;
        }

        if (MainContent.AppExtendedResources == "Dark")
        {
          //黑色主題
          img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard_white.png", ImageFormat.Png);
        }
        else
        {
          img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard.png", ImageFormat.Png);
        }
      }
      catch (Exception)
      {
      }
      // These extra password boxes stay visible only when their flag is exactly "1";
      // btn_login_Click reads them only under the same flags.
      if (!(Common.EnableCommunicationPassword == "1"))
      {
        watermark_pwd2.Visibility = Visibility.Collapsed;
        textBox_pwd2.Visibility = Visibility.Collapsed;
      }
      
      if (!(Common.EnableDynamicPassword == "1"))
      {
        watermark_pwd3.Visibility = Visibility.Collapsed;
        textBox_pwd3.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Enter runs the same login path as the button; null sender and args are passed because
    /// btn_login_Click does not read them.
    /// </summary>
    private void textBox_pwd_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        btn_login_Click(null, null);
      }
    }

    private void textBox_account_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        btn_login_Click(null, null);
      }
    }

    /// <summary>
    /// Unregisters the result message and, when the main window postfix is "4", brings the broker
    /// window back to the front.
    /// </summary>
    void TradeAccountLoginWindow2_Closed(object sender, EventArgs e)
    {
      try
      {
        Func.UnRegisterMessage(this, "BindingTradeAccountResult");
        if (MainContent.MainWindowPostfix == "4" && MainContent.win_broker != null)
        {
          MainContent.win_broker.Activate();
        }
      }
      catch (Exception ex)
      {
        Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }

    /// <summary>
    /// Only hides the connecting overlay and the cancel button; the window stays open and no call
    /// goes to memberAPI.
    /// </summary>
    private void btn_cancel_Click(object sender, ww.RoutedEventArgs e)
    {
      try
      {
        border_login.Visibility = Visibility.Collapsed;
        btn_cancel.Visibility = Visibility.Hidden;
      }
      catch (Exception ex)
      {
        Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }

    //登入
    private void btn_login_Click(object sender, ww.RoutedEventArgs e)
    {
      try
      {
        // Counts existing login connections that use up the trade-count limit: a broker mapped to
        // an adapter starting with "AlgoTradeSIM" is skipped, and a broker missing from
        // dict_broker_adapter counts. Example: tradecc 2 and three connections, one of them
        // AlgoTradeSIM, give a count of 2, and 2 <= 2 blocks the login.
        if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
        {
          //TC不能刪除AlgoTrdaeSIM，所以計算tradecc必須要算掉後來的，因為可能要刪除
          int alreadyExistCount = 0;
          foreach (var data in ConnectionWindow.connDatas_login)
          {
            if (TradeAccount.dict_broker_adapter.ContainsKey(data.SelectBrokerID))
            {
              if (!TradeAccount.dict_broker_adapter[data.SelectBrokerID].StartsWith("AlgoTradeSIM"))
              {
                alreadyExistCount++;
              }
            }
            else
            {
              alreadyExistCount++;
            }
          }

          if (MainContent.tradecc <= alreadyExistCount)
          {
            //alert
            Close();
            DialogWindow win = new DialogWindow(70, true, "", "", true);
            try
            {
              if (MainContent.win_broker != null && MainContent.win_broker.IsLoaded)
              {
                win.Owner = MainContent.win_broker;
              }
              else if (MainContent.connWin != null && MainContent.connWin.IsLoaded)
              {
                win.Owner = MainContent.connWin;
              }
              else if (Application.Current.MainWindow.IsLoaded)
              {
                win.Owner = Application.Current.MainWindow;
              }
              if (MainContent.MainWindowPostfix == "4")
              {
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
              }
            }
            catch (Exception ex)
            {
              // If assigning an owner throws, the dialog stands alone: centered, shown in the
              // taskbar and given the app's login title.
              win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
              win.ShowInTaskbar = true;
              win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
            }
            win.ShowDialog();
            return;
          }
        }
        string strAdapter = "";
        string acc = textBox_account.Text;
        string pwd = textBox_pwd.Password;
        // The empty account and password checks show modal messages owned by this window and keep
        // it open for a retry.
        if (acc == "")
        {
          DialogWindow win = new DialogWindow(34, true);
          win.text3.Text = Func.GetResource("APPM.k969", "Please enter account").ToString();
          win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
          win.Owner = this;
          win.ShowDialog();
          return;
        }
        if (pwd == "")
        {
          DialogWindow win = new DialogWindow(34, true);
          win.text3.Text = Func.GetResource("APPM.k970", "Please enter password").ToString();
          win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
          win.Owner = this;
          win.ShowDialog();
          return;
        }
        // With no connection selected nothing happens and no message is shown.
        if (combobox_connect.SelectedItem != null)
        {
          ComboBoxItem itemConnect = combobox_connect.SelectedItem as ComboBoxItem;
          var selectBrokerID = itemConnect.Tag.ToString();
          // The selected item's Tag is the broker ID; its BizType permission decides which
          // trade-count limit IsOverTradeccSFO checks.
          var tradeBizType = MainContent.TradeAccountAPI.GetPermission(selectBrokerID, "BizType");
          //S,F,O再判断一次，防止SFO逾限的账号绑定进来.
          if (MainContent.IsOverTradeccSFO(tradeBizType))
          {
            var overTca = 0;
            var messageId = 84;
            // The message and limit depend on the BizType: any value containing "F" gives 842 with
            // tradecc_f, exactly "O" gives 843, and exactly "S" gives 841. Other values keep 84
            // with a limit of 0. Example: "SF" contains "F", so it takes the F message.
            if (tradeBizType.Contains("F"))
            {
              messageId = 842;
              overTca = MainContent.tradecc_f;
            }
            else if (tradeBizType == "O")
            {
              messageId = 843;
              overTca = MainContent.tradecc_o;
            }
            else if(tradeBizType == "S")
            {
              messageId = 841;
              overTca = MainContent.tradecc_s;
            }

            DialogWindow win = new DialogWindow(messageId, true, "", overTca.ToString());
            try
            {
              win.Owner = this;
              if (MainContent.MainWindowPostfix == "4")
              {
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
              }
            }
            catch (Exception ex)
            {
              win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
              win.ShowInTaskbar = true;
              win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
            }
            win.ShowDialog();
            // The window closes only after the modal limit dialog is dismissed.
            Close();
            return;
          }

          strAdapter = itemConnect.Tag.ToString();
          var groupName = combobox_group.SelectedItem as ComboBoxItem;
          // Rejects an account ID that already appears in a login connection whose broker group
          // equals the selected group tag. The same ID under another group passes.
          if (groupName != null)
          {
            var groupTag = groupName.Tag.ToString();
            //利用群組處理,重複帳號不可加入相同群組的券商
            foreach (var connData in ConnectionWindow.connDatas_login.ToList())
            {
              if (acc == connData.InventorID)
              {
                var groups = MainContent.TradeAccountAPI.GetBrokerGroup(connData.SelectBrokerID);
                if (groupTag == groups)
                {
                  Func.SystemLogger(LogStatus.INFO, this, new string[] { "trade account exist!! " + strAdapter + " " + acc});
                  new DialogWindow(34, true) { text3 = { Text = Func.GetResource("APPM.k99066", "Trade account exists").ToString() },WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this ,Topmost = true}.Show();
                  return;
                }
              }
            }
          }
          // When the communication password is enabled, an empty one ends the login silently,
          // without a message.
          if (Common.EnableCommunicationPassword == "1")
          {
            if (String.IsNullOrEmpty(textBox_pwd2.Password))
            {
              return;
            }
            else
            {
              MainContent.memberAPI.SetGeneralService("CommunicationPassword", textBox_pwd2.Password);
            }
          }

          if (Common.EnableDynamicPassword == "1")
          {
              // The dynamic password is sent even when its box is empty.
              MainContent.memberAPI.SetGeneralService("DynamicPassword", textBox_pwd3.Password);
          }
          // Marks the binding as pending under the key "adapter-account", for example "X-123",
          // before the request goes out.
          TradeAccount.dict_binding_account_status[strAdapter + "-" + acc] = -1;
          MainContent.memberAPI.AddTradeAccount(strAdapter, acc, pwd, 0);
          Func.SystemLogger(LogStatus.INFO, this, new string[] { "AddTradeAccount " + strAdapter + " " + acc});
          // The cancel delay comes from a common property defaulting to "10000" ms; unparsable
          // text such as "abc" leaves 0, which falls back to 10000.
          string timetoShow = Func.GetAppCommonProperty("TimeToShowCancelLogin", "10000").ToString() ;
          int timeSpanMilliseconds = 0;
          int.TryParse(timetoShow, out timeSpanMilliseconds);

          if (timeSpanMilliseconds == 0)
          {
            timeSpanMilliseconds = 10000;
          }

          // IsEnabled = true starts the timer at once.
          showCancelTimer = new DispatcherTimer()
          {
            Interval = TimeSpan.FromMilliseconds(timeSpanMilliseconds)
                        , IsEnabled = true
          };
          showCancelTimer.Tick += (timerSender, timerArgs) =>
          {
            try
            {
              btn_cancel.Visibility = Visibility.Visible;
              showCancelTimer.Stop();
              // Clearing the field makes the timer one-shot.
              showCancelTimer = null;
            }
            catch (Exception ex)
            {
              Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
          };
        }
      }
      catch (Exception ex)
      {
        Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }

    /// <summary>
    /// Selecting all text on focus lets new typing replace the old value.
    /// </summary>
    void textBox_pwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      textBox_pwd.SelectAll();
    }

    void textBox_account_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      this.textBox_account.SelectAll();
    }

    void TradeAccountLoginWindow2_Loaded(object sender, ww.RoutedEventArgs e)
    {
      try
      {
        this.combobox_group.Items.Clear();
        // Detaching before attaching keeps a single subscription if Loaded runs more than once.
        this.combobox_group.SelectionChanged -= this.combobox_group_SelectionChanged;
        this.combobox_group.SelectionChanged += this.combobox_group_SelectionChanged;
        //ConnectType1 ConnectType2 在ConnectionWindow2設定的，用來做連線判斷
        ConnectType1 = Func.GetAppCommonProperty("ConnectType1", "").ToString();
        ConnectType2 = Func.GetAppCommonProperty("ConnectType2", "").ToString();

        // A broker is listed when Common.SessionType is empty, when dict_BrokerSessionType is
        // empty, or when its session type equals Common.SessionType. A key missing from
        // dict_BrokerSessionType throws, and the catch leaves only the items added before it.
        foreach (string key in BrokerList2.dict_BrokerList.Keys)
        {
          //等於空白或是route=Adapter全部顯示,none只顯示none
          bool isDisplay = false;
          if (Common.SessionType != "")
          {
            //有去讀ini把有routeType過濾掉的顯示出來
            if (BrokerList2.dict_BrokerSessionType.Count > 0)
            {
              //先排除routeType不合格的做過濾(這個key是adapter不是tag)
              if (BrokerList2.dict_BrokerSessionType[key] == Common.SessionType)
              {
                isDisplay = true;
              }
            }
            else
            {
              isDisplay = true;
            }
          }
          else
          {
            isDisplay = true;
          }

          if (isDisplay)
          {
            ComboBoxItem item = new ComboBoxItem();
            item.Tag = key;
            item.Content = BrokerList2.dict_BrokerList[key];
            this.combobox_group.Items.Add(item);
          }
        }
        if (combobox_group.Items.Count > 0)
        {
          // Selecting the first group raises SelectionChanged, which fills the connection list.
          this.combobox_group.SelectedIndex = 0;
        }
      }
      catch (Exception ex)
      {
        Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }

    private void combobox_group_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        this.combobox_connect.Items.Clear();
        ComboBoxItem comboBoxItem = this.combobox_group.SelectedItem as ComboBoxItem;
        if (comboBoxItem != null)
        {
          string key = comboBoxItem.Tag.ToString();
          // The two lists are matched by index: key i is the item Tag and name i is its text, so
          // the name list needs at least as many entries.
          List<string> list = ReadINI.BrokerList2.dict_BrokerSessionKey[key];
          List<string> list2 = ReadINI.BrokerList2.dict_BrokerSessionName[key];
          for (int i = 0; i < list.Count; i++)
          {
            string tag = list[i];
            string content = list2[i];
            ComboBoxItem item = new ComboBoxItem();
            item.Tag = tag;
            item.Content = content;
            this.combobox_connect.Items.Add(item);
          }
          if (combobox_connect.Items.Count > 0)
          {
            this.combobox_connect.SelectedIndex = 0;
          }
        }
      }
      catch (Exception ex)
      {
        Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }
    
    /// <summary>
    /// Every framework message is logged before filtering. MsgData must be an int for this group,
    /// and any other type throws inside the try and is logged.
    /// </summary>
    public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
    {
      Func.SystemLogger(LogStatus.INFO, this, new string[] { Group.ToString() + " MsgData=" + MsgData.ToString() });
      try
      {
        if (Group.ToString() == "BindingTradeAccountResult")
        {
          // 1 means still connecting and shows the overlay, 2 means success, and any other value
          // is shown as failure.
          var messageType = (int)MsgData;
          if (messageType == 2)
          {
            //成功
            DialogWindow win = new DialogWindow(34, true);
            // Closing the result dialog runs win_Closed, which also closes this window.
            win.Closed += win_Closed;
            win.text3.Text = Func.GetResource("APPM.k971", "Adding trade account success").ToString();
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Owner = this;
            win.Topmost = true;
            win.Show();
          }
          else if (messageType == 1)
          {
            //连线中
            border_login.Visibility = Visibility.Visible;
          }
          else
          {
            //失敗
            DialogWindow win = new DialogWindow(34, true);
            win.Closed += win_Closed;
            win.text3.Text = Func.GetResource("APPM.k972", "Adding trade account fail").ToString();
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Owner = this;
            win.Topmost = true;
            win.Show();
          }
        }
      }
      catch (Exception ex)
      {
        Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }

    /// <summary>
    /// Runs when a result dialog closes: it resets the overlay and cancel button, closes the
    /// window, unregisters the message and removes the gray cover from the main content.
    /// </summary>
    void win_Closed(object sender, EventArgs e)
    {
      try
      {
        Func.SystemLogger(LogStatus.INFO, this, new string[] { "[win_Closed] close binding account window" });
        border_login.Visibility = Visibility.Collapsed;
        btn_cancel.Visibility = Visibility.Hidden;
        Close();
        Func.UnRegisterMessage(this, "BindingTradeAccountResult");
        MainContent.GrayWindow(false);
      }
      catch (Exception ex)
      {
        Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }

    /// <summary>
    /// Attaches the close handler to the template's PART_Close button and hides the template's
    /// image_icon when they exist.
    /// </summary>
    public override void OnApplyTemplate()
    {
      Button PART_Close = this.GetTemplateChild("PART_Close") as Button;

      if (PART_Close != null)
      {
        PART_Close.Click += this.btn_close_Click;
      }

      Image image_icon = this.GetTemplateChild("image_icon") as Image;
      if (image_icon != null)
      {
        image_icon.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Close also runs the Closed handler, which unregisters the same message.
    /// </summary>
    private void btn_close_Click(object sender, ww.RoutedEventArgs e)
    {
      this.Close();
      Func.UnRegisterMessage(this, "BindingTradeAccountResult");
    }

    /// <summary>
    /// Only resolves the selected item and its Tag; nothing further is done with them.
    /// </summary>
    private void Combobox_connect_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (combobox_connect.SelectedItem == null)
        {
          return;
        }
        var item = combobox_connect.SelectedItem as ComboBoxItem;
        if (item != null)
        {
          var brokerID = item.Tag;
          //TC只剩Mock，所以不再檢查相同券商
        }
      }
      catch (Exception ex)
      {
        Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }

    /// <summary>
    /// Toggles the popup keyboard: Reload runs before each opening, and a click while it is open
    /// closes it.
    /// </summary>
    private void Img_keyboard0_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      try
      {
        if (keyboard0 == null)
        {
          bool isDarkMode = false;
          if (MainContent.AppExtendedResources=="Dark")
          {
            isDarkMode = true;
          }
          keyboard0 = new PopupKeyboard.Keyboard(textBox_pwd, isDarkMode);
          keyboard0.OnKeyClick += Keyboard0_OnKeyClick;
        }
        if (keyboard0.isOpen)
        {
          keyboard0.CloseKeyboard();
        }
        else
        {
          keyboard0.Reload();
          keyboard0.OpenKeyboard();
        }
      }
      catch (Exception ex)
      {
        Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }

    /// <summary>
    /// Edits the password box from keyboard keys: "return" logs in, "clear" empties it, "back"
    /// drops the last character, and any other string is appended. Example: "ab" followed by "back"
    /// gives "a".
    /// </summary>
    private void Keyboard0_OnKeyClick(object sender, string s)
    {
      if(s == "return")
      {
        btn_login_Click(null, null);
      }
      else if (s == "clear")
      {
        textBox_pwd.Password = "";
      }
      else if (s == "back")
      {
        if (textBox_pwd.Password.Length > 0)
        {
          textBox_pwd.Password = textBox_pwd.Password.Remove(textBox_pwd.Password.Length - 1);
        }
      }
      else
      {
        textBox_pwd.Password = textBox_pwd.Password + s;
      }
    }
  }
}
