/*
 * Refreshes the shared view held by UserControl5 when one exists, and writes any exception's
 * message and stack trace to the system log as an error instead of letting it propagate.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using static I4Framework.Func;
using static I4Framework.Define;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;
using I4Framework;
using FastOrderBox;
using System.Data.OleDb;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        void RefreshSharedView()
        {
            try
            {
                // Skips the refresh when no view has been set yet.
                if (UserControl5.view != null)
                {
                    UserControl5.view.Refresh();
                }
            }
            catch (Exception e1)
            {
                SystemLogger(LogStatus.Error, this, new string[] { e1.Message + Environment.NewLine + e1.StackTrace });
            }
        }
    }
}
