/*
 * Handles the "done" click of the product selector: reads the selector's combo boxes to build a
 * class key and two sub-classification keys, and drops the previous product's quote subscriptions.
 * It then asks the quote API for the product's months and each month's call symbols, and from
 * those fills shared lists and maps of months, strikes, underlyings and option symbols. On the
 * dispatcher it lays those strikes out as horizontal tables (five rows per month) or vertical
 * grids (one per month), depending on an app property. Two worker threads, each joined before the
 * next step, then subscribe quotes, greeks and history data. Finally it refreshes positions and,
 * once only, restores the order window.
 */
using CommonControl;
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using NewOrderBox;
using FastOrderBox;
using System.Resources;
using System.Runtime.Remoting;
using System.Diagnostics;
using System.Threading.Tasks;
using LogStatus = I4Framework.Define.LogStatus;

namespace OptionSheets
{
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// Runs every step in order and blocks on the dispatcher work and both worker threads
        /// before returning. An early return happens only when the months or a month's calls come
        /// back empty. Any exception not caught by an inner handler ends up in the outer catch,
        /// which only logs it.
        /// </summary>
        private void Button_Click_SelectProductDone(object sender, RoutedEventArgs e)
        {
            try
            {
                // param1 is the class key, and param2 and param3 are the sub-classification keys
                // passed to GetSymbolClassifications. Each selector child overwrites them, so the
                // last child that sets a value wins, and an empty string means that level was not
                // chosen.
                string param1 = "";
                string param2 = "";
                string param3 = "";

                //以下是有使用product select control的狀況下
                UIElementCollection collection = stackPanel_productSelector.Children;
				foreach (UserControl each in collection)
				{
					try
					{
						// The Tag holds an exchange id on entry and is overwritten with the class
						// key two lines down. A later click therefore passes that class key to
						// GetInstrumentInfo instead of the exchange id.
						string s_exchangeId = each.Tag.ToString();
						param1 = TCoreAPI.Util.GetInstrumentInfo(s_exchangeId).ClassKey;

						each.Tag = param1;

						// Finds the Border named "textbox_container" and walks its inner Panel's
						// children. A failed cast or a null SelectedItem throws into the empty
						// catch below, which skips the rest of this selector but keeps whatever
						// params were already assigned.
						foreach (UIElement uie in ((Panel)((Border)UserControl5.FindChild(each, "textbox_container")).Child).Children)
						{
							UserControl1 uc1 = uie as UserControl1;
							// Only UserControl1 children carry the combo boxes read below; any
							// other element is skipped.
							if (uc1 == null) continue;

							// param2 is set only when the first combo's key is "TC". It then takes
							// the paired B combo's key when that key is non-empty, and falls back
							// to "TC" itself otherwise.
							if (((UserControlItem)uc1.cb_productASubClassBomb.SelectedItem).Key == "TC")
							{
								if (((UserControlItem)uc1.cb_productASubClassBombB.SelectedItem).Key != "")
								{
									param2 = ((UserControlItem)uc1.cb_productASubClassBombB.SelectedItem).Key;
								}
								else
								{
									param2 = ((UserControlItem)uc1.cb_productASubClassBomb.SelectedItem).Key;
								}
							}

							// param3 is set only when the second combo has a non-empty key, and
							// the B combo's key again takes priority when it is non-empty.
							if (((UserControlItem)uc1.cb_productASubClassBomb2.SelectedItem).Key != "")
							{
								if (((UserControlItem)uc1.cb_productASubClassBomb2B.SelectedItem).Key != "")
								{
									param3 = ((UserControlItem)uc1.cb_productASubClassBomb2B.SelectedItem).Key;
								}
								else
								{
									param3 = ((UserControlItem)uc1.cb_productASubClassBomb2.SelectedItem).Key;
								}
							}
						}

						//期貨匯率期權，期權報價表下month的call，有半年期
						if (s_exchangeId == "SFE,CDL,HF_CADUSDF")
						{
							// For this one exchange id, param3 is forced to the first child's
							// second combo key, ignoring its B combo.
							param3 = ((UserControlItem)((UserControl1)((Panel)((Border)UserControl5.FindChild(each, "textbox_container")).Child).Children[0]).cb_productASubClassBomb2.SelectedItem).Key;
						}

						//HKFE, SFE due date月份
						if ((s_exchangeId.Contains("HKFE,HKFE") && param3 == "125J")
							||
							(s_exchangeId.Contains("HKFE,HSI") && param3 == "31HSIA2"))
						{
							// For these two exchange and key pairs, param3 is cleared.
							// GetSymbolClassifications then gets an empty third key, and the
							// SelectProduct property below is left unchanged.
							param3 = "";
						}
					}
					catch (Exception)
					{
					}
				}

				// The stored SelectProduct value and the alert-setting reload happen only when a
				// third-level key survived the checks above.
				if (param3 != "")
				{
					Func.SetAppCommonProperty("SelectProduct", param3);
					ReadAlertSetting();
				}


                #region 如果有的舊從筆報價 先取消報價
                // Unsubscribes the previous product. This must run before ClearData and before the
                // lists are rebuilt, because list_underlying and underlying_hot still hold the
                // previous product's values here.
                try
                {
                    if (list_underlying.Count > 0)
                    {
                        // Iterates a snapshot so the loop does not depend on list_underlying
                        // staying unchanged while unsubscribing.
                        foreach (string underLV_name in list_underlying.ToList())
                        {
                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, underLV_name);//標的物
                            Func.SystemLogger(LogStatus.FileLogOnly, this, "UnSubSymbol  " + underLV_name);
                            if (underLV_name == underlying_hot)
                            {
                                // The hot underlying also has a user-defined quote. These
                                // DataParameters match the ones built by the subscription thread
                                // further down, so the unsubscribe pairs with that earlier
                                // subscribe.
                                DataParameters dp = new DataParameters();//對該標的物報價
                                dp.Symbol = "UD.AEQ." + underlying_hot;
                                dp.SecurityType = 9;
                                dp.ExtParam = "TargetSymbol=" + underlying_hot + ";IVAge=1,30,60,90;RTHV=1,10,20,30,60";
                                QuoteAPI.UnsubQuote((int)DataKind.DATA_USEDEF_QUOTE, dp);
                                Func.SystemLogger(LogStatus.FileLogOnly, this, "UnsubQuote DATA_USEDEF_QUOTE " + dp.ExtParam);
                            }
                        }
                    }


                    //已經訂閱的基底商品，不需要再度退訂，否則又得重新訂閱一次
                    if (!list_underlying.Contains(underlying_hot))
                    {
                        // When the hot underlying was not in list_underlying, the subscription
                        // thread subscribed it through its separate branch, so it is unsubscribed
                        // separately here too.
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, underlying_hot);//標的物
                        Func.SystemLogger(LogStatus.FileLogOnly, this, "UnSubSymbol  " + underlying_hot);

                        DataParameters dp = new DataParameters();
                        dp.Symbol = "UD.AEQ." + underlying_hot;
                        dp.SecurityType = 9;
                        dp.ExtParam = "TargetSymbol=" + underlying_hot + ";IVAge=1,30,60,90;RTHV=1,10,20,30,60";
                        QuoteAPI.UnsubQuote((int)DataKind.DATA_USEDEF_QUOTE, dp);
                        Func.SystemLogger(LogStatus.FileLogOnly, this, "UnsubQuote DATA_USEDEF_QUOTE " + dp.ExtParam);
                    }

                    //SubSymbol期數
                    if (list_sub_symbol.Count > 0)
                    {
                        Parallel.ForEach(list_sub_symbol, (symbol) =>
                        {
                        });
                    }

                }
                catch (Exception ex)
                {
                    // A failure while unsubscribing is logged, and the product switch continues.
                    Func.SystemLogger(LogStatus.FileLogAndWindow, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                #endregion

                // The steps below only append to list_month, list_strike, list_underlying,
                // list_sub_symbol and the strike maps, and never clear them themselves.
                ClearData();

                #region 取得頁籤

                //　在報價表格圖表中的，若上級類別沒有動作時 要跳下一個
                if (param1 != "") this.class_key = param1;
                else if (class_key != "") param1 = class_key;
                //　在報價表格圖表中的，若上級類別沒有動作時 要跳下一個

                this.needJumpToATM = true;

                //下單視窗的欄位清掉底層key是為了去掉期數
				if(UserControl4.self != null)
				{
                    // When the order window instance exists, its data is cleared with true and
                    // old_symbol is reset, so it does not keep a symbol from the previous product.
                    UserControl4.self.ClearData(true);
                    UserControl4.self.old_symbol = "";
                }

                #endregion

                #region 取得月份
                // The result is pipe-separated entries whose first comma field is a month. An
                // empty result shows the "Failed" text on the loading border, sends "1" to the
                // selector message and returns before anything is rebuilt.
                string monthsStr = QuoteAPI.GetSymbolClassifications(param1, param2, param3, "", "");
                if (monthsStr == "")
                {
                    // The failure UI update is queued with BeginInvoke, and the handler returns
                    // without waiting for it.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        try
                        {
                            UserControl2.self.text_loading.Text = Func.GetResource("UserControlQuote.k10", "Failed").ToString();
                            UserControl2.self.border_loading.Visibility = System.Windows.Visibility.Visible;
                            //報價失敗後就可以繼續造貨了
                            Func.SendMessage(this, Define.MessageType.OptionSheets, "1", "OptionSheets_EnableProductSelector");
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.FileLogAndWindow, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                    return;
                }
                // "0" is sent once months are found. "1" is sent again on a later failure, or
                // after the subscription thread finishes.
                Func.SendMessage(this, Define.MessageType.OptionSheets, "0", "OptionSheets_EnableProductSelector");

                // For example, "M1,a|HOT,b|M2,c" yields months M1 and M2. Entries starting with
                // HOT, case-insensitively, are skipped. list_month keeps the API order, which
                // later fixes each month's row or grid position.
                foreach (string monthStr in monthsStr.Split('|'))
                {
                    string month = monthStr.Split(',')[0];
                    if (month.ToUpper().StartsWith("HOT") == false)
                    {
                        list_month.Add(month);
                        this.dict_month_strke[month] = new List<decimal>();

                        // The call list is stored in the calls field. If any month returns empty,
                        // the whole build stops, even though earlier months were already added to
                        // the lists.
                        this.calls = QuoteAPI.GetSymbolClassifications(param1, param2, param3, month, "Call");
                        if (calls == "")
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                            {
                                try
                                {
                                    UserControl2.self.text_loading.Text = Func.GetResource("UserControlQuote.k10", "Failed").ToString();
                                    UserControl2.self.border_loading.Visibility = System.Windows.Visibility.Visible;
                                    //報價失敗後就可以繼續造貨了
                                    Func.SendMessage(this, Define.MessageType.OptionSheets, "1", "OptionSheets_EnableProductSelector");
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.FileLogAndWindow, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            return;
                        }

                        #region 每個月的最後到期日
                        //報價表格頁籤增加顯示 該權利金月/該期貨月份 的實際最後到期日
                        string[] ssArray1 = calls.Split('|');
                        // The expiration date comes from the first call symbol only, and is
                        // recorded once per month; a month already in dict_month_enddate keeps its
                        // earlier date.
                        if (dict_month_enddate.ContainsKey(month)==false && ssArray1.Length > 0)
                        {
							string expirationDate_Last = TCoreAPI.Util.GetExpirationDate(ssArray1[0].Split(',')[0]).Trim();

							//報價表格回報的最後到期日改為8碼 需轉換2020/05/06
							if (expirationDate_Last.Length >= 8)
							{
								// An 8-or-more-character date such as "20200506" becomes
								// "2020/05/06". Shorter non-empty strings are stored unchanged,
								// and an empty one is not stored.
								expirationDate_Last = expirationDate_Last.Substring(0, 4) + "/" + expirationDate_Last.Substring(4, 2) + "/" + expirationDate_Last.Substring(6, 2);
							}

							if (string.IsNullOrEmpty(expirationDate_Last) == false)
							{
                                dict_month_enddate[month] = expirationDate_Last;
                            }
                        }
						#endregion


						// This first pass finds two point values. pointValue comes from a call
						// without SetPRIADJ, and pointValue_NoAdj comes from one with it. The loop
						// stops once both are positive, a failed parse leaves the value at 0, and
						// m_SetPRIADJ keeps the last non-empty adjustment seen.
						decimal pointValue = 0;
                        decimal pointValue_NoAdj = 0;
                        foreach (string info in ssArray1)
                        {
                            string code = info.Split(',')[0];

                            if(pointValue > 0 && pointValue_NoAdj > 0)
                            {
                                break;
                            }

							string settlementPrice = "";
							settlementPrice = TCoreAPI.Util.GetInstrumentInfo(code).SetPRIADJ;
                            
                            if (settlementPrice != "")
                            {
                                 m_SetPRIADJ = settlementPrice;
                            }

                            string pv = TCoreAPI.Util.GetInstrumentInfo(code).PointValue;

                            if (settlementPrice == "")
                            {
                                decimal.TryParse(pv, out pointValue);
                            }
                            else
                            {
                                decimal.TryParse(pv, out pointValue_NoAdj);
                            }
                        }

                        // The second pass turns every call symbol into strike entries, underlyings
                        // and subscription symbols.
                        foreach (string info in ssArray1)
                        {
                            string code = info.Split(',')[0];

                            //分割
                            string[] ssArray = code.Split('.');

							// The strike text is every dot segment from index 6 onward, rejoined
							// with dots. For example, "A.B.C.D.E.F.100.5" gives "100.5". With 6 or
							// fewer segments it stays empty and later parses to 0.
							string strikeString = "";
							for (int i = 6; i < ssArray.Length; i++)
							{
								if (strikeString != "")
									strikeString += ".";

								strikeString += ssArray[i];
							}

							// Each distinct underlying is kept once, for the subscription thread
							// and for the next product's unsubscription.
							string underlying = TCoreAPI.Util.GetUnderlying(code);
							if (list_underlying.Contains(underlying) == false)
								list_underlying.Add(underlying);

							// The hot underlying is chosen only while underlying_hot is empty, so
							// normally from the first call symbol whose underlying has a
							// recognised prefix.
							if (underlying_hot == "")
							{
                                Func.SystemLogger(LogStatus.FileLogOnly, this, "[GetSymbolClassifications] GetUnderlying symbol=" + code + " underlying=" + underlying);

                                // For "TC.F." underlyings, the first four segments plus "HOT" are
                                // looked up, and underlying_hot becomes the HotMonth symbol
                                // returned. For example, "TC.F.X.Y.M1" is looked up as
                                // "TC.F.X.Y.HOT"; a reply of "TC.F.X.Y.M2" sets HotMonth to "M2".
                                if (underlying.StartsWith("TC.F."))
								{
									string[] ssArray8 = underlying.Split('.');
									string u = ssArray8[0] + "." + ssArray8[1] + "." + ssArray8[2] + "." + ssArray8[3] + "." + "HOT";
									this.underlying_hot = u;
									string hotmonth = TCoreAPI.Util.GetInstrumentInfo(underlying_hot).HotMonth;
									this.underlying_hot = hotmonth;

									string[] ssArray_R = hotmonth.Split('.');
									if (ssArray_R.Length > 4)
										this.HotMonth = ssArray_R[4];

                                    Func.SystemLogger(LogStatus.FileLogOnly, this, "[GetSymbolClassifications] GetUnderlying 1 symbol=" + code + " underlying_hot=" + underlying);
                                }
								else if (underlying.StartsWith("TC.S."))
								{
									// A "TC.S." underlying is used as the hot symbol itself, and
									// HotMonth is the fifth segment of its HotMonth info when
									// there is one.
									this.underlying_hot = underlying;
									string[] ssArray_R = TCoreAPI.Util.GetInstrumentInfo(underlying_hot).HotMonth.Split('.');
									if (ssArray_R.Length > 4)
										this.HotMonth = ssArray_R[4];

                                    Func.SystemLogger(LogStatus.FileLogOnly, this, "[GetSymbolClassifications] GetUnderlying 2 symbol=" + code + " underlying_hot=" + underlying);
                                }
								
								// This is sent even when neither prefix matched. In that case
								// underlying_hot stays empty and the next call symbol tries again.
								Func.SendMessage(this, Define.MessageType.OptionSheets, underlying_hot, "OptionSheets_ChangeUnderlyingHot");
							}

							// Each call is queued together with its put, formed by replacing ".C."
							// with ".P.". A symbol without ".C." is added twice unchanged.
							list_sub_symbol.Add(code);
							list_sub_symbol.Add(code.Replace(".C.", ".P."));

							// A call with a settlement adjustment gets a shifted decimal strike
							// column, so it stays apart from plain strikes of the same number.
							string settlementPrice = TCoreAPI.Util.GetInstrumentInfo(code).SetPRIADJ;
							if (settlementPrice != "")
							{

                                string[] ssArray7 = code.Split('.');
                                decimal d = 0;
                                decimal.TryParse(strikeString, out d);//如果沒結算價 則直接以此值帶入historical chart
                                decimal d_strikePrice_col = d;
                                // When both point values are known, the column is round(d × NoAdj
                                // / pv, tick decimals) × pv / NoAdj. For example, with d=101.3,
                                // pv=50, NoAdj=40 and tick "0.5": 81.04 rounds to 81.0, which
                                // gives 101.25.
                                if (pointValue > 0 && pointValue_NoAdj > 0)
                                {
                                    //需帶小數點沒有被進位的值到Historical chart
                                    int i = 0;
                                    //TXO 550.61934物件參考設定為執行個體

                                    string tmp1 = TCoreAPI.Util.GetInstrumentInfo(underlying).TickSize;
                                    // The decimal count is the number of digits after the tick's
                                    // dot. For example, "0.05" gives 2, while a tick with no dot,
                                    // or a dot at position 0, gives 0.
                                    if (tmp1.IndexOf('.') > 0)
                                    {
                                        tmp1 = tmp1.Substring(tmp1.IndexOf('.') + 1);
                                        i = tmp1.Length;
                                    }
                                    d_strikePrice_col = Math.Round((d * pointValue_NoAdj / pointValue), i, MidpointRounding.AwayFromZero) * pointValue / pointValue_NoAdj;
                                }
                                else
                                {
                                    string tmp1 = TCoreAPI.Util.GetInstrumentInfo(underlying).TickSize;
                                    decimal i;
                                    if (decimal.TryParse(tmp1, out i))
                                    {
                                        // Without both point values, the column is offset by a
                                        // twentieth of the tick. For example, 100 with tick 0.5
                                        // becomes 100.025, so for any non-zero tick it never
                                        // equals the plain d of an unadjusted strike.
                                        d_strikePrice_col = d_strikePrice_col + (i / 20);
                                    }
                                    else
                                    {
                                        // When the tick does not parse, a fixed 0.00005 offset is
                                        // used instead.
                                        d_strikePrice_col = d_strikePrice_col + (0.00001M * 5);
                                    }
                                }


                                //為了配合小數點問題左邊數值可能會有變動，所以需要去轉換
                                strike_strikePrice_map[d_strikePrice_col] = d + settlementPrice;


                                // The map above concatenates the decimal d with the settlement
                                // string; for example, 100 and "X" give the display text "100X".
                                // That text is what the tables show for this column instead of the
                                // decimal.
                                if (list_strike.Contains(d_strikePrice_col) == false) list_strike.Add(d_strikePrice_col);
                                if (dict_month_strke[month].Contains(d_strikePrice_col) == false)
                                    dict_month_strke[month].Add(d_strikePrice_col);

                                if (ssArray7.Length >= 4)
                                {
                                    string productType = ssArray7[0] + "." + ssArray7[1] + "." + ssArray7[2] + "." + ssArray7[3];

                                    // The product type is keyed by the fifth symbol segment plus
                                    // the column decimal, so the same strike in different months
                                    // gets separate keys.
                                    dict_month_strike_productType[ssArray7[4] + "." + d_strikePrice_col] = productType;
                                }

                                // This maps the raw strike text plus the adjustment string back to
                                // the shifted column decimal.
                                this.dict_strikeString_to_strikeDecimal[strikeString + settlementPrice] = d_strikePrice_col;
							}
							else
							{
								// An unadjusted strike uses its parsed value directly as the
								// column key, and its text maps to that same value.
								decimal d = 0;
								decimal.TryParse(strikeString, out d);
								if (list_strike.Contains(d) == false)
									list_strike.Add(d);

								if (this.dict_month_strke.ContainsKey(month) == true && dict_month_strke[month].Contains(d) == false)
									dict_month_strke[month].Add(d);

								string[] ssArray7 = code.Split('.');
								if (ssArray7.Length >= 4)
								{
									string productType = ssArray7[0] + "." + ssArray7[1] + "." + ssArray7[2] + "." + ssArray7[3];

									dict_month_strike_productType[ssArray7[4] + "." + d] = productType;
								}

								this.dict_strikeString_to_strikeDecimal[strikeString] = d;
							}

						}
                    }
                }

                // Sent after every month has been parsed and before any table is built.
                Func.SendMessage(this, Define.MessageType.OptionSheets, null, "OptionSheets_ChangeProduct");
				#endregion


				#region 建立表格
				try
				{
					// "0" selects horizontal tables, and any other value selects vertical grids.
					// The property is read again inside the dispatcher work.
					isVertical = Func.GetAppCommonProperty("OptionSheet_isVertical", "0").ToString();

					//必須經過排序ㄏㄏ
					list_strike.Sort();
					// list_strike is sorted ascending, so a strike's index matches its table
					// column or row. Each month's own strike list is sorted the same way.
					foreach (string month in dict_month_strke.Keys)
						dict_month_strke[month].Sort();

					// Wait blocks until the tables are built, so the subscription threads below
					// never start before the tables exist.
					Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
					{
						try
						{
							//将报价表格做分段读入，不然容易超档而抛错
							bool isNeedCreate = true;
							//穷举dict_quoteTable，看是否含当前模式与报价类别的数据，有则不须重新创建表格，仅更新数据
                            foreach (string quTable in dict_quoteTable.Keys)
							{
                                // If any cached table key starts with query_key, existing tables
                                // are reused. In that case all column, row and strike-header setup
                                // below is skipped and only the data gets refreshed.
                                if (quTable.StartsWith(this.query_key))
								{
                                    isNeedCreate = false;
                                    break;
								}
							}

							isVertical = Func.GetAppCommonProperty("OptionSheet_isVertical", "0").ToString();
							// In horizontal mode each month owns five consecutive rows in every
							// tab's table: its header and then four quote rows. For example, month
							// index 2 starts at row 10.
							if (isVertical == "0")
							{
								//產品類別
								foreach (string month in list_month.ToList())
								{
									int month_index = list_month.IndexOf(month);

									//頁籤
									foreach (TabItem ti in UserControl2.self.tabControl.Items)
									{
										UserControlQuoteTable uct = null;
										//tag1是data日期類別，tag2則是決定表格的內容呈現
										string tag2 = ti.Tag.ToString();

										//此模式及對應月份，若已有相關報價表則直接抓取
										if (dict_quoteTable.ContainsKey(query_key + tag2))
										{
											// A cached table has its datas published under the tab
											// tag. A newly created table is only cached in
											// dict_quoteTable here.
											uct = dict_quoteTable[query_key + tag2];
											dict_quoteTableDatas[tag2] = uct.datas;
										}
										else
										{
											uct = new UserControlQuoteTable(tag2);
											uct.Tag = tag2;
											//dict_quoteTable為pubilc static，讓外部呼叫
											dict_quoteTable[query_key + tag2] = uct;
										}
										ti.Content = uct;

										if (isNeedCreate == true)
										{
											#region 設定表格格數 與 寬度
											// The grid keeps one column for the row titles plus
											// one per strike. Added columns bind to "Data{n}" and
											// take the "DataCellStyle{n}" resource, which is null
											// when that resource is missing, and surplus columns
											// are removed from the end.
											while (list_strike.Count + 1 > uct.dataGrid.Columns.Count)
											{
												try
												{
													DataGridTextColumn dgc = new DataGridTextColumn();
													dgc.Width = 0;
													dgc.MinWidth = 0;

													int column_index = uct.dataGrid.Columns.Count;
													System.Windows.Data.Binding bd = new System.Windows.Data.Binding("Data" + column_index);
													dgc.Binding = bd;

													Style s = uct.Resources["DataCellStyle" + column_index] as Style;
													dgc.CellStyle = s;

													uct.dataGrid.Columns.Add(dgc);
												}
												catch (Exception ex)
												{
													Func.SystemLogger(LogStatus.FileLogAndWindow, this, ex.Message + Environment.NewLine + ex.StackTrace);
												}
											}
											while (uct.dataGrid.Columns.Count > list_strike.Count + 1)
											{
												uct.dataGrid.Columns.Remove(uct.dataGrid.Columns.Last());
											}

											// Every strike column, but not the title column, is
											// reset to width 0 and then set to Auto with a minimum
											// of 60.
											for (int i = 1; i <= list_strike.Count; i++)
											{
												if (i <= uct.dataGrid.Columns.Count - 1)
												{
													uct.dataGrid.Columns[i].Width = 0;
													uct.dataGrid.Columns[i].MinWidth = 0;
													uct.dataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
													uct.dataGrid.Columns[i].MinWidth = 60;
												}
											}

											#endregion

											#region 報價資料
											string call_s1 = "", call_s2 = "", put_s1 = "", put_s2 = "";

											string tag = uct.Tag.ToString();
											// The tab tag picks the row titles: price and IV for
											// "TradingPrice_IV", long and short for "Position",
											// and buy and sell for every other tag.
											if (tag == "TradingPrice_IV")
											{
												call_s1 = Func.GetResource("UserControlQuote.k06", "Trading Price").ToString() + " Call";
												call_s2 = Func.GetResource("UserControlQuote.k07", "IV").ToString() + " Call";
												put_s1 = Func.GetResource("UserControlQuote.k06", "Trading Price").ToString() + " Put";
												put_s2 = Func.GetResource("UserControlQuote.k07", "IV").ToString() + " Put";
											}
											else if (tag == "Position")
											{
												call_s1 = Func.GetResource("UserControlQuote.k08", "Long").ToString() + " Call";
												call_s2 = Func.GetResource("UserControlQuote.k09", "Short").ToString() + " Call";
												put_s1 = Func.GetResource("UserControlQuote.k08", "Long").ToString() + " Put";
												put_s2 = Func.GetResource("UserControlQuote.k09", "Short").ToString() + " Put";
											}
											else
											{
												call_s1 = Func.GetResource("UserControlQuote.k01", "Buy Call").ToString();
												call_s2 = Func.GetResource("UserControlQuote.k02", "Sell Call").ToString();
												put_s1 = Func.GetResource("UserControlQuote.k03", "Buy Put").ToString();
												put_s2 = Func.GetResource("UserControlQuote.k04", "Sell Put").ToString();
											}

											// Adds the month header row, with the month's
											// expiration date when one was recorded, followed by
											// the four quote rows.
											QuoteTableData qtd = new QuoteTableData();
											qtd.Title = month;
											qtd.Month = month;
											uct.datas.Add(qtd);

											//報價表格頁籤增加顯示 該權利金月/該期貨月份 的實際最後到期日
											//新增過期點
											qtd.ExpandarVisibility = System.Windows.Visibility.Visible;
											if (dict_month_enddate.ContainsKey(month))
											{
												qtd.EndDate = dict_month_enddate[month];
											}

											qtd = new QuoteTableData();
											qtd.Title = call_s1;
											qtd.Month = month;
											uct.datas.Add(qtd);

											qtd = new QuoteTableData();
											qtd.Title = call_s2;
											qtd.Month = month;
											uct.datas.Add(qtd);

											qtd = new QuoteTableData();
											qtd.Title = put_s1;
											qtd.Month = month;
											uct.datas.Add(qtd);

											qtd = new QuoteTableData();
											qtd.Title = put_s2;
											qtd.Month = month;
											uct.datas.Add(qtd);
											#endregion
										}
									}

									//履約價
									if(isNeedCreate == true)
									{
										// Fills each month's header row with strike labels across
										// every tab. Only strikes listed for that month get a
										// label, so other columns stay blank.
										foreach (decimal strike in list_strike)
										{
											int strike_index = list_strike.IndexOf(strike);

											//頁籤
											foreach (TabItem ti in UserControl2.self.tabControl.Items)
											{
												UserControlQuoteTable uct = null;
												//tag1是data日期類別，tag2則是決定表格的內容呈現
												string tag2 = ti.Tag.ToString();

												if (dict_quoteTable.ContainsKey(query_key + tag2) == true)
												{
													uct = dict_quoteTable[query_key + tag2];
												}
												if (uct != null)
												{
													int screen_row = month_index * 5;
													for (int i = 0; i < 50; i++)
													{
														// Styles a fixed 50 cells of the header row,
														// whatever the strike count.
														uct.datas[screen_row].SetColor(i, (int)Define.DataGridRow0Type.StyleType);
													}

													uct.datas[screen_row].RowColor = 5;
													uct.datas[screen_row].DataAlign = HorizontalAlignment.Center;
													if (dict_month_strke[month].Contains(strike))
													{
														//strike_strikePrice_map若不含索引值，會抓到預設為0的數據顯示，會造成中間值消失
														string s = "";
														// An adjusted strike shows its settlement-suffixed
														// text. Any other strike shows its decimal.
														if (strike_strikePrice_map.ContainsKey(strike))
														{
															s = strike_strikePrice_map[strike];
														}
														else
														{
															s = strike.ToString();
														}
														uct.datas[screen_row].SetData(strike_index, s);
													}
												}
												else
												{
													// Tabs with no cached table are only traced and
													// skipped.
													Trace.WriteLine("null");
												}
											}
										}
									}
								}
							}

							//直式
							#region 直式
							if (isVertical != "0")
							{
								// Both month-keyed dictionaries are rebuilt below for the current
								// product.
								dic_Month2DGFV.Clear();
								dic_Month2ATM.Clear();

                                //頁籤
                                foreach (TabItem ti in UserControl2.self.tabControl.Items)
								{
                                    UserControlQuoteTableVertical uct = null;
                                    // An empty tab gets a new vertical control. A tab whose
                                    // content is another control type casts to null and is
                                    // skipped.
                                    if (ti.Content == null)
                                    {
                                        uct = new UserControlQuoteTableVertical();
                                        uct.Tag = ti.Tag.ToString();
                                        ti.Content = uct;
                                    }
                                    else
                                    {
                                        uct = ti.Content as UserControlQuoteTableVertical;
                                    }

                                    if (uct != null)
									{
                                        #region 設定表格格數 與 寬度
                                        // The condition reduces to list_month.Count being greater
                                        // than the child count, so one DataGridForVertical is
                                        // added per month. Its columns 0, 1, 3 and 4 get the call
                                        // and put titles, and its grid events are forwarded to the
                                        // tab's control.
                                        while (list_month.Count + 1 > uct.UserControlQuoteTableVertical_Panel.Children.Count + 1)
                                        {
                                            try
                                            {
												//報價類型標題設定
												string call_s1 = "", call_s2 = "", put_s1 = "", put_s2 = "";
												string tag = uct.Tag.ToString();
												if (tag == "TradingPrice_IV")
												{
													call_s1 = Func.GetResource("UserControlQuote.k06", "Trading Price").ToString() + " Call";
													call_s2 = Func.GetResource("UserControlQuote.k07", "IV").ToString() + " Call";
													put_s1 = Func.GetResource("UserControlQuote.k06", "Trading Price").ToString() + " Put";
													put_s2 = Func.GetResource("UserControlQuote.k07", "IV").ToString() + " Put";
												}
												else if (tag == "Position")
												{
													call_s1 = Func.GetResource("UserControlQuote.k08", "Long").ToString() + " Call";
													call_s2 = Func.GetResource("UserControlQuote.k09", "Short").ToString() + " Call";
													put_s1 = Func.GetResource("UserControlQuote.k08", "Long").ToString() + " Put";
													put_s2 = Func.GetResource("UserControlQuote.k09", "Short").ToString() + " Put";
												}
												else
												{
													call_s1 = Func.GetResource("UserControlQuote.k01", "Buy Call").ToString();
													call_s2 = Func.GetResource("UserControlQuote.k02", "Sell Call").ToString();
													put_s1 = Func.GetResource("UserControlQuote.k03", "Buy Put").ToString();
													put_s2 = Func.GetResource("UserControlQuote.k04", "Sell Put").ToString();
												}
                                                //初始化表格頁面
                                                var td = new DataGridForVertical();
                                                td.VerticalDatagrid.Columns[0].Header = call_s1;
                                                td.VerticalDatagrid.Columns[1].Header = call_s2;
                                                td.VerticalDatagrid.Columns[3].Header = put_s1;
                                                td.VerticalDatagrid.Columns[4].Header = put_s2;
                                                td.VerticalDatagrid.SelectedCellsChanged += uct.DataGrid_SelectedCellsChanged;
                                                td.VerticalDatagrid.MouseLeftButtonUp += uct.DataGrid_MouseLeftButtonUp;
                                                td.VerticalDatagrid.MouseDoubleClick += uct.DataGrid_MouseDoubleClick;
                                                td.VerticalDatagrid.PreviewKeyDown += uct.DataGrid_PreviewKeyDown;
                                                uct.UserControlQuoteTableVertical_Panel.Children.Add(td);
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.FileLogAndWindow, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
										
										// Removes trailing grids left over from a product that had
										// more months.
										while (uct.UserControlQuoteTableVertical_Panel.Children.Count > list_month.Count)
										{
											uct.UserControlQuoteTableVertical_Panel.Children.Remove(
												uct.UserControlQuoteTableVertical_Panel.Children[uct.UserControlQuoteTableVertical_Panel.Children.Count - 1] 
												);
                                        }
                                        #endregion

										//要先清除所有大月份yyyyMM之存储值，避免用vertical顯示後再變成horizontal顯示時，因相通yyyyMM而被當成StrikePrice來提取
										uct.m_dicMonth2data.Clear();
										foreach (string month in list_month.ToList())
										{
											int month_index = list_month.IndexOf(month);

											//取出month tab上對應之GridView
											DataGridForVertical td = uct.UserControlQuoteTableVertical_Panel.Children[month_index] as DataGridForVertical;

                                            if (this.dic_Month2DGFV.ContainsKey(month) == false)
                                            {
                                                this.dic_Month2DGFV[month] = new List<DataGridForVertical>();
                                            }
                                            // dic_Month2DGFV collects each tab's grid for a month,
                                            // so every list holds one entry per vertical tab.
                                            this.dic_Month2DGFV[month].Add(td);

                                            td.VerticalDatagrid.Tag = month;
                                            td.m_qtvd.Month = month;

											if (dict_month_enddate.ContainsKey(month))
											{
												td.m_qtvd.EndDate = dict_month_enddate[month];
											}

											td.m_qtvd.ClearIV();
											ObservableCollection<QuoteTableVerticalData> list = new ObservableCollection<QuoteTableVerticalData>();

											foreach (decimal strike in list_strike)
											{
												//表格上對應之Column
												int strike_index = list_strike.IndexOf(strike);

												QuoteTableVerticalData qd = new QuoteTableVerticalData();

												qd.SetColor((int)Define.VerticalDataGridRowType.Data3, (int)Define.DataGridRow0Type.StyleType);

												// Every strike gets a row, so each month's list has
												// list_strike.Count rows in sorted order. A strike
												// missing from a month gets blank text and
												// StrikePrice 0.
												if (dict_month_strke[month].Contains(strike))
												{
													string s = "";
													if (strike_strikePrice_map.ContainsKey(strike))
													{
														s = strike_strikePrice_map[strike];
													}
													else
													{
														s = strike.ToString();
													}
													qd.Data3 = s;
													qd.StrikePrice = strike;
													//SetColor去掉tag2影響

													list.Add(qd);
												}
												else
												{
													//填入空字串避免剩下前一品項
													qd.Data3 = "";
													qd.StrikePrice = 0;

													//改為全數加入，不然會造成m_dicMonth2data就少了一個數據，在horizontal模式下為NULL，抓取該月份對應之m_dicMonth2data會出錯
													list.Add(qd);
												}

											}

											td.VerticalDatagrid.ItemsSource = list;
											// The same collection is both the grid's source and
											// the entry in m_dicMonth2data, published below under
											// the tab tag.
											uct.m_dicMonth2data[list_month[month_index]] = list;
										}

										//將表格資料放入Dictionary
										dict_quoteTableVerticalDatas[uct.Tag.ToString()] = uct.m_dicMonth2data;
                                    }
                                }
                            }
							#endregion

							// The loading border is hidden only when the build finishes; an
							// exception skips this line and is just logged.
							UserControl2.self.border_loading.Visibility = System.Windows.Visibility.Collapsed;
						}
						catch (Exception ex)
						{
							Func.SystemLogger(LogStatus.FileLogAndWindow, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					})).Wait();


					//for HOT SubGreeks 
					System.Threading.Thread t1 = new System.Threading.Thread(delegate ()
					{
						// Subscribes every underlying. The hot one also gets the user-defined
						// quote, with parameters matching the unsubscription at the start of the
						// next product change.
						try
						{
							foreach (string s in list_underlying)
							{
								TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, s);//標的物
								Func.SystemLogger(LogStatus.FileLogOnly, this, "SubSymbol  " + s);

								if (s == underlying_hot)
								{
									DataParameters dp = new DataParameters();//對該標的物報價
									dp.Symbol = "UD.AEQ." + underlying_hot;
									dp.SecurityType = 9;
									dp.ExtParam = "TargetSymbol=" + underlying_hot + ";IVAge=1,30,60,90;RTHV=1,10,20,30,60";
									QuoteAPI.SubQuote((int)DataKind.DATA_USEDEF_QUOTE, dp);
									Func.SystemLogger(LogStatus.FileLogOnly, this, "SubQuote DATA_USEDEF_QUOTE " + dp.ExtParam);
								}
							}

							// A hot underlying that none of the calls referenced is subscribed
							// here, which is why the unsubscription handles that case separately.
							if (list_underlying.Contains(underlying_hot) == false)
							{
								TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, underlying_hot);//for HOT SubGreeks
								Func.SystemLogger(LogStatus.FileLogOnly, this, "SubSymbol  " + underlying_hot);

								DataParameters dp = new DataParameters();//for hot-greek
								dp.Symbol = "UD.AEQ." + underlying_hot;
								dp.SecurityType = 9;
								dp.ExtParam = "TargetSymbol=" + underlying_hot + ";IVAge=1,30,60,90;RTHV=1,10,20,30,60";
								QuoteAPI.SubQuote((int)DataKind.DATA_USEDEF_QUOTE, dp);
								Func.SystemLogger(LogStatus.FileLogOnly, this, "SubQuote DATA_USEDEF_QUOTE " + dp.ExtParam);
							}

							//SubSymbol期數
							foreach (string s in list_sub_symbol.ToList())
							{
								// Each call and put symbol is subscribed, and greeks are
								// subscribed for it too.
								TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, s);
								TCoreAPI.Quote.SubGreeks(QuoteAPI, s);
							}

							// The selector message gets "1" only after all these subscriptions
							// succeed; an exception skips it and is logged.
							Func.SendMessage(this, Define.MessageType.OptionSheets, "1", "OptionSheets_EnableProductSelector");
						}
						catch (Exception ex)
						{
							Func.SystemLogger(LogStatus.FileLogAndWindow, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					});
					t1.Start();
					// Join blocks the handler until the thread ends, so the OHLC thread never
					// overlaps with these subscriptions.
					t1.Join();

					//補回原本沒有用其他執行緒做的工作
					System.Threading.Thread t2 = new System.Threading.Thread(delegate ()
					{
						// The inner work does not use month, so the same subscriptions run once
						// for each non-HOT month.
						try
						{
							#region 訂閱行情ohlc

							//取得履約價格
							foreach (string monthStr in monthsStr.Split('|'))
							{
								string month = monthStr.Split(',')[0];
								if (month.ToUpper().StartsWith("HOT") == false)
								{
									#region ohlc
									//ProductType, Month, Strike, CallPut

									{
										//每次點scroll一併訂閱報價以及拿tick等行情
										List<string> getStocksHisInfoCodes = new List<string>();

										foreach (string code in this.list_sub_symbol)
										{
											// A symbol counts only if it contains "C." or "P."
											// followed by a strike value. For an adjusted strike
											// that value is the parsed display text, or 0 if that
											// text does not parse. For example, strike 100 matches
											// "C.100".
											bool isValidCode = false;
											foreach (decimal strike in list_strike)
											{
												decimal strikePrice = 0;
												if (strike_strikePrice_map.ContainsKey(strike))
												{
													decimal.TryParse(strike_strikePrice_map[strike], out strikePrice);
												}
												else
												{
													strikePrice = strike;
												}

												if (code.Contains("C." + strikePrice) || code.Contains("P." + strikePrice))
												{
													//已為有效代碼，跳出
													isValidCode = true;
													break;
												}
											}

											if (isValidCode == false) continue;

											TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)DataKind.DATA_OHLC, code, "1");

											// The collected symbols are later pipe-joined and sent
											// in three single subscriptions: today's ticks,
											// today's one-minute bars and today's daily bars.
											getStocksHisInfoCodes.Add(code);
										}

										//同一行情商品tick lastvol部分較會重疊icount，為避免刷單，採用single而非multiple
										TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)DataKind.DATA_SINGLE_HIS_OHLC_WITH_TICK, string.Join("|", getStocksHisInfoCodes), ((int)(int)DataParameters.HisData.TICK).ToString() + ";" + ((int)DataParameters.HisOHLCVDateType.Today).ToString());
											//一併訂閱分鐘， bar 1min
										TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)DataKind.DATA_SINGLE_HIS_OHLC_WITH_TICK, string.Join("|", getStocksHisInfoCodes), ((int)(int)DataParameters.HisData.bar).ToString() + ";" + ((int)DataParameters.HisOHLCVDateType.Today).ToString() + ";" + ((int)DataParameters.HisOHLCVPeriodValue.OneMin).ToString());
											//一併訂閱日 bar 1day
										TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)DataKind.DATA_SINGLE_HIS_OHLC_WITH_TICK, string.Join("|", getStocksHisInfoCodes), ((int)(int)DataParameters.HisData.bar).ToString() + ";" + ((int)DataParameters.HisOHLCVDateType.Today).ToString() + ";" + ((int)DataParameters.HisOHLCVPeriodValue.Daily).ToString());
									}
									#endregion
								}
							}

							#endregion
						}
						catch (Exception ex)
						{
							Func.SystemLogger(LogStatus.FileLogAndWindow, this, ex.Message + Environment.NewLine + ex.StackTrace);
						}
					});
					t2.Start();
					// Joined before positions are refreshed, so UpdatePositionData runs after the
					// history subscriptions are sent.
					t2.Join();

					UpdatePositionData();

					if (this.isFirstRestoreOrderWin)//先判斷入當初要不要打開，然後再設定false
					{
						// The flag is cleared before the call, so the window is restored at most
						// once, even if RestoreOrderWindow throws.
						this.isFirstRestoreOrderWin = false;
						this.RestoreOrderWindow();
					}
				}
				catch (Exception ex)
				{
					// Errors from table building or subscribing are logged without undoing the
					// data already loaded.
					Func.SystemLogger(LogStatus.FileLogAndWindow, this, ex.Message + Environment.NewLine + ex.StackTrace);
				}
				#endregion
			}
			catch(Exception ex)
			{
				Func.SystemLogger(LogStatus.FileLogAndWindow, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
            
        }
    }
}
