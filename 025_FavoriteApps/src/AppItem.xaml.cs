/*
 * A clickable tile for one favorite app, or for the app-store entry when its id is empty. A click
 * closes the shared popup through UserControl1.self and sends a module call: I4_ExecApp with the
 * id, or I4_ShowAppStore.
 */
using I4Framework;
using I4Framework.Serializable;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FavoriteApps
{
    /// <summary>
    /// AppItem.xaml 的交互逻辑
    /// </summary>
    public partial class AppItem : UserControl
    {
        public string appid = "";

        public AppItem(string id, string name)
        {
            InitializeComponent();
            appid = id;
            text.Text = name;
            image.MouseLeftButtonUp += Image_MouseLeftButtonUp;
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UserControl1.self.floatingTip.IsOpen = false;
            if (appid == "")
            {
                // The store receives the screen point at the centre of the main window. For
                // example, Left 100 and ActualWidth 800 give x = 500, sent as "1 500,y".
                var x = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth / 2;
                var y = Application.Current.MainWindow.Top + Application.Current.MainWindow.ActualHeight / 2;
                string param = "1 " + x + "," + y;
                Func.SendMessage(this, Define.MessageType.ModuleCall, param, "I4_ShowAppStore");
            }
            else
            {
                Func.SendMessage(this, Define.MessageType.ModuleCall, appid, "I4_ExecApp");
            }
        }
    }
}
