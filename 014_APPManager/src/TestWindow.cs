/*
 * Displays a fixed HTML notice in an embedded web browser control as soon as the window is
 * constructed.
 */
namespace APPManager
{
    using System;
    using System.IO.IsolatedStorage;
    using System.Windows.Controls;
    using System.Windows.Resources;
    using System.Windows.Markup;
    using System.Windows;
    using I4Framework;
    using Newtonsoft.Json;

    public partial class TestWindow : Window
    {
        public TestWindow()
        {
            InitializeComponent();
            // The markup is passed as a string rather than a URL. Its leading meta tag declares
            // UTF-8 so the Chinese text renders correctly, and the runs of nbsp entities indent
            // the closing signature line.
            webBrowser.NavigateToString("<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'><p>尊敬的投资者：<br />&nbsp;&nbsp; &nbsp;您的交易终端已经成功升级到海通期货&mdash;仿真交易新系统，感谢您的支持与配合。&nbsp;<br />&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; 海通期货有限公司 &nbsp; 2012年3月5日</p><p>&nbsp;</p><p>&nbsp;</p>");
        }
    }
}
