/*
 * Lists trade account groups as `TradeAccountGroupItem` rows in `stackPanel`. It has two modes:
 * browse mode shows the add and delete buttons and makes rows clickable, and delete mode shows the
 * done button and a delete icon on user-added rows. The visibility of `btn_done` serves as the
 * mode flag that the rows check before opening the editor. Adding asks for confirmation in a
 * dialog, picks the first free numbered name, appends a row and registers the group with
 * `TradeAccountAPI`. Rows remove themselves through the static `self` and `DeleteGroupItem`.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// 交易帳號群組
    /// </summary>
    public partial class TradeAccountGroup : UserControl
    {
        /// <summary>
        /// Set in the constructor, so it points to the most recently constructed instance; the rows
        /// call back into it.
        /// </summary>
        public static TradeAccountGroup self;

        /// <summary>
        /// 建構子
        /// </summary>
        public TradeAccountGroup()
        {
            InitializeComponent();
            self = this;

            // In these layouts the surrounding group box is hidden and the scroll viewer fills the
            // whole control.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);
            }

            btn_add.Click += new RoutedEventHandler(btn_add_Click);
            btn_delete.Click += new RoutedEventHandler(btn_delete_Click);
            btn_done.Click += new RoutedEventHandler(btn_done_Click);

            this.Loaded += TradeAccountGroup_Loaded;
        }

        /// <summary>
        /// 啟動視窗時
        /// </summary>
        private void TradeAccountGroup_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded reuses the done handler so the control starts in browse mode.
            btn_done_Click(null, null);
        }

        /// <summary>
        /// 按下完成按鈕
        /// </summary>
        private void btn_done_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btn_add.Visibility = Visibility.Visible;
                this.btn_delete.Visibility = Visibility.Visible;
                this.btn_done.Visibility = Visibility.Collapsed;

                // The cast expects every child to be a `TradeAccountGroupItem`. Any other child
                // throws; the error is logged and the remaining rows keep their old state.
                foreach (TradeAccountGroupItem tradeAccountGroupItem in this.stackPanel.Children)
                {
                    tradeAccountGroupItem.grid.Cursor = Cursors.Hand;
                    tradeAccountGroupItem.border_highlight.Visibility = Visibility.Visible;
                    tradeAccountGroupItem.image_delete.Visibility = Visibility.Collapsed;
                    tradeAccountGroupItem.image_arrow.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 按下刪除按鈕
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btn_add.Visibility = Visibility.Collapsed;
                this.btn_delete.Visibility = Visibility.Collapsed;
                this.btn_done.Visibility = Visibility.Visible;

                foreach (TradeAccountGroupItem tradeAccountGroupItem in this.stackPanel.Children)
                {
                    tradeAccountGroupItem.grid.Cursor = Cursors.Arrow;
                    tradeAccountGroupItem.border_highlight.Visibility = Visibility.Collapsed;
                    // Only user-added rows (`userAdd == 1`) get a delete icon, so other groups
                    // cannot be removed from this list.
                    if (tradeAccountGroupItem.userAdd == 1)
                    {
                        tradeAccountGroupItem.image_delete.Visibility = Visibility.Visible;
                    }
                    tradeAccountGroupItem.image_arrow.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 按下新增按鈕
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                DialogWindow dialog = new DialogWindow(39, true);
                //鎖定主視窗 & 子視窗

                try
                {
                    // The main window owns the dialog by default, but in the postfix "4" layout an
                    // open `allSettingWin` takes over. If assigning an owner throws, the dialog is
                    // shown centered, in the taskbar and with the app title instead.
                    if (Application.Current.MainWindow.IsLoaded)
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                        {
                            dialog.Owner = MainContent.allSettingWin;
                        }
                    }
                }
                catch (Exception)
                {
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dialog.ShowInTaskbar = true;
                    dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "").ToString();
                }

                // The group below is added only when the dialog is confirmed.
                bool? result = dialog.ShowDialog();
                // Runs after the dialog returns, whichever way it was closed.
                MainContent.GrayWindow(false);
                if (result != true)
                {
                    return;
                }

                // Finds the lowest free number by rescanning from the start after every hit. For
                // example, with rows "Group2" and "Group1", id 1 hits Group1 and becomes 2, the
                // rescan hits Group2 and it becomes 3, and the next pass finds nothing, giving
                // "Group3".
                int id = 1;
                string groupName = Func.GetResource("SM.k132", "Group").ToString();
                bool isContinue = false;

                do
                {
                    isContinue = false;
                    foreach (TradeAccountGroupItem groupitem in stackPanel.Children)
                    {
                        if (groupitem.text1.Text == groupName + id)
                        {
                            id++;
                            isContinue = true;
                            break;
                        }
                    }
                } while (isContinue);

                // The new row is registered with `TradeAccountAPI` under an empty account string
                // after it is placed in the list.
                TradeAccountGroupItem ti = new TradeAccountGroupItem();
                ti.groupName = groupName + id;
                ti.userAdd = 1;
                if (ti.userAdd == 0)
                {
                    stackPanel.Children.Insert(0, ti);
                }
                else
                {
                    stackPanel.Children.Add(ti);
                }
                

                //更新全域應用資料
                MainContent.TradeAccountAPI.AddGroupAccount(ti.groupName, "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 交易 模組 Callback
        /// </summary>
        /// <param name="MsgType">訊息型別</param>
        /// <param name="MsgCode">訊息代碼</param>
        /// <param name="Msg">訊息</param>
        private void TradeAccountAPI_OnCommandMsg(int MsgType, int MsgCode, string Msg)
        {
        }

        /// <summary>
        /// 載入視窗時
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 刪除群組項目
        /// </summary>
        public void DeleteGroupItem(TradeAccountGroupItem item)
        {
            try
            {
                // This only detaches the row from the UI; the caller handles the API and
                // dictionary side.
                stackPanel.Children.Remove(item);

                //如果群組被全部刪除 則關閉刪除功能
                if (stackPanel.Children.Count == 0)
                {
                    // Reusing the done handler brings back the add and delete buttons, so the
                    // control does not stay in delete mode with nothing left to delete.
                    btn_done_Click(null, null);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
