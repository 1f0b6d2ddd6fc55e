/*
 * Lets other parts of the program enable or disable this control's panel through a framework
 * message, and exposes the most recently constructed instance through a static field.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;

namespace OptionSheets
{
    /// <summary>
	/// OptionSelector.xaml 的互動邏輯
	/// </summary>
	public partial class OptionSelector : UserControl
    {
        /// <summary>
        /// Holds the last constructed instance. It stays null until one is created.
        /// </summary>
        public static OptionSelector self = null;
        public OptionSelector()
        {
            InitializeComponent();
            OptionSelector.self = this;
            Func.RegisterMessage(this, "OptionSheets_EnableProductSelector", false);
        }
        /// <summary>
        /// Handles the "OptionSheets_EnableProductSelector" group. Data "0" disables stackPanel,
        /// "1" enables it, and any other value leaves it as it is.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionSheets_EnableProductSelector")
                {
                    string strData = MsgData.ToString();
                    if (strData == "0")
                    {
                        stackPanel.IsEnabled = false;
                    }
                    else if (strData == "1")
                    {
                        stackPanel.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
