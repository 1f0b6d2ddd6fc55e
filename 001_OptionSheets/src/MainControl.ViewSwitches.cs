/*
 * Refreshes the option quote sheets when the framework broadcasts one of two settings changes.
 * "OptionSheets_ShowBidAskVolume" walks every strike and month pair. For each pair it builds the
 * call and put keys and copies implied volatility, its change, bid/ask and time value from the
 * shared price dictionaries into whichever table form is registered. It then has every tab
 * re-measure its column widths. "OptionSheets_TransWay" swaps each tab between the horizontal and
 * vertical table controls, clears both table registries and re-clicks the selected option button
 * so the sheet reloads. Any exception is logged rather than rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static I4Framework.Define;
using I4Framework;
using CommonControl;
using NewOrderBox;
using FastOrderBox;
using Xceed.Wpf.Toolkit;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Windows.Controls.Primitives;

namespace OptionSheets
{
	/// <summary>
	/// MainControl.xaml 的互動邏輯
	/// </summary> 
	public partial class MainControl : UserControl
	{
		/// <summary>
		/// Called by the framework with a group name that picks the action; MsgType and MsgData are
		/// not read. A null Group makes ToString throw, and the catch at the end logs that. Work
		/// done before an exception stays in place: cells already written keep their new text and
		/// tabs already swapped stay swapped.
		/// </summary>
		public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
		{
			try
			{
				// Rewrites every cell so that each one gets or loses the " (volume)" suffix,
				// according to the current ShowBidAskVolume value. The values come from the cached
				// dictionaries, not from a fresh quote request.
				if (Group.ToString() == "OptionSheets_ShowBidAskVolume")
				{
					// The outer loop runs over strike indexes and the inner loop over month
					// indexes. So i is the data row passed to SetData, and x picks the block of
					// five columns for that month in the horizontal layout.
					for (int i = 0; i < list_strike.Count; i++)
					{
						for (int x = 0; x < list_month.Count; x++)
						{
							if (i < 0 || x < 0)
							{
								continue;
							}
							// Pair keys are built as month + "." + strikePrice. A decimal's text
							// keeps its scale, so 18000.0 and 18000 give different keys. Both key
							// parts must be formatted the same way as wherever the dictionaries
							// are filled.
							decimal strikePrice = list_strike[i];
							string month = list_month[x];
							// key is rebuilt for the call and then for the put in every section.
							// tableKey names the quote table that the section writes to.
							string key = "";
							string tableKey = "";

							#region BIV_SIV
							{
								// Each of the four sections handles one table kind. Each first
								// tries the horizontal registry and falls back to the vertical
								// one, so one kind is never written in both forms in the same
								// pass.
								tableKey = "BIV_SIV";
								if (dict_quoteTableDatas.ContainsKey(tableKey))
								{
									// Pairs with no product-type entry have no listed option, so
									// their cells are left as they were.
									if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))
									{
										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											// Contract key is productType.month.C.strikeText. For
											// example, with product type P, month M and strike
											// 18000 and no map entry, the key is "P.M.C.18000".
											// When strike_strikePrice_map has an entry, its text
											// with every m_SetPRIADJ substring removed replaces
											// the decimal.
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
										}
										// "-" is shown when no volatility has been cached for this
										// contract. dict_biv and dict_siv hold indexable values,
										// and only element 0 is displayed.
										string biv = "-";
										if (dict_biv.ContainsKey(key))
										{
											biv = dict_biv[key][0];
										}
										string siv = "-";
										if (dict_siv.ContainsKey(key))
										{
											siv = dict_siv[key][0];
										}

										int biv_iCons = 0;
										int siv_iCons = 0;

										// Each month takes five columns: offset 0 is not written
										// here, 1 and 2 are the call buy/sell pair, and 3 and 4
										// are the put pair. For x = 2 the call goes to columns 11
										// and 12 and the put to 13 and 14.
										biv_iCons = (x * 5) + 1;
										siv_iCons = (x * 5) + 2;
										// If the table has fewer column entries than the computed
										// index, the write is skipped silently rather than
										// throwing.
										if (dict_quoteTableDatas[tableKey].Count > biv_iCons)
										{
											// Only the value 1 turns on the suffix. The bid-side
											// column gets dict_bidVolume and the sell-side column
											// gets dict_askVolume. A missing volume shows "(-)",
											// for example "25.3 (-)".
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][biv_iCons].SetData(i, biv + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][biv_iCons].SetData(i, biv);
											}
										}
										if (dict_quoteTableDatas[tableKey].Count > siv_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][siv_iCons].SetData(i, siv + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][siv_iCons].SetData(i, siv);
											}
										}

										// Same key construction as for the call, with ".P." in
										// place of ".C.", so the put value is read for the same
										// strike and month.
										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
										}
										biv = "-";
										if (dict_biv.ContainsKey(key))
										{
											biv = dict_biv[key][0];
										}
										siv = "-";
										if (dict_siv.ContainsKey(key))
										{
											siv = dict_siv[key][0];
										}
										biv_iCons = 0;
										siv_iCons = 0;
										// Put values go into offsets 3 and 4 of the same
										// five-column month block, beside the call pair written
										// above.
										biv_iCons = (x * 5) + 3;
										siv_iCons = (x * 5) + 4;
										if (dict_quoteTableDatas[tableKey].Count > biv_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][biv_iCons].SetData(i, biv + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][biv_iCons].SetData(i, biv);
											}
										}
										if (dict_quoteTableDatas[tableKey].Count > siv_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][siv_iCons].SetData(i, siv + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][siv_iCons].SetData(i, siv);
											}
										}
									}
								}
								else if (dict_quoteTableVerticalDatas.ContainsKey(tableKey))
								{
									// This continue belongs to the month loop. It skips every
									// later section for this strike and month, not just this one;
									// those sections need the same product-type entry anyway.
									if (!dict_month_strike_productType.ContainsKey(month + "." + strikePrice))
									{
										continue;
									}
									// If no row for this month has a matching StrikePrice,
									// verticalData stays this new object. It is not in the table,
									// so the writes below change nothing on screen.
									QuoteTableVerticalData verticalData = new QuoteTableVerticalData();
									// Vertical rows are grouped by month, and the strike is found
									// by linear search with an exact decimal compare. The first
									// match wins.
									if (dict_quoteTableVerticalDatas[tableKey].ContainsKey(month))
									{
										foreach (QuoteTableVerticalData data in dict_quoteTableVerticalDatas[tableKey][month])
										{
											if (data.StrikePrice == strikePrice)
											{
												verticalData = data;
												break;
											}
										}
									}
									if (strike_strikePrice_map.ContainsKey(strikePrice))
									{
										key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
									}
									else
									{
										key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
									}
									string biv = "-";
									if (dict_biv.ContainsKey(key))
									{
										biv = dict_biv[key][0];
									}
									string siv = "-";
									if (dict_siv.ContainsKey(key))
									{
										siv = dict_siv[key][0];
									}
									// In the vertical layout each strike row has cells 0 and 1 for
									// the call pair and cells 3 and 4 for the put pair. Cell 2 is
									// not written here.
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(0, biv + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(0, biv);
									}
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(1, siv + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(1, siv);
									}

									// Put key for the vertical row, built from the same product
									// type, month and strike text as the call key above.
									if (strike_strikePrice_map.ContainsKey(strikePrice))
									{
										key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
									}
									else
									{
										key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
									}
									biv = "-";
									if (dict_biv.ContainsKey(key))
									{
										biv = dict_biv[key][0];
									}
									siv = "-";
									if (dict_siv.ContainsKey(key))
									{
										siv = dict_siv[key][0];
									}
									// The suffix rule is the same as in the horizontal layout: bid
									// volume beside the buy value and ask volume beside the sell
									// value.
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(3, biv + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(3, biv);
									}
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(4, siv + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(4, siv);
									}
								}
							}
							#endregion

							#region BIV_SIV_Change
							{
								// Volatility change cells. dict_BIVChange and dict_SIVChange hold
								// plain strings, so there is no [0] index as with dict_biv.
								tableKey = "BIV_SIV_Change";
								if (dict_quoteTableDatas.ContainsKey(tableKey))
								{
									if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))
									{
										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
										}
										// In this horizontal branch a missing change leaves an
										// empty string, so with the suffix on the cell reads "
										// (vol)". The vertical branch below uses "-" instead.
										string bivchange = "";
										if (dict_BIVChange.ContainsKey(key))
										{
											bivchange = dict_BIVChange[key];
										}
										string sivchange = "";
										if (dict_SIVChange.ContainsKey(key))
										{
											sivchange = dict_SIVChange[key];
										}
										// Same five-column month block as the BIV_SIV table:
										// offsets 1 and 2 for the call, 3 and 4 for the put.
										int bivchange_iCons = (x * 5) + 1;
										int sivchange_iCons = (x * 5) + 2;
										if (dict_quoteTableDatas[tableKey].Count > bivchange_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][bivchange_iCons].SetData(i, bivchange + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][bivchange_iCons].SetData(i, bivchange);
											}
										}
										if (dict_quoteTableDatas[tableKey].Count > sivchange_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][sivchange_iCons].SetData(i, sivchange + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][sivchange_iCons].SetData(i, sivchange);
											}
										}

										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
										}
										bivchange = "";
										if (dict_BIVChange.ContainsKey(key))
										{
											bivchange = dict_BIVChange[key];
										}
										sivchange = "";
										if (dict_SIVChange.ContainsKey(key))
										{
											sivchange = dict_SIVChange[key];
										}
										bivchange_iCons = (x * 5) + 3;
										sivchange_iCons = (x * 5) + 4;
										if (dict_quoteTableDatas[tableKey].Count > bivchange_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][bivchange_iCons].SetData(i, bivchange + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][bivchange_iCons].SetData(i, bivchange);
											}
										}
										if (dict_quoteTableDatas[tableKey].Count > sivchange_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][sivchange_iCons].SetData(i, sivchange + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][sivchange_iCons].SetData(i, sivchange);
											}
										}
									}
								}
								else if (dict_quoteTableVerticalDatas.ContainsKey(tableKey))
								{
									// Unlike the other vertical branches, a missing product-type
									// entry here is handled by the if below rather than continue.
									// Only this section is skipped, and the loop goes on to
									// Bid_Ask for the same pair.
									QuoteTableVerticalData verticalData = new QuoteTableVerticalData();
									if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))
									{
										if (dict_quoteTableVerticalDatas[tableKey].ContainsKey(month))
										{
											foreach (QuoteTableVerticalData data in dict_quoteTableVerticalDatas[tableKey][month])
											{
												if (data.StrikePrice == strikePrice)
												{
													verticalData = data;
													break;
												}
											}
										}
										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
										}
										// Missing changes show "-" in the vertical form.
										string bivchange = "-";
										if (dict_BIVChange.ContainsKey(key))
										{
											bivchange = dict_BIVChange[key];
										}
										string sivchange = "-";
										if (dict_SIVChange.ContainsKey(key))
										{
											sivchange = dict_SIVChange[key];
										}
										if (ShowBidAskVolume == 1)
										{
											verticalData.SetData(0, bivchange + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
										}
										else
										{
											verticalData.SetData(0, bivchange);
										}
										if (ShowBidAskVolume == 1)
										{
											verticalData.SetData(1, sivchange + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
										}
										else
										{
											verticalData.SetData(1, sivchange);
										}



										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
										}
										bivchange = "-";
										if (dict_BIVChange.ContainsKey(key))
										{
											bivchange = dict_BIVChange[key];
										}
										sivchange = "-";
										if (dict_SIVChange.ContainsKey(key))
										{
											sivchange = dict_SIVChange[key];
										}
										if (ShowBidAskVolume == 1)
										{
											verticalData.SetData(3, bivchange + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
										}
										else
										{
											verticalData.SetData(3, bivchange);
										}
										if (ShowBidAskVolume == 1)
										{
											verticalData.SetData(4, sivchange + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
										}
										else
										{
											verticalData.SetData(4, sivchange);
										}
									}
								}
							}
							#endregion

							#region BidAsk
							{
								// Bid/ask table. Missing prices become empty strings, not "-", so
								// an unquoted side shows as blank or as " (volume)".
								tableKey = "Bid_Ask";
								if (dict_quoteTableDatas.ContainsKey(tableKey))
								{
									if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))
									{
										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
										}
										// dict_bid and dict_ask hold indexable values like
										// dict_biv, and element 0 is displayed.
										string bid = "";
										if (dict_bid.ContainsKey(key))
										{
											bid = dict_bid[key][0];
										}
										string ask = "";
										if (dict_ask.ContainsKey(key))
										{
											ask = dict_ask[key][0];
										}
										int bid_iCons = 0;
										int ask_iCons = 0;
										// Column offsets follow the same pattern: x*5+1 and x*5+2
										// for the call bid and ask, x*5+3 and x*5+4 for the put.
										bid_iCons = (x * 5) + 1;
										ask_iCons = (x * 5) + 2;
										if (dict_quoteTableDatas[tableKey].Count > bid_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][bid_iCons].SetData(i, bid + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][bid_iCons].SetData(i, bid);
											}
										}
										if (dict_quoteTableDatas[tableKey].Count > ask_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][ask_iCons].SetData(i, ask + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][ask_iCons].SetData(i, ask);
											}
										}
										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
										}
										bid = "";
										if (dict_bid.ContainsKey(key))
										{
											bid = dict_bid[key][0];
										}
										ask = "";
										if (dict_ask.ContainsKey(key))
										{
											ask = dict_ask[key][0];
										}
										bid_iCons = 0;
										ask_iCons = 0;
										bid_iCons = (x * 5) + 3;
										ask_iCons = (x * 5) + 4;
										if (dict_quoteTableDatas[tableKey].Count > bid_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][bid_iCons].SetData(i, bid + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][bid_iCons].SetData(i, bid);
											}
										}
										if (dict_quoteTableDatas[tableKey].Count > ask_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][ask_iCons].SetData(i, ask + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][ask_iCons].SetData(i, ask);
											}
										}
									}
								}
								else if (dict_quoteTableVerticalDatas.ContainsKey(tableKey))
								{
									// Same early continue as in BIV_SIV: the TimeValue section for
									// this pair is skipped too.
									if (!dict_month_strike_productType.ContainsKey(month + "." + strikePrice))
									{
										continue;
									}
									QuoteTableVerticalData verticalData = new QuoteTableVerticalData();
									if (dict_quoteTableVerticalDatas[tableKey].ContainsKey(month))
									{
										foreach (QuoteTableVerticalData data in dict_quoteTableVerticalDatas[tableKey][month])
										{
											if (data.StrikePrice == strikePrice)
											{
												verticalData = data;
												break;
											}
										}
									}
									if (strike_strikePrice_map.ContainsKey(strikePrice))
									{
										key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
									}
									else
									{
										key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
									}
									string bid = "";
									if (dict_bid.ContainsKey(key))
									{
										bid = dict_bid[key][0];
									}
									string ask = "";
									if (dict_ask.ContainsKey(key))
									{
										ask = dict_ask[key][0];
									}
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(0, bid + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(0, bid);
									}
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(1, ask + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(1, ask);
									}
									// This condition was already checked at the top of the branch,
									// so it is always true here. The put key is always rebuilt
									// before the reads below.
									if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))
									{
										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
										}
									}
									bid = "";
									if (dict_bid.ContainsKey(key))
									{
										bid = dict_bid[key][0];
									}
									ask = "";
									if (dict_ask.ContainsKey(key))
									{
										ask = dict_ask[key][0];
									}
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(3, bid + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(3, bid);
									}
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(4, ask + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(4, ask);
									}
								}
							}
							#endregion

							#region TimeValue
							{
								// Time value table. The buy and sell strings come straight from
								// dict_timeValueBuy and dict_timeValueSell, with "-" when a
								// contract has none.
								tableKey = "TimeValue";
								if (dict_quoteTableDatas.ContainsKey(tableKey))
								{
									if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))
									{
										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
										}
										string timevaluebuy = "-";
										if (dict_timeValueBuy.ContainsKey(key))
										{
											timevaluebuy = dict_timeValueBuy[key];
										}
										string timevaluesell = "-";
										if (dict_timeValueSell.ContainsKey(key))
										{
											timevaluesell = dict_timeValueSell[key];
										}
										int timevaluebuy_iCons = 0;
										int timevaluesell_iCons = 0;
										timevaluebuy_iCons = (x * 5) + 1;
										timevaluesell_iCons = (x * 5) + 2;
										if (dict_quoteTableDatas[tableKey].Count > timevaluebuy_iCons)
										{
											// With the suffix on, the buy time value is paired
											// with bid volume and the sell time value with ask
											// volume. This is the same side pairing as the price
											// tables.
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][timevaluebuy_iCons].SetData(i, timevaluebuy + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][timevaluebuy_iCons].SetData(i, timevaluebuy);
											}
										}
										if (dict_quoteTableDatas[tableKey].Count > timevaluesell_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][timevaluesell_iCons].SetData(i, timevaluesell + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][timevaluesell_iCons].SetData(i, timevaluesell);
											}
										}
										if (strike_strikePrice_map.ContainsKey(strikePrice))
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
										}
										else
										{
											key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
										}
										timevaluebuy = "-";
										if (dict_timeValueBuy.ContainsKey(key))
										{
											timevaluebuy = dict_timeValueBuy[key];
										}
										timevaluesell = "-";
										if (dict_timeValueSell.ContainsKey(key))
										{
											timevaluesell = dict_timeValueSell[key];
										}
										timevaluebuy_iCons = 0;
										timevaluesell_iCons = 0;
										timevaluebuy_iCons = (x * 5) + 3;
										timevaluesell_iCons = (x * 5) + 4;
										if (dict_quoteTableDatas[tableKey].Count > timevaluebuy_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][timevaluebuy_iCons].SetData(i, timevaluebuy + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][timevaluebuy_iCons].SetData(i, timevaluebuy);
											}
										}
										if (dict_quoteTableDatas[tableKey].Count > timevaluesell_iCons)
										{
											if (ShowBidAskVolume == 1)
											{
												dict_quoteTableDatas[tableKey][timevaluesell_iCons].SetData(i, timevaluesell + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
											}
											else
											{
												dict_quoteTableDatas[tableKey][timevaluesell_iCons].SetData(i, timevaluesell);
											}
										}
									}
								}
								else if (dict_quoteTableVerticalDatas.ContainsKey(tableKey))
								{
									// Third early continue. Because this is the last section, it
									// only ends this pair's work.
									if (!dict_month_strike_productType.ContainsKey(month + "." + strikePrice))
									{
										continue;
									}
									QuoteTableVerticalData verticalData = new QuoteTableVerticalData();
									if (dict_quoteTableVerticalDatas[tableKey].ContainsKey(month))
									{
										foreach (QuoteTableVerticalData data in dict_quoteTableVerticalDatas[tableKey][month])
										{
											if (data.StrikePrice == strikePrice)
											{
												verticalData = data;
												break;
											}
										}
									}
									if (strike_strikePrice_map.ContainsKey(strikePrice))
									{
										key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
									}
									else
									{
										key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
									}
									string timevaluebuy = "-";
									if (dict_timeValueBuy.ContainsKey(key))
									{
										timevaluebuy = dict_timeValueBuy[key];
									}
									string timevaluesell = "-";
									if (dict_timeValueSell.ContainsKey(key))
									{
										timevaluesell = dict_timeValueSell[key];
									}
									// Vertical cells 0 and 1 take the call time values, and 3 and
									// 4 below take the put's.
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(0, timevaluebuy + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(0, timevaluebuy);
									}
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(1, timevaluesell + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(1, timevaluesell);
									}
									if (strike_strikePrice_map.ContainsKey(strikePrice))
									{
										key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
									}
									else
									{
										key = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
									}
									timevaluebuy = "-";
									if (dict_timeValueBuy.ContainsKey(key))
									{
										timevaluebuy = dict_timeValueBuy[key];
									}
									timevaluesell = "-";
									if (dict_timeValueSell.ContainsKey(key))
									{
										timevaluesell = dict_timeValueSell[key];
									}
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(3, timevaluebuy + " (" + (dict_bidVolume.ContainsKey(key) ? dict_bidVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(3, timevaluebuy);
									}
									if (ShowBidAskVolume == 1)
									{
										verticalData.SetData(4, timevaluesell + " (" + (dict_askVolume.ContainsKey(key) ? dict_askVolume[key][0].ToString() : "-") + ")");
									}
									else
									{
										verticalData.SetData(4, timevaluesell);
									}
								}
							}
							#endregion
						}
					}
					// Runs once after all cells are updated. Every tab in the shared tab control
					// is visited, whatever table kind it holds.
					foreach (TabItem tabItem in UserControl2.self.tabControl.Items)
					{
						if (tabItem.Content != null)
						{
							// Each tab holds either a horizontal or a vertical table, so at most
							// one of these two casts is non-null. Tabs with other content are
							// skipped.
							UserControlQuoteTable ucqt = tabItem.Content as UserControlQuoteTable;
							UserControlQuoteTableVertical ucqtv = tabItem.Content as UserControlQuoteTableVertical;
							if (ucqt != null)
							{
								// Resizes columns 1 through list_strike.Count and never goes past
								// the grid's last column. Column 0 keeps its width.
								for (int index = 1; index <= list_strike.Count; index++)
								{
									if (index <= ucqt.dataGrid.Columns.Count - 1)
									{
										// Setting the width to 0 before Auto makes the grid
										// measure the column afresh. Otherwise an Auto column
										// keeps the wider size it had when the volume suffix was
										// shown. MinWidth 60 is then set again as the floor.
										ucqt.dataGrid.Columns[index].Width = new DataGridLength(0);
										ucqt.dataGrid.Columns[index].MinWidth = 0;
										ucqt.dataGrid.Columns[index].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
										ucqt.dataGrid.Columns[index].MinWidth = 60;
									}
								}
							}
							else if (ucqtv != null)
							{
								// In the vertical layout every DataGridForVertical in the panel
								// gets the same 0-then-Auto reset on all its columns. The foreach
								// casts each panel child, so a child of another type would throw
								// into the catch.
								foreach (DataGridForVertical dgfv_temp in ucqtv.UserControlQuoteTableVertical_Panel.Children)
								{
									foreach (DataGridTextColumn Datagrid_column in dgfv_temp.VerticalDatagrid.Columns)
									{
										Datagrid_column.Width = new DataGridLength(0);
										Datagrid_column.MinWidth = 0;
										Datagrid_column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
										Datagrid_column.MinWidth = 60;
									}
								}
							}
						}
					}
				}
				else if (Group.ToString() == "OptionSheets_TransWay")
				{
					// Both registries are emptied before the tabs are rebuilt, so no section
					// writes into a control that is about to be dropped.
					dict_quoteTableDatas.Clear();
					dict_quoteTableVerticalDatas.Clear();
					foreach (TabItem tabItem in UserControl2.self.tabControl.Items)
					{
						if (tabItem.Content != null)
						{
							UserControlQuoteTable ucqt = tabItem.Content as UserControlQuoteTable;
							UserControlQuoteTableVertical ucqtv = tabItem.Content as UserControlQuoteTableVertical;
							// Each tab is flipped to the other layout. A sheet of mixed tabs swaps
							// each one separately.
							if (ucqt != null)
							{
								// The app-wide property is written once per tab. After the loop it
								// holds the value set for the last tab that had content.
								Func.SetAppCommonProperty("OptionSheet_isVertical", "1");
								// The new vertical control gets the old tab's Tag and title_tag.
								// Nothing in this method adds it to dict_quoteTableVerticalDatas.
								UserControlQuoteTableVertical ucqtv2 = new UserControlQuoteTableVertical();
								ucqtv2.Tag = ucqt.Tag;
								ucqtv2.title_tag = ucqt.title_tag;
								tabItem.Content = ucqtv2;
							}
							else if (ucqtv != null)
							{
								Func.SetAppCommonProperty("OptionSheet_isVertical", "0");
								// The horizontal control is built from the tab's own Tag, so
								// tabItem.Tag must not be null here.
								UserControlQuoteTable ucqt2 = new UserControlQuoteTable(tabItem.Tag.ToString());
								ucqt2.Tag = ucqtv.Tag;
								ucqt2.title_tag = ucqtv.title_tag;
								// The new horizontal table's data list is registered under its
								// title_tag. That key is what the ShowBidAskVolume pass looks up,
								// for example "Bid_Ask".
								dict_quoteTableDatas[ucqt2.title_tag] = ucqt2.datas;
								tabItem.Content = ucqt2;
							}
						}
					}
					// Finds which option button in the selector is checked so the same selection
					// can be reloaded into the new controls.
					int index = -1;
					foreach (UIElement uIElement in OptionSelector.self.stackPanel.Children)
					{
						if (uIElement is ToggleButton)
						{
							ToggleButton toggleButton = uIElement as ToggleButton;
							if (toggleButton.IsChecked == true)
							{
								index = OptionSelector.self.stackPanel.Children.IndexOf(uIElement);
								break;
							}
						}
					}
					// -1 means no ToggleButton was checked, and it falls back to the first child.
					if (index > OptionSelector.self.stackPanel.Children.Count - 1 || index < 0)
					{
						index = 0;
					}
					// Protects against an empty selector panel. With no children, no reload is
					// triggered.
					if (OptionSelector.self.stackPanel.Children.Count > index)
					{
						// The direct cast assumes the child at this index is a ToggleButton. When
						// index fell back to 0 and child 0 is something else, an
						// InvalidCastException goes to the catch below.
						ToggleButton btn = ((ToggleButton)OptionSelector.self.stackPanel.Children[index]);
						btn.IsChecked = true;
						// The button is checked again and its click handler is called with null
						// event args. This refills the newly created table controls.
						TBtn_Click(btn, null);
					}
				}

			}
			catch (Exception ex)
			{
				// Failures are only logged, with message and stack trace at system level. The
				// caller never sees the exception.
				Func.SystemLogger(LogStatus.LV_SYSTEM, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
	}
}
