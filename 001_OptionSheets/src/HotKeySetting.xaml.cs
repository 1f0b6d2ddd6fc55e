/*
 * Renders the current hotkey bindings as read-only keycap visuals. The constructor passes each
 * binding string from MainControl to SetHotKey, together with the panel that displays it.
 * SetHotKey clears the panel and splits the string into alternative combinations, then each
 * combination into keys. It replaces a set of Oem key names with their printed symbols. It then
 * appends one KeyBoardLetter per key, with "+" text between keys of one combination and " / "
 * between alternatives. The strings are read only here, so a later change to a binding appears
 * only in a new instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;

namespace OptionSheets
{
    /// <summary>
    /// HotKeySetting.xaml 的互動邏輯
    /// </summary>
    public partial class HotKeySetting : UserControl
    {
        public HotKeySetting()
        {
            InitializeComponent();

            SetHotKey(MainControl.HotKey_ChangeProduct, stackPanel1);
            SetHotKey(MainControl.HotKey_ChangeQuoteToRightOne, stackPanel2);
            SetHotKey(MainControl.HotKey_ChangeQuoteToLeftOne, stackPanel3);
            SetHotKey(MainControl.HotKey_MoveCell, stackPanel4);
            SetHotKey(MainControl.HotKey_MoveOuterCell, stackPanel5);
            SetHotKey(MainControl.HotKey_SelectMultiQuoteCell, stackPanel6);
            SetHotKey(MainControl.HotKey_CancelSelectCell, stackPanel7);
            SetHotKey(MainControl.HotKey_ChangeOrderQty, stackPanel8);
            SetHotKey(MainControl.HotKey_ChangePriceType, stackPanel9);
            SetHotKey(MainControl.HotKey_ChangeOrderTick, stackPanel10);
            // Panel numbers are XAML names and need not follow call order; stackPanel24 is filled
            // between stackPanel10 and stackPanel11.
            SetHotKey(MainControl.HotKey_ShowBidAskVolume, stackPanel24);
            SetHotKey(MainControl.HotKey_ChangeBrokerMode, stackPanel11);

            SetHotKey(MainControl.HotKey_NewOrder, stackPanel12);
            SetHotKey(MainControl.HotKey_CancelAllOrder, stackPanel13);
            SetHotKey(MainControl.HotKey_CancelBuyOrder, stackPanel14);
            SetHotKey(MainControl.HotKey_CancelSellOrder, stackPanel15);
            SetHotKey(MainControl.HotKey_ChangeToFiveOrder, stackPanel16);


            SetHotKey(MainControl.HotKey_FiveBuy, stackPanel17);
            SetHotKey(MainControl.HotKey_FiveSell, stackPanel18);
            SetHotKey(MainControl.HotKey_FiveMarketBuy, stackPanel19);
            SetHotKey(MainControl.HotKey_FiveMarketSell, stackPanel20);
            SetHotKey(MainControl.HotKey_FiveCancelAllOrder, stackPanel21);
            SetHotKey(MainControl.HotKey_FiveCancelBuyOrder, stackPanel22);
            SetHotKey(MainControl.HotKey_FiveCancelSellOrder, stackPanel23);

            SetHotKey(MainControl.HotKey_FiveChangeQuote1, stackPanel25);

        }

        /// <summary>
        /// Alternatives are separated by the ideographic comma '、' and keys within one by '+'.
        /// Example: "Ctrl+OemPlus、Ctrl+OemMinus" yields Ctrl, "+", a "+" keycap, " / ", Ctrl, "+",
        /// a "-" keycap.
        /// </summary>
        private void SetHotKey(string key , StackPanel stackPanel)
        {
            try
            {
                // Clearing first makes a repeat call replace the panel's content rather than
                // append to it.
                stackPanel.Children.Clear();
                var keys = key.Split('、');
                foreach (var k in keys)
                {
                    // Trimming each part tolerates spacing such as "Ctrl + A".
                    var ks = k.Trim().Split('+');
                    for (int i = 0; i < ks.Length; i++)
                    {
                        var s = ks[i].Trim();
                        // Empty parts, from doubled or trailing separators, add nothing, not even
                        // a separator.
                        if (s.Trim() == "")
                            continue;

                        // Names outside this table, such as letters or modifiers, are shown
                        // exactly as written.
                        switch (s)
                        {
                            case "OemPlus":
                                s = "+";
                                break;
                            case "OemMinus":
                                s = "-";
                                break;
                            case "OemComma":
                                s = ",";
                                break;
                            case "OemOpenBrackets":
                                s = "[";
                                break;
                            case "Oem6":
                                s = "]";
                                break;
                            case "Oem5":
                                s = @"\";
                                break;
                            case "Oem1":
                                s = ";";
                                break;
                            case "OemQuotes":
                                s = "'";
                                break;
                            case "OemQuestion":
                                s = "/";
                                break;
                            case "Oem3":
                                s = "`";
                                break;
                            case "OemPeriod":
                                s = ".";
                                break;
                            default:
                                break;
                        }

                        // blPush records that a "+" was just added, so the " / " check below is
                        // skipped for keys after the first in a combination.
                        bool blPush = false;

                        if (i > 0)
                        {
                            TextBlock k1 = new TextBlock();
                            k1.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            k1.Text = "+";
                            // Only under the Dark theme does the "+" text get an explicit
                            // foreground brush; otherwise it keeps the inherited one.
                            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                            {
                                k1.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                            stackPanel.Children.Add(k1);

                            blPush = true;
                        }

                        // Reached only for the first key of a combination; anything already in the
                        // panel belongs to an earlier alternative, so " / " separates them.
                        if (blPush == false && stackPanel.Children.Count > 0)
                        {
                            TextBlock k1 = new TextBlock();
                            k1.Text = " / ";
                            stackPanel.Children.Add(k1);
                        }

                        KeyBoardLetter kb = new KeyBoardLetter(s);
                        stackPanel.Children.Add(kb);

                    }

                }
            }
            catch (Exception ex)
            {
                // A null binding string makes key.Split throw; the error is logged and the panel
                // keeps whatever was added before the failure.
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
