/*
 * Maintains the quote account list as two stacked panels, each grouped under category header rows.
 * stackPanel1 holds sources whose status is 1, and stackPanel2 holds all others. A status callback
 * looks up the matching source through the quote account API on the calling thread, then queues
 * the panel update onto the control's dispatcher. List item controls are cached in a static
 * dictionary keyed by quote ID, so a single control object is moved between panels as its status
 * changes rather than recreated. A command-message callback logs API messages and, when alerts are
 * enabled, raises type 1 messages as a tray notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using I4Framework;
using static I4Framework.Define;
using System.Threading;
using System.Windows.Threading;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteAccount.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteAccount : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Points at the most recently constructed instance.
        /// </summary>
        public static QuoteAccount self = null;
        /// <summary>
        /// Static, so the cache is shared by every instance and outlives any one control; each
        /// quote ID maps to the single QuoteListItem shown for it.
        /// </summary>
        private static Dictionary<string, QuoteListItem> dict_quoteItem = new Dictionary<string, QuoteListItem>();
        public QuoteAccount()
        {
            InitializeComponent();
            QuoteAccount.self = this;
            // For these configuration values the group box is collapsed and the scroll viewer's
            // margin is zeroed, so the list takes the freed space.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);
            }
            this.IsVisibleChanged += QuoteAccount_IsVisibleChanged;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        private void quoteAcc_OnCommandMsg(int MsgType, int MsgCode, string Msg)
        {
            try
            {
                #region 無效訊息, 忽略不顯示
                // 輔助報價源 API 初始化成功 : 不訊示
                if (MsgType == 2 && MsgCode == 11)
                {
                    return;
                }
                #endregion

                // Every message not filtered out above is logged at debug level before the type
                // check.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[quoteAcc_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " Msg=" + Msg);

                // 訊息 : 僅顯示錯誤
                if (MsgType == 1 && Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                {
                    // Only MsgType 1 reaches the tray, and only when the SystemAlertMessage app
                    // property reads "1". The call is queued through the dispatcher so the tray
                    // message is raised on the control's thread. The inner try/catch is needed
                    // because an exception inside the queued delegate does not reach the outer
                    // catch.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            MainContent.self.ShowSystemTrayMessage(Func.GetResource("APPM.k918", "Quote Error").ToString(), Msg, "", "", "", false, 0, 0, "", "", "", "", true);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        void quoteAcc_OnQuoteStatus(string QuoteID, int Status1)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "======================");
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[quoteAcc_OnQuoteStatus] QuoteID=" + QuoteID + " Status=" + Status1);

            try
            {
                List<TCQuoteAccountAPILib.QuoteItem> quotelist = new List<TCQuoteAccountAPILib.QuoteItem>();

                // GetList with index -1 and a null item returns the number of quote sources;
                // GetList(i, it) then fills it and returns a positive value on success.
                int n = MainContent.QuoteAccountAPI.GetList(-1, null);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[quoteAcc_OnQuoteStatus] quoteCount=" + n);

                for (int i = 0; i < n; ++i)
                {
                    TCQuoteAccountAPILib.QuoteItem it = Common.Get_TCQuoteAccountAPILib_QuoteItem();

                    if (MainContent.QuoteAccountAPI.GetList(i, it) > 0)
                    {
                        // Stops at the first source with the given ID, so quotelist holds zero or
                        // one entry. With zero entries, the queued update only re-runs the header
                        // and title passes.
                        if (it.QuoteID == QuoteID)
                        {
                            quotelist.Add(it);
                            break;
                        }
                    }
                }

                // Panel changes must run on the dispatcher thread; Background priority lets
                // pending input and rendering go first.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        foreach (TCQuoteAccountAPILib.QuoteItem quoteItem in quotelist)
                        {
                            QuoteListItem item = null;

                            // Reuses the cached control for this ID, or creates and caches a new
                            // one, so later status changes move this same object.
                            if (dict_quoteItem.ContainsKey(quoteItem.QuoteID))
                            {
                                item = dict_quoteItem[quoteItem.QuoteID];
                            }

                            if (item == null)
                            {
                                item = new QuoteListItem();
                                item.quoteid = quoteItem.QuoteID;
                                dict_quoteItem[item.quoteid] = item;
                            }

                            item.quotename = quoteItem.QuoteName;
                            item.loginid = quoteItem.LoginID;
                            item.group = quoteItem.QuoteGroup;

                            // A group header must exist in both panels before the item is placed,
                            // because the insert loops below only position an item right after its
                            // group's header.
                            bool exitcate1 = false, exitcate2 = false;

                            foreach (Object obj in stackPanel1.Children)
                            {
                                QuoteListCategoryItem cateitem = obj as QuoteListCategoryItem;

                                if (cateitem != null)
                                {
                                    if (cateitem.cate == item.group)
                                    {
                                        exitcate1 = true;
                                        break;
                                    }
                                }
                            }

                            foreach (Object obj in stackPanel2.Children)
                            {
                                QuoteListCategoryItem cateitem = obj as QuoteListCategoryItem;

                                if (cateitem != null)
                                {
                                    if (cateitem.cate == item.group)
                                    {
                                        exitcate2 = true;
                                        break;
                                    }
                                }
                            }

                            if (!exitcate1)
                            {
                                QuoteListCategoryItem cate1 = new QuoteListCategoryItem();
                                cate1.cate = item.group;
                                cate1.text.Text = item.group;
                                stackPanel1.Children.Add(cate1);
                            }

                            if (!exitcate2)
                            {
                                QuoteListCategoryItem cate2 = new QuoteListCategoryItem();
                                cate2.cate = item.group;
                                cate2.text.Text = item.group;
                                stackPanel2.Children.Add(cate2);
                            }

                            // Status 1 goes in stackPanel1 and any other status in stackPanel2.
                            // The item is removed from the other panel first, because a WPF
                            // element can belong to only one panel at a time.
                            if (quoteItem.Status == 1)
                            {
                                item.status = quoteItem.Status;

                                if (stackPanel2.Children.Contains(item))
                                {
                                    stackPanel2.Children.Remove(item);
                                }

                                if (!stackPanel1.Children.Contains(item))
                                {
                                    foreach (object obj in stackPanel1.Children)
                                    {
                                        QuoteListCategoryItem cateitem = obj as QuoteListCategoryItem;

                                        if (cateitem != null)
                                        {
                                            if (cateitem.cate == item.group)
                                            {
                                                // Inserting right after the header puts the newest
                                                // item first in its group; e.g. with children
                                                // [A-header, x, B-header], an item of group B goes
                                                // in at index 3.
                                                stackPanel1.Children.Insert(stackPanel1.Children.IndexOf(cateitem) + 1, item);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                item.status = quoteItem.Status;

                                if (stackPanel1.Children.Contains(item))
                                {
                                    stackPanel1.Children.Remove(item);
                                }

                                if (!stackPanel2.Children.Contains(item))
                                {
                                    foreach (object obj in stackPanel2.Children)
                                    {
                                        QuoteListCategoryItem cateitem = obj as QuoteListCategoryItem;

                                        if (cateitem != null)
                                        {
                                            if (cateitem.cate == item.group)
                                            {
                                                stackPanel2.Children.Insert(stackPanel2.Children.IndexOf(cateitem) + 1, item);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            item.needpassword = quoteItem.NeedPassword;

                            // Sources that need no password and have an empty login ID get no
                            // arrow; they are disabled while status is 1 and enabled otherwise.
                            // Items outside this case keep their current IsEnabled value.
                            if (quoteItem.NeedPassword == 0 && quoteItem.LoginID == "")
                            {
                                item.image_arrow.Visibility = Visibility.Hidden;
                                if (quoteItem.Status == 1)
                                    item.IsEnabled = false;
                                else
                                    item.IsEnabled = true;
                            }

                            // If the quote info page is showing this same source and login, the
                            // new status is pushed to it and the page is refreshed.
                            if (QuoteInfoPage.self != null && QuoteInfoPage.self.quoteid == quoteItem.QuoteID && QuoteInfoPage.self.loginid == quoteItem.LoginID)
                            {
                                QuoteInfoPage.self.status = quoteItem.Status;
                                QuoteInfoPage.self.UpdateAccountInfo();
                            }
                        }

                        // Collapses every header that is last in the panel or directly followed by
                        // another header, so groups without items show nothing; e.g. [A, B, y]
                        // collapses A and shows B.
                        foreach (object obj in stackPanel1.Children)
                        {
                            QuoteListCategoryItem cate = obj as QuoteListCategoryItem;

                            if (cate != null)
                            {
                                if (stackPanel1.Children.IndexOf(cate) == stackPanel1.Children.Count - 1)
                                {
                                    cate.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    int id = stackPanel1.Children.IndexOf(cate);

                                    if (stackPanel1.Children[id + 1] as QuoteListCategoryItem != null)
                                    {
                                        cate.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        cate.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }

                        // Same header pass for the second panel.
                        foreach (object obj in stackPanel2.Children)
                        {
                            QuoteListCategoryItem cate = obj as QuoteListCategoryItem;

                            if (cate != null)
                            {
                                if (stackPanel2.Children.IndexOf(cate) == stackPanel2.Children.Count - 1)
                                {
                                    cate.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    int id = stackPanel2.Children.IndexOf(cate);

                                    if (stackPanel2.Children[id + 1] as QuoteListCategoryItem != null)
                                    {
                                        cate.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        cate.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }

                        // Count includes header rows, so the second title and border are hidden
                        // only while stackPanel2 has no children at all.
                        if (stackPanel2.Children.Count == 0)
                        {
                            text_title2.Visibility = Visibility.Collapsed;
                            border2.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            text_title2.Visibility = Visibility.Visible;
                            border2.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                // Errors raised before the update is queued are logged, and the callback returns
                // without touching the panels.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
