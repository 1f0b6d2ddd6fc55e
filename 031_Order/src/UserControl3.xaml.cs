/*
 * Code-behind for a control that shows one toggle button per account, plus a view button that
 * sends a ChangeComponent message. The constructor stores the instance in the static self field so
 * other classes can call AddBtn, and the last instance built replaces any earlier one. Toggling an
 * account finds the first MarginData row in UserControl1's grid whose Account equals the button's
 * Tag, sets its ChkStatus, then has ToggleButtons redraw six data views. Each handler catches and
 * discards every exception.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using I4Framework;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// Interaction logic for UserControl3.xaml
    /// </summary>
    public partial class UserControl3 : UserControl
    {
        public static UserControl3 self;

        public UserControl3()
        {
            InitializeComponent();

            self = this;

            btn_view.Click += btn_view_Click;
        }

        private void btn_view_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dictionary<string, string> para = new Dictionary<string, string>();
                // These keys and string values are passed to Func.SendMessage unchanged, together
                // with the ChangeComponent command.
                para["CName"] = "OM_UC1";
                para["GName"] = "OM_MainGrid";
                para["GRowH"] = "5*";
                
                Func.SendMessage(this, MessageType.立即執行, para, "ChangeComponent");
            }
            catch (Exception)
            {

            }
        }


        public void AddBtn(string accountName, string loginid, string account)
        {
            try
            {
                ToggleButton tBtn = new ToggleButton();
                // tBtn_Click compares this Tag with MarginData.Account, so the strings must match
                // exactly.
                tBtn.Tag = account;
                // Produces text such as "id01 (Main)" for loginid "id01" and accountName "Main".
                tBtn.Content = string.Format("{0} ({1})", loginid,accountName);
                tBtn.Style = Func.GetResource("MyToggleButtonStyle") as Style;
                tBtn.Click += tBtn_Click;
                // Setting IsChecked in code does not raise Click, so adding a button leaves the
                // grid rows untouched.
                tBtn.IsChecked = true;
                wrapPanel.Children.Add(tBtn);
            }
            catch (Exception)
            {

            }
        }

        void tBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleButton tBtn = sender as ToggleButton;
                int count = UserControl1.self.myDataGrid.Items.Count;
                for (int i = 0; i < count; i++)
                {
                    MarginData data = UserControl1.self.myDataGrid.Items[i] as MarginData;

                    if (data.Account == tBtn.Tag.ToString())
                    {
                        // IsChecked is nullable, and this comparison maps both null and false to
                        // false.
                        data.ChkStatus = tBtn.IsChecked == true ? true : false;

                        ToggleButtons.self.ShowReportData();
                        ToggleButtons.self.ShowPositionData();
                        ToggleButtons.self.ShowMarginData();
                        ToggleButtons.self.ShowExerciseData();
                        ToggleButtons.self.ShowClosedPositionData();
                        ToggleButtons.self.ShowLockReportData();
                        // Only the first matching row is updated, and the six views are refreshed
                        // only when a match is found.
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
