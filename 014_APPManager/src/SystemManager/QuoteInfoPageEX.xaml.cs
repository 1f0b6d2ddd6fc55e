/*
 * Shows the quote or Greeks service accounts of one group as rows of a data grid, and lets the
 * user connect a row, choose the default one and switch the Greeks engine on or off.
 * UpdateAccountInfo turns the entries in QuoteAccountEX's static dictionaries for the current
 * group into quoteTableItem rows in tableItems, which the constructor binds to the grid. Row
 * buttons and checkboxes carry their row in Tag. Connecting a row either opens a login window or
 * calls QuoteAccountAPI.LoginEX and then clears IsDefault on every other row. quoteTableItem
 * raises change notifications for its stored values and for several derived display values, so the
 * status text, colour and connect button follow Status, IsDefault and IsBackup.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteInfoPageEX.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteInfoPageEX : UserControl
    {
        /// <summary>
        /// Set to the most recently constructed instance, so other code can reach this page without
        /// holding a reference.
        /// </summary>
        public static QuoteInfoPageEX self;
        /// <summary>
        /// The grid's item source, bound once in the constructor; UpdateAccountInfo clears and
        /// refills it in place, so the binding never has to be reset.
        /// </summary>
        public ObservableCollection<quoteTableItem> tableItems = new ObservableCollection<quoteTableItem>();
        public string greeksID = "";
        /// <summary>
        /// Key into QuoteAccountEX.dict_quoteHeader. It must be set before Loaded fires, because
        /// the Loaded handler uses it both to pick the Greeks or quote column layout and to build
        /// the rows.
        /// </summary>
        public string group;
        /// <summary>
        /// Static and shared by all instances; GetGreeksStatus refreshes it. 0 shows the enable
        /// button and 1 shows the disable button; any other value leaves both buttons as they were.
        /// </summary>
        public static int GreekEngineStatus = 0;

        public QuoteInfoPageEX()
        {
            InitializeComponent();
            self = this;
            dataGrid_account.ItemsSource = tableItems;
            // In the newer app-manager layouts and under window postfix "4", the group box frame
            // is replaced by a plain title text and back image, and the first grid row shrinks to
            // fit its content.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Hidden;
                scrollViewer.Margin = new Thickness(0);
                text_title.Visibility = Visibility.Visible;
                image_back.Visibility = Visibility.Visible;
                btn_back.Margin = new Thickness(0, 12, 20, -10);
                grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
            }
            // Under postfix "4" row 3 takes the remaining height and row 4 sizes to its content.
            // This relies on the XAML grid having at least five rows.
            if(MainContent.MainWindowPostfix == "4")
            {
                grid.RowDefinitions[3].Height = new GridLength(1, GridUnitType.Star);
                grid.RowDefinitions[4].Height = new GridLength(1, GridUnitType.Auto);
            }
            image_back.MouseLeftButtonUp += image_back_MouseLeftButtonUp;
            btn_back.Click += btn_back_Click;
            btn_enableGreeks.Click += btn_enableGreeks_Click;
            btn_disableGreeks.Click += btn_disableGreeks_Click;
            btn_settingGreeks.Click += btn_settingGreeks_Click;
            if (MainContent.AppExtendedResources == "Dark")
            {
                // In the dark theme the back arrow is swapped for a white version so it stays
                // visible.
                image_back.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/previous_page_white.png", ImageFormat.Png,true);
            }
        }

        /// <summary>
        /// Opens the single Greeks settings window kept in MainContent as a modal dialog.
        /// </summary>
        private void btn_settingGreeks_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A fresh window is created when none exists or the stored one is not loaded,
                // because a closed WPF window cannot be shown again.
                if(MainContent.greeksSettingWin == null || MainContent.greeksSettingWin.IsLoaded == false)
                {
                    MainContent.greeksSettingWin = new GreeksSettingWindow2();
                }
                // Under postfix "4" the dialog is owned by the quote window when one exists, so it
                // centres and stays on top of that window; otherwise the application's main window
                // owns it.
                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.quoteWin != null)
                    {
                        MainContent.greeksSettingWin.Owner = MainContent.quoteWin;
                    }
                    else
                    {
                        MainContent.greeksSettingWin.Owner = Application.Current.MainWindow;
                    }
                }
                else
                {
                    MainContent.greeksSettingWin.Owner = Application.Current.MainWindow;
                }
                MainContent.greeksSettingWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_enableGreeks_Click(object sender, RoutedEventArgs e)
        {
            // The engine call goes through QuoteAccountEX; the status is then re-read so that only
            // the button matching the new state is visible.
            QuoteAccountEX.self.StartGreekEngine();
            GetGreeksStatus();
        }
        private void btn_disableGreeks_Click(object sender, RoutedEventArgs e)
        {
            QuoteAccountEX.self.StopGreekEngine();
            GetGreeksStatus();
        }
        private void image_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }

        private void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }

        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            DoLogInOut();
        }

        /// <summary>
        /// Returns the host to page4. Which container receives it depends on the layout: the quote
        /// window's border under postfix "4", SystemSettingPage's content area in the newer
        /// app-manager layouts, and MainContent's area otherwise. A null host raises an exception,
        /// which is logged.
        /// </summary>
        private void GoPreviousPage()
        {
            try
            {
                if (MainContent.MainWindowPostfix == "4")
                {
                    MainContent.quoteWin.border.Child = MainContent.page4;
                }
                else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    SystemSettingPage.self.Context.Content = MainContent.page4;
                }
                else
                {
                    MainContent.self.Context.Content = MainContent.page4;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            GoPreviousPage();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // In these layouts the page's own back button is hidden and the main window's back
                // button is enabled in its place.
                if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    btn_back.Visibility = Visibility.Hidden;
                    MainContent.self.EnableBackButton(true);
                }
                // Column indices follow the XAML column order. Column 1 is hidden in both layouts.
                // A Greeks group shows column 5 and the Greeks engine panel, while any other group
                // shows columns 3 and 4 instead.
                if (group == "Greeks")
                {
                    dataGrid_account.Columns[1].Visibility = Visibility.Hidden;
                    dataGrid_account.Columns[2].Header = Func.GetResource("APPM.k2418", "Greeks Computing Service").ToString();
                    dataGrid_account.Columns[3].Visibility = Visibility.Hidden;
                    dataGrid_account.Columns[4].Visibility = Visibility.Hidden;
                    dataGrid_account.Columns[5].Visibility = Visibility.Visible;
                    stackPanel_greeks.Visibility = Visibility.Visible;
                }
                else
                {
                    dataGrid_account.Columns[1].Visibility = Visibility.Hidden;
                    dataGrid_account.Columns[2].Header = Func.GetResource("APPM.k2404", "Quote Service").ToString();
                    dataGrid_account.Columns[3].Visibility = Visibility.Visible;
                    dataGrid_account.Columns[4].Visibility = Visibility.Visible;
                    dataGrid_account.Columns[5].Visibility = Visibility.Hidden;
                    stackPanel_greeks.Visibility = Visibility.Hidden;
                }
                // The rows are rebuilt on every load, so reopening the page reflects the current
                // contents of the static dictionaries.
                UpdateAccountInfo();
                GetGreeksStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void GetGreeksStatus()
        {
            try
            {
                // Any exception from the API is logged and the buttons keep their previous
                // visibility.
                GreekEngineStatus = MainContent.QuoteAdvAPI.GreekEngineStatus();
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "QuoteAdvAPI.GreekEngineStatus = " + GreekEngineStatus });

                if (GreekEngineStatus == 0)
                {
                    btn_enableGreeks.Visibility = Visibility.Visible;
                    btn_disableGreeks.Visibility = Visibility.Hidden;
                }
                else if (GreekEngineStatus == 1)
                {
                    btn_enableGreeks.Visibility = Visibility.Hidden;
                    btn_disableGreeks.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public void UpdateAccountInfo()
        {
            try
            {
                // The title is built as the SM.k002 resource text, then " > ", then the group. For
                // example, group "Greeks" gives "<text> > Greeks".
                groupBox.Header = Func.GetResource("SM.k002", "").ToString() + " > " + group;
                text_title.Text = groupBox.Header.ToString();
                // If the group has no entry in dict_quoteHeader, the table is left empty.
                tableItems.Clear();
                if (QuoteAccountEX.dict_quoteHeader.ContainsKey(group))
                {
                    // Each group item becomes one row. Several quote-list entries under that item
                    // are merged into a single row state.
                    foreach (var item in QuoteAccountEX.dict_quoteHeader[group].dict_quoteListGroupItem.Values)
                    {
                        int isdefault = 0;
                        int isbackup = 0;
                        int status = 0;
                        int memocode = 0;
                        string greeksid = "";
                        int needpassword = 0;
                        // The fields are overwritten by each entry in turn. The row therefore
                        // takes the values of the first entry found connected, or otherwise the
                        // last entry. With no entries, all values stay at 0 or "".
                        foreach (var code in item.dict_brokerGroupName_quoteListItem.Values)
                        {
                            isdefault = code.isDefault;
                            isbackup = code.isBackup;
                            status = code.status;
                            memocode = code.memoCode;
                            greeksid = code.greeksID;
                            needpassword = code.needpassword;
                            if (status == 1)
                            {
                                break;
                            }
                            // An entry that is not itself connected still counts as connected if
                            // any entry in the global quote-ID dictionary has the same
                            // brokerGroupName and group and status 1. Only the status is taken
                            // from that match; the other fields stay those of the current entry.
                            foreach (var item2 in QuoteAccountEX.dict_quoteID_quoteListItem.Values)
                            {
                                if (item2.brokerGroupName == code.brokerGroupName && item2.group == code.group && item2.status == 1)
                                {
                                    status = item2.status;
                                    break;
                                }
                            }
                            if (status == 1)
                            {
                                break;
                            }

                        }
                        // The item's brokerGroupName becomes the displayed QuoteName, and both
                        // remarks start empty. Remark2 is computed by its getter anyway.
                        quoteTableItem quoteTableItem = new quoteTableItem(isbackup, isdefault, item.brokerGroupName, "", status, "", memocode, item,greeksid,needpassword);
                        if (item.group == "OptionData")
                        {
                            // Only OptionData rows get a ServerAddress. A non-empty address then
                            // replaces the computed Remark2 text.
                            quoteTableItem.ServerAddress = item.ServerAddress;
                        }
                        tableItems.Add(quoteTableItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void DoLogInOut()
        {
            
        }

        private void btn_connect_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // The Tag is expected to hold the row's quoteTableItem.
                Button button = sender as Button;
                if (button != null && button.Tag != null)
                {
                    quoteTableItem quoteTableItem = button.Tag as quoteTableItem;
                    // In connection modes other than "0" and "1", default and backup rows cannot
                    // be connected manually. ConnectButtonVisibility hides the button for those
                    // rows under the same rule.
                    if (MainContent.QuoteConnectionMode != "0" && MainContent.QuoteConnectionMode != "1")
                    {
                        if (quoteTableItem.IsDefault == 1 || quoteTableItem.IsBackup == 1)
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                    // Accounts that need a password go through the modal login window, which
                    // receives the row's group item; LoginEX is not called from here in that case.
                    if(quoteTableItem.NeedPassword == 1)
                    {
                        QuoteLoginWindowEX win = new QuoteLoginWindowEX(quoteTableItem.QuoteGroupItem);
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            if (MainContent.quoteWin != null)
                            {
                                win.Owner = MainContent.quoteWin;
                            }
                            else
                            {
                                win.Owner = Application.Current.MainWindow;
                            }
                        }
                        else
                        {
                            win.Owner = Application.Current.MainWindow;
                        }
                        win.ShowDialog();
                    }
                    else
                    {
                        int isDefault = 1;
                        QuoteListGroupItemEX item = quoteTableItem.QuoteGroupItem;
                        // Logs in with the first entry of the group item in dictionary enumeration
                        // order, with empty credentials and as default. An empty dictionary makes
                        // the indexer throw, and the exception is logged.
                        string code = item.dict_brokerGroupName_quoteListItem.Keys.ToList()[0];
                        QuoteListItemEX quoteListItem = item.dict_brokerGroupName_quoteListItem[code];
                        Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "QuoteAccountAPI.LoginEX QuoteID=" + quoteListItem.quoteid });
                        MainContent.QuoteAccountAPI.LoginEX(
                            quoteListItem.quoteid,
                            "",
                            "",
                            isDefault
                            );
                        // Only the other rows are cleared; the clicked row's IsDefault is not
                        // changed here. Each cleared row notifies ConnectButtonVisibility, so its
                        // button visibility is re-evaluated.
                        foreach (quoteTableItem quoteTableItem2 in tableItems)
                        {
                            if (quoteTableItem2 != quoteTableItem)
                            {
                                quoteTableItem2.IsDefault = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoPreviousPage();
        }

        private void checkbox_enable_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Calls QuoteAdvAPI directly. Unlike btn_enableGreeks_Click, it does not refresh
                // the enable and disable buttons afterwards.
                MainContent.QuoteAdvAPI.StartGreekEngine();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (button != null && button.Tag != null)
                {
                    // This Tag holds the group item itself, not a quoteTableItem. Another type
                    // makes itemex null, and the log line then throws into the catch below.
                    QuoteListGroupItemEX itemex = button.Tag as QuoteListGroupItemEX;
                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[btn_setting_Click] brokerGroupName=" + itemex.brokerGroupName });
                    // Shows the same shared settings window as btn_settingGreeks_Click, with the
                    // same owner rules. The group item is only logged, not passed to the window.
                    if (MainContent.greeksSettingWin == null || MainContent.greeksSettingWin.IsLoaded == false)
                    {
                        MainContent.greeksSettingWin = new GreeksSettingWindow2();
                    }
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        if (MainContent.quoteWin != null)
                        {
                            MainContent.greeksSettingWin.Owner = MainContent.quoteWin;
                        }
                        else
                        {
                            MainContent.greeksSettingWin.Owner = Application.Current.MainWindow;
                        }
                    }
                    else
                    {
                        MainContent.greeksSettingWin.Owner = Application.Current.MainWindow;
                    }
                    MainContent.greeksSettingWin.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void checkbox_default_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs in the preview phase, before the CheckBox toggles itself. Setting e.Handled
        /// suppresses that toggle, so the checked state is set only by this code.
        /// </summary>
        private void checkbox_default_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CheckBox checkbox = sender as CheckBox;
                quoteTableItem quoteTableItem = checkbox.Tag as quoteTableItem;
                // Blocked rows keep their current checkbox state: in restricted connection modes,
                // default or backup rows.
                if (MainContent.QuoteConnectionMode != "0" && MainContent.QuoteConnectionMode != "1")
                {
                    if (quoteTableItem.IsDefault == 1 || quoteTableItem.IsBackup == 1)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                // For password rows the box does not change at all; the login window decides the
                // outcome.
                if (quoteTableItem.NeedPassword == 1)
                {
                    QuoteLoginWindowEX win = new QuoteLoginWindowEX(quoteTableItem.QuoteGroupItem);
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        if (MainContent.quoteWin != null)
                        {
                            win.Owner = MainContent.quoteWin;
                        }
                        else
                        {
                            win.Owner = Application.Current.MainWindow;
                        }
                    }
                    else
                    {
                        win.Owner = Application.Current.MainWindow;
                    }
                    win.ShowDialog();
                    e.Handled = true;
                    return;
                }
                // The box is forced checked and is never unchecked by clicking. The login below
                // then makes this row the default, and the loop clears the flag on every other
                // row.
                checkbox.IsChecked = true;
                e.Handled = true;

                int isDefault = 1;
                QuoteListGroupItemEX item = quoteTableItem.QuoteGroupItem;
                string code = item.dict_brokerGroupName_quoteListItem.Keys.ToList()[0];
                QuoteListItemEX quoteListItem = item.dict_brokerGroupName_quoteListItem[code];
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "QuoteAccountAPI.LoginEX QuoteID=" + quoteListItem.quoteid });
                MainContent.QuoteAccountAPI.LoginEX(
                    quoteListItem.quoteid,
                    "",
                    "",
                    isDefault
                    );
                foreach (quoteTableItem quoteTableItem2 in tableItems)
                {
                    if (quoteTableItem2 != quoteTableItem)
                    {
                        quoteTableItem2.IsDefault = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }

    /// <summary>
    /// A view model for one grid row. Stored values live in backing fields. Derived display
    /// properties (status text, button text, enablement, visibility, colour) are computed on each
    /// read, and their setters are empty, so assigning to them has no effect.
    /// </summary>
    public class quoteTableItem : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        private int _NeedPassword;
        private int _IsBackup;
        private int _IsDefault;
        private int _IsEnable;
        private string _QuoteName;
        private string _Remark1;
        private int _Status;
        private string _Remark2;
        private int _MemoCode;
        private string _GreeksID;
        private string _ServerAddress;
        private QuoteListGroupItemEX _QuoteGroupItem;
        private object _dataobj;
        /// <summary>
        /// Always reads as "" and ignores assignments.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        public int NeedPassword
        {
            get
            {
                return _NeedPassword;
            }
            set
            {
                _NeedPassword = value;
                Notify("NeedPassword");
            }
        }
        public int IsBackup
        {
            // Also notifies ConnectButtonVisibility, because that getter reads IsBackup.
            set { _IsBackup = value; Notify("IsBackup"); Notify("ConnectButtonVisibility"); }
            get { return _IsBackup; }
        }
        public int IsDefault
        {
            // Also notifies ConnectButtonVisibility, which hides the connect button for default
            // rows in restricted connection modes.
            set { _IsDefault = value; Notify("IsDefault"); Notify("ConnectButtonVisibility"); }
            get { return _IsDefault; }
        }
        public int IsEnable
        {
            set { _IsEnable = value; Notify("IsEnable"); }
            get { return _IsEnable; }
        }
        public string QuoteName
        {
            set { _QuoteName = value; Notify("QuoteName"); }
            get { return _QuoteName; }
        }
        public string Remark1
        {
            set { _Remark1 = value; Notify("Remark1"); }
            get { return _Remark1; }
        }
        public string Remark2
        {
            set { _Remark2 = value; Notify("Remark2"); }
            get {
                // A non-empty ServerAddress takes precedence over everything else.
                if (!string.IsNullOrEmpty(this.ServerAddress))
                {
                    return this.ServerAddress;
                }

                // The text is rebuilt from IsBackup and MemoCode on every read, overwriting any
                // value stored through the setter. For example, IsBackup 1 and MemoCode -2 give
                // the backup text, a space, "(-2)" and then the password-error text. MemoCode 7
                // with no backup gives just "(7)". MemoCode 0 with no backup gives "".
                _Remark2 = _IsBackup == 1 ? Func.GetResource("APPM.k2417", "Backup").ToString() : "";
                if (MemoCode != 0)
                {
                    if (_Remark2.Length > 0)
                    {
                        _Remark2 += " ";
                    }
                    _Remark2 += "(" + MemoCode + ")";
                    switch (MemoCode)
                    {
                        case -2:
                            {
                                _Remark2 += Func.GetResource("APPM.k2602", "Password error");
                                break;
                            }
                        case -1:
                            {
                                _Remark2 += Func.GetResource("APPM.k2601", "Connect fail");
                                break;
                            }
                    }
                }
                return _Remark2;
            }
        }
        public int Status
        {
            // Notifies every derived property that reads Status, so the text, colour and button
            // state all refresh together.
            set { _Status = value; Notify("Status"); Notify("StatusString"); Notify("ConnectButtonString"); Notify("ConnectButtonEnabled"); Notify("ConnectButtonVisibility"); Notify("ColorStatus"); }
            get { return _Status; }
        }
        public int MemoCode
        {
            // Notifies Remark2, because its text includes the memo code.
            set { _MemoCode = value; Notify("MemoCode"); Notify("Remark2"); }
            get { return _MemoCode; }
        }
        public string ConnectButtonString
        {
            set { }
            get {
                // Status 1 shows the connected text; every other value shows the connect prompt.
                if (_Status == 1)
                {
                    return Func.GetResource("APPM.k2408", "Connected").ToString();
                }
                else
                {
                    return Func.GetResource("APPM.k2409", "Connect").ToString();
                }
            }
        }
        public string StatusString
        {
            set { }
            get {
                // Status 1 means connected, and 0 or 3 mean connecting. Any other value, such as
                // 2, is shown as disconnected.
                if (Status == 1)
                {
                    return Func.GetResource("APPM.k2408", "Connected").ToString();
                }
                else if(Status == 0 || Status == 3)
                {
                    return Func.GetResource("APPM.k2423", "Connecting").ToString();
                }
                else
                {
                    return Func.GetResource("APPM.k2424", "Disconnected").ToString();
                }
            }
        }
        public bool ConnectButtonEnabled
        {
            set { }
            get {
                // Disabled only while connected.
                if (Status == 1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        public string GreeksID
        {
            set { _GreeksID = value; Notify("GreeksID"); }
            get { return _GreeksID; }
        }

        public string ServerAddress
        {
            set { _ServerAddress = value; Notify("ServerAddress"); }
            get { return _ServerAddress; }
        }

        public System.Windows.Visibility ConnectButtonVisibility
        {
            set { }
            get {
                // The checks run in order, and the first match hides the button. The button is
                // visible only for a non-OptionData row that is not locked as default or backup,
                // and whose Status is not 0, 1 or 3, e.g. Status 2. QuoteGroupItem must be
                // non-null, because it is read first.
                if(this.QuoteGroupItem.group == "OptionData")
                {
                    return System.Windows.Visibility.Hidden;
                }
                if (MainContent.QuoteConnectionMode != "0" && MainContent.QuoteConnectionMode != "1")
                {
                    if (IsDefault == 1 || IsBackup == 1)
                    {
                        return System.Windows.Visibility.Hidden;
                    }
                }
                if (_Status == 1)
                {
                    return System.Windows.Visibility.Hidden;
                }
                if (Status == 0 || Status == 3)
                {
                    return System.Windows.Visibility.Hidden;
                }
                return System.Windows.Visibility.Visible;
            }
        }
        public System.Windows.Media.SolidColorBrush ColorStatus
        {
            set { }
            get {
                // Uses the same three-way split as StatusString to pick one of three colours. A
                // new brush is parsed on every read.
                if (Status == 1)
                {
                    return new System.Windows.Media.BrushConverter().ConvertFromString("#15C23C") as System.Windows.Media.SolidColorBrush;
                }
                else if (Status == 0 || Status == 3)
                {
                    return new System.Windows.Media.BrushConverter().ConvertFromString("#EA8223") as System.Windows.Media.SolidColorBrush;
                }
                else
                {
                    return new System.Windows.Media.BrushConverter().ConvertFromString("#ED5050") as System.Windows.Media.SolidColorBrush;
                }
            }
        }

        public quoteTableItem(int isbackup, int isdefault, string quotename, string remark1, int status, string remark2, int memocode, QuoteListGroupItemEX quotegroupitem, string greeksID, int needPassword)
        {
            // The constructor writes the backing fields directly, so no change notifications are
            // raised. IsEnable and ServerAddress keep their defaults until set.
            dataobj = this;
            _IsBackup = isbackup;
            _IsDefault = isdefault;
            _QuoteName = quotename;
            _Remark1 = remark1;
            _Status = status;
            _Remark2 = remark2;
            _MemoCode = memocode;
            _QuoteGroupItem = quotegroupitem;
            _GreeksID = greeksID;
            _NeedPassword = needPassword;
        }
        public QuoteListGroupItemEX QuoteGroupItem
        {
            get { return _QuoteGroupItem; }
            set { _QuoteGroupItem = value; Notify("QuoteListGroupItemEX"); }
        }
        /// <summary>
        /// Holds a reference to the row itself, assigned in the constructor.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }
    }
}
