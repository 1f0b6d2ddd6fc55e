/*
 * Part of MainContent that queries the member service for DRM and trade-password data and reacts
 * to its general-service updates. GetMCDRM resets the cached membership-expiry fields and then
 * sends an MC_DRM query through memberAPI.DoSomething. GetTradePassword refreshes the static
 * TradePassword string, which ShowTradePasswordWindow checks together with
 * list_TradePasswordWindow before opening a password window for a broker account.
 * MemberAPI_OnGeneralServiceUpdate stores a history data path in History_DataPath and notifies the
 * setup section. Each method catches exceptions and logs them through Func.SystemLogger instead of
 * rethrowing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Diagnostics;

using I4Framework;
using Define = I4Framework.Define;


using System.IO;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        public static void GetMCDRM()
        {
            try
            {
                // Reset the expiry fields to empty, int.MinValue and not expired before querying,
                // so earlier values don't linger; nothing is read back from str here.
                member_expire = "";
                member_left_day = int.MinValue;
                is_member_expired = false;

                object str = "";
                memberAPI.DoSomething(2, 0, "MC_DRM", ref str);
                Trace.WriteLine("memberAPI query MC_DRM " + DateTime.Now.ToString("HH:mm:ss.fff"));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS_ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public static void GetTradePassword()
        {
            try
            {
                // When memberAPI is null, TradePassword keeps its previous value.
                if (memberAPI != null)
                {
                    TradePassword = memberAPI.GetGeneralService("TradePassword");
                    Trace.WriteLine("TradePassword updated");
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS_ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public static void ShowTradePasswordWindow(string broker_acc, bool forceToShow = false, bool isShowDialog = false)
        {
            try
            {
                // forceToShow skips the TradePassword check; otherwise both branches do the same
                // duplicate check and window creation.
                if (forceToShow)
                {
                    // An open window already registered for the same account, matched by exact
                    // string equality, ends the call without opening another.
                    foreach(TradePasswordWindow win in list_TradePasswordWindow)
                    {
                        if (win.m_broker_account == broker_acc)
                            return;
                    }

                    {
                        TradePasswordWindow win = new TradePasswordWindow();
                        // The window is listed before ShowDialog blocks, so a call for the same
                        // account made while the dialog is open finds it and returns.
                        list_TradePasswordWindow.Add(win);
                        win.m_broker_account = broker_acc;
                        if (isShowDialog)
                            win.ShowDialog();
                        else
                        {
                            win.Show();
                            win.Activate();
                        }

                    }
                }
                else if(!TradePassword.Contains(broker_acc))
                {
                    // Reached only when broker_acc is not a substring of TradePassword; Contains
                    // is a plain substring test, so with TradePassword "A123" the account "A12"
                    // counts as present.
                    foreach (TradePasswordWindow win in list_TradePasswordWindow)
                    {
                        if (win.m_broker_account == broker_acc)
                            return;
                    }

                    {
                        TradePasswordWindow win = new TradePasswordWindow();
                        list_TradePasswordWindow.Add(win);
                        win.m_broker_account = broker_acc;
                        if (isShowDialog)
                            win.ShowDialog();
                        else
                        {
                            win.Show();
                            win.Activate();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS_ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        static void MemberAPI_OnGeneralServiceUpdate()
        {
            try
            {
                // Nothing happens before login_id is set, and an empty path is ignored too.
                if (login_id != "")
                {
                    string history_datapath = memberAPI.GetGeneralService("History_DataPath");

                    if (history_datapath != "")
                    {
                        Func.SystemLogger(Define.LogStatus.SYS_INFO, Application.Current, "History_DataPath=" + history_datapath);
                        // FullName turns a relative path into an absolute one against the current
                        // directory; a malformed path throws here, leaving History_DataPath
                        // unchanged.
                        DirectoryInfo di = new DirectoryInfo(history_datapath);
                        History_DataPath = di.FullName;
                        // Sent after History_DataPath is assigned, so receivers read the new
                        // value.
                        Func.SendMessage(Application.Current, Define.MessageType.SETUP_SECTION, null, "AppManager_SetHistoryDataPath");
                    }
                }
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYS_ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
