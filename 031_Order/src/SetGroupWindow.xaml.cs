/*
 * Lets the user pick up to three fields to group a trade report or position view by, in nesting
 * order. The constructor fills a grid with localized field captions, ten for type 1 and four
 * otherwise. Closing hides the window instead of destroying it, so one instance is shown again and
 * again. Each time it becomes visible it reloads the chosen fields from whichever parent is set.
 * Add and delete edit grouplist and redraw the rows in stackPanel as an indented tree of toggle
 * buttons. Submit turns each caption into a property key by its index in the grid and hands the
 * keys to parent_position2.
 */
using I4Framework;
using I4Framework.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Order
{
    /// <summary>
    /// Wraps one field caption for the data grid and raises PropertyChanged when C1 is reassigned,
    /// so the bound cell refreshes.
    /// </summary>
    public class FieldData : INotifyPropertyChanged
    {
        private string _C1;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public FieldData(string c1)
        {
            this._C1 = c1;
        }

        public string C1 { get { return _C1; } set { _C1 = value;  Notify("C1"); } }

    }

    /// <summary>
    /// SetGroupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SetGroupWindow : System.Windows.Window
    {
        /// <summary>
        /// Each constructor call overwrites this with the newest instance.
        /// </summary>
        public static SetGroupWindow self;
        /// <summary>
        /// Captions in a fixed order; btn_submit_Click maps a caption to a key by its index here,
        /// so reordering these rows changes which key is sent.
        /// </summary>
        private ObservableCollection<FieldData> fData;
        public UserControl2 parent_report;
        /// <summary>
        /// At most one parent source is read when the dialog is shown. The report takes precedence
        /// over the position view, and the position view over parent_position2.
        /// </summary>
        public UserControl4 parent_position;
        public UserControl4_1 parent_position2;
        /// <summary>
        /// 1 selects the ten trade-report captions and keys; any other value selects the four
        /// position captions and keys.
        /// </summary>
        private int m_type = 0;
        /// <summary>
        /// Chosen captions in grouping order, outermost first, with one row in stackPanel per entry
        /// in the same order.
        /// </summary>
        private List<string> grouplist = new List<string>();
        /// <summary>
        /// Scratch list used only inside btn_del_Click and emptied before it returns.
        /// </summary>
        private List<string> dellist = new List<string>();

        /// <summary>
        /// type=1 成交回報
        /// type=2 查詢部位
        /// </summary>
        /// <param name="type"></param>
        public SetGroupWindow(int type)
        {
            InitializeComponent();
            self = this;
            m_type = type;
            try
            {
                // Any failure here is ignored, which leaves the window without an owner.
                this.Owner = System.Windows.Application.Current.MainWindow;
            }
            catch (Exception)
            {
                
            }

            IsVisibleChanged += SetGroupWindow_IsVisibleChanged;
            btn_submit.Click += btn_submit_Click;
            btn_cancel.Click += btn_cancel_Click;
            btn_add.Click += btn_add_Click;
            btn_del.Click += btn_del_Click;
            this.fData = new ObservableCollection<FieldData>();
            this.myDataGrid.ItemsSource = this.fData;
            // The captions come from localized resources, so their text can change with language;
            // their position in the list is what decides the key.
            if (type == 1)
            {
                this.fData.Add(new FieldData(Func.GetResource("TradeReport.k12", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("TradeReport.k13", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("TradeReport.k14", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("TradeReport.k16", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("TradeReport.k17", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("TradeReport.k18", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("TradeReport.k181", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("TradeReport.k19", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("TradeReport.k53", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("TradeReport.k59", null).ToString()));
            }
            else
            {
                this.fData.Add(new FieldData(Func.GetResource("PositionReport.k03", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("PositionReport.k04", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("PositionReport.k45", null).ToString()));
                this.fData.Add(new FieldData(Func.GetResource("PositionReport.k42", null).ToString()));
            }

            grouplist.Clear();
            //標題
            this.OnApplyTemplate();

            Closing += SetGroupWindow_Closing;
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
                line.Visibility = System.Windows.Visibility.Visible;
            }
        }



        /// <summary>
        /// Cancelling the close and hiding keeps this instance alive for reuse; showing it again
        /// runs SetGroupWindow_IsVisibleChanged, which reloads the groups.
        /// </summary>
        private void SetGroupWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            System.Windows.Application.Current.MainWindow.Activate();
            e.Cancel = true;
        }

        #region 改寫Window
        public override void OnApplyTemplate()
        {
            System.Windows.Controls.Button btn_close = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (btn_close != null)
            {
                btn_close.Click += btn_close_Click;
            }
            System.Windows.Controls.Border bdr_titlebar = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (bdr_titlebar != null)
            {
                bdr_titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Hides rather than closes, matching SetGroupWindow_Closing, and brings the main window
        /// forward.
        /// </summary>
        private void btn_close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Hide();
            System.Windows.Application.Current.MainWindow.Activate();
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion 改寫Window

        /// <summary>
        /// Runs on both show and hide. The rows and grouplist are cleared each time, and only on
        /// show are they rebuilt from a parent's group_list, so unsubmitted edits are dropped when
        /// the dialog hides.
        /// </summary>
        private void SetGroupWindow_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            this.stackPanel.Children.Clear();
            grouplist.Clear();
            if ((bool)e.NewValue)
            {
                if(parent_report != null)
                {
                    // Entries are added in order because SetGroupList indents each new row by the
                    // number of rows already present.
                    for (int i = 0; i < parent_report.group_list.Count; i++)
                    {
                        SetGroupList(parent_report.group_list[i]);
                        grouplist.Add(parent_report.group_list[i]);
                    }
                }
                else if(parent_position != null)
                {
                    for (int i = 0; i < parent_position.group_list.Count; i++)
                    {
                        SetGroupList(parent_position.group_list[i]);
                        grouplist.Add(parent_position.group_list[i]);
                    }
                }
                else if(parent_position2 != null)
                {
                    for (int i = 0; i < parent_position2.group_list.Count; i++)
                    {
                        SetGroupList(parent_position2.group_list[i]);
                        grouplist.Add(parent_position2.group_list[i]);
                    }
                }
            }
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }



        /// <summary>
        /// Checked toggles are collected first and removed afterwards, so grouplist is not shrunk
        /// while this loop indexes it.
        /// </summary>
        private void btn_del_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            for (int i = 0; i < grouplist.Count; i++)
            {
                System.Windows.Controls.Primitives.ToggleButton tb = UIHelper.FindChild<System.Windows.Controls.Primitives.ToggleButton>(this, "toggleButton_" + grouplist[i]);
                if (tb != null && tb.IsChecked == true)
                {
                    dellist.Add(grouplist[i]);
                }
            }

            for (int i = 0; i < dellist.Count; i++)
            {
                grouplist.Remove(dellist[i]);
            }

            dellist.Clear();

            // Rebuilding from scratch recomputes indentation: deleting the first of A, B and C
            // leaves B at the top level and C one step in.
            this.stackPanel.Children.Clear();

            for (int i = 0; i < grouplist.Count; i++)
            {
                SetGroupList(grouplist[i]);
            }
        }

        private void btn_add_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The row count caps grouping at three levels. With nothing selected, SelectedIndex is
            // -1 and nothing happens, and a caption already chosen is ignored.
            if (myDataGrid.SelectedIndex >= 0 && this.stackPanel.Children.Count < 3)
            {
                FieldData fieldData = fData[myDataGrid.SelectedIndex];
                if(grouplist.Contains(fieldData.C1) == true)
                {
                    return;
                }
                SetGroupList(fieldData.C1);
                grouplist.Add(fieldData.C1);
            }
        }

        /// <summary>
        /// Builds one horizontal row: one spacer per existing row, then a connector or plain space,
        /// then a toggle button for the field.
        /// </summary>
        private void SetGroupList(string fieldName)
        {
            System.Windows.Controls.StackPanel stackPanel2 = new System.Windows.Controls.StackPanel();
            stackPanel2.Orientation = System.Windows.Controls.Orientation.Horizontal;
            // Example: with two rows present, the new row gets two spacers, then the └ connector,
            // then the button, so the third field sits two steps in.
            for (int i2 = 0; i2 < this.stackPanel.Children.Count; i2++)
            {
                System.Windows.Controls.TextBlock txtbk = new System.Windows.Controls.TextBlock();
                txtbk.Text = "　　";
                txtbk.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                stackPanel2.Children.Add(txtbk);
            }
            // Only the first row lacks the └ connector; it gets a single space of similar width
            // instead.
            if (this.stackPanel.Children.Count > 0)
            {
                System.Windows.Controls.TextBlock txtbk = new System.Windows.Controls.TextBlock();
                txtbk.Text = "└";
                txtbk.FontSize = 15;
                txtbk.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                stackPanel2.Children.Add(txtbk);
            }
            else
            {
                System.Windows.Controls.TextBlock txtbk = new System.Windows.Controls.TextBlock();
                txtbk.Text = "　";
                txtbk.FontSize = 15;
                txtbk.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                stackPanel2.Children.Add(txtbk);
            }

            System.Windows.Controls.Primitives.ToggleButton tggleBtn = new System.Windows.Controls.Primitives.ToggleButton();
            tggleBtn.Content = fieldName;
            tggleBtn.Style = (System.Windows.Style)Func.GetResource("MyToggleButtonStyle", null);
            tggleBtn.Width = 80;
            // The name carries the caption so btn_del_Click can find this button again.
            tggleBtn.Name = "toggleButton_" + fieldName;
            stackPanel2.Children.Add(tggleBtn);

            this.stackPanel.Children.Add(stackPanel2);
        }

        /// <summary>
        /// Each chosen caption is matched to the first equal caption in fData, and that index picks
        /// the key, so keys keep grouplist's order.
        /// </summary>
        private void btn_submit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<string> keys = new List<string>();
            for (int i = 0; i < grouplist.Count; i++)
            {
                for (int j = 0; j < fData.Count; j++)
                {
                    FieldData fieldData = fData[j];
                    if (grouplist[i] == fieldData.C1)
                    {
                        if (m_type == 1)
                        {
                            // Example: on the trade report, a caption at index 6 maps to C14 and
                            // one at index 9 to OrderTypeString.
                            switch (j)
                            {
                                case 0:
                                    keys.Add("Date");
                                    break;
                                case 1:
                                    keys.Add("Time");
                                    break;
                                case 2:
                                    keys.Add("Account");
                                    break;
                                case 3:
                                    keys.Add("Product");
                                    break;
                                case 4:
                                    keys.Add("BuySell");
                                    break;
                                case 5:
                                    keys.Add("PositionEffectString");
                                    break;
                                case 6:
                                    keys.Add("C14");
                                    break;
                                case 7:
                                    keys.Add("Status");
                                    break;
                                case 8:
                                    keys.Add("TimeInForceString");
                                    break;
                                case 9:
                                    keys.Add("OrderTypeString");
                                    break;
                            }
                        }
                        else
                        {
                            switch (j)
                            {
                                case 0:
                                    keys.Add("ShowAccount");
                                    break;
                                case 1:
                                    keys.Add("Product");
                                    break;
                                case 2:
                                    keys.Add("ProductName");
                                    break;
                                case 3:
                                    keys.Add("CurrencyToClient");
                                    break;
                            }
                        }
                        // Stops at the first matching caption, so each chosen field adds at most
                        // one key even if two captions read the same.
                        break;
                    }
                }
            }
            // Only UserControl4_1 has SetGroup; its button clears parent_report, while the
            // report's button leaves parent_position2 set.
            if (parent_report == null && parent_position2 != null)
            {
                parent_position2.SetGroup(keys, grouplist);
            }
            // Hide also fires SetGroupWindow_IsVisibleChanged, which clears the rows and
            // grouplist.
            Hide();
        }

        /// <summary>
        /// Sends nothing to a parent; the next show reloads the groups from it.
        /// </summary>
        private void btn_cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
        }
    }
}
