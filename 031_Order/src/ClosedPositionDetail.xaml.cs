/*
 * Shows the closed-position rows that share one broker, account and symbol in a WPF grid. The
 * constructor binds the grid to an observable collection, takes font size and row height from app
 * settings, and attaches a one-item context menu that opens the column settings dialog. When the
 * control loads, it registers for framework messages. OnFrameworkMessageEx then handles each one
 * by group name: it clears the rows, refills them from Common.closedPositionDatas through a
 * background thread, or applies a new font size and row height. The control must sit inside a
 * ClosedPositionDetailWindow whose parent is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using Order;

namespace Order
{
    /// <summary>
    /// ClosedPositionDetail.xaml 的互動邏輯
    /// </summary>
    public partial class ClosedPositionDetail : UserControl
    {

        /// <summary>
        /// Bound as the grid's ItemsSource in the constructor, so each Add or Clear shows in the
        /// grid at once.
        /// </summary>
        private ObservableCollection<ClosedPositionData> DetailData = new ObservableCollection<ClosedPositionData> { };

        /// <summary>
        /// Incremented on each show message, so that rows queued for an earlier show are skipped.
        /// Read and written on the UI thread only.
        /// </summary>
        private int showVersion = 0;
        /// <summary>
        /// Filled on Loaded from the owning ClosedPosition and used to build one of the
        /// show-message group names.
        /// </summary>
        private string winID = "";
        
        public ClosedPositionDetail()
        {
            InitializeComponent();
            this.Loaded += ClosedPositionDetail_Loaded;
            myDataGrid.ItemsSource = DetailData;

            int Col_FontSize = 14;
            int Col_RowHeight = 30;

            // TryParse writes 0 into the variable when the text is not a number, so the starting
            // values are lost; the checks below restore 14 and 30 for that case and for zero or
            // negative settings.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out Col_FontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out Col_RowHeight);

            if (Col_FontSize <= 0)
            {
                Col_FontSize = 14;
            }
            if (Col_RowHeight <= 0)
            {
                Col_RowHeight = 30;
            }

            myDataGrid.FontSize = Col_FontSize;
            myDataGrid.RowHeight = Col_RowHeight;

            // Built once per control; the menu holds just the column-setting item.
            myDataGrid.ContextMenu = CreateContentMenu();
        }


        public ContextMenu CreateContentMenu()
        {
            ContextMenu cm = new ContextMenu();
            try
            {
                #region 設定案鈕
                MenuItem mi = new MenuItem();
                mi.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                // The Tag carries the action number that subitem_Click parses and branches on; a
                // new menu item needs its own number and branch there.
                mi.Tag = 2;
                mi.FontSize = 14;
                mi.Click += subitem_Click;

                var imgSetting = new Image();
                // If loading the icon throws, the item is never added and the catch below leaves
                // an empty menu to be returned.
                imgSetting.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                imgSetting.Height = 18;
                imgSetting.Width = 18;

                mi.Icon = imgSetting;

                cm.Items.Add(mi);

                #endregion
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + Environment.NewLine + er.StackTrace);
            }

            return cm;
        }

        void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                // A Tag that is not an integer makes Parse throw; the catch logs it and nothing
                // opens.
                int action = int.Parse(mi.Tag.ToString());


                if (action == 2) //顯示設定視窗
                {
                    // Converts the pointer position relative to the menu item into screen
                    // coordinates.
                    Point relative = Mouse.GetPosition(mi);
                    Point absolute = mi.PointToScreen(relative);
                    ShowSettingWindow(absolute);
                }
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        private void ShowSettingWindow(Point point)
        {
            try
            {
                // The dialog receives this control and is centred on its owner; ShowDialog blocks
                // until the user closes it.
                ColumnSettingWindow columnSettingWindow = new ColumnSettingWindow(this);
                columnSettingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                columnSettingWindow.ShowDialog();
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// These registrations happen on Loaded, so messages sent before the panel is first shown
        /// are not received. The show message is scoped by ToggleButtons.groupID so that only the
        /// matching group reacts, or, with no group, by the winID of the ClosedPosition that opened
        /// this window, as ClosedPosition sends it.
        /// </summary>
        void ClosedPositionDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast and the parent access need the hosting window to be a
            // ClosedPositionDetailWindow with parent assigned; otherwise this handler throws
            // before any message is registered.
            winID = ((ClosedPositionDetailWindow)Window.GetWindow(this)).parent.winID;
            Func.RegisterMessage(this, "OrderManager_ShowClosedPositionDetail" + ToggleButtons.groupID, false);
            Func.RegisterMessage(this, "OrderManager_ShowClosedPositionDetail" + winID, false);
            Func.RegisterMessage(this, "OrderManager_ClearClosedPositionDetail", false);
            Func.RegisterMessage(this, "OrderManager_SizeChange", false);
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The group string must match a name registered in Loaded exactly; a null Group
                // throws here and is logged by the outer catch.
                if (Group.ToString() == "OrderManager_ClearClosedPositionDetail")
                {
                    DetailData.Clear();
                }
                else if (Group.ToString() == "OrderManager_ShowClosedPositionDetail" + ToggleButtons.groupID || Group.ToString() == "OrderManager_ShowClosedPositionDetail" + winID)
                {
                    // Clearing and bumping the version happen on this thread before the worker
                    // starts, so no row from an earlier show can be added after this point.
                    DetailData.Clear();
                    int version = ++showVersion;
                    // If MsgData is not a ClosedPositionData, the grid is left empty.
                    ClosedPositionData data = MsgData as ClosedPositionData;
                    if (data != null)
                    {
                        // The matching runs off the UI thread. Each match is posted back
                        // individually at ContextIdle, so rows appear in the order of
                        // Common.closedPositionDatas. If two show messages arrive close together,
                        // rows queued for the earlier one are skipped once the newer one arrives.
                        new System.Threading.Thread(delegate ()
                        {
                            try
                            {
                                Common.closedPositionDatas.ForEach(data_detail =>
                                {
                                    // A row matches only when BrokerID, Account and Symbol are all
                                    // equal to the requested item.
                                    if (data_detail.BrokerID == data.BrokerID
                                        && data_detail.Account == data.Account
                                        && data_detail.Symbol == data.Symbol)
                                    {
                                        // The closure captures the version of the show that queued
                                        // it, and the check below compares that captured value
                                        // with the current one.
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                // Example: show A sets version 1 and queues three
                                                // rows; show B arrives and sets version 2 before
                                                // they run, so A's rows see 1 != 2 and are dropped
                                                // while B's rows, carrying 2, are added.
                                                if (version == showVersion)
                                                {
                                                    DetailData.Add(data_detail);
                                                }
                                            }
                                            catch (Exception er)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + Environment.NewLine + er.StackTrace);
                                            }
                                        }));
                                    }
                                });
                            }
                            catch (Exception er)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + Environment.NewLine + er.StackTrace);
                            }
                        }).Start();
                    }
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is expected as "fontSize|rowHeight", e.g. "16|32" sets FontSize 16
                    // and RowHeight 32; a missing part or non-number throws and is logged by the
                    // outer catch.
                    string[] sp = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(sp[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(sp[1]);

                    // Queued at ApplicationIdle so the resize runs after the new font and row
                    // height have been laid out.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                // Setting 0 before Auto makes each column re-measure to its
                                // content at the new font size instead of keeping its earlier
                                // width.
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception er)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + Environment.NewLine + er.StackTrace);
                        }
                    }));
                }
                
            }
            catch(Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, er.Message + Environment.NewLine + er.StackTrace);
            }
        }
    }
}
