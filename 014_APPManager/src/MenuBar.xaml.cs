/*
 * Builds the side menu from four code-created buttons and keeps them in static fields so other
 * code can reach them. The fields are overwritten each time a MenuBar is constructed. Pressing one
 * of the first three buttons opens the page whose number is in the button's Tag. The fourth button
 * starts hidden and opens a modal update dialog. A badge shows the count carried by
 * "UpdateAppCountText" messages.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// MenuBar.xaml 的互動邏輯
    /// </summary>
    public partial class MenuBar : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static and assigned in the constructor, so they point at the buttons of the most
        /// recently built MenuBar.
        /// </summary>
        public static Button btn1;
        public static Button btn2;
        public static Button btn3;
        public static Button btn4;

        public MenuBar()
        {
            InitializeComponent();
            //MenuBar.btn1
            btn1 = new Button();
            btn1.Style = I4Framework.Func.GetResource("APPM.MenuItem1") as Style;
            // The button text comes from resource key "APPM.k1701", with "APP List" passed as the
            // second argument.
            btn1.Content = I4Framework.Func.GetResource("APPM.k1701", "APP List").ToString();
            // The Tag holds the page number parsed in btn_PreviewMouseLeftButtonDown; "4" is
            // handled as the update entry instead of a page.
            btn1.Tag = "1";
            btn1.PreviewMouseLeftButtonDown += btn_PreviewMouseLeftButtonDown;

            //MenuBar.btn2
            btn2 = new Button();
            btn2.Style = Func.GetResource("APPM.MenuItem2") as Style;
            btn2.Content = I4Framework.Func.GetResource("APPM.k1702", "APP Manage").ToString();
            btn2.Tag = "2";
            btn2.PreviewMouseLeftButtonDown += btn_PreviewMouseLeftButtonDown;

            //MenuBar.btn3
            btn3 = new Button();
            btn3.Style = Func.GetResource("APPM.MenuItem3") as Style;
            btn3.Content = I4Framework.Func.GetResource("APPM.k1703", "System Setting").ToString();
            btn3.Tag = "3";
            btn3.PreviewMouseLeftButtonDown += btn_PreviewMouseLeftButtonDown;

            //MenuBar.btn4
            btn4 = new Button();
            btn4.Style = Func.GetResource("APPM.MenuItem4") as Style;
            btn4.Content = I4Framework.Func.GetResource("APPM.k1704", "System Update").ToString();
            btn4.Tag = "4";
            btn4.PreviewMouseLeftButtonDown += btn_PreviewMouseLeftButtonDown;
            // Hidden at start; it stays collapsed unless other code changes MenuBar.btn4.
            btn4.Visibility = Visibility.Collapsed;

            this.stackPanel.Children.Add(btn1);
            this.stackPanel.Children.Add(btn2);
            this.stackPanel.Children.Add(btn3); 
            this.stackPanel.Children.Add(btn4);

            Func.RegisterMessage(this, "UpdateAppCountText", false);
        }

        /// <summary>
        /// Runs on the mouse press rather than on Click, so keyboard activation of a button does
        /// not reach this handler.
        /// </summary>
        private void btn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;

            if (btn.Tag.ToString() == "4")
            {
                // Increments MainContent's update-dialog counter before the dialog is built.
                MainContent.self.UpdateConfirmDialogCount++;                
                DialogWindow dlg = new DialogWindow(1, true, "", "", true);
                // The main window becomes the owner only when it is loaded and not suppressed by
                // DoNotShowMainWindow; otherwise the modal dialog has no owner.
                if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                {
                    dlg.Owner = Application.Current.MainWindow;
                    Application.Current.MainWindow.Activate();
                }
                dlg.ShowDialog();
            }
            else
                MainContent.self.ShowPage(int.Parse(btn.Tag.ToString()), 1, "", "", true);
        }

        /// <summary>
        /// Updates the count badge; an empty or "0" payload hides it and clears the text, and a
        /// null payload throws inside the try and is only logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateAppCountText")
                {
                    if (MsgData.ToString() == "" || MsgData.ToString() == "0")
                    {
                        border_count.Visibility = Visibility.Collapsed;
                        text_count.Text = "";
                    }
                    else
                    {
                        border_count.Visibility = Visibility.Visible;
                        text_count.Text = MsgData.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
