/*
 * Shows one group row. On Loaded it copies `groupName` into `text1`, so the name must be set
 * before the row is loaded. The delete icon asks for confirmation in a dialog and removes the
 * group from `TradeAccountAPI`. It then either drops the key from `TradeAccount.hash_trade_group`
 * or, when the key is absent, removes the row through `TradeAccountGroup.self`. Clicking the row
 * in browse mode reuses a single `TradeAccountGroupModify` editor, hands it this row's name, flag
 * and reference, and puts it into whichever host the current layout uses.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// 群組帳戶
    /// </summary>
    public partial class TradeAccountGroupItem : UserControl
    {
        /// <summary>
        /// 是否為用戶自定義
        /// </summary>
        public int userAdd = 0;

        /// <summary>
        /// 群組名稱
        /// </summary>
        public string groupName = "";

        /// <summary>
        /// 建構子
        /// </summary>
        public TradeAccountGroupItem()
        {
            InitializeComponent();

            image_delete.MouseLeftButtonUp += image_delete_MouseLeftButtonUp;
            grid.MouseLeftButtonUp += grid_MouseLeftButtonUp;
            this.Loaded += TradeAccountGroupItem_Loaded;
        }

        /// <summary>
        /// 按下刪除按鈕
        /// </summary>
        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // In the postfix "4" layout only an open `allSettingWin` becomes the owner.
                // Otherwise the main window owns the dialog, if it is loaded.
                DialogWindow dialogWindow = new DialogWindow(33, true);
                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                    {
                        dialogWindow.Owner = MainContent.allSettingWin;
                    }
                }
                else
                {
                    if (Application.Current.MainWindow.IsLoaded)
                    {
                        dialogWindow.Owner = Application.Current.MainWindow;
                    }
                }
                //鎖定主視窗 & 子視窗
                
                dialogWindow.ShowDialog();

                // `DialogResult` is nullable, so only an explicit true goes on to delete.
                if (dialogWindow.DialogResult.HasValue && dialogWindow.DialogResult.Value == true)
                {
                    MainContent.TradeAccountAPI.RemoveGroupAccount(this.groupName);
                    Func.SystemLogger(Define.LogStatus.Action, this, new[] { "TradeAccountAPI.RemoveGroupAccount GroupName=" + this.groupName });

                    // When the group is in the dictionary, only its entry is removed there and
                    // this row is not detached here. The row is removed directly only when the key
                    // is absent.
                    if (TradeAccount.hash_trade_group.ContainsKey(this.groupName))
                    {
                        TradeAccount.hash_trade_group.Remove(this.groupName);
                    }
                    else
                    {
                        TradeAccountGroup.self.DeleteGroupItem(this);
                    }
                }
                MainContent.GrayWindow(false);
                // Marks the mouse-up as handled so bubbling handlers on parent elements do not run
                // as well. This line is skipped when an exception is thrown earlier.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 載入視窗時
        /// </summary>
        private void TradeAccountGroupItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The text is copied once, on Loaded, so later changes to `groupName` do not show
                // until the row loads again.
                this.text1.Text = this.groupName;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 按下項目時
        /// </summary>
        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {

                // A visible done button means the parent list is in delete mode, so row clicks are
                // ignored.
                if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
                {
                    return;
                }

                // The editor is created on first use; an existing instance is refreshed with
                // `UpdateAccountInfo` before being reused for another group.
                if (TradeAccountGroupModify.self == null)
                {
                    TradeAccountGroupModify.self = new TradeAccountGroupModify();
                }
                else
                {
                    TradeAccountGroupModify.self.UpdateAccountInfo();
                }

                TradeAccountGroupModify.self.textBox_name.Text = this.groupName;
                // `userAdd` is assigned statically on the editor type, while `groupItem` is set on
                // the instance.
                TradeAccountGroupModify.userAdd = this.userAdd;
                TradeAccountGroupModify.self.groupItem = this;
                // In the postfix "4" layout the editor goes into `allSettingWin`, or into
                // `tradeAccountGroupWin` when that window is absent; if both are null it is placed
                // nowhere. In the other layouts it replaces the content of the settings page or
                // the main content.
                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.allSettingWin != null)
                    {
                        MainContent.allSettingWin.Context.Content = TradeAccountGroupModify.self;
                    }
                    else if (MainContent.tradeAccountGroupWin != null)
                    {
                        MainContent.tradeAccountGroupWin.border.Child = TradeAccountGroupModify.self;
                    }
                }
                else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = TradeAccountGroupModify.self;
                }
                else
                {
                    MainContent.self.Context.Content = TradeAccountGroupModify.self;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
