/*
 * Fills the option quote tabs with per-contract text and switches the quote layout.
 * DoShowBidAskVolume walks every strike and month and builds the call and put symbol for each pair
 * from dict_month_strike_productType and strike_strikePrice_map. It writes BIV/SIV, their change,
 * bid/ask or time-value text into whichever cache holds each tab's pattern: row blocks in
 * dict_quoteTableDatas, or per-strike rows in dict_quoteTableVerticalDatas. When ShowBidAskVolume
 * is 1 each value also carries its bid or ask volume in brackets, and the grid columns are
 * re-sized afterwards. DoTransWay flips IsVertical, empties both caches and rebuilds through
 * GetSymbolClassifications. UpdateMonthATM stores four call/put key suffixes per month in
 * dic_Month2ATM and, when the first one changes, UpdateMonthIV copies matching
 * dict_MonthNStrike2iv values and a ratio onto that month's vertical grids; both return at once
 * while IsVertical is "0".
 */
using Predefine.Domains;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace OptionSheets
{
    public partial class MainControl : SimpleSymbolWidget
    {
        /// <summary>
        /// Rewrites every strike/month cell of the four quote tabs so the text matches the current
        /// ShowBidAskVolume setting, then re-sizes the grid columns. Each tab is looked up by its
        /// pattern name in the horizontal cache first, and in the vertical cache only when the
        /// horizontal one lacks it, so a tab is filled in at most one layout per pass. Pairs with
        /// no product type entry keep whatever text they had before.
        /// </summary>
        private void DoShowBidAskVolume()
        {
            // One try covers the whole pass, so an exception in any cell skips all later cells and
            // the column re-sizing. This includes a symbol missing from dict_bidVolume or
            // dict_askVolume while ShowBidAskVolume is 1. Cells already written keep their new
            // text.
            try
            {
                // k is the strike index and is also passed to SetData as the position within each
                // horizontal row, so the order of list_strike decides where a strike's values
                // land.
                for (int i = 0; i < list_strike.Count; i++)
                {
                    int k = i;
                    // m is the month index; in horizontal tables each month owns a block of five
                    // rows starting at m * 5, so the order of list_month decides which block a
                    // month's values land in.
                    for (int j = 0; j < list_month.Count; j++)
                    {
                        int m = j;

                        if (k >= 0 && m >= 0)
                        {
                            decimal strikePrice = list_strike[k];//行权价
                            string month = list_month[m];//交割年月

                            string symbol = "";
                            string pat = "";

                            // The pattern string is the key under which a tab's rows are cached in
                            // dict_quoteTableDatas or dict_quoteTableVerticalDatas; the same
                            // variable is reassigned for each of the four tabs below.
                            pat = "BIV_SIV";
                            // The horizontal cache is checked first. If both caches held this
                            // pattern, the vertical rows would never be updated, which is why
                            // DoTransWay empties both before rebuilding.
                            if (dict_quoteTableDatas.ContainsKey(pat))
                            {
                                // A pair is filled only when dict_month_strike_productType has the
                                // key month + "." + strike, for example "M1.3.5" for month "M1"
                                // and strike 3.5m. Otherwise nothing is written for this tab and
                                // the cells keep their earlier text.
                                if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))//键：月份 + 行权价
                                {
                                    // When strike_strikePrice_map holds text for this strike, that
                                    // text forms the last part of the symbol instead of the
                                    // decimal value, after every occurrence of m_SetPRIADJ is
                                    // removed from it.
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        // The symbol joins product type, month, C for the call and
                                        // strike text with dots. Product type "X", month "M1" and
                                        // unmapped strike 3.5m give "X.M1.C.3.5". The same string
                                        // must be the key in dict_biv, dict_siv and the volume
                                        // dictionaries.
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        // The decimal is turned into text with its scale kept, so
                                        // 3.5m gives "3.5" and 3.50m gives "3.50"; those two would
                                        // name different symbols.
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
                                    }
                                    // A dash stands in for a missing value so the IV cells are
                                    // never blank; when a value exists only the first element of
                                    // the stored list is shown.
                                    string biv = "-";
                                    if (dict_biv.ContainsKey(symbol))
                                    {
                                        biv = dict_biv[symbol][0];
                                    }
                                    string siv = "-";
                                    if (dict_siv.ContainsKey(symbol))
                                    {
                                        siv = dict_siv[symbol][0];
                                    }
                                    int rowIndex = 0;
                                    int rowIndex2 = 0;
                                    //call
                                    //bivCall
                                    rowIndex = m * 5 + 1;
                                    // Rows within a month block are +1 call BIV, +2 call SIV, +3
                                    // put BIV and +4 put SIV; row m * 5 itself is not written
                                    // here. For m = 2 the call values go to rows 11 and 12 and the
                                    // put values to rows 13 and 14.
                                    rowIndex2 = m * 5 + 2;
                                    // A table with fewer rows than the month count implies skips
                                    // the cell instead of throwing; each of the four rows is
                                    // guarded on its own.
                                    if (dict_quoteTableDatas[pat].Count > rowIndex)
                                    {
                                        // With ShowBidAskVolume equal to 1 the value is followed
                                        // by the first bid volume in brackets, so "18.5" and
                                        // volume "120" become "18.5 (120)". Any other setting
                                        // writes the bare value. The volume dictionaries are
                                        // indexed without a ContainsKey check, so every symbol
                                        // built here must be present in them.
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, biv + " (" + dict_bidVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, biv);
                                        }
                                    }
                                    //sivCall
                                    if (dict_quoteTableDatas[pat].Count > rowIndex2)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            // The second row of each pair takes the ask volume
                                            // rather than the bid volume, matching the SIV value
                                            // it follows.
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, siv + " (" + dict_askVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, siv);
                                        }
                                    }

                                    //put
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        // The put symbol differs from the call symbol only by P in
                                        // place of C, so both share the product type and strike
                                        // text chosen above.
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
                                    }
                                    // Both values are reset to a dash before the put lookup so a
                                    // put with no entry does not show the call's value.
                                    biv = "-";
                                    if (dict_biv.ContainsKey(symbol))
                                    {
                                        biv = dict_biv[symbol][0];
                                    }
                                    siv = "-";
                                    if (dict_siv.ContainsKey(symbol))
                                    {
                                        siv = dict_siv[symbol][0];
                                    }
                                    rowIndex = 0;
                                    rowIndex2 = 0;
                                    //BIVPUT:
                                    rowIndex = m * 5 + 3;
                                    // Put values fill the last two rows of the month block, m * 5
                                    // + 3 and m * 5 + 4, after the call rows.
                                    rowIndex2 = m * 5 + 4;
                                    if (dict_quoteTableDatas[pat].Count > rowIndex)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, biv + " (" + dict_bidVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, biv);
                                        }
                                    }
                                    //SIVPUT
                                    if (dict_quoteTableDatas[pat].Count > rowIndex2)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, siv + " (" + dict_askVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, siv);
                                        }
                                    }
                                }

                            }
                            else if (dict_quoteTableVerticalDatas.ContainsKey(pat))
                            {
                                // In the vertical layout rows are grouped by month, and the row
                                // for this strike is found by comparing StrikePrice instead of by
                                // index arithmetic.
                                if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))//键：月份 + 行权价
                                {
                                    // This object is the fallback target when the month has no
                                    // list or no row carries this strike. The SetData calls below
                                    // then write to this new object, which this code does not add
                                    // to any cache.
                                    QuoteTableVerticalData m_qtvd = new QuoteTableVerticalData();
                                    if (dict_quoteTableVerticalDatas[pat].ContainsKey(month))
                                    {
                                        // The linear scan stops at the first row whose StrikePrice
                                        // equals the strike, so with a duplicate strike in one
                                        // month only the earlier row is updated.
                                        foreach (QuoteTableVerticalData item in dict_quoteTableVerticalDatas[pat][month])
                                        {
                                            if (item.StrikePrice == strikePrice)
                                            {
                                                m_qtvd = item;
                                                break;
                                            }
                                        }
                                    }

                                    // callSIV is declared without a value and gets its dash
                                    // default just before its own lookup.
                                    string callBIV = "-", callSIV;
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
                                    }
                                    if (dict_biv.ContainsKey(symbol))
                                    {
                                        callBIV = dict_biv[symbol][0];
                                    }
                                    callSIV = "-";
                                    if (dict_siv.ContainsKey(symbol))
                                    {
                                        callSIV = dict_siv[symbol][0];
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        // Vertical rows use fixed positions: 0 and 1 for the
                                        // call's bid-side and ask-side values, 3 and 4 for the
                                        // put's. Position 2 is never written by this method.
                                        m_qtvd.SetData(0, callBIV + " (" + dict_bidVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(0, callBIV);
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(1, callSIV + " (" + dict_askVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(1, callSIV);
                                    }

                                    // The put side repeats the call steps with P in the symbol.
                                    // putBIV and putSIV start from a dash so a missing put value
                                    // does not reuse the call's.
                                    string putBIV = "-", putSIV;
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
                                    }
                                    if (dict_biv.ContainsKey(symbol))
                                    {
                                        putBIV = dict_biv[symbol][0];
                                    }
                                    putSIV = "-";
                                    if (dict_siv.ContainsKey(symbol))
                                    {
                                        putSIV = dict_siv[symbol][0];
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(3, putBIV + " (" + dict_bidVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(3, putBIV);
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(4, putSIV + " (" + dict_askVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(4, putSIV);
                                    }
                                }
                            }


                            // The second tab uses the same symbols, rows and positions as above,
                            // but its values come from dict_BIVChange and dict_SIVChange. These
                            // hold one string per symbol rather than a list.
                            pat = "BIV_SIV_Change";
                            if (dict_quoteTableDatas.ContainsKey(pat))
                            {
                                if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))//键：月份 + 行权价
                                {
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
                                    }
                                    string biv = "-";
                                    // The stored string is written as it is; no first-element
                                    // selection applies here.
                                    if (dict_BIVChange.ContainsKey(symbol))
                                    {
                                        biv = dict_BIVChange[symbol];
                                    }
                                    string siv = "-";
                                    if (dict_SIVChange.ContainsKey(symbol))
                                    {
                                        siv = dict_SIVChange[symbol];
                                    }
                                    // Each month again gets a five-row block: for m = 0 the call
                                    // values go to rows 1 and 2 and the put values to rows 3 and
                                    // 4.
                                    int rowIndex = m * 5 + 1;
                                    int rowIndex2 = m * 5 + 2;
                                    if (dict_quoteTableDatas[pat].Count > rowIndex)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, biv + " (" + dict_bidVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, biv);
                                        }
                                    }
                                    if (dict_quoteTableDatas[pat].Count > rowIndex2)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, siv + " (" + dict_askVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, siv);
                                        }
                                    }

                                    //put
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
                                    }
                                    // Reset to a dash so a put missing from the change
                                    // dictionaries does not inherit the call's change.
                                    biv = "-";
                                    if (dict_BIVChange.ContainsKey(symbol))
                                    {
                                        biv = dict_BIVChange[symbol];
                                    }
                                    siv = "-";
                                    if (dict_SIVChange.ContainsKey(symbol))
                                    {
                                        siv = dict_SIVChange[symbol];
                                    }
                                    rowIndex = m * 5 + 3;
                                    rowIndex2 = m * 5 + 4;
                                    if (dict_quoteTableDatas[pat].Count > rowIndex)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, biv + " (" + dict_bidVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, biv);
                                        }
                                    }
                                    if (dict_quoteTableDatas[pat].Count > rowIndex2)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, siv + " (" + dict_askVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, siv);
                                        }
                                    }
                                }

                            }
                            else if (dict_quoteTableVerticalDatas.ContainsKey(pat))
                            {
                                // Unlike the other vertical branches, the fallback row is created
                                // before the pair check; it is only written to when no cached row
                                // for the month matches the strike.
                                QuoteTableVerticalData m_qtvd = new QuoteTableVerticalData();
                                if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))//键：月份 + 行权价
                                {
                                    if (dict_quoteTableVerticalDatas[pat].ContainsKey(month))
                                    {
                                        foreach (QuoteTableVerticalData item in dict_quoteTableVerticalDatas[pat][month])
                                        {
                                            if (item.StrikePrice == strikePrice)
                                            {
                                                m_qtvd = item;
                                                break;
                                            }
                                        }
                                    }

                                    // The call symbol is rebuilt in every tab branch, so the put
                                    // symbol left in the variable by the previous tab never leaks
                                    // into this one.
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
                                    }
                                    string callBIV = "-";
                                    if (dict_BIVChange.ContainsKey(symbol))
                                    {
                                        callBIV = dict_BIVChange[symbol];
                                    }
                                    string callSIV = "-";
                                    if (dict_SIVChange.ContainsKey(symbol))
                                    {
                                        callSIV = dict_SIVChange[symbol];
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(0, callBIV + " (" + dict_bidVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(0, callBIV);
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(1, callSIV + " (" + dict_askVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(1, callSIV);
                                    }
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
                                    }
                                    string putBIV = "-";
                                    if (dict_BIVChange.ContainsKey(symbol))
                                    {
                                        putBIV = dict_BIVChange[symbol];
                                    }
                                    string putSIV = "-";
                                    if (dict_SIVChange.ContainsKey(symbol))
                                    {
                                        putSIV = dict_SIVChange[symbol];
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(3, putBIV + " (" + dict_bidVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(3, putBIV);
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(4, putSIV + " (" + dict_askVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(4, putSIV);
                                    }
                                }
                            }

                            // The third tab shows bid and ask prices from dict_bid and dict_ask,
                            // using the same row blocks and vertical positions as the IV tabs.
                            pat = "Bid_Ask";
                            if (dict_quoteTableDatas.ContainsKey(pat))
                            {
                                if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))//键：月份 + 行权价
                                {
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
                                    }
                                    // Missing prices default to an empty string, not a dash, so
                                    // the cell is blank. With ShowBidAskVolume at 1 it shows only
                                    // the bracketed volume, such as " (120)".
                                    string bid = "";
                                    if (dict_bid.ContainsKey(symbol))
                                    {
                                        bid = dict_bid[symbol][0];
                                    }
                                    string ask = "";
                                    if (dict_ask.ContainsKey(symbol))
                                    {
                                        ask = dict_ask[symbol][0];
                                    }
                                    int rowIndex = 0;
                                    int rowIndex2 = 0;
                                    //call
                                    //bivCall
                                    rowIndex = m * 5 + 1;
                                    // Despite the IV labels above, the first row of each pair
                                    // receives the bid and the second the ask.
                                    rowIndex2 = m * 5 + 2;
                                    if (dict_quoteTableDatas[pat].Count > rowIndex)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, bid + " (" + dict_bidVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, bid);
                                        }
                                    }
                                    //sivCall
                                    if (dict_quoteTableDatas[pat].Count > rowIndex2)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, ask + " (" + dict_askVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, ask);
                                        }
                                    }



                                    //put
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
                                    }
                                    // Cleared before the put lookup so a put with no quote does
                                    // not show the call's bid or ask.
                                    bid = "";
                                    if (dict_bid.ContainsKey(symbol))
                                    {
                                        bid = dict_bid[symbol][0];
                                    }
                                    ask = "";
                                    if (dict_ask.ContainsKey(symbol))
                                    {
                                        ask = dict_ask[symbol][0];
                                    }
                                    rowIndex = 0;
                                    rowIndex2 = 0;
                                    //BIVPUT:
                                    rowIndex = m * 5 + 3;
                                    rowIndex2 = m * 5 + 4;
                                    if (dict_quoteTableDatas[pat].Count > rowIndex)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, bid + " (" + dict_bidVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, bid);
                                        }
                                    }
                                    //SIVPUT
                                    if (dict_quoteTableDatas[pat].Count > rowIndex2)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, ask + " (" + dict_askVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, ask);
                                        }
                                    }
                                }
                            }
                            else if (dict_quoteTableVerticalDatas.ContainsKey(pat))
                            {
                                if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))//键：月份 + 行权价
                                {
                                    // Same first-match search by strike as the other vertical
                                    // branches; without a match the writes go to this new object.
                                    QuoteTableVerticalData m_qtvd = new QuoteTableVerticalData();
                                    if (dict_quoteTableVerticalDatas[pat].ContainsKey(month))
                                    {
                                        foreach (QuoteTableVerticalData item in dict_quoteTableVerticalDatas[pat][month])
                                        {
                                            if (item.StrikePrice == strikePrice)
                                            {
                                                m_qtvd = item;
                                                break;
                                            }
                                        }
                                    }

                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
                                    }
                                    string bid = "";
                                    if (dict_bid.ContainsKey(symbol))
                                    {
                                        bid = dict_bid[symbol][0];
                                    }
                                    string ask = "";
                                    if (dict_ask.ContainsKey(symbol))
                                    {
                                        ask = dict_ask[symbol][0];
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(0, bid + " (" + dict_bidVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(0, bid);
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(1, ask + " (" + dict_askVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(1, ask);
                                    }

                                    if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))//键：月份 + 行权价
                                    {
                                        if (strike_strikePrice_map.ContainsKey(strikePrice))
                                        {
                                            symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                        }
                                        else
                                        {
                                            symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
                                        }
                                    }
                                    // Cleared before the put lookup for the same reason as on the
                                    // horizontal side, so the put never shows the call's prices.
                                    bid = "";
                                    if (dict_bid.ContainsKey(symbol))
                                    {
                                        bid = dict_bid[symbol][0];
                                    }
                                    ask = "";
                                    if (dict_ask.ContainsKey(symbol))
                                    {
                                        ask = dict_ask[symbol][0];
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(3, bid + " (" + dict_bidVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(3, bid);
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(4, ask + " (" + dict_askVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(4, ask);
                                    }
                                }
                            }

                            // The fourth tab shows time value: the buy side sits beside the bid
                            // volume and the sell side beside the ask volume. The values come from
                            // dict_timeValueBuy and dict_timeValueSell, each holding one string
                            // per symbol.
                            pat = "TimeValue";
                            if (dict_quoteTableDatas.ContainsKey(pat))
                            {
                                if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))//键：月份 + 行权价
                                {
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
                                    }
                                    // Dash defaults show a missing time value as "-", unlike the
                                    // blank used on the bid/ask tab.
                                    string buy = "-";
                                    if (dict_timeValueBuy.ContainsKey(symbol))
                                    {
                                        buy = dict_timeValueBuy[symbol];
                                    }
                                    string sell = "-";
                                    if (dict_timeValueSell.ContainsKey(symbol))
                                    {
                                        sell = dict_timeValueSell[symbol];
                                    }
                                    int rowIndex = 0;
                                    int rowIndex2 = 0;
                                    //call
                                    //bivCall
                                    rowIndex = m * 5 + 1;
                                    // Here the first row of each pair takes the buy value and the
                                    // second the sell value; the labels above come from the IV
                                    // tab.
                                    rowIndex2 = m * 5 + 2;
                                    if (dict_quoteTableDatas[pat].Count > rowIndex)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, buy + " (" + dict_bidVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, buy);
                                        }
                                    }
                                    //sivCall
                                    if (dict_quoteTableDatas[pat].Count > rowIndex2)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, sell + " (" + dict_askVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, sell);
                                        }
                                    }


                                    //put
                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
                                    }
                                    // Both are reset before the put lookup so the put row never
                                    // shows the call's time value.
                                    buy = "-";
                                    if (dict_timeValueBuy.ContainsKey(symbol))
                                    {
                                        buy = dict_timeValueBuy[symbol];
                                    }
                                    sell = "-";

                                    if (dict_timeValueSell.ContainsKey(symbol))
                                    {
                                        sell = dict_timeValueSell[symbol];
                                    }
                                    rowIndex = 0;
                                    rowIndex2 = 0;
                                    //BIVPUT:
                                    rowIndex = m * 5 + 3;
                                    rowIndex2 = m * 5 + 4;
                                    if (dict_quoteTableDatas[pat].Count > rowIndex)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, buy + " (" + dict_bidVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex].SetData(k, buy);
                                        }
                                    }
                                    //SIVPUT
                                    if (dict_quoteTableDatas[pat].Count > rowIndex2)
                                    {
                                        if (ShowBidAskVolume == 1)
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, sell + " (" + dict_askVolume[symbol][0] + ")");
                                        }
                                        else
                                        {
                                            dict_quoteTableDatas[pat][rowIndex2].SetData(k, sell);
                                        }
                                    }
                                }

                            }
                            else if (dict_quoteTableVerticalDatas.ContainsKey(pat))
                            {
                                if (dict_month_strike_productType.ContainsKey(month + "." + strikePrice))//键：月份 + 行权价
                                {
                                    // The row is looked up by strike within the month, as in the
                                    // other vertical branches.
                                    QuoteTableVerticalData m_qtvd = new QuoteTableVerticalData();
                                    if (dict_quoteTableVerticalDatas[pat].ContainsKey(month))
                                    {
                                        foreach (QuoteTableVerticalData item in dict_quoteTableVerticalDatas[pat][month])
                                        {
                                            if (item.StrikePrice == strikePrice)
                                            {
                                                m_qtvd = item;
                                                break;
                                            }
                                        }
                                    }

                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".C." + strikePrice;
                                    }
                                    string buy = "-";
                                    if (dict_timeValueBuy.ContainsKey(symbol))
                                    {
                                        buy = dict_timeValueBuy[symbol];
                                    }
                                    string sell = "-";
                                    if (dict_timeValueSell.ContainsKey(symbol))
                                    {
                                        sell = dict_timeValueSell[symbol];
                                    }
                                    // The call's buy value goes to position 0 and its sell value
                                    // to position 1; the put's values go to positions 3 and 4
                                    // below.
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(0, buy + " (" + dict_bidVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(0, buy);
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(1, sell + " (" + dict_askVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(1, sell);
                                    }


                                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strike_strikePrice_map[strikePrice].Replace(m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol = dict_month_strike_productType[month + "." + strikePrice] + "." + month + ".P." + strikePrice;
                                    }

                                    buy = "-";
                                    if (dict_timeValueBuy.ContainsKey(symbol))
                                    {
                                        buy = dict_timeValueBuy[symbol];
                                    }
                                    sell = "-";
                                    if (dict_timeValueSell.ContainsKey(symbol))
                                    {
                                        sell = dict_timeValueSell[symbol];
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(3, buy + " (" + dict_bidVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(3, buy);
                                    }
                                    if (ShowBidAskVolume == 1)
                                    {
                                        m_qtvd.SetData(4, sell + " (" + dict_askVolume[symbol][0] + ")");
                                    }
                                    else
                                    {
                                        m_qtvd.SetData(4, sell);
                                    }
                                }
                            }



                        }//end if (k >= 0 && m >= 0)
                    }//end for (int j = 0; j < list_month.Count; j++)
                }//end for (int i = 0; i < list_strike.Count; i++)

                // After all cells are written, every tab's grid columns are re-sized so their
                // widths follow the new text. The text grows when volumes are appended and shrinks
                // when they are removed.
                foreach (TabItem item_tarCtrl in PART_OptionQuoteView.tabControl.Items)
                {
                    if (item_tarCtrl.Content != null)
                    {
                        // A tab holding some other kind of control gets null from both casts and
                        // is skipped.
                        UserControlQuoteTable m_UCQT = (item_tarCtrl.Content as UserControlQuoteTable);
                        UserControlQuoteTableVertical m_UCQTV = (item_tarCtrl.Content as UserControlQuoteTableVertical);
                        if (m_UCQT != null)
                        {
                            // Columns 1 through list_strike.Count are re-sized, one per strike,
                            // and column 0 keeps its width. The bound check skips strikes beyond
                            // the grid's last column: with 8 strikes and 6 columns only columns 1
                            // to 5 change.
                            for (int i = 1; i <= list_strike.Count; i++)
                            {
                                if (i <= m_UCQT.dataGrid.Columns.Count - 1)
                                {
                                    // Width is set to 0 first and then back to Auto so the column
                                    // measures again from its current cells; an Auto DataGrid
                                    // column left alone keeps the wider size it already reached.
                                    // MinWidth is dropped to 0 so the zero width is not clamped.
                                    m_UCQT.dataGrid.Columns[i].Width = new DataGridLength(0);
                                    m_UCQT.dataGrid.Columns[i].MinWidth = 0;
                                    m_UCQT.dataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                                    // The 60 minimum is restored after the reset, so no column
                                    // ends narrower than 60 even when its text is shorter.
                                    m_UCQT.dataGrid.Columns[i].MinWidth = 60;
                                }
                            }
                        }
                        else if (m_UCQTV != null)
                        {
                            // Every text column of every DataGridForVertical in the panel is reset
                            // the same way. No strike-count bound applies here, so all columns,
                            // including the first, are re-measured.
                            foreach (DataGridForVertical dgv in m_UCQTV.UserControlQuoteTableVertical_Panel.Children)
                            {
                                foreach (DataGridTextColumn dgtc in dgv.VerticalDatagrid.Columns)
                                {
                                    dgtc.Width = new DataGridLength(0);
                                    dgtc.MinWidth = 0;
                                    dgtc.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                                    dgtc.MinWidth = 60;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed pass leaves the tabs partly
                // updated until the next call.
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Switches between the two quote layouts and rebuilds the tabs for the classification
        /// already held.
        /// </summary>
        public void DoTransWay()
        {
            try
            {
                // Only the exact text "0" becomes "1"; any other value becomes "0".
                if (IsVertical == "0")
                {
                    IsVertical = "1";
                }
                else
                {
                    IsVertical = "0";
                }
                // Both caches are emptied before rebuilding so no tab keeps rows of the old
                // layout. DoShowBidAskVolume checks the horizontal cache first and would otherwise
                // keep writing to stale horizontal rows.
                dict_quoteTableDatas.Clear();
                dict_quoteTableVerticalDatas.Clear();
                // The rebuild runs with the classTypeInfo already held, after IsVertical has
                // changed, so it sees the new layout value.
                GetSymbolClassifications(classTypeInfo);
            }
            catch (Exception ex)
            {
                // If the rebuild throws, IsVertical stays flipped and both caches stay empty; the
                // error is only logged.
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Records, per month, the four dictionary keys for the call and put at strikePrice and
        /// strikePrice2. It pushes fresh values to that month's vertical grids when the first key
        /// changes.
        /// </summary>
        private void UpdateMonthATM(decimal strikePrice, decimal strikePrice2 = 0, decimal UnderlyingTradingPrice = 0, string month = "")
        {
            try
            {
                // These keys only feed the vertical grids, so nothing is recorded while IsVertical
                // is "0". DoTransWay does not touch dic_Month2ATM, so the keys stay as last set.
                if (IsVertical == "0")
                {
                    return;
                }
                // An empty month means every month in list_month gets the same strikes, underlying
                // price and ratio.
                if (month == "")
                {
                    foreach (string m in list_month)
                    {
                        // oldATM keeps the previous first key so the change test below still works
                        // after the list is cleared. It stays empty for a month seen for the first
                        // time, and every new key starts with a dot, so the first call for a month
                        // always triggers UpdateMonthIV.
                        string oldATM = "";
                        if (dic_Month2ATM.ContainsKey(m))
                        {
                            if (dic_Month2ATM[m].Count > 0)
                            {
                                oldATM = dic_Month2ATM[m][0];
                            }
                            // The existing list is cleared and refilled in place rather than
                            // replaced.
                            dic_Month2ATM[m].Clear();
                        }
                        if (!dic_Month2ATM.ContainsKey(m))
                        {
                            dic_Month2ATM[m] = new List<string>();
                        }
                        // Without a mapping the decimal text is used, so strikePrice2 left at its
                        // default gives "0" as its strike text.
                        string sp = strikePrice.ToString(), sp2 = strikePrice2.ToString();
                        // Mapped strike text is used whole here; unlike the symbols in
                        // DoShowBidAskVolume, m_SetPRIADJ is not removed from it.
                        if (strike_strikePrice_map.ContainsKey(strikePrice))
                        {
                            sp = strike_strikePrice_map[strikePrice];
                        }
                        if (strike_strikePrice_map.ContainsKey(strikePrice2))
                        {
                            sp2 = strike_strikePrice_map[strikePrice2];
                        }
                        // Keys carry no product type and start with a dot, for example ".M1.C.3.5"
                        // for month "M1" and strike 3.5m. The order is call and put at
                        // strikePrice, then call and put at strikePrice2, and UpdateMonthIV reads
                        // them by these positions.
                        dic_Month2ATM[m].Add("." + m + ".C." + sp);
                        dic_Month2ATM[m].Add("." + m + ".P." + sp);
                        dic_Month2ATM[m].Add("." + m + ".C." + sp2);
                        dic_Month2ATM[m].Add("." + m + ".P." + sp2);
                        // Gives the underlying's position between the two strikes: (3.55 - 3.5) /
                        // (3.6 - 3.5) = 0.5. Equal strikes would make the denominator zero, so
                        // the ratio is then left at zero, which means no ratio is given.
                        decimal ratio = strikePrice2 != strikePrice ? (UnderlyingTradingPrice - strikePrice) / (strikePrice2 - strikePrice) : 0;
                        // Only the first key, the call at strikePrice, is compared. A change of
                        // strikePrice2 or of the underlying price alone therefore refreshes
                        // neither the grids nor their ratio.
                        if (oldATM != dic_Month2ATM[m][0])
                        {
                            UpdateMonthIV(m, ratio);
                        }
                    }
                }
                else
                {
                    // The single-month path runs the same steps as the loop above for the given
                    // month only, which need not appear in list_month.
                    string oldATM = "";
                    if (dic_Month2ATM.ContainsKey(month))
                    {
                        if (dic_Month2ATM[month].Count > 0)
                        {
                            oldATM = dic_Month2ATM[month][0];
                        }
                        dic_Month2ATM[month].Clear();
                    }
                    if (!dic_Month2ATM.ContainsKey(month))
                    {
                        dic_Month2ATM[month] = new List<string>();
                    }
                    string sp = strikePrice.ToString(), sp2 = strikePrice2.ToString();
                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                    {
                        sp = strike_strikePrice_map[strikePrice];
                    }
                    if (strike_strikePrice_map.ContainsKey(strikePrice2))
                    {
                        sp2 = strike_strikePrice_map[strikePrice2];
                    }
                    dic_Month2ATM[month].Add("." + month + ".C." + sp);
                    dic_Month2ATM[month].Add("." + month + ".P." + sp);
                    dic_Month2ATM[month].Add("." + month + ".C." + sp2);
                    dic_Month2ATM[month].Add("." + month + ".P." + sp2);
                    // With only strikePrice passed, strikePrice2 and the underlying price are both
                    // 0, giving (0 - 3.5) / (0 - 3.5) = 1 for strike 3.5. Only a strikePrice of 0
                    // as well falls into the zero case.
                    decimal ratio = strikePrice2 != strikePrice ? (UnderlyingTradingPrice - strikePrice) / (strikePrice2 - strikePrice) : 0;
                    if (oldATM != dic_Month2ATM[month][0])
                    {
                        UpdateMonthIV(month, ratio);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged without rethrow; a month processed before the error keeps its new keys.
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// Copies the values stored for a month's four keys onto the m_qtvd of every
        /// DataGridForVertical registered for that month in dic_Month2DGFV, together with the
        /// ratio.
        /// </summary>
        private void UpdateMonthIV(string month, decimal ratio = 0)
        {
            try
            {
                // Returns at once while IsVertical is "0", matching UpdateMonthATM, so no grid
                // values change in that state.
                if (IsVertical == "0")
                {
                    return;
                }
                // The list must hold at least four keys. UpdateMonthATM always adds four, but a
                // shorter list makes the indexing throw, and the catch below logs it.
                if (dic_Month2ATM.ContainsKey(month))
                {
                    string m_C = dic_Month2ATM[month][0];
                    string m_P = dic_Month2ATM[month][1];
                    string m_C2 = dic_Month2ATM[month][2];
                    string m_P2 = dic_Month2ATM[month][3];
                    // A month with no registered grids changes nothing; the keys are still read
                    // before this check.
                    if (dic_Month2DGFV.ContainsKey(month))
                    {
                        foreach (DataGridForVertical dgfv in dic_Month2DGFV[month])
                        {
                            // Each value is set only when dict_MonthNStrike2iv has its key, so a
                            // missing entry keeps the value the row already had. That dictionary
                            // must use the same dot-prefixed month and strike form that
                            // UpdateMonthATM builds.
                            if (dict_MonthNStrike2iv.ContainsKey(m_C))
                            {
                                dgfv.m_qtvd.CallIV1 = dict_MonthNStrike2iv[m_C];
                            }
                            if (dict_MonthNStrike2iv.ContainsKey(m_P))
                            {
                                dgfv.m_qtvd.PutIV1 = dict_MonthNStrike2iv[m_P];
                            }
                            if (dict_MonthNStrike2iv.ContainsKey(m_C2))
                            {
                                dgfv.m_qtvd.CallIV2 = dict_MonthNStrike2iv[m_C2];
                            }
                            if (dict_MonthNStrike2iv.ContainsKey(m_P2))
                            {
                                dgfv.m_qtvd.PutIV2 = dict_MonthNStrike2iv[m_P2];
                            }

                            // A zero ratio is not written, so the row keeps its previous ratio.
                            // With the underlying at 3.5 between strikes 3.5 and 3.6, (3.5 - 3.5)
                            // / 0.1 = 0 and the old ratio stays; the same happens when the two
                            // strikes are equal.
                            if (ratio != 0)
                            {
                                dgfv.m_qtvd.ratio = ratio;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged without rethrow; grids updated before the error keep their new values.
                logger.Error(this, ex);
            }
        }
    }
}
