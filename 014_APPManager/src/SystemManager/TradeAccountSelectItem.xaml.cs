/*
 * A row control for one trade account in a selection list. Its public fields must be set before it
 * loads, because only the Loaded handler turns them into display text. Clicking its checkbox asks
 * the static TradeAccountGroupModify.self to recompute the select-all state. The constructor shows
 * the integer or the non-integer multiplier control based on a setting.
 */
using I4Framework;
using ReadINI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ww = System.Windows;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Interaction logic for TradeAccountSelectItem.xaml
    /// </summary>
    public partial class TradeAccountSelectItem : ww.Controls.UserControl
    {
        /// <summary>
        /// These fields are read only once, in the Loaded handler, so later changes do not update
        /// the text.
        /// </summary>
        public string inventorID = "";
        public string inventorName = "";
        public string brokerID = "";
        public string account = "";
        public string accountName = "";
        public string accountType = "";
        public string status = "";
        public string orderExchange = "";


    public TradeAccountSelectItem()
    {
      this.InitializeComponent();
      
      this.checkBox.Click += this.checkBox_Click;
      this.Loaded += this.TradeAccountSelectItem_Loaded;
      // A missing setting counts as "1", so the integer multiplier is the default.
      if (Func.GetAppGlobalPermanentData("MultiplierOnlyInteger", "1", false) == "1")
      {
        intUpDown_multiplier.Visibility = Visibility.Visible;
        intUpDown_multiplier2.Visibility = Visibility.Collapsed;
      }
      else
      {
        intUpDown_multiplier.Visibility = Visibility.Collapsed;
        intUpDown_multiplier2.Visibility = Visibility.Visible;
      }
    }
    private void checkBox_Click(object sender, ww.RoutedEventArgs e)
    {
      try
      {
        TradeAccountGroupModify.self.UpdateCheckAllStatus();
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }
    private void TradeAccountSelectItem_Loaded(object sender, ww.RoutedEventArgs e)
    {
      try
      {
        // -- account ---
        if (this.account.StartsWith("1999_") || this.account.StartsWith("1998_"))
        {
          // An account starting with "1999_" or "1998_" is shown whole. Otherwise the part after
          // the first "-" is shown: "B-12345" becomes "12345", and "12345" stays "12345". A
          // non-empty accountName such as "Main" gives "12345 (Main)".
          this.text1.Text = this.account;
        }
        else
        {
          string[] array = this.account.Split(new char[]
          {
                    '-'
          });
          if (array.Length > 1)
          {
            this.text1.Text = array[1];
          }
          else
          {
            this.text1.Text = this.account;
          }
        }
          if (this.accountName != "")
          {
            this.text1.Text = this.text1.Text + " (" + this.accountName + ")";
          }
          this.text2.Text = this.inventorName;

        this.text3.Text = "(" + this.brokerID + ")";
      }
      catch (Exception ex)
      {
        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
      }
    }

    /// <summary>
    /// Marking these mouse events handled stops them from bubbling to the row's ancestor elements.
    /// </summary>
    private void intUpDown_multiplier_MouseLeftButtonDown(object sender, ww.Input.MouseButtonEventArgs e)
    {
      e.Handled = true;
    }

    private void intUpDown_multiplier_MouseLeftButtonUp(object sender, ww.Input.MouseButtonEventArgs e)
    {
      e.Handled = true;
    }

    private void intUpDown_multiplier_MouseUp(object sender, ww.Input.MouseButtonEventArgs e)
    {
      e.Handled = true;
    }
  }
}
