/*
 * Code-behind for a WPF user control that shows the funds of a trading account and is hosted as a
 * widget in an MDI window. The constructor takes the view model from DataContext, attaches
 * handlers to the module's order and quote services, subscribes to the App_MarginIsInteger topic
 * and loads per-field show flags from UserSetting.ini into static fields. On the first Loaded
 * event the control uses those flags to build a context menu and a list of checkable items for the
 * host, and it hides every field that is switched off. Toggling one of those items saves the flag
 * to the file and changes the field's visibility at once. The account combo box switches accounts,
 * the mode combo box moves between live service updates and manual queries, and Dispose undoes the
 * constructor's wiring. The flags and the settings dialog are static, so every open view shares
 * them.
 */
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using RealtimeFund.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;
using Puzzle.Interfaces.Infrastructure;

namespace RealtimeFund.Views
{
    /// <summary>
    /// 实时资金主窗体
    /// </summary>
    public partial class RealtimeFundView : UserControl, IChannelObject, IAddNewTabWidget, IMasterWidget, IDisposable
    {

        /// <summary>
        /// Logger taken from the module once, when this class is first initialized, so a later
        /// change to the module's value is not seen here. It takes error and debug output from most
        /// methods, while the two selection handlers write their failures to Trace and
        /// subitem_Click uses the framework's system logger.
        /// </summary>
        private static readonly ICommonLogs commonLogs = RealtimeFundModule.CommonLogs;
        /// <summary>
        /// 子页面
        /// </summary>
        private IMdiWindow m_objMDIWindow = null;

        /// <summary>
        /// 视图模型
        /// </summary>
        private RealtimeFundViewModel viewModel;

        /// <summary>
        /// 委托服务
        /// </summary>
        private IOrderService _orderService;

        /// <summary>
        /// 行情服务
        /// </summary>
        private IQuoteService _quoteService;

        /// <summary>
        /// 只加载一次的标志
        /// </summary>
        private bool isLoad = false;

        /// <summary>
        /// Set on the first Loaded pass from the app-wide property RealtimeFund_ColumnVisible, with
        /// an empty string as the fallback argument, and then written straight back under the same
        /// property name. It is public, and none of the methods below read it afterwards.
        /// </summary>
        public string ColumnVisible = "";

        /// <summary>
        /// INI section under which every column flag is read in the constructor and written by
        /// SaveSetting.
        /// </summary>
        public static string user_setting_section = "RealtimeFund";
        /// <summary>
        /// Built once at type initialization from Prop.AppRootPath. SaveSetting writes to this
        /// path, while the constructor builds the same path again in a local variable before
        /// reading.
        /// </summary>
        public static string user_setting_file = Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// Show flags, one per display field, held as strings and static so every open view shares
        /// them. Only the exact text "1" counts as shown: Loaded hides a field for any other value,
        /// such as "0", "" or "true". These defaults hold until the constructor reads
        /// UserSetting.ini, and Item_Click updates them whenever an item is toggled.
        /// </summary>
        public static string setting_Mode = "0";
        public static string setting_EndingBalance = "0"; //静态权益
        public static string setting_GrossPL = "1"; //本日平仓盈亏
        public static string setting_OpenTradeEquity = "1"; //持仓盈亏
        public static string setting_Commissions = "1"; //手续费
        public static string setting_FrozenCommission = "0"; //冻结手续费
        public static string setting_OptionPremium = "1"; //权利金收支
        public static string setting_CurrMargin = "1"; //当日持仓保证金
        public static string setting_FrozenMargin = "0"; //冻结保证金
        public static string setting_Deposit = "0"; //入金金额
        public static string setting_Withdraw = "0"; //出金金额
        public static string setting_ExcessEquity = "1"; //可用资金
        public static string setting_TotalEquity = "1"; //动态权益
        public static string setting_Risk = "1"; //风险度
        public static string setting_MarketPremium = "1"; //市值权益
        public static string setting_GrossOptionPL = "0"; //市值盈亏
        public static string setting_OptionNetMarketValue = "1"; //期权市值
        public static string setting_FrozenCash = "0"; //冻结资金
        /// <summary>
        /// Column-setting dialog shared by all views. ShowSettingWindow creates it with whichever
        /// view first asks for it and reuses it after that.
        /// </summary>
        public static ColumnSettingWindowView setting_win = null;

        /// <summary>
        /// Channel id returned by GetChannelId. It stays Guid.Empty until SetChannelId stores a
        /// value.
        /// </summary>
        private Guid m_objChannel = Guid.Empty;
        /// <summary>
        /// Checkable items built by SetSettingItem, one per show flag and in the same order as the
        /// fields above. The Count check there keeps the items from being built twice for the same
        /// view.
        /// </summary>
        public List<MenuItem> list_menuItem = new List<MenuItem>();
        /// <summary>
        /// 初始化
        /// </summary>
        public RealtimeFundView()
        {
            // Must run first, because it creates the named elements. The cast below then expects a
            // RealtimeFundViewModel in DataContext; if DataContext holds anything else the cast
            // yields null and the next call throws.
            InitializeComponent();

            //视图模型对象
            viewModel = DataContext as RealtimeFundViewModel;
            // Attaches the view model's service handlers right away. cbMode_SelectionChanged,
            // cbAccount_SelectionChanged and OnSetTopic later detach or reattach them, and
            // _IsSetServiceEvents is checked before each switch.
            viewModel.SetServiceEvents();

            // First refresh, called directly because the constructor already runs on the control's
            // own dispatcher thread.
            viewModel.OnAccountUpdate();

            // Registers for the message group handled in OnFrameworkMessageEx. Dispose unregisters
            // the same name, so the two strings must stay identical.
            Func.RegisterMessage(this, "RealtimeFundView_ChangeColumnShowHide", false);

            #region 订阅行情与委托消息
            //委托服务
            this._orderService = RealtimeFundModule._orderService;

            //行情服务
            this._quoteService = RealtimeFundModule._quoteService;

            // Handlers attached to the module-wide services; Dispose detaches these two along
            // with the view model's events and the framework message.
            this._orderService.OnAccountUpdate += this.OnAccountUpdate;
            this._quoteService.OnSetTopic += this.OnSetTopic;

            // Subscribes to the topic that OnSetTopic checks for. The handler is attached on the
            // line above, so a notification for this topic reaches it.
            _quoteService.TopicSub("App_MarginIsInteger");
            #endregion

            // Second refresh, this time through the private wrapper that goes through the
            // Dispatcher, after both service handlers are attached.
            OnAccountUpdate();


            // The flags are loaded in the constructor, before the first Loaded event, because
            // Loaded both hides fields and checks menu items from these static values. Any failure
            // is logged, and each flag that was not yet read keeps its earlier value.
            try
            {
                // Same path as user_setting_file. If the file is missing, nothing is read and
                // every flag keeps its current value.
                var path = Prop.AppRootPath + "UserSetting.ini";
                if (System.IO.File.Exists(path))
                {
                    // Each key is read with the field's current value passed in alongside it, and
                    // the result is assigned back to that field. Because the fields are static,
                    // each new view reloads them from the file and overwrites whatever an earlier
                    // view left.
                    setting_Mode = Util.ReadString(user_setting_section, "Mode", setting_Mode, path, "utf-8", 1024);
                    setting_EndingBalance = Util.ReadString(user_setting_section, "EndingBalance", setting_EndingBalance, path, "utf-8", 1024);
                    setting_GrossPL = Util.ReadString(user_setting_section, "GrossPL", setting_GrossPL, path, "utf-8", 1024);
                    setting_OpenTradeEquity = Util.ReadString(user_setting_section, "OpenTradeEquity", setting_OpenTradeEquity, path, "utf-8", 1024);
                    setting_Commissions = Util.ReadString(user_setting_section, "Commissions", setting_Commissions, path, "utf-8", 1024);
                    setting_FrozenCommission = Util.ReadString(user_setting_section, "FrozenCommission", setting_FrozenCommission, path, "utf-8", 1024);
                    setting_OptionPremium = Util.ReadString(user_setting_section, "OptionPremium", setting_OptionPremium, path, "utf-8", 1024);
                    setting_CurrMargin = Util.ReadString(user_setting_section, "CurrMargin", setting_CurrMargin, path, "utf-8", 1024);
                    setting_FrozenMargin = Util.ReadString(user_setting_section, "FrozenMargin", setting_FrozenMargin, path, "utf-8", 1024);
                    setting_Deposit = Util.ReadString(user_setting_section, "Deposit", setting_Deposit, path, "utf-8", 1024);
                    setting_Withdraw = Util.ReadString(user_setting_section, "Withdraw", setting_Withdraw, path, "utf-8", 1024);
                    setting_ExcessEquity = Util.ReadString(user_setting_section, "ExcessEquity", setting_ExcessEquity, path, "utf-8", 1024);
                    setting_TotalEquity = Util.ReadString(user_setting_section, "TotalEquity", setting_TotalEquity, path, "utf-8", 1024);
                    setting_Risk = Util.ReadString(user_setting_section, "Risk", setting_Risk, path, "utf-8", 1024);
                    setting_MarketPremium = Util.ReadString(user_setting_section, "MarketPremium", setting_MarketPremium, path, "utf-8", 1024);
                    setting_GrossOptionPL = Util.ReadString(user_setting_section, "GrossOptionPL", setting_GrossOptionPL, path, "utf-8", 1024);
                    setting_OptionNetMarketValue = Util.ReadString(user_setting_section, "OptionNetMarketValue", setting_OptionNetMarketValue, path, "utf-8", 1024);
                    setting_FrozenCash = Util.ReadString(user_setting_section, "FrozenCash", setting_FrozenCash, path, "utf-8", 1024);
                }
            }
            catch (Exception err)
            {
                commonLogs.Error(this, err);
            }
        }

        /// <summary>
        /// Handler for the order service's account update, also called from the constructor.
        /// Dispatcher.Invoke runs the view model refresh on this control's UI thread and blocks the
        /// caller until the refresh finishes. When viewModel is null, the refresh is skipped.
        /// </summary>
        private void OnAccountUpdate()
        {
            if (viewModel != null)
            {
                this.Dispatcher.Invoke(() =>
                {
                    viewModel.OnAccountUpdate();
                });
            }
        }

        public Guid GetChannelId()
        {
            return m_objChannel;
        }

        /// <summary>
        /// 当前控件所在mdi子窗
        /// </summary>
        public IMdiWindow MdiWindow
        {
            // Null until SetMdiWindow or SetNewTabParameter stores the host window.
            get
            {
                return m_objMDIWindow;
            }
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public void Dispose()
        {
            // Undoes the constructor's wiring: first the view model's service events, then the two
            // module-wide handlers, then the message registration.
            viewModel.UnSetServiceEvents();

            this._orderService.OnAccountUpdate -= this.OnAccountUpdate;
            this._quoteService.OnSetTopic -= this.OnSetTopic;

            Func.UnRegisterMessage(this, "RealtimeFundView_ChangeColumnShowHide");
        }


        public void SetChannelId(Guid channel)
        {
            m_objChannel = channel;
        }
        /// <summary>
        /// Returns an empty string, and SetSettingString ignores its argument, so no column state
        /// passes through this pair. The flags live in UserSetting.ini instead.
        /// </summary>
        public string GetSettingString()
        {
            return "";
        }
        public void SetSettingString(string setting)
        {
        }
        /// <summary>
        /// 当被Widget添加进mdiwindow后，mdi会调用此方法将自己的引用传入widget
        /// </summary>
        /// <param name="mdiWindow"></param>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            m_objMDIWindow = mdiWindow;
        }
        /// <summary>
        /// The tab parameter is ignored; only the host window is kept, as in SetMdiWindow.
        /// </summary>
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            m_objMDIWindow = mdiWindow;
        }

        /// <summary>
        /// 加载完成后，记录标志
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RealtimeFundView_Loaded(object sender, RoutedEventArgs e)
        {
            //只触发第一次
            if (!isLoad)
            {
                // Loaded can fire again, for example when the control is moved to another parent.
                // The flag limits menu building and the initial hiding to the first time.
                isLoad = true;

                // Right-click menu on the grid. It holds only the column-setting entry.
                this.myDataGrid.ContextMenu = CreateContentMenu();

                //获取列显示设置
                ColumnVisible = Func.GetAppCommonProperty("RealtimeFund_ColumnVisible", "").ToString(); ;
                Func.SetAppCommonProperty("RealtimeFund_ColumnVisible", ColumnVisible);

                ChangeGridVisibleByRecord();

                // Builds the checkable items and passes them to the host window. If m_objMDIWindow
                // is still null at this point, the list is built but not handed over.
                SetSettingItem();
                

                // This step only hides fields. Each field starts as the markup sets it, and a flag
                // other than "1" switches it to Hidden, which keeps its layout space, unlike
                // Collapsed. Example: with the defaults and no INI file, Mode, EndingBalance,
                // FrozenCommission, FrozenMargin, Deposit, Withdraw, GrossOptionPL and FrozenCash
                // are hidden, and the other ten fields stay as the markup set them.
                if (setting_Mode != "1")
                {
                    this.Mode.Visibility = Visibility.Hidden;
                }
                if (setting_EndingBalance != "1")
                {
                    this.EndingBalance.Visibility = Visibility.Hidden;
                }
                if (setting_GrossPL != "1")
                {
                    this.GrossPL.Visibility = Visibility.Hidden;
                }
                if (setting_OpenTradeEquity != "1")
                {
                    this.OpenTradeEquity.Visibility = Visibility.Hidden;
                }
                if (setting_Commissions != "1")
                {
                    this.Commissions.Visibility = Visibility.Hidden;
                }
                if (setting_FrozenCommission != "1")
                {
                    this.FrozenCommission.Visibility = Visibility.Hidden;
                }
                if (setting_OptionPremium != "1")
                {
                    this.OptionPremium.Visibility = Visibility.Hidden;
                }
                if (setting_CurrMargin != "1")
                {
                    this.CurrMargin.Visibility = Visibility.Hidden;
                }
                if (setting_FrozenMargin != "1")
                {
                    this.FrozenMargin.Visibility = Visibility.Hidden;
                }
                if (setting_Deposit != "1")
                {
                    this.Deposit.Visibility = Visibility.Hidden;
                }
                if (setting_Withdraw != "1")
                {
                    this.Withdraw.Visibility = Visibility.Hidden;
                }
                if (setting_ExcessEquity != "1")
                {
                    this.ExcessEquity.Visibility = Visibility.Hidden;
                }
                if (setting_TotalEquity != "1")
                {
                    this.TotalEquity.Visibility = Visibility.Hidden;
                }
                if (setting_Risk != "1")
                {
                    this.Risk.Visibility = Visibility.Hidden;
                }
                if (setting_MarketPremium != "1")
                {
                    this.MarketPremium.Visibility = Visibility.Hidden;
                }
                if (setting_GrossOptionPL != "1")
                {
                    this.GrossOptionPL.Visibility = Visibility.Hidden;
                }
                if (setting_OptionNetMarketValue != "1")
                {
                    this.OptionNetMarketValue.Visibility = Visibility.Hidden;
                }
                if (setting_FrozenCash != "1")
                {
                    this.FrozenCash.Visibility = Visibility.Hidden;
                }
            }

        }


        /// <summary>
        /// 选择客户下拉框
        /// </summary>
        public void cbAccount_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Switches the displayed account. Any exception is written to Trace and dropped, and
            // the steps that ran before it stay in effect. This includes a selected item that is
            // not a ComboBoxItem, or a Tag that is not a TradingAccount, which throws only after
            // the data has been fetched.
            try
            {
                // With no selection, or an item without a Tag, there is no account. The shown data
                // is cleared, and the control's Tag is set to a localized title instead of an
                // account id.
                if (cbAccount.SelectedItem == null || (cbAccount.SelectedItem as ComboBoxItem).Tag == null)
                {
                    viewModel.ClearShowRealtimeFundData();

                    this.Tag = Func.GetResource("RealtimeFund.Title.k00", "Column Setting").ToString();

                    WriteLog(this, $"cbAccount_SelectionChanged: null");
                    return;
                }


                //切换交易账户
                viewModel.ChangeTradingAccount();

                WriteLog(this, $"cbAccount_SelectionChanged:" + (cbAccount.SelectedItem as ComboBoxItem).Tag.ToString());

                //触发报价和委托
                if (!viewModel._IsSetServiceEvents)
                {
                    // If the service events are detached, as they are after cbMode selects query
                    // mode, they are attached again before the data is fetched.
                    viewModel.SetServiceEvents();
                }
                viewModel.GetRealtimeFundData();

                // The selected item's Tag is cast to TradingAccount, and its AccountId becomes
                // this control's Tag, replacing the title set in the empty case.
                this.Tag = ((cbAccount.SelectedItem as ComboBoxItem).Tag as TradingAccount).AccountId;

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void cbMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // btnQuery is a named element, so it is still null while the markup is loading. A
                // SelectionChanged raised during that time returns here without changing the mode.
                if (btnQuery == null)
                {
                    return;
                }
                WriteLog(this, $"cbMode_SelectionChanged:{(cbMode.SelectedItem as ComboBoxItem).Content.ToString()}");
                // The mode is chosen by comparing the item's displayed text with the localized
                // resource RealtimeFund.cbMode.k02, so the item text and that resource must match
                // exactly. Any other item counts as real-time mode.
                if (((cbMode.SelectedItem) as ComboBoxItem).Content.ToString() == Func.GetResource("RealtimeFund.cbMode.k02").ToString())
                {
                    btnQuery.Visibility = Visibility.Visible;
                    // Query mode: the query button appears, the service events are detached so
                    // pushed updates stop, and one search runs right away. Later searches come
                    // from btnQuery_Click.
                    viewModel._Mode = (int)MarginDataType.Query;

                    if (viewModel._IsSetServiceEvents)
                    {
                        viewModel.UnSetServiceEvents();
                    }
                    viewModel.SearchRealtimeFund();
                }
                else
                {
                    // Real-time mode: the button is hidden and the service events are attached
                    // again if needed. No search runs here; data arrives through those events.
                    btnQuery.Visibility = Visibility.Hidden;
                    viewModel._Mode = (int)MarginDataType.RealTime;

                    if (!viewModel._IsSetServiceEvents)
                    {
                        viewModel.SetServiceEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same search that query mode starts with. The button is visible only in
            // query mode.
            viewModel.SearchRealtimeFund();
        }

        #region 组件消息处理

        /// <summary>
        /// Framework message callback. Only the group registered in the constructor is acted on;
        /// every other group falls through the switch.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            switch (Group.ToString())
            {
                case "RealtimeFundView_ChangeColumnShowHide":
                    ChangeGridVisibleByRecord();
                    break;
            }
        }


        #endregion

        /// <summary>
        /// Builds a menu with one item whose Tag is the integer 1, which subitem_Click parses to
        /// choose the action. On an exception it logs the error and returns the menu as built so
        /// far, which may be empty.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();

            try
            {
                MenuItem subitem_AOrderColumnSetting;
                //列设置
                subitem_AOrderColumnSetting = new MenuItem()
                {
                    Header = Func.GetResource("RealtimeFund.ColumnSetting.Title", "Column Setting").ToString(),
                    Tag = 1,
                    FontSize = 14
                };
                subitem_AOrderColumnSetting.Click += subitem_Click;
                menu.Items.Add(subitem_AOrderColumnSetting);

            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return menu;
        }

        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Tag goes through ToString and int.Parse, so the int 1 set in
                // CreateContentMenu and a string "1" both open the column-setting window. A
                // non-numeric Tag throws, and the error is logged.
                int index = int.Parse((sender as MenuItem).Tag.ToString());

                if (index == 1)
                {
                    //列设置弹窗
                    ShowSettingWindow();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus._ERROR_LOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 列设置

        private void ShowSettingWindow()
        {
            try
            {
                // setting_win is static, so all views share one dialog. It is created with the
                // first view that asks for it, and later requests only reload its columns before
                // showing it again.
                if (setting_win == null)
                {
                    setting_win = new ColumnSettingWindowView(this);
                }
                else
                {
                    setting_win.ReloadColumns();
                }
                // ShowDialog is modal and returns only when the dialog closes. Any exception from
                // creating, reloading or showing the dialog is logged.
                setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        public void ChangeGridVisibleByRecord()
        {

        }

        #endregion

        #region 订阅行情与委托消息

        /// <summary>
        /// 推送了工具/环境设置属性值的变更消息给行情服务
        /// </summary>
        /// <param name="strTopic">域名</param>
        /// <param name="lParam">值</param>
        /// <param name="strParam">值</param>
        /// <param name="pvParam">值</param>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            try
            {
                // Only the topic subscribed in the constructor is handled. The steps run in the
                // order detach, clear, reattach, so the data is cleared while the handlers are off
                // and new service data is handled only after reattachment.
                if (strTopic == "App_MarginIsInteger")
                {
                    viewModel.UnSetServiceEvents();
                    viewModel.ClearShowRealtimeFundData();
                    viewModel.SetServiceEvents();
                    WriteLog(this, $"Change App_MarginIsInteger");
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// csName is not used; the text goes to the module logger at debug level.
        /// </summary>
        public void WriteLog(object csName, string strContext)
        {
            commonLogs.Debug(strContext);
        }
        #endregion
        /// <summary>
        /// Creates the eighteen checkable items in the order of the static flags. Each Tag is both
        /// the INI key that SaveSetting writes and the case label that Item_Click switches on, so
        /// all three must be kept in step when a field is added. The list is then handed to the
        /// host window if one is set.
        /// </summary>
        private void SetSettingItem()
        {
            // A non-empty list means the items already exist. A repeat call only passes them to
            // the host window again.
            if (list_menuItem.Count == 0)
            {
                MenuItem m;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                // StaysOpenOnClick keeps the menu open, so several columns can be toggled in one
                // visit.
                m.StaysOpenOnClick = true;
                // An item is checked only for the exact value "1", which matches the hiding rule
                // in Loaded.
                if (setting_Mode == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k02", "模式").ToString();
                m.Tag = "Mode";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_EndingBalance == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k03", "静态权益").ToString();
                m.Tag = "EndingBalance";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_GrossPL == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k04", "平仓盈亏").ToString();
                m.Tag = "GrossPL";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_OpenTradeEquity == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k05", "持仓盈亏").ToString();
                m.Tag = "OpenTradeEquity";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_Commissions == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k06", "手续费").ToString();
                m.Tag = "Commissions";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_FrozenCommission == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k07", "冻结手续费").ToString();
                m.Tag = "FrozenCommission";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_OptionPremium == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k08", "权利金收支").ToString();
                m.Tag = "OptionPremium";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_CurrMargin == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k10", "占用保证金").ToString();
                m.Tag = "CurrMargin";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_FrozenMargin == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k11", "冻结权利金").ToString();
                m.Tag = "FrozenMargin";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_Deposit == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k12", "入金金额").ToString();
                m.Tag = "Deposit";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_Withdraw == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k13", "出金金额").ToString();
                m.Tag = "Withdraw";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_ExcessEquity == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k14", "可用资金").ToString();
                m.Tag = "ExcessEquity";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_TotalEquity == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k15", "动态权益").ToString();
                m.Tag = "TotalEquity";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_Risk == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k16", "风险度1(%)").ToString();
                m.Tag = "Risk";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_MarketPremium == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k17", "市值权益").ToString();
                m.Tag = "MarketPremium";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_GrossOptionPL == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k18", "市值盈亏").ToString();
                m.Tag = "GrossOptionPL";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_OptionNetMarketValue == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k19", "期权市值").ToString();
                m.Tag = "OptionNetMarketValue";
                m.Click += Item_Click;
                m = new MenuItem();
                list_menuItem.Add(m);
                m.IsCheckable = true;
                m.StaysOpenOnClick = true;
                if (setting_FrozenCash == "1")
                {
                    m.IsChecked = true;
                }
                m.Header = Func.GetResource("RealtimeFund.Title.k20", "冻结资金").ToString();
                m.Tag = "FrozenCash";
                m.Click += Item_Click;
            }

            // Without a host window the items are still built and kept in list_menuItem.
            if (m_objMDIWindow != null)
            {
                m_objMDIWindow.SetSettingItem(list_menuItem);
            }
        }

        /// <summary>
        /// Handles a click on any column item. Because IsCheckable is set, WPF toggles IsChecked
        /// before raising Click, so the value read here is the new state. Example: unchecking Risk
        /// writes Risk=0 to the RealtimeFund section, sets setting_Risk to "0" and hides the Risk
        /// field.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {

            MenuItem mi = sender as MenuItem;

            if (mi != null && mi.Tag != null)
            {
                // The file is written before the static flag and the visibility change. If the
                // write throws, neither of those happens.
                SaveSetting(mi.Tag.ToString(), (bool)mi.IsChecked);
                string setting_value = mi.IsChecked? "1" : "0";
                // Each case updates the shared flag and the matching named element, using Visible
                // or Hidden as in Loaded. A Tag not listed here changes nothing on screen, but it
                // has already been saved to the file.
                switch (mi.Tag.ToString())
                {
                    case "Mode":
                        setting_Mode = setting_value;
                        if (mi.IsChecked)
                        {
                            this.Mode.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.Mode.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "EndingBalance":
                        setting_EndingBalance = setting_value;
                        if (mi.IsChecked)
                        {
                            this.EndingBalance.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.EndingBalance.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "GrossPL":
                        setting_GrossPL = setting_value;
                        if (mi.IsChecked)
                        {
                            this.GrossPL.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.GrossPL.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "OpenTradeEquity":
                        setting_OpenTradeEquity = setting_value;
                        if (mi.IsChecked)
                        {
                            this.OpenTradeEquity.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.OpenTradeEquity.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "Commissions":
                        setting_Commissions = setting_value;
                        if (mi.IsChecked)
                        {
                            this.Commissions.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.Commissions.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "FrozenCommission":
                        setting_FrozenCommission = setting_value;
                        if (mi.IsChecked)
                        {
                            this.FrozenCommission.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.FrozenCommission.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "OptionPremium":
                        setting_OptionPremium = setting_value;
                        if (mi.IsChecked)
                        {
                            this.OptionPremium.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.OptionPremium.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "CurrMargin":
                        setting_CurrMargin = setting_value;
                        if (mi.IsChecked)
                        {
                            this.CurrMargin.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.CurrMargin.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "FrozenMargin":
                        setting_FrozenMargin = setting_value;
                        if (mi.IsChecked)
                        {
                            this.FrozenMargin.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.FrozenMargin.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "Deposit":
                        setting_Deposit = setting_value;
                        if (mi.IsChecked)
                        {
                            this.Deposit.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.Deposit.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "Withdraw":
                        setting_Withdraw = setting_value;
                        if (mi.IsChecked)
                        {
                            this.Withdraw.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.Withdraw.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "ExcessEquity":
                        setting_ExcessEquity = setting_value;
                        if (mi.IsChecked)
                        {
                            this.ExcessEquity.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.ExcessEquity.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "TotalEquity":
                        setting_TotalEquity = setting_value;
                        if (mi.IsChecked)
                        {
                            this.TotalEquity.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.TotalEquity.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "Risk":
                        setting_Risk = setting_value;
                        if (mi.IsChecked)
                        {
                            this.Risk.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.Risk.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "MarketPremium":
                        setting_MarketPremium = setting_value;
                        if (mi.IsChecked)
                        {
                            this.MarketPremium.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.MarketPremium.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "GrossOptionPL":
                        setting_GrossOptionPL = setting_value;
                        if (mi.IsChecked)
                        {
                            this.GrossOptionPL.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.GrossOptionPL.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "OptionNetMarketValue":
                        setting_OptionNetMarketValue = setting_value;
                        if (mi.IsChecked)
                        {
                            this.OptionNetMarketValue.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.OptionNetMarketValue.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "FrozenCash":
                        setting_FrozenCash = setting_value;
                        if (mi.IsChecked)
                        {
                            this.FrozenCash.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.FrozenCash.Visibility = Visibility.Hidden;
                        }
                        break;
                        
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Writes "1" or "0" for the key under the RealtimeFund section in UserSetting.ini. The
        /// constructor of the next view created reads the value back.
        /// </summary>
        private void SaveSetting(string key, bool value)
        {
            TCoreAPI.Util.WriteString(user_setting_section, key, value ? "1" : "0", user_setting_file, "utf-8");
        }
    }
}
