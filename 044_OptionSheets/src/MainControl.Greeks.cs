/*
 * Handles pushed greeks data and quote data for the option sheet. Each greeks update for a
 * subscribed symbol is parsed and cached per symbol in dictionaries shared with the rest of
 * MainControl. It is then written into each display table that exists: either a horizontal table
 * in dict_quoteTableDatas or a per-month vertical table in dict_quoteTableVerticalDatas. The
 * symbol is split on '.' to find the cell: segment 4 gives the month position, segment 5 is
 * matched against "C" or "P", and segments 6 onward give the strike row. Each update also queues
 * the symbol and starts a 200 ms timer whose callback merges queued updates into one run of the
 * report greeks, order greeks and order cost calculations, then stops itself when the queue stays
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Linq;

using TCoreAPI;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using System.Windows.Threading;
using OptionSheets;

namespace OptionSheets
{
    public partial class MainControl : SimpleSymbolWidget
    {
        /// <summary>
        /// Runs once per greeks push. Everything is inside one try block. If a step throws, for
        /// example on a strike text missing from the lookup or a symbol with too few '.' segments,
        /// the exception is logged and the rest of the update is skipped. State already written for
        /// this symbol earlier in the method stays as it is.
        /// </summary>
        private void QuoteAPI_OnGreeksData(string symbol, GreeksData greeksData)
        {
            try
            {
                // Pushes for symbols not in list_sub_symbol are dropped before any cache, queue or
                // table is touched.
                if (!list_sub_symbol.Contains(symbol))
                    return;

                // The strings are kept as delivered, so the tables show the feed's own formatting.
                // Only IV, BIV, SIV and the previous IV are parsed to numbers further down, for
                // the change percentages and the comparison colors.
                string bIV = greeksData.BIVString;
                string bIV2 = greeksData.BIV2String;
                string bIV3 = greeksData.BIV3String;
                string bIV4 = greeksData.BIV4String;
                string bIV5 = greeksData.BIV5String;
                string sIV = greeksData.SIVString;
                string sIV2 = greeksData.SIV2String;
                string sIV3 = greeksData.SIV3String;
                string sIV4 = greeksData.SIV4String;
                string sIV5 = greeksData.SIV5String;
                string iv = greeksData.ImpVolString;
                string vOL = greeksData.PreImpVolString;
                // _iv holds the delta string, not an IV value. The Delta table shows it below,
                // while the TradingPrice_IV table shows iv.
                string _iv = greeksData.DeltaString;
                string gamma = greeksData.GammaString;
                string theta = greeksData.ThetaString;
                string vega = greeksData.VegaString;
                string delta = greeksData.DeltaString;
                string _gamma = greeksData.GammaString;
                string _theta = greeksData.ThetaString;
                string _vega = greeksData.VegaString;
                string tV = greeksData.TVString;
                string aTV = greeksData.ATVString;

                // The numeric greeks are cached per symbol before any parsing or table work. They
                // are therefore stored even if a later step in this method throws.
                dict_delta_long[symbol] = greeksData.Delta;
                dict_gamma_long[symbol] = greeksData.Gamma;
                dict_theta_long[symbol] = greeksData.Theta;
                dict_vega_long[symbol] = greeksData.Vega;
                // The queue only signals that something changed. GetQueue clears the whole queue
                // and recalculates once, so many pushes within one 200 ms tick cost a single
                // recalculation.
                calc_greeks_queue.Enqueue(greeksData.Symbol);
                // Creates the timer only if none is running, so a burst of pushes does not push
                // back its next tick.
                StartQueueTimer();
                // Each greek and TV/ATV table has its own color index. It starts at 0 and can only
                // gain the +10 shading offset, so those cells are shaded by position but never
                // colored by value.
                int bgColorIndex_delta = 0;
                int bgColorIndex_gamma = 0;
                int bgColorIndex_theta = 0;
                int bgColorIndex_vega = 0;
                int bgColorIndex_tv = 0;
                int bgColorIndex_atv = 0;

                // All four values start at 0. A failed TryParse, for example on "-" or an empty
                // string, also yields 0, so a missing quote reads as zero IV in the arithmetic
                // below.
                decimal IV, bIV_d, sIV_d, vOL_d;
                IV = bIV_d = sIV_d = vOL_d = 0;
                decimal.TryParse(iv, out IV);
                decimal.TryParse(bIV, out bIV_d);
                decimal.TryParse(sIV, out sIV_d);
                decimal.TryParse(vOL, out vOL_d);
                // The change is taken against the previous IV. For bIV 22 and previous 20, subVal
                // is 2 and bivChange becomes 2 / 20 * 100 = "10.00%". A BIV of 18 gives "-10.00%".
                decimal subVal = bIV_d - vOL_d;
                decimal subVal2 = sIV_d - vOL_d;
                string bivChange = "-";
                string sivChange = "-";
                // The percentages stay "-" when the previous IV is 0, which avoids dividing by
                // zero. They also stay "-" when the bid or ask IV itself is 0 or failed to parse,
                // so a missing quote never shows as a -100% change.
                if (vOL_d != 0)
                {
                    if (bIV_d != 0)
                        bivChange = string.Format("{0:0.00}%", subVal / vOL_d * 100);
                    if (sIV_d != 0)
                        sivChange = string.Format("{0:0.00}%", subVal2 / vOL_d * 100);
                }
                // Both change strings are cached per symbol on every push, whether or not a change
                // table is on screen.
                dict_BIVChange[symbol] = bivChange;
                dict_SIVChange[symbol] = sivChange;

                // Comparison codes: 0 when equal to the previous IV, 1 when above it, 2 when below
                // it. For example, IV 18 against a previous 20 gives 2. The same rule is applied
                // to BIV and SIV.
                int bColorIndex_val = IV == vOL_d ? 0 : IV > vOL_d ? 1 : 2;
                int bColorIndex_bIV = bIV_d == vOL_d ? 0 : bIV_d > vOL_d ? 1 : 2;
                int bColorIndex_sIV = sIV_d == vOL_d ? 0 : sIV_d > vOL_d ? 1 : 2;

                // A "-" BIV or SIV parsed to 0 above and would otherwise compare as lower than any
                // positive previous IV. Forcing 0 keeps such a cell at the neutral code.
                if (bIV == "-") bColorIndex_bIV = 0;
                if (sIV == "-") bColorIndex_sIV = 0;

                // The alert reset is requested when the symbol is seen for the first time, or when
                // IV, BIV or SIV differs from its cached value. Repeated identical pushes leave
                // the alerts alone.
                bool isOnResetIVAlert = false;
                if (!dict_reset_iv.ContainsKey(symbol))
                {
                    // dict_reset_iv takes the previous IV only on first sight of a symbol; later
                    // pushes do not overwrite it here.
                    dict_reset_iv[symbol] = vOL_d;
                    isOnResetIVAlert = true;
                }
                // Each check also refreshes its cache, so the next push is compared against this
                // one rather than the first one.
                if (!dict_iv.ContainsKey(symbol) || dict_iv[symbol] != IV)
                {
                    dict_iv[symbol] = IV;
                    isOnResetIVAlert = true;
                }

                if (!dict_b_iv.ContainsKey(symbol) || dict_b_iv[symbol] != bIV_d)
                {
                    dict_b_iv[symbol] = bIV_d;
                    isOnResetIVAlert = true;
                }

                if (!dict_s_iv.ContainsKey(symbol) || dict_s_iv[symbol] != sIV_d)
                {
                    dict_s_iv[symbol] = sIV_d;
                    isOnResetIVAlert = true;
                }
                // Builds a month-and-strike key by removing the first four segments and appending
                // the instrument's SetPRIADJ text. For example, "a.b.c.d.m.C.100" becomes
                // ".m.C.100" followed by that suffix. A symbol with fewer than four segments
                // throws here and the update ends in the catch.
                string prioAdj = Util.GetInstrumentInfo(symbol).SetPRIADJ;
                string month_p = symbol;
                string[] _spliteSymbol_p = month_p.Split('.');
                string pre_p = $"{_spliteSymbol_p[0]}.{_spliteSymbol_p[1]}.{_spliteSymbol_p[2]}.{_spliteSymbol_p[3]}.";
                month_p = month_p.Replace(pre_p, ".") + prioAdj;

                // This map gets the overall IV on every push, independent of which tables exist.
                dict_MonthNStrike2iv[month_p] = IV;

                // The reset is triggered only after all IV caches and the month-and-strike IV have
                // been refreshed for this push.
                if (isOnResetIVAlert)
                {
                    ResetIVAlert(symbol);
                }

                // The strike text is every segment from index 6 on, rejoined with '.', so a strike
                // written with a decimal point survives the split. Segments "12" and "5" give
                // "12.5", and a single segment "100" stays "100".
                string[] _spliteSymbol = symbol.Split('.');
                string str_tmpStrike = "";
                for (int i = 6; i < _spliteSymbol.Length; i++)
                {
                    if (str_tmpStrike != "")
                        str_tmpStrike += ".";
                    str_tmpStrike += _spliteSymbol[i];
                }
                // This is an indexer lookup with the SetPRIADJ suffix. A strike text that is not
                // in the dictionary throws and ends the update, so the BIV/SIV level lists and the
                // month IV below are not refreshed for this push.
                decimal dec_strike = dict_strikeString_to_strikeDecimal[str_tmpStrike + prioAdj];
                // strike_index is the row position used by horizontal tables and by the ATM
                // comparison. A strike missing from list_strike gives -1, which skips every table
                // write.
                int strike_index = list_strike.IndexOf(dec_strike);
                // The month position comes from segment 4. A month missing from list_month gives
                // -1 and also skips every table write, but the caches after the table section are
                // still updated.
                int temp_index = list_month.IndexOf(_spliteSymbol[4]);
                int index1 = 0;
                int index2 = 0;

                // atmIndex stays -1 when the underlying has no recorded ATM row. Every "atmIndex
                // >= 0" check then fails, so no cell gets the +10 shading.
                String underlyingID = Util.GetUnderlying(symbol);
                int atmIndex = -1;
                if (dict_month_atm_index.ContainsKey(underlyingID))
                {
                    atmIndex = dict_month_atm_index[underlyingID];
                }


                // Every table block below follows one pattern. A horizontal table stored under
                // key_str is used in preference to a vertical one. Otherwise the vertical table
                // for this month is searched for the row whose StrikePrice equals the parsed
                // strike.
                if (strike_index >= 0 && temp_index >= 0)
                {

                    string key_str = "";



                    // BIV and SIV are written side by side. The bid IV goes in the first entry of
                    // the "C" or "P" pair and the ask IV in the second, each colored by its
                    // comparison with the previous IV.
                    key_str = "BIV_SIV";
                    if (dict_quoteTableDatas.ContainsKey(key_str))
                    {
                        // Horizontal tables hold five entries per month. For month position 2, "C"
                        // writes entries 11 and 12 and "P" writes entries 13 and 14, each at row
                        // strike_index. The fifth entry, offset 0, is never written by this
                        // handler.
                        if (_spliteSymbol[5] == "C")
                        {
                            index1 = temp_index * 5 + 1;
                            index2 = temp_index * 5 + 2;
                            if (atmIndex >= 0)
                            {
                                // Adding 10 marks one side of the ATM row: rows above atmIndex for
                                // "C", and rows at or below it for "P". The ATM row itself is
                                // therefore shaded only on the "P" side. With atmIndex 5, a "C" at
                                // row 6 and a "P" at row 5 are shaded, while a "C" at row 5 is
                                // not.
                                if (strike_index > atmIndex)
                                {
                                    bColorIndex_bIV += 10;
                                    bColorIndex_sIV += 10;
                                }
                            }
                        }
                        else if (_spliteSymbol[5] == "P")
                        {
                            index1 = temp_index * 5 + 3;
                            index2 = temp_index * 5 + 4;
                            if (atmIndex >= 0)
                            {
                                if (strike_index <= atmIndex)
                                {
                                    bColorIndex_bIV += 10;
                                    bColorIndex_sIV += 10;
                                }
                            }
                        }
                        // The Count check skips an entry that was never built instead of throwing.
                        // The same check guards each horizontal write below.
                        if (dict_quoteTableDatas[key_str].Count > index1)
                        {
                            // When ShowBidAskVolume is 1 and a bid volume is cached for the
                            // symbol, the first volume value is appended in brackets, for example
                            // "25.3 (12)". Otherwise the bare IV string is shown.
                            if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol))
                            {
                                dict_quoteTableDatas[key_str][index1].SetData(strike_index, $"{bIV} ({dict_bidVolume[symbol][0]})");
                            }
                            else
                            {
                                dict_quoteTableDatas[key_str][index1].SetData(strike_index, $"{bIV}");
                            }
                            // The color is set after the data, using the comparison code plus any
                            // shading offset.
                            dict_quoteTableDatas[key_str][index1].SetColor(strike_index, bColorIndex_bIV);
                        }
                        //SIV
                        if (dict_quoteTableDatas[key_str].Count > index2)
                        {
                            // The ask side uses the ask volume cache under the same
                            // ShowBidAskVolume rule. The two caches are checked separately, so one
                            // side can show a volume while the other does not.
                            if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol))
                            {
                                dict_quoteTableDatas[key_str][index2].SetData(strike_index, $"{sIV} ({dict_askVolume[symbol][0]})");
                            }
                            else
                            {
                                dict_quoteTableDatas[key_str][index2].SetData(strike_index, $"{sIV}");
                            }
                            dict_quoteTableDatas[key_str][index2].SetColor(strike_index, bColorIndex_sIV);
                        }


                        // Removing the offset restores the plain comparison codes. The change
                        // table below can then add its own offset from the same base without
                        // reaching 20.
                        if (bColorIndex_bIV >= 10) bColorIndex_bIV -= 10;
                        if (bColorIndex_sIV >= 10) bColorIndex_sIV -= 10;




                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(key_str) && dict_quoteTableVerticalDatas[key_str].ContainsKey(_spliteSymbol[4]))
                    {
                        // Vertical tables are kept per month and searched linearly. Only the first
                        // row with a matching strike is written, after which the loop breaks.
                        foreach (var item in dict_quoteTableVerticalDatas[key_str][_spliteSymbol[4]])
                        {
                            if (item.StrikePrice == dec_strike)
                            {
                                // Vertical columns: "C" writes columns 0 and 1 and "P" writes
                                // columns 3 and 4. Column 2 is not written by this handler. The
                                // row is found by strike, but the shading test still uses
                                // strike_index from list_strike.
                                if (_spliteSymbol[5] == "C")
                                {
                                    if (atmIndex >= 0)
                                    {

                                        if (strike_index > atmIndex)
                                        {
                                            bColorIndex_bIV += 10;
                                            bColorIndex_sIV += 10;
                                        }
                                    }

                                    if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol))
                                    {
                                        item.SetData(0, $"{bIV} ({dict_bidVolume[symbol][0]})");

                                    }
                                    else
                                    {
                                        item.SetData(0, $"{bIV}");
                                    }
                                    // Same coloring rule as the horizontal table: the comparison
                                    // code plus 10 on the shaded side of the ATM row.
                                    item.SetColor(0, bColorIndex_bIV);


                                    if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol))
                                    {
                                        item.SetData(1, $"{sIV} ({dict_askVolume[symbol][0]})");

                                    }
                                    else
                                    {
                                        item.SetData(1, $"{sIV}");
                                    }
                                    item.SetColor(1, bColorIndex_sIV);
                                }
                                else if (_spliteSymbol[5] == "P")
                                {
                                    // For "P" the shading includes the ATM row itself (<=), which
                                    // matches the horizontal path.
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index <= atmIndex)
                                        {
                                            bColorIndex_bIV += 10;
                                            bColorIndex_sIV += 10;
                                        }
                                    }
                                    if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol))
                                    {
                                        item.SetData(3, $"{bIV} ({dict_bidVolume[symbol][0]})");

                                    }
                                    else
                                    {
                                        item.SetData(3, $"{bIV}");
                                    }
                                    item.SetColor(3, bColorIndex_bIV);

                                    if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol))
                                    {
                                        item.SetData(4, $"{sIV} ({dict_askVolume[symbol][0]})");

                                    }
                                    else
                                    {
                                        item.SetData(4, $"{sIV}");
                                    }
                                    item.SetColor(4, bColorIndex_sIV);

                                }

                                // The offset is removed again so the change table starts from
                                // plain codes.
                                if (bColorIndex_bIV >= 10) bColorIndex_bIV -= 10;
                                if (bColorIndex_sIV >= 10) bColorIndex_sIV -= 10;
                                break;
                            }
                        }
                    }

                    // The change table uses the same cells as BIV_SIV but shows the percentage
                    // change against the previous IV instead of the IV itself.
                    key_str = "BIV_SIV_Change";
                    if (dict_quoteTableDatas.ContainsKey(key_str))
                    {


                        // bColor_bivsivChange carries only the shading offset, 0 or 10. It colors
                        // cells whose change is "" or "-", since those have no direction to show.
                        int bColor_bivsivChange = 0;

                        if (_spliteSymbol[5] == "C")
                        {
                            index1 = temp_index * 5 + 1;
                            index2 = temp_index * 5 + 2;
                            if (atmIndex >= 0)
                            {
                                if (strike_index > atmIndex)
                                {
                                    bColor_bivsivChange += 10;
                                    // The BIV and SIV codes get the offset here too and are not
                                    // reduced afterwards. The blocks after this one use their own
                                    // color indexes.
                                    bColorIndex_bIV += 10;
                                    bColorIndex_sIV += 10;
                                }
                            }
                        }
                        else if (_spliteSymbol[5] == "P")
                        {
                            index1 = temp_index * 5 + 3;
                            index2 = temp_index * 5 + 4;
                            if (atmIndex >= 0)
                            {
                                if (strike_index <= atmIndex)
                                {
                                    bColor_bivsivChange += 10;
                                    bColorIndex_bIV += 10;
                                    bColorIndex_sIV += 10;
                                }
                            }
                        }
                        // The volume suffix follows the same ShowBidAskVolume rule as the IV
                        // table, so a change can read "10.00% (12)".
                        if (dict_quoteTableDatas[key_str].Count > index1)
                        {
                            if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol))
                            {
                                dict_quoteTableDatas[key_str][index1].SetData(strike_index, $"{bivChange} ({dict_bidVolume[symbol][0]})");
                            }
                            else
                            {
                                dict_quoteTableDatas[key_str][index1].SetData(strike_index, $"{bivChange}");
                            }
                            // A missing change gets only the shading. A shown change is colored by
                            // BIV against the previous IV, so a positive percentage goes with code
                            // 1 and a negative one with code 2.
                            if (bivChange == "" || bivChange == "-")
                            {
                                dict_quoteTableDatas[key_str][index1].SetColor(strike_index, bColor_bivsivChange);
                            }
                            else
                            {
                                dict_quoteTableDatas[key_str][index1].SetColor(strike_index, bColorIndex_bIV);
                            }
                        }
                        //SIV
                        if (dict_quoteTableDatas[key_str].Count > index2)
                        {
                            if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol))
                            {
                                dict_quoteTableDatas[key_str][index2].SetData(strike_index, $"{sivChange} ({dict_askVolume[symbol][0]})");
                            }
                            else
                            {
                                dict_quoteTableDatas[key_str][index2].SetData(strike_index, $"{sivChange}");
                            }
                            if (sivChange == "" || sivChange == "-")
                            {
                                dict_quoteTableDatas[key_str][index2].SetColor(strike_index, bColor_bivsivChange);
                            }
                            else
                            {
                                dict_quoteTableDatas[key_str][index2].SetColor(strike_index, bColorIndex_sIV);
                            }
                        }



                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(key_str) && dict_quoteTableVerticalDatas[key_str].ContainsKey(_spliteSymbol[4]))
                    {
                        foreach (var item in dict_quoteTableVerticalDatas[key_str][_spliteSymbol[4]])
                        {
                            if (item.StrikePrice == dec_strike)
                            {
                                // The shading-only color is created inside the matched row, so it
                                // starts at 0 for this symbol.
                                int bColor_bivsivChange = 0;
                                if (_spliteSymbol[5] == "C")
                                {
                                    if (atmIndex >= 0)
                                    {

                                        if (strike_index > atmIndex)
                                        {
                                            bColor_bivsivChange += 10;
                                            bColorIndex_bIV += 10;
                                            bColorIndex_sIV += 10;
                                        }
                                    }

                                    if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol))
                                    {
                                        item.SetData(0, $"{bivChange} ({dict_bidVolume[symbol][0]})");

                                    }
                                    else
                                    {
                                        item.SetData(0, $"{bivChange}");
                                    }

                                    // Same rule as the horizontal table: "-" cells get the shading
                                    // only, while others get the BIV comparison code.
                                    if (bivChange == "" || bivChange == "-")
                                    {
                                        item.SetColor(0, bColor_bivsivChange);
                                    }
                                    else
                                    {
                                        item.SetColor(0, bColorIndex_bIV);
                                    }



                                    if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol))
                                    {
                                        item.SetData(1, $"{sivChange} ({dict_askVolume[symbol][0]})");

                                    }
                                    else
                                    {
                                        item.SetData(1, $"{sivChange}");
                                    }
                                    // The ask side mirrors the bid side, using sivChange and the
                                    // SIV comparison code.
                                    if (sivChange == "" || sivChange == "-")
                                    {
                                        item.SetColor(1, bColor_bivsivChange);
                                    }
                                    else
                                    {
                                        item.SetColor(1, bColorIndex_sIV);
                                    }

                                }
                                else if (_spliteSymbol[5] == "P")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index <= atmIndex)
                                        {
                                            bColor_bivsivChange += 10;
                                            bColorIndex_bIV += 10;
                                            bColorIndex_sIV += 10;
                                        }
                                    }
                                    if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(symbol))
                                    {
                                        item.SetData(3, $"{bivChange} ({dict_bidVolume[symbol][0]})");

                                    }
                                    else
                                    {
                                        item.SetData(3, $"{bivChange}");
                                    }
                                    // For "P" the bid change goes to column 3 and is colored the
                                    // same way as on the "C" side.
                                    if (bivChange == "" || bivChange == "-")
                                    {
                                        item.SetColor(3, bColor_bivsivChange);
                                    }
                                    else
                                    {
                                        item.SetColor(3, bColorIndex_bIV);
                                    }
                                    if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(symbol))
                                    {
                                        item.SetData(4, $"{sivChange} ({dict_askVolume[symbol][0]})");

                                    }
                                    else
                                    {
                                        item.SetData(4, $"{sivChange}");
                                    }
                                    if (sivChange == "" || sivChange == "-")
                                    {
                                        item.SetColor(4, bColor_bivsivChange);
                                    }
                                    else
                                    {
                                        item.SetColor(4, bColorIndex_sIV);
                                    }
                                }
                                break;
                            }
                        }
                    }

                    // TradingPrice_IV shows the overall IV in the second entry of each side: +2 or
                    // +4 horizontally, and column 1 or 4 vertically. It is colored by IV against
                    // the previous IV.
                    key_str = "TradingPrice_IV";
                    if (dict_quoteTableDatas.ContainsKey(key_str))
                    {
                        if (_spliteSymbol[5] == "C")
                        {
                            // Only index2 is needed here. It is reassigned for "C" and "P",
                            // replacing the value left by the change table.
                            index2 = temp_index * 5 + 2;
                            if (atmIndex >= 0)
                            {

                                if (strike_index > atmIndex)
                                    bColorIndex_val += 10;
                            }
                        }
                        else if (_spliteSymbol[5] == "P")
                        {
                            index2 = temp_index * 5 + 4;
                            if (atmIndex >= 0)
                            {

                                if (strike_index <= atmIndex)
                                    bColorIndex_val += 10;
                            }
                        }
                        // For month position 1 and "P", this writes entry 9 at row strike_index.
                        if (dict_quoteTableDatas[key_str].Count > index2)
                        {
                            dict_quoteTableDatas[key_str][index2].SetData(strike_index, iv);
                            dict_quoteTableDatas[key_str][index2].SetColor(strike_index, bColorIndex_val);
                        }
                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(key_str) && dict_quoteTableVerticalDatas[key_str].ContainsKey(_spliteSymbol[4]))
                    {
                        foreach (var item in dict_quoteTableVerticalDatas[key_str][_spliteSymbol[4]])
                        {
                            if (item.StrikePrice == dec_strike)
                            {
                                if (_spliteSymbol[5] == "C")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index > atmIndex)
                                            bColorIndex_val += 10;
                                    }
                                    // Column 1 in the vertical layout, alongside column 4 on the
                                    // "P" side.
                                    item.SetData(1, iv);
                                    item.SetColor(1, bColorIndex_val);
                                }
                                else if (_spliteSymbol[5] == "P")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index <= atmIndex)
                                            bColorIndex_val += 10;
                                    }
                                    item.SetData(4, iv);
                                    item.SetColor(4, bColorIndex_val);
                                }
                                break;
                            }
                        }
                    }

                    // The greek and value tables use one cell per side: entry +1 for "C" and +3
                    // for "P" horizontally, and column 1 or 4 vertically. Their colors carry only
                    // the shading offset.
                    key_str = "Delta";
                    if (dict_quoteTableDatas.ContainsKey(key_str))
                    {
                        if (_spliteSymbol[5] == "C")
                        {
                            // For month position 2, "C" writes entry 11 and "P" writes entry 13.
                            index2 = temp_index * 5 + 1;
                            if (atmIndex >= 0)
                            {

                                if (strike_index > atmIndex)
                                    bgColorIndex_delta += 10;
                            }
                        }
                        else if (_spliteSymbol[5] == "P")
                        {
                            index2 = temp_index * 5 + 3;
                            if (atmIndex >= 0)
                            {
                                if (strike_index <= atmIndex)
                                    bgColorIndex_delta += 10;
                            }
                        }
                        if (dict_quoteTableDatas[key_str].Count > index2)
                        {
                            // _iv is the delta string read at the top.
                            dict_quoteTableDatas[key_str][index2].SetData(strike_index, _iv);
                            dict_quoteTableDatas[key_str][index2].SetColor(strike_index, bgColorIndex_delta);
                        }
                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(key_str) && dict_quoteTableVerticalDatas[key_str].ContainsKey(_spliteSymbol[4]))
                    {
                        foreach (var item in dict_quoteTableVerticalDatas[key_str][_spliteSymbol[4]])
                        {
                            if (item.StrikePrice == dec_strike)
                            {
                                // The vertical Delta table uses the same columns 1 and 4 as the
                                // other single-value tables.
                                if (_spliteSymbol[5] == "C")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index > atmIndex)
                                            bgColorIndex_delta += 10;
                                    }
                                    item.SetData(1, _iv);
                                    item.SetColor(1, bgColorIndex_delta);
                                }
                                else if (_spliteSymbol[5] == "P")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index <= atmIndex)
                                            bgColorIndex_delta += 10;
                                    }
                                    item.SetData(4, _iv);
                                    item.SetColor(4, bgColorIndex_delta);

                                }

                                break;
                            }
                        }
                    }

                    // Same layout and shading as Delta, with gamma and its own color index.
                    key_str = "Gamma";
                    if (dict_quoteTableDatas.ContainsKey(key_str))
                    {
                        if (_spliteSymbol[5] == "C")
                        {
                            index2 = temp_index * 5 + 1;
                            if (atmIndex >= 0)
                            {

                                if (strike_index > atmIndex)
                                    bgColorIndex_gamma += 10;
                            }
                        }
                        else if (_spliteSymbol[5] == "P")
                        {
                            index2 = temp_index * 5 + 3;
                            if (atmIndex >= 0)
                            {

                                if (strike_index <= atmIndex)
                                    bgColorIndex_gamma += 10;
                            }
                        }
                        if (dict_quoteTableDatas[key_str].Count > index2)
                        {
                            // The gamma string is written as delivered, with no parsing or
                            // comparison.
                            dict_quoteTableDatas[key_str][index2].SetData(strike_index, gamma);
                            dict_quoteTableDatas[key_str][index2].SetColor(strike_index, bgColorIndex_gamma);
                        }
                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(key_str) && dict_quoteTableVerticalDatas[key_str].ContainsKey(_spliteSymbol[4]))
                    {
                        foreach (var item in dict_quoteTableVerticalDatas[key_str][_spliteSymbol[4]])
                        {
                            if (item.StrikePrice == dec_strike)
                            {
                                if (_spliteSymbol[5] == "C")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index > atmIndex)
                                            bgColorIndex_gamma += 10;
                                    }
                                    item.SetData(1, gamma);
                                    item.SetColor(1, bgColorIndex_gamma);
                                }
                                else if (_spliteSymbol[5] == "P")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index <= atmIndex)
                                            bgColorIndex_gamma += 10;
                                    }
                                    item.SetData(4, gamma);
                                    item.SetColor(4, bgColorIndex_gamma);
                                }
                                break;
                            }
                        }
                    }

                    // Same layout and shading as Delta, with theta and its own color index.
                    key_str = "Theta";
                    if (dict_quoteTableDatas.ContainsKey(key_str))
                    {
                        if (_spliteSymbol[5] == "C")
                        {
                            index2 = temp_index * 5 + 1;
                            if (atmIndex >= 0)
                            {

                                if (strike_index > atmIndex)
                                    bgColorIndex_theta += 10;
                            }
                        }
                        else if (_spliteSymbol[5] == "P")
                        {
                            index2 = temp_index * 5 + 3;
                            if (atmIndex >= 0)
                            {

                                if (strike_index <= atmIndex)
                                    bgColorIndex_theta += 10;
                            }
                        }
                        if (dict_quoteTableDatas[key_str].Count > index2)
                        {
                            // The theta string is written as delivered.
                            dict_quoteTableDatas[key_str][index2].SetData(strike_index, theta);
                            dict_quoteTableDatas[key_str][index2].SetColor(strike_index, bgColorIndex_theta);
                        }
                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(key_str) && dict_quoteTableVerticalDatas[key_str].ContainsKey(_spliteSymbol[4]))
                    {
                        foreach (var item in dict_quoteTableVerticalDatas[key_str][_spliteSymbol[4]])
                        {
                            if (item.StrikePrice == dec_strike)
                            {
                                if (_spliteSymbol[5] == "C")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index > atmIndex)
                                            bgColorIndex_theta += 10;
                                    }
                                    item.SetData(1, theta);
                                    item.SetColor(1, bgColorIndex_theta);
                                }
                                else if (_spliteSymbol[5] == "P")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index <= atmIndex)
                                            bgColorIndex_theta += 10;
                                    }
                                    item.SetData(4, theta);
                                    item.SetColor(4, bgColorIndex_theta);
                                }
                                break;
                            }
                        }
                    }

                    // Same layout and shading as Delta, with vega and its own color index.
                    key_str = "Vega";
                    if (dict_quoteTableDatas.ContainsKey(key_str))
                    {
                        if (_spliteSymbol[5] == "C")
                        {
                            index2 = temp_index * 5 + 1;
                            if (atmIndex >= 0)
                            {

                                if (strike_index > atmIndex)
                                    bgColorIndex_vega += 10;
                            }
                        }
                        else if (_spliteSymbol[5] == "P")
                        {
                            index2 = temp_index * 5 + 3;
                            if (atmIndex >= 0)
                            {

                                if (strike_index <= atmIndex)
                                    bgColorIndex_vega += 10;
                            }
                        }
                        if (dict_quoteTableDatas[key_str].Count > index2)
                        {
                            // The vega string is written as delivered.
                            dict_quoteTableDatas[key_str][index2].SetData(strike_index, vega);
                            dict_quoteTableDatas[key_str][index2].SetColor(strike_index, bgColorIndex_vega);
                        }
                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(key_str) && dict_quoteTableVerticalDatas[key_str].ContainsKey(_spliteSymbol[4]))
                    {
                        foreach (var item in dict_quoteTableVerticalDatas[key_str][_spliteSymbol[4]])
                        {
                            if (item.StrikePrice == dec_strike)
                            {
                                if (_spliteSymbol[5] == "C")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index > atmIndex)
                                            bgColorIndex_vega += 10;
                                    }
                                    item.SetData(1, vega);
                                    item.SetColor(1, bgColorIndex_vega);
                                }
                                else if (_spliteSymbol[5] == "P")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index <= atmIndex)
                                            bgColorIndex_vega += 10;
                                    }
                                    item.SetData(4, vega);
                                    item.SetColor(4, bgColorIndex_vega);
                                }
                                break;
                            }
                        }
                    }

                    // Same layout and shading as Delta, using TVString.
                    key_str = "TV";
                    if (dict_quoteTableDatas.ContainsKey(key_str))
                    {
                        if (_spliteSymbol[5] == "C")
                        {
                            index2 = temp_index * 5 + 1;
                            if (atmIndex >= 0)
                            {

                                if (strike_index > atmIndex)
                                    bgColorIndex_tv += 10;
                            }
                        }
                        else if (_spliteSymbol[5] == "P")
                        {
                            index2 = temp_index * 5 + 3;
                            if (atmIndex >= 0)
                            {

                                if (strike_index <= atmIndex)
                                    bgColorIndex_tv += 10;
                            }
                        }
                        if (dict_quoteTableDatas[key_str].Count > index2)
                        {
                            // The TV string is written as delivered.
                            dict_quoteTableDatas[key_str][index2].SetData(strike_index, tV);
                            dict_quoteTableDatas[key_str][index2].SetColor(strike_index, bgColorIndex_tv);
                        }
                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(key_str) && dict_quoteTableVerticalDatas[key_str].ContainsKey(_spliteSymbol[4]))
                    {
                        foreach (var item in dict_quoteTableVerticalDatas[key_str][_spliteSymbol[4]])
                        {
                            if (item.StrikePrice == dec_strike)
                            {
                                if (_spliteSymbol[5] == "C")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index > atmIndex)
                                            bgColorIndex_tv += 10;
                                    }
                                    item.SetData(1, tV);
                                    item.SetColor(1, bgColorIndex_tv);
                                }
                                else if (_spliteSymbol[5] == "P")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index <= atmIndex)
                                            bgColorIndex_tv += 10;
                                    }
                                    item.SetData(4, tV);
                                    item.SetColor(4, bgColorIndex_tv);
                                }
                                break;
                            }
                        }
                    }

                    // Same layout and shading as Delta, using ATVString.
                    key_str = "ATV";
                    if (dict_quoteTableDatas.ContainsKey(key_str))
                    {
                        if (_spliteSymbol[5] == "C")
                        {
                            index2 = temp_index * 5 + 1;
                            if (atmIndex >= 0)
                            {

                                if (strike_index > atmIndex)
                                    bgColorIndex_atv += 10;
                            }
                        }
                        else if (_spliteSymbol[5] == "P")
                        {
                            index2 = temp_index * 5 + 3;
                            if (atmIndex >= 0)
                            {

                                if (strike_index <= atmIndex)
                                    bgColorIndex_atv += 10;
                            }
                        }
                        if (dict_quoteTableDatas[key_str].Count > index2)
                        {
                            // The ATV string is written as delivered.
                            dict_quoteTableDatas[key_str][index2].SetData(strike_index, aTV);
                            dict_quoteTableDatas[key_str][index2].SetColor(strike_index, bgColorIndex_atv);
                        }
                    }
                    else if (dict_quoteTableVerticalDatas.ContainsKey(key_str) && dict_quoteTableVerticalDatas[key_str].ContainsKey(_spliteSymbol[4]))
                    {
                        foreach (var item in dict_quoteTableVerticalDatas[key_str][_spliteSymbol[4]])
                        {
                            if (item.StrikePrice == dec_strike)
                            {
                                if (_spliteSymbol[5] == "C")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index > atmIndex)
                                            bgColorIndex_atv += 10;
                                    }
                                    item.SetData(1, aTV);
                                    item.SetColor(1, bgColorIndex_atv);
                                }
                                else if (_spliteSymbol[5] == "P")
                                {
                                    if (atmIndex >= 0)
                                    {
                                        if (strike_index <= atmIndex)
                                            bgColorIndex_atv += 10;
                                    }
                                    item.SetData(4, aTV);
                                    item.SetColor(4, bgColorIndex_atv);
                                }
                                break;
                            }
                        }
                    }
                }

                // The five BIV strings are cached per symbol in order, BIVString first. The list
                // is replaced on every push that gets this far, including pushes whose month or
                // strike is not on screen.
                List<string> list_biv = new List<string>();
                list_biv.Add(bIV);
                list_biv.Add(bIV2);
                list_biv.Add(bIV3);
                list_biv.Add(bIV4);
                list_biv.Add(bIV5);
                dict_biv[symbol] = list_biv;

                // The five SIV strings are cached the same way, SIVString first.
                List<string> list_siv = new List<string>();
                list_siv.Add(sIV);
                list_siv.Add(sIV2);
                list_siv.Add(sIV3);
                list_siv.Add(sIV4);
                list_siv.Add(sIV5);
                dict_siv[symbol] = list_siv;



                //update Month2ATM iv
                if (dic_Month2ATM.ContainsKey(_spliteSymbol[4]))
                {
                    // Each dic_Month2ATM entry for this month is matched as a substring of the
                    // symbol. Every match calls UpdateMonthIV with 0, so several matching entries
                    // give several calls.
                    foreach (var item in dic_Month2ATM[_spliteSymbol[4]])
                    {
                        if (symbol.Contains(item))
                        {
                            UpdateMonthIV(_spliteSymbol[4], 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and not rethrown, so the feed's callback does not see the
                // exception.
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Creates a System.Threading.Timer that first fires after 200 ms and then every 200 ms. A
        /// timer that is already running is left alone, so repeated pushes do not reset its
        /// schedule.
        /// </summary>
        private void StartQueueTimer()
        {
            if (queueTimer is null)
                queueTimer = new Timer(GetQueue, null, 200, 200);
        }
        /// <summary>
        /// This is the timer callback, run on a thread-pool thread. A tick with queued symbols
        /// clears the queue and reruns the calculations once. A tick with an empty queue stops the
        /// timer.
        /// </summary>
        private void GetQueue(object state)
        {
            try
            {
                if (calc_greeks_queue.Count > 0)
                {
                    // The queue is cleared before calculating. Symbols queued while the
                    // calculations run will trigger one more run on the next tick.
                    calc_greeks_queue.Clear();
                    // The three calculations run in this fixed order on every non-empty tick,
                    // however many symbols were queued.
                    CalcReportGreeks("");
                    CalcOrderGreeks();
                    CalcOrderCost();
                }
                else
                {
                    // Disposing and clearing the field lets the next greeks push start a fresh
                    // timer through StartQueueTimer.
                    queueTimer.Dispose();
                    queueTimer = null;
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Quote pushes are ignored until isSubed is set. After that, each push is routed by
        /// SymbolType to its handler, other symbol types are ignored, and exceptions are logged.
        /// </summary>
        private void QuoteAPI_OnQuoteData(string symbol, QuoteData quoteData)
        {
            if (!isSubed)
                return;

            try
            {
                switch (quoteData.SymbolType)
                {
                    case SymbolType.Stock:
                        StockQuoteDataHandler(quoteData);
                        break;
                    case SymbolType.Futures:
                        FutureQuoteDataHandler(quoteData);
                        break;
                    case SymbolType.Options:
                        OptionQuoteDataHandler(quoteData);
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
    }
}
