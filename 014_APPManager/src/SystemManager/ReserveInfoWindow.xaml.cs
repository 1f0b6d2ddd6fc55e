/*
 * A WPF dialog for viewing and replacing an account's reserve info. The constructor sends a
 * "QueryReserveInfo" request for the account and registers the window for messages in that group.
 * The reply comes back through OnFrameworkMessageEx, which parses the JSON and shows the current
 * info. The OK button sends "SetReserveInfo" with the typed text and closes the dialog. The Closed
 * handler removes the message registration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using I4Framework;
using static I4Framework.Define;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APPManager.SystemManager
{
    /// <summary>
    /// ReserveInfoWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ReserveInfoWindow : Window
    {
        /// <summary>
        /// The account this dialog works on, set once in the constructor; it supplies the mask used
        /// by both requests and by the reply check.
        /// </summary>
        private ConnectionData data = null;

        public ReserveInfoWindow(ConnectionData _data)
        {
            InitializeComponent();

            data = _data;
            text_acc.Text = data.InventorName + " (" + data.BrokerName + ")";
            QueryInfo();

            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow") as Style;
            }

            // Called directly after a possible style change so the close button and title bar of
            // the applied template get their handlers.
            this.OnApplyTemplate();

            this.Closed += ReserveInfoWindow_Closed;

            Func.RegisterMessage(this, "QueryReserveInfo");
        }

        private void ReserveInfoWindow_Closed(object sender, EventArgs e)
        {
            Func.UnRegisterMessage(this, "QueryReserveInfo");
        }

        private void QueryInfo()
        {
            // The mask joins broker ID and investor ID with a hyphen, e.g. "9A00" and "123" give
            // "9A00-123". Replies are matched against this same format.
            string strAcctMask = data.SelectBrokerID + "-" + data.InventorID;
            string strParam = "ACCOUNT_MASK=" + strAcctMask;
            MainContent.QuoteAPI.GeneralQuery(1, "QueryReserveInfo", strParam, 1, strAcctMask);
            Func.SystemLogger(LogStatus.N, this, "GeneralQuery QueryReserveInfo strParam=" + strParam + " strAcctMask=" + strAcctMask);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            string strAcctMask = data.SelectBrokerID + "-" + data.InventorID;
            string strInfo = textBox_newInfo.Text;
            // The entered text goes into the parameter unchanged, e.g.
            // "ACCOUNT_MASK=9A00-123&ReserveInfo=abc".
            string strParam = "ACCOUNT_MASK=" + strAcctMask + "&ReserveInfo=" + strInfo;
            MainContent.QuoteAPI.GeneralQuery(1, "SetReserveInfo", strParam, 1, strAcctMask);
            Func.SystemLogger(LogStatus.N, this, "GeneralQuery SetReserveInfo strParam=" + strParam + " strAcctMask=" + strAcctMask);

            // Setting DialogResult closes a window opened with ShowDialog.
            this.DialogResult = true;
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public override void OnApplyTemplate()
        {
            // A template may lack either part, so each lookup is null-checked before wiring.
            Button btn_close = GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border bdr_title = GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_title != null)
            {
                bdr_title.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hide does not raise Closed, so the message registration stays in place.
            Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed; that error is logged
                // instead of propagating.
                this.DragMove();
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.E, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "QueryReserveInfo")
                {
                    // Payloads that are not JSON objects become null and are ignored.
                    JObject jObj = JsonConvert.DeserializeObject(MsgData.ToString()) as JObject;
                    if (jObj != null)
                    {
                        string acc = "";
                        string info = "";

                        // Missing keys leave empty strings.
                        if (jObj["ACCOUNT"] != null)
                        {
                            acc = jObj["ACCOUNT"].ToString();
                        }
                        if (jObj["ReserveInfo"] != null)
                        {
                            info = jObj["ReserveInfo"].ToString();
                        }

                        // Replies for other accounts are dropped, so only this dialog's account
                        // updates the old-info text.
                        if (data != null && data.SelectBrokerID + "-" + data.InventorID == acc)
                        {
                            text_oldInfo.Text = info;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Parse or conversion errors are logged and not rethrown.
                Func.SystemLogger(LogStatus.E, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
