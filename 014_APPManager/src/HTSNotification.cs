/*
 * Lets the user edit a list of server name and IP pairs shown in a data grid, merging a global
 * list with a per-application list and saving the result back to per-application storage. The
 * constructor loads global entries first with their remove button hidden. It then appends
 * per-application entries not already present with the button visible, so each ServerItem's remove
 * visibility marks whether the user may delete it. Add, Clear All and the per-row remove button
 * edit the shared observable collection. Only OK writes the collection out; Cancel closes without
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Timers;
using System.Windows.Threading;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using I4Framework;
using System.Collections.ObjectModel;
using System.Windows.Input.StylusPlugIns;

namespace APPManager
{
    public partial class TCoreServerWindow : Window
    {

        /// <summary>
        /// Bound as the grid's ItemsSource, so adding or removing items here updates the grid
        /// directly, and the order of items is the order OK saves them in.
        /// </summary>
        ObservableCollection<ServerItem> serverItems = new ObservableCollection<ServerItem>();
        public TCoreServerWindow()
        {
            InitializeComponent();
            dataGrid_server.ItemsSource = serverItems;

            btn_clearAll.Click += Btn_clearAll_Click;
            btn_ok.Click += Btn_ok_Click;
            btn_cancel.Click += Btn_cancel_Click;
            btn_add.Click += Btn_add_Click;


            try
            {
                string serverIPs = Func.GetAppGlobalPermanentData("TACServer", "", false);
                string serverNames = Func.GetAppGlobalPermanentData("TACServerName", "", false);

                String[] serverIPsArry = serverIPs.Split(',');
                String[] serverNamesArry = serverNames.Split(',');
                // Names and IPs are stored as two comma lists paired by index, so entry i of one
                // list belongs with entry i of the other.
                for (int i = 0; i < serverNamesArry.Length; ++i)
                {
                    serverItems.Add(new ServerItem(serverNamesArry[i], serverIPsArry[i], Visibility.Hidden));
                }
                

                serverIPs = Func.GetAppPermanentData("TACServer", "");
                serverNames = Func.GetAppPermanentData("TACServerName", "");

                if (serverIPs != "" && serverNames != "")
                {
                    serverIPsArry = serverIPs.Split(',');
                    serverNamesArry = serverNames.Split(',');
                    // An entry counts as already present only when both its name and its IP match
                    // an existing row; the same name with a different IP is added as a second row.
                    for (int i = 0; i < serverNamesArry.Length; ++i)
                    {
                        bool bExist = false;
                        foreach (ServerItem item in serverItems)
                        {
                            if (item.ServerName == serverNamesArry[i] && item.ServerIP == serverIPsArry[i])
                            {
                                bExist = true;
                                break;
                            }
                        }

                        if (!bExist)
                        {
                            serverItems.Add(new ServerItem(serverNamesArry[i], serverIPsArry[i], Visibility.Visible));
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                // A failure while loading is logged, and the window still opens with whatever rows
                // were added before it.
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { excp.Message + Environment.NewLine + excp.StackTrace });
            }
        }


        private void Btn_add_Click(object sender, RoutedEventArgs e)
        {
            string serverName = text_serverName.Text;
            string serverIP = text_serverIP.Text;
            // Both fields must be non-empty and free of commas, since rows are saved as comma
            // lists. New rows are personal, so they get a visible remove button.
            if(serverName != "" && serverIP != "" && !serverName.Contains(",") && !serverIP.Contains(","))
            {
                serverItems.Add(new ServerItem(serverName, serverIP, Visibility.Visible));
            }
        }

        /// <summary>
        /// Removes only rows whose remove button is visible, so entries loaded from the global list
        /// stay. Matches are gathered first and removed in a second loop, because removing from an
        /// ObservableCollection while enumerating it throws.
        /// </summary>
        private void Btn_clearAll_Click(object sender, RoutedEventArgs e)
        {
            List<ServerItem> removeItems = new List<ServerItem>();
            foreach(ServerItem item in serverItems)
            {
                if (item.RemoveVisibility == Visibility.Visible)
                {
                    removeItems.Add(item);
                }
            }

            foreach(ServerItem item in removeItems)
            {
                serverItems.Remove(item);
            }
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            string serverIps = "";
            string serverNames = "";
            foreach (ServerItem item in serverItems)
            {
                if (serverIps.Length > 0)
                {
                    serverIps += ",";
                }
                serverIps += item.ServerIP;

                if (serverNames.Length > 0)
                {
                    serverNames += ",";
                }
                serverNames += item.ServerName;
            }

            Func.SetAppPermanentData("TACServer", serverIps);
            Func.SetAppPermanentData("TACServerName", serverNames);
            Close();
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The button's Tag carries the row's server name, and every row with that name is removed
        /// whatever its IP. It uses the same collect-then-remove pattern as Clear All.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                string serverName = btn.Tag.ToString();

                List<ServerItem> removeItems = new List<ServerItem>();

                foreach(ServerItem item in serverItems)
                {
                    if(item.ServerName == serverName)
                    {
                        removeItems.Add(item);
                    }
                }

                foreach(ServerItem item in removeItems)
                {
                    serverItems.Remove(item);
                }
            }
        }
    }




    /// <summary>
    /// One grid row holding a server name, its IP and whether its remove button is shown; each
    /// setter raises PropertyChanged so bound cells refresh.
    /// </summary>
    public class ServerItem : INotifyPropertyChanged
    {
        private string _ServerName;
        private string _ServerIP;
        private Visibility _RemoveVisibility;

        /// <summary>
        /// 消息推送
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public string ServerName
        {
            get { return _ServerName; }
            set
            {
                _ServerName = value;
                Notify("ServerName");
            }
        }
        public string ServerIP
        {
            get { return _ServerIP; }
            set
            {
                _ServerIP = value;
                Notify("ServerIP");
            }

        }

        public Visibility RemoveVisibility
        {
            get { return _RemoveVisibility; }
            set
            {
                _RemoveVisibility = value;
                Notify("RemoveVisibility");
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, so construction raises no change notifications.
        /// </summary>
        public ServerItem(string serverName, string serverIP, Visibility removeVisibility)
        {
            _ServerName = serverName;
            _ServerIP = serverIP;
            _RemoveVisibility = removeVisibility;
        }
    }
}
