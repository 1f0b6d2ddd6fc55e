/*
 * Keeps per-account position and working-order quantities for option symbols and projects them
 * onto the quote sheet's "Position" and "TodayPosition" tables and the Greek summary fields of
 * uc1. OrderAPI_OnPosition and OrderAPI_OnPositionRemove update four maps of account to symbol to
 * quantity, then call UpdatePositionData to redraw one symbol's cells or, with null, every cell.
 * OnWorgingOrderQty records the latest working buy or sell quantity per account and symbol, then
 * calls CalcReportGreeks, which sums delta and vega over those quantities. Both paths honour the
 * shared account filter, where an empty list_filter_account admits every account, and the
 * classTypeInfo exchange and category filter.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OptionSheets
{
    public partial class MainControl
    {
        /// <summary>
        /// 更新部位数据
        /// </summary>
        /// <param name="position"></param>
        public void UpdatePositionData(Position position)
        {
            // Any exception, such as a symbol with too few dot-separated sections or an instrument
            // lookup failing, ends the whole redraw and is only logged by the catch at the end;
            // cells already written keep their new values.
            try
            {
                // A non-null position redraws only that symbol's cells; null clears both tables
                // and rebuilds every cell from the account maps, which is how
                // OrderAPI_OnPositionRemove refreshes after whole accounts are dropped.
                if (position != null)
                {
                    // Totals summed over all admitted accounts; the long pair fills the buy
                    // columns and the short pair the sell columns further down.
                    int buy = 0, sell = 0;
                    int buy_today = 0, sell_today = 0;


                    // Symbols are dot-separated: section 2 is the exchange, 3 the category, 4 the
                    // month key matched against list_month, 5 "C" or "P", and sections 6 onward
                    // form the strike.
                    string symbol = position.Symbol;
                    string exchange = symbol.Split('.')[2];
                    string category = symbol.Split('.')[3];

                    //如果有设置标的的交易所与品种需要过滤否则直接返回
                    if (classTypeInfo != null)
                    {
                        // The exchange must match exactly, while the category only has to contain
                        // the class code as a substring, so a code "AB" admits a category "ABX".
                        // With no classTypeInfo every symbol passes.
                        if (exchange != classTypeInfo.ExchangeInfo.Code || !category.Contains(classTypeInfo.Code))
                        {
                            return;
                        }
                    }


                    // Keys are copied with ToList so the loop works on a snapshot of the accounts.
                    // Each admitted account adds its quantity for this symbol, so two accounts
                    // holding 3 and 2 give buy = 5.
                    foreach (string bsindex in dict_acc_position_buy.Keys.ToList())
                    {
                        //如果没有account的过滤器或是此标的的account在过滤器中
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(bsindex))
                        {
                            if (dict_acc_position_buy[bsindex].ContainsKey(symbol))
                            {
                                buy += dict_acc_position_buy[bsindex][symbol];
                            }
                        }
                    }
                    foreach (string bsindex in dict_acc_position_sell.Keys.ToList())
                    {
                        //如果没有account的过滤器或是此标的的account在过滤器中
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(bsindex))
                        {
                            if (dict_acc_position_sell[bsindex].ContainsKey(symbol))
                            {
                                sell += dict_acc_position_sell[bsindex][symbol];
                            }
                        }
                    }
                    foreach (string bsindex in dict_acc_position_today_buy.Keys.ToList())
                    {
                        //如果没有account的过滤器或是此标的的account在过滤器中
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(bsindex))
                        {
                            if (dict_acc_position_today_buy[bsindex].ContainsKey(symbol))
                            {
                                buy_today += dict_acc_position_today_buy[bsindex][symbol];
                            }
                        }
                    }
                    foreach (string bsindex in dict_acc_position_today_sell.Keys.ToList())
                    {
                        //如果没有account的过滤器或是此标的的account在过滤器中
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(bsindex))
                        {
                            if (dict_acc_position_today_sell[bsindex].ContainsKey(symbol))
                            {
                                sell_today += dict_acc_position_today_sell[bsindex][symbol];
                            }
                        }
                    }

                    // SetPRIADJ is appended to the raw strike text below to form the key into
                    // dict_strikeString_to_strikeDecimal.
                    string SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                    string[] symbol_section = symbol.Split('.');
                    string a_strike = "";

                    // The strike may itself contain dots, so sections 6 and later are joined back:
                    // trailing sections "17" and "5" give "17.5".
                    for (int i = 6; i < symbol_section.Length; i++)
                    {
                        if (a_strike != "")
                        {
                            a_strike += ".";
                        }
                        a_strike += symbol_section[i];
                    }

                    decimal _a_strike = 0;
                    // If parsing fails, TryParse leaves _a_strike at 0, so only the mapping below
                    // or a 0 entry in list_strike can still place the symbol.
                    decimal.TryParse(a_strike, out _a_strike);
                    // A mapped value for the strike text plus SetPRIADJ overrides the parsed
                    // number, which lets strike text that does not equal the sheet's decimal still
                    // find its row.
                    if (dict_strikeString_to_strikeDecimal.ContainsKey(a_strike + SetPRIADJ))
                    {
                        _a_strike = dict_strikeString_to_strikeDecimal[a_strike + SetPRIADJ];
                    }



                    // The strike's position in list_strike is the row in every table column; a
                    // strike not on the sheet ends the method, so neither the buy nor the sell
                    // cells are touched.
                    int strike_index = list_strike.IndexOf(_a_strike);
                    if (strike_index < 0)
                    {
                        return;
                    }
                    // The month's position in list_month picks a block of five table columns; an
                    // unknown month also ends the method.
                    int month_index = list_month.IndexOf(symbol_section[4]);
                    if (month_index < 0)
                    {
                        return;
                    }

                    int month_table_index = 0;


                    // The at-the-money row index is kept per underlying; -1 when none is stored,
                    // which disables the +10 colour shift below.
                    string underlying = TCoreAPI.Util.GetUnderlying(symbol);
                    int month_atm_index = -1;
                    if (dict_month_atm_index.ContainsKey(underlying))
                    {
                        month_atm_index = dict_month_atm_index[underlying];
                    }


                    if (strike_index >= 0 && month_index >= 0)
                    {
                        string target_quoteTableDatas_name = "";
                        target_quoteTableDatas_name = "Position";
                        // The Position table shows total long and short quantities; the
                        // TodayPosition block below shows only today's quantities, using the same
                        // columns and colours.
                        if (dict_quoteTableDatas.ContainsKey(target_quoteTableDatas_name))
                        {
                            // Colour 1 marks a buy cell, 2 (below) a sell cell; 10 is added for a
                            // call whose strike row lies after the ATM row, or a put whose strike
                            // row is at or before it.
                            int color = 1;
                            if (symbol_section[5] == "C")
                            {
                                // Each month owns five columns: offset 1 call buy, 2 call sell, 3
                                // put buy, 4 put sell. Month index 2 gives columns 11 and 12 for a
                                // call, 13 and 14 for a put.
                                month_table_index = month_index * 5 + 1;
                                if (month_atm_index >= 0 && strike_index > month_atm_index)
                                {
                                    color += 10;
                                }
                            }
                            else if (symbol_section[5] == "P")
                            {
                                month_table_index = month_index * 5 + 3;
                                if (month_atm_index >= 0 && strike_index <= month_atm_index)
                                {
                                    color += 10;
                                }
                            }
                            // Skips the write when the table has fewer columns than the computed
                            // index, instead of throwing.
                            if (dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index
                                && dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index)
                            {
                                // A positive total is shown with a leading "+", such as "+5"; zero
                                // or less blanks the cell so closed positions disappear.
                                dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetData(strike_index, buy > 0 ? "+" + buy : string.Empty);
                                dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetColor(strike_index, color);
                            }
                        }

                        // Same column and colour rule as the Position table, but fed with today's
                        // long quantity.
                        target_quoteTableDatas_name = "TodayPosition";
                        if (dict_quoteTableDatas.ContainsKey(target_quoteTableDatas_name))
                        {
                            int color = 1;
                            if (symbol_section[5] == "C")
                            {
                                month_table_index = month_index * 5 + 1;
                                if (month_atm_index >= 0 && strike_index > month_atm_index)
                                {
                                    color += 10;
                                }
                            }
                            else if (symbol_section[5] == "P")
                            {
                                month_table_index = month_index * 5 + 3;
                                if (month_atm_index >= 0 && strike_index <= month_atm_index)
                                {
                                    color += 10;
                                }
                            }
                            if (dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index
                                && dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index)
                            {
                                dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetData(strike_index, buy_today > 0 ? "+" + buy_today : string.Empty);
                                dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetColor(strike_index, color);
                            }
                        }
                    }

                    // The sell side recomputes the same strike, month and ATM values; they cannot
                    // differ from the buy side because both come from the same symbol.
                    SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                    symbol_section = symbol.Split('.');
                    a_strike = "";

                    for (int i = 6; i < symbol_section.Length; i++)
                    {
                        if (a_strike != "")
                        {
                            a_strike += ".";
                        }
                        a_strike += symbol_section[i];
                    }

                    _a_strike = 0;
                    decimal.TryParse(a_strike, out _a_strike);
                    if (dict_strikeString_to_strikeDecimal.ContainsKey(a_strike + SetPRIADJ))
                    {
                        _a_strike = dict_strikeString_to_strikeDecimal[a_strike + SetPRIADJ];
                    }

                    strike_index = list_strike.IndexOf(_a_strike);
                    if (strike_index < 0)
                    {
                        return;
                    }
                    month_index = list_month.IndexOf(symbol_section[4]);
                    if (month_index < 0)
                    {
                        return;
                    }

                    month_table_index = 0;



                    underlying = TCoreAPI.Util.GetUnderlying(symbol);
                    month_atm_index = -1;
                    if (dict_month_atm_index.ContainsKey(underlying))
                    {
                        month_atm_index = dict_month_atm_index[underlying];
                    }

                    if (strike_index >= 0 && month_index >= 0)
                    {

                        string target_quoteTableDatas_name = "";


                        target_quoteTableDatas_name = "Position";
                        if (dict_quoteTableDatas.ContainsKey(target_quoteTableDatas_name))
                        {
                            // Sell cells start at colour 2 and take the same +10 rule as the buy
                            // cells.
                            int color = 2;
                            if (symbol_section[5] == "C")
                            {
                                // Sell columns sit one to the right of the matching buy columns:
                                // offset 2 for calls, 4 for puts.
                                month_table_index = month_index * 5 + 2;
                                if (month_atm_index >= 0 && strike_index > month_atm_index)
                                {
                                    color += 10;
                                }
                            }
                            else if (symbol_section[5] == "P")
                            {
                                month_table_index = month_index * 5 + 4;
                                if (month_atm_index >= 0 && strike_index <= month_atm_index)
                                {
                                    color += 10;
                                }
                            }
                            if (dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index)
                            {
                                // Short totals are prefixed with "-", so a short of 3 shows "-3".
                                dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetData(strike_index, sell > 0 ? "-" + sell : string.Empty);
                                dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetColor(strike_index, color);
                            }
                        }

                        target_quoteTableDatas_name = "TodayPosition";
                        if (dict_quoteTableDatas.ContainsKey(target_quoteTableDatas_name))
                        {
                            int color = 2;
                            if (symbol_section[5] == "C")
                            {
                                month_table_index = month_index * 5 + 2;
                                if (month_atm_index >= 0 && strike_index > month_atm_index)
                                {
                                    color += 10;
                                }
                            }
                            else if (symbol_section[5] == "P")
                            {
                                month_table_index = month_index * 5 + 4;
                                if (month_atm_index >= 0 && strike_index <= month_atm_index)
                                {
                                    color += 10;
                                }
                            }
                            if (dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index)
                            {
                                dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetData(strike_index, sell_today > 0 ? "-" + sell_today : string.Empty);
                                dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetColor(strike_index, color);
                            }
                        }
                    }
                }
                else
                {
                    //清空部位
                    string target_quoteTableDatas_name = "Position";
                    // The full rebuild first blanks every strike row in the buy and sell columns
                    // and resets their colour to 1, so cells of symbols that no longer have any
                    // position end up empty.
                    if (dict_quoteTableDatas.ContainsKey(target_quoteTableDatas_name))
                    {
                        foreach (QuoteTableData qtd in dict_quoteTableDatas[target_quoteTableDatas_name])
                        {
                            // Columns whose index is a multiple of five, the first of each month's
                            // block, are left untouched because they are not position columns.
                            if (dict_quoteTableDatas[target_quoteTableDatas_name].IndexOf(qtd) % 5 != 0)
                            {
                                for (int i = 0; i < list_strike.Count; i++)
                                {
                                    qtd.SetData(i, "");
                                    qtd.SetColor(i, 1);
                                }
                            }
                        }
                    }
                    target_quoteTableDatas_name = "TodayPosition";
                    if (dict_quoteTableDatas.ContainsKey(target_quoteTableDatas_name))
                    {
                        foreach (QuoteTableData qtd in dict_quoteTableDatas[target_quoteTableDatas_name])
                        {
                            if (dict_quoteTableDatas[target_quoteTableDatas_name].IndexOf(qtd) % 5 != 0)
                            {
                                for (int i = 0; i < list_strike.Count; i++)
                                {
                                    qtd.SetData(i, "");
                                    qtd.SetColor(i, 1);
                                }
                            }
                        }
                    }

                    // Totals per symbol across admitted accounts, rebuilt from scratch each time
                    // so removed accounts no longer contribute.
                    Dictionary<string, int> dict_symbol_buy = new Dictionary<string, int>();
                    Dictionary<string, int> dict_symbol_sell = new Dictionary<string, int>();

                    Dictionary<string, int> dict_symbol_buy_today = new Dictionary<string, int>();
                    Dictionary<string, int> dict_symbol_sell_today = new Dictionary<string, int>();


                    foreach (string bsindex in dict_acc_position_buy.Keys.ToList())
                    {
                        //如果没有account的过滤器或是此标的的account在过滤器中
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(bsindex))
                        {
                            // Every symbol of an admitted account adds to its running total; the
                            // first sighting starts it at 0.
                            foreach (string symbol in dict_acc_position_buy[bsindex].Keys.ToList())
                            {
                                if (!dict_symbol_buy.ContainsKey(symbol))
                                {
                                    dict_symbol_buy[symbol] = 0;
                                }

                                dict_symbol_buy[symbol] += dict_acc_position_buy[bsindex][symbol];
                            }
                        }
                    }
                    foreach (string bsindex in dict_acc_position_sell.Keys.ToList())
                    {
                        //如果没有account的过滤器或是此标的的account在过滤器中
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(bsindex))
                        {
                            foreach (string symbol in dict_acc_position_sell[bsindex].Keys.ToList())
                            {
                                if (!dict_symbol_sell.ContainsKey(symbol))
                                {
                                    dict_symbol_sell[symbol] = 0;
                                }

                                dict_symbol_sell[symbol] += dict_acc_position_sell[bsindex][symbol];
                            }
                        }
                    }
                    foreach (string bsindex in dict_acc_position_today_buy.Keys.ToList())
                    {
                        //如果没有account的过滤器或是此标的的account在过滤器中
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(bsindex))
                        {
                            foreach (string symbol in dict_acc_position_today_buy[bsindex].Keys.ToList())
                            {
                                if (!dict_symbol_buy_today.ContainsKey(symbol))
                                {
                                    dict_symbol_buy_today[symbol] = 0;
                                }

                                dict_symbol_buy_today[symbol] += dict_acc_position_today_buy[bsindex][symbol];
                            }
                        }
                    }
                    foreach (string bsindex in dict_acc_position_today_sell.Keys.ToList())
                    {
                        //如果没有account的过滤器或是此标的的account在过滤器中
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(bsindex))
                        {
                            foreach (string symbol in dict_acc_position_today_sell[bsindex].Keys.ToList())
                            {
                                if (!dict_symbol_sell_today.ContainsKey(symbol))
                                {
                                    dict_symbol_sell_today[symbol] = 0;
                                }

                                dict_symbol_sell_today[symbol] += dict_acc_position_today_sell[bsindex][symbol];
                            }
                        }
                    }

                    // Each symbol with a long total is redrawn in both tables with the same
                    // placement rules as the single-symbol path.
                    foreach (string symbol in dict_symbol_buy.Keys)
                    {
                        string exchange = symbol.Split('.')[2];
                        string category = symbol.Split('.')[3];

                        // Same filter as the single-symbol path, written as a pass condition: no
                        // classTypeInfo, or exact exchange plus category containing the code.
                        if (classTypeInfo == null || (exchange == classTypeInfo.ExchangeInfo.Code && category.Contains(classTypeInfo.Code)))
                        {
                            int buy = dict_symbol_buy[symbol];
                            // OrderAPI_OnPosition writes all four maps for every symbol it
                            // receives, so a symbol found among the long totals normally also has
                            // a today total.
                            int buy_today = dict_symbol_buy_today[symbol];

                            string SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                            string[] symbol_section = symbol.Split('.');
                            string a_strike = "";

                            for (int i = 6; i < symbol_section.Length; i++)
                            {
                                if (a_strike != "")
                                {
                                    a_strike += ".";
                                }
                                a_strike += symbol_section[i];
                            }

                            decimal _a_strike = 0;
                            decimal.TryParse(a_strike, out _a_strike);
                            if (dict_strikeString_to_strikeDecimal.ContainsKey(a_strike + SetPRIADJ))
                            {
                                _a_strike = dict_strikeString_to_strikeDecimal[a_strike + SetPRIADJ];
                            }



                            int strike_index = list_strike.IndexOf(_a_strike);
                            if (strike_index < 0)
                            {
                                // Here a symbol that cannot be placed only skips itself with
                                // continue, so the remaining symbols still get drawn.
                                continue;
                            }
                            int month_index = list_month.IndexOf(symbol_section[4]);
                            if (month_index < 0)
                            {
                                continue;
                            }

                            int month_table_index = 0;


                            string underlying = TCoreAPI.Util.GetUnderlying(symbol);
                            int month_atm_index = -1;
                            if (dict_month_atm_index.ContainsKey(underlying))
                            {
                                month_atm_index = dict_month_atm_index[underlying];
                            }

                            if (strike_index >= 0 && month_index >= 0)
                            {
                                target_quoteTableDatas_name = "";


                                target_quoteTableDatas_name = "Position";
                                if (dict_quoteTableDatas.ContainsKey(target_quoteTableDatas_name))
                                {
                                    int color = 1;
                                    if (symbol_section[5] == "C")
                                    {
                                        month_table_index = month_index * 5 + 1;
                                        if (month_atm_index >= 0 && strike_index > month_atm_index)
                                        {
                                            color += 10;
                                        }
                                    }
                                    else if (symbol_section[5] == "P")
                                    {
                                        month_table_index = month_index * 5 + 3;
                                        if (month_atm_index >= 0 && strike_index <= month_atm_index)
                                        {
                                            color += 10;
                                        }
                                    }
                                    if (dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index
                                        && dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index)
                                    {
                                        dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetData(strike_index, buy > 0 ? "+" + buy : string.Empty);
                                        dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetColor(strike_index, color);
                                    }
                                }

                                target_quoteTableDatas_name = "TodayPosition";
                                if (dict_quoteTableDatas.ContainsKey(target_quoteTableDatas_name))
                                {
                                    int color = 1;
                                    if (symbol_section[5] == "C")
                                    {
                                        month_table_index = month_index * 5 + 1;
                                        if (month_atm_index >= 0 && strike_index > month_atm_index)
                                        {
                                            color += 10;
                                        }
                                    }
                                    else if (symbol_section[5] == "P")
                                    {
                                        month_table_index = month_index * 5 + 3;
                                        if (month_atm_index >= 0 && strike_index <= month_atm_index)
                                        {
                                            color += 10;
                                        }
                                    }
                                    if (dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index
                                        && dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index)
                                    {
                                        dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetData(strike_index, buy_today > 0 ? "+" + buy_today : string.Empty);
                                        dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetColor(strike_index, color);
                                    }
                                }
                            }
                        }
                    }

                    // Short totals are drawn in a second pass into the sell columns, offset 2 or
                    // 4, with colour 2 plus the same ATM shift.
                    foreach (string symbol in dict_symbol_sell.Keys)
                    {
                        string exchange = symbol.Split('.')[2];
                        string category = symbol.Split('.')[3];

                        if (classTypeInfo == null || (exchange == classTypeInfo.ExchangeInfo.Code && category.Contains(classTypeInfo.Code)))
                        {
                            int sell = dict_symbol_sell[symbol];
                            // Today's short total comes from the map built alongside; both are
                            // written in the sell column of their own table.
                            int sell_today = dict_symbol_sell_today[symbol];
                            string SetPRIADJ = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                            string[] symbol_section = symbol.Split('.');
                            string a_strike = "";

                            for (int i = 6; i < symbol_section.Length; i++)
                            {
                                if (a_strike != "")
                                {
                                    a_strike += ".";
                                }
                                a_strike += symbol_section[i];
                            }

                            decimal _a_strike = 0;
                            decimal.TryParse(a_strike, out _a_strike);
                            if (dict_strikeString_to_strikeDecimal.ContainsKey(a_strike + SetPRIADJ))
                            {
                                _a_strike = dict_strikeString_to_strikeDecimal[a_strike + SetPRIADJ];
                            }



                            int strike_index = list_strike.IndexOf(_a_strike);
                            if (strike_index < 0)
                            {
                                continue;
                            }
                            int month_index = list_month.IndexOf(symbol_section[4]);
                            if (month_index < 0)
                            {
                                continue;
                            }

                            int month_table_index = 0;


                            string underlying = TCoreAPI.Util.GetUnderlying(symbol);
                            int month_atm_index = -1;
                            if (dict_month_atm_index.ContainsKey(underlying))
                            {
                                month_atm_index = dict_month_atm_index[underlying];
                            }
                            if (strike_index >= 0 && month_index >= 0)
                            {

                                target_quoteTableDatas_name = "";


                                target_quoteTableDatas_name = "Position";
                                if (dict_quoteTableDatas.ContainsKey(target_quoteTableDatas_name))
                                {
                                    int color = 2;
                                    if (symbol_section[5] == "C")
                                    {
                                        month_table_index = month_index * 5 + 2;
                                        if (month_atm_index >= 0 && strike_index > month_atm_index)
                                        {
                                            color += 10;
                                        }
                                    }
                                    else if (symbol_section[5] == "P")
                                    {
                                        month_table_index = month_index * 5 + 4;
                                        if (month_atm_index >= 0 && strike_index <= month_atm_index)
                                        {
                                            color += 10;
                                        }
                                    }
                                    if (dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index)
                                    {
                                        dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetData(strike_index, sell > 0 ? "-" + sell : string.Empty);
                                        dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetColor(strike_index, color);
                                    }
                                }

                                target_quoteTableDatas_name = "TodayPosition";
                                if (dict_quoteTableDatas.ContainsKey(target_quoteTableDatas_name))
                                {
                                    int color = 2;
                                    if (symbol_section[5] == "C")
                                    {
                                        month_table_index = month_index * 5 + 2;
                                        if (month_atm_index >= 0 && strike_index > month_atm_index)
                                        {
                                            color += 10;
                                        }
                                    }
                                    else if (symbol_section[5] == "P")
                                    {
                                        month_table_index = month_index * 5 + 4;
                                        if (month_atm_index >= 0 && strike_index <= month_atm_index)
                                        {
                                            color += 10;
                                        }
                                    }
                                    if (dict_quoteTableDatas[target_quoteTableDatas_name].Count > month_table_index)
                                    {
                                        dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetData(strike_index, sell_today > 0 ? "-" + sell_today : string.Empty);
                                        dict_quoteTableDatas[target_quoteTableDatas_name][month_table_index].SetColor(strike_index, color);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

                // Errors are logged with this control as context and not rethrown, so a bad symbol
                // never breaks the position event handlers.
                logger.Error(this, e);
            }
        }

        /// <summary>
        /// Handles one position report: stores its four quantities under its account, then redraws
        /// that symbol's cells.
        /// </summary>
        private void OrderAPI_OnPosition(Position position, string txId, bool isLast)
        {
            // Accounts are keyed as BrokerID, a dash, then AccountID, such as "B1-A9";
            // list_filter_account entries are compared against this same key.
            string bsindex = position.BrokerID + "-" + position.AccountID;
            // All four maps get an entry for the account, so later lookups by bsindex in any of
            // them find a dictionary.
            if (!dict_acc_position_buy.ContainsKey(bsindex))
            {
                dict_acc_position_buy[bsindex] = new Dictionary<string, int>();
            }
            if (!dict_acc_position_sell.ContainsKey(bsindex))
            {
                dict_acc_position_sell[bsindex] = new Dictionary<string, int>();
            }
            if (!dict_acc_position_today_buy.ContainsKey(bsindex))
            {
                dict_acc_position_today_buy[bsindex] = new Dictionary<string, int>();
            }
            if (!dict_acc_position_today_sell.ContainsKey(bsindex))
            {
                dict_acc_position_today_sell[bsindex] = new Dictionary<string, int>();
            }
            // Quantities replace earlier values rather than adding to them, because each report
            // carries the account's current totals for the symbol.
            dict_acc_position_buy[bsindex][position.Symbol] = position.SumLongQty;
            dict_acc_position_sell[bsindex][position.Symbol] = position.SumShortQty;
            dict_acc_position_today_buy[bsindex][position.Symbol] = position.TodayLongQty;
            dict_acc_position_today_sell[bsindex][position.Symbol] = position.TodayShortQty;

            // UpdatePositionData then sums this symbol over all admitted accounts, not just the
            // one reported.
            UpdatePositionData(position);
        }

        /// <summary>
        /// Drops every stored symbol of the account, whatever symbols are listed, then triggers a
        /// full redraw.
        /// </summary>
        private void OrderAPI_OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            string bsindex = BrokerID + "-" + AccountID;
            bool isupdate = false;
            // The total and today maps are checked and removed in pairs, so an account is never
            // left with only one side of a pair.
            if (dict_acc_position_buy.ContainsKey(bsindex) || dict_acc_position_sell.ContainsKey(bsindex))
            {
                dict_acc_position_buy.Remove(bsindex);
                dict_acc_position_sell.Remove(bsindex);
                isupdate = true;
            }
            if (dict_acc_position_today_buy.ContainsKey(bsindex) || dict_acc_position_today_sell.ContainsKey(bsindex))
            {
                dict_acc_position_today_buy.Remove(bsindex);
                dict_acc_position_today_sell.Remove(bsindex);
                isupdate = true;
            }
            if (isupdate)
            {
                // Passing null makes UpdatePositionData clear both tables and rebuild them from
                // what remains.
                UpdatePositionData(null);
            }
        }


        /// <summary>
        /// Records the latest working order quantity for an account and symbol, then refreshes the
        /// Greek summary for that symbol.
        /// </summary>
        private void OnWorgingOrderQty(string acct, string exchange, string symbol, int BSType, int workingQty)
        {
            // An empty account cannot be stored as a key, so the update is ignored.
            if (string.IsNullOrEmpty(acct))
            {
                return;
            }

            if (!string.IsNullOrEmpty(symbol))
            {
                // BSType 0 stores into the buy map and 1 into the sell map; other values store
                // nothing but still recalculate below.
                if (BSType == 0)
                {
                    if (!dict_workingBuyQty.ContainsKey(acct))
                    {
                        Dictionary<string, int> dict = new Dictionary<string, int>();
                        dict_workingBuyQty[acct] = dict;
                    }
                    // The new quantity replaces the old one, so a quantity of 0 keeps the symbol
                    // listed with no weight in the sums.
                    dict_workingBuyQty[acct][symbol] = workingQty;
                }
                else if (BSType == 1)
                {
                    if (!dict_workingSellQty.ContainsKey(acct))
                    {
                        Dictionary<string, int> dict = new Dictionary<string, int>();
                        dict_workingSellQty[acct] = dict;
                    }
                    dict_workingSellQty[acct][symbol] = workingQty;
                }

                CalcReportGreeks(symbol);
            }
        }


        /// <summary>
        /// 報價器下單區顯示Report的希臘值(只保留Order Sell Buy)
        /// </summary>
        /// <param name="_symbol">有給值的時候看該標的是否在此交易所種類中，如果不是就直接跳出計算</param>
        public void CalcReportGreeks(string _symbol = "")
        {
            // With no trading account selected, the four order and four report Greek fields show
            // "-" and nothing is summed.
            if (SelectTradingAccount == null)
            {
                uc1.greeksData.Order_Buy_Delta = "-";
                uc1.greeksData.Order_Sell_Delta = "-";
                uc1.greeksData.Order_Buy_Vega = "-";
                uc1.greeksData.Order_Sell_Vega = "-";
                uc1.greeksData.Report_Buy_Delta = "-";
                uc1.greeksData.Report_Sell_Delta = "-";
                uc1.greeksData.Report_Buy_Vega = "-";
                uc1.greeksData.Report_Sell_Vega = "-";
                return;
            }


            // With a symbol given, the summary is recalculated only when a class is selected and
            // the symbol's category equals its code exactly, which is stricter than the substring
            // match in UpdatePositionData.
            if (!string.IsNullOrEmpty(_symbol))
            {
                string[] k_sections = _symbol.Split('.');
                if (classTypeInfo != null)
                {
                    if (classTypeInfo.Code != k_sections[3])
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

            }


            //Buy
            bool hasdata_buy = false;
            // Running sums for working buy orders; hasdata_buy tells whether any symbol
            // contributed, even one whose quantity is 0.
            decimal _Order_Buy_Delta = 0;
            decimal _Order_Buy_Vega = 0;
            // Working-order maps are walked per admitted account, using the same empty-filter rule
            // as the position totals.
            foreach (string bsindex in dict_workingBuyQty.Keys.ToList())
            {
                if (list_filter_account.Count == 0 || list_filter_account.Contains(bsindex))
                {
                    foreach (string symbol in dict_workingBuyQty[bsindex].Keys.ToList())
                    {
                        string[] k_sections = symbol.Split('.');
                        // Only symbols whose category equals the selected class code count;
                        // without a class nothing is summed and both sides show "-".
                        if (classTypeInfo != null && classTypeInfo.Code == k_sections[3])
                        {
                            int workingQty = dict_workingBuyQty[bsindex][symbol];
                            // Symbols lacking either a stored delta or vega are skipped entirely,
                            // so they neither add to the sums nor set hasdata.
                            if (dict_delta_long.ContainsKey(symbol) && dict_vega_long.ContainsKey(symbol))
                            {
                                TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
                                decimal pointValue = 1;
                                // A missing or unparsable point value leaves 0, and any value not
                                // above 0 is replaced by 1 so the product never zeroes out or
                                // flips sign.
                                decimal.TryParse(instrumentInfo.PointValue, out pointValue);
                                if (pointValue <= 0)
                                {
                                    pointValue = 1;
                                }
                                // The stored delta is scaled down by 10,000,000,000 and then by
                                // 100; a stored 5,000,000,000 with 4 working lots and point value
                                // 50 gives 0.5 / 100 × 4 × 50 = 1.
                                decimal delta = (decimal)dict_delta_long[symbol] / 10000000000m / 100m * (decimal)workingQty * pointValue;
                                // Vega takes only the 10,000,000,000 scale: a stored
                                // 20,000,000,000 with 4 lots and point value 50 gives 2 × 4 × 50 =
                                // 400.
                                decimal vega = (decimal)dict_vega_long[symbol] / 10000000000m * (decimal)workingQty * pointValue;

                                _Order_Buy_Delta += delta;
                                _Order_Buy_Vega += vega;
                                hasdata_buy = true;
                            }
                        }
                    }
                }
            }



            //Sell
            bool hasdata_sell = false;
            decimal _Order_Sell_Delta = 0;
            decimal _Order_Sell_Vega = 0;
            foreach (string bsindex in dict_workingSellQty.Keys.ToList())
            {
                if (list_filter_account.Count == 0 || list_filter_account.Contains(bsindex))
                {
                    foreach (string symbol in dict_workingSellQty[bsindex].Keys.ToList())
                    {
                        string[] k_sections = symbol.Split('.');
                        if (classTypeInfo != null && classTypeInfo.Code == k_sections[3])
                        {
                            int workingQty = dict_workingSellQty[bsindex][symbol];
                            if (dict_delta_long.ContainsKey(symbol) && dict_vega_long.ContainsKey(symbol))
                            {
                                TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
                                decimal pointValue = 1;
                                decimal.TryParse(instrumentInfo.PointValue, out pointValue);
                                if (pointValue <= 0)
                                {
                                    pointValue = 1;
                                }
                                decimal delta = (decimal)dict_delta_long[symbol] / 10000000000m / 100m * (decimal)workingQty * pointValue;
                                decimal vega = (decimal)dict_vega_long[symbol] / 10000000000m * (decimal)workingQty * pointValue;

                                // Working sell orders count with opposite sign, so the same inputs
                                // as the buy example give delta -1 and vega -400.
                                delta *= -1;
                                vega *= -1;

                                _Order_Sell_Delta += delta;
                                _Order_Sell_Vega += vega;
                                hasdata_sell = true;
                            }
                        }
                    }
                }
            }





            // The sums are written into the Report fields of uc1.greeksData, and a side with no
            // contributing symbol shows "-".
            if (hasdata_buy)
            {
                // Format "N" prints group separators and the current culture's default number of
                // decimals, such as 1,234.50.
                uc1.greeksData.Report_Buy_Delta = _Order_Buy_Delta.ToString("N");
                uc1.greeksData.Report_Buy_Vega = _Order_Buy_Vega.ToString("N");
            }
            else
            {
                uc1.greeksData.Report_Buy_Delta = "-";
                uc1.greeksData.Report_Buy_Vega = "-";
            }
            if (hasdata_sell)
            {
                uc1.greeksData.Report_Sell_Delta = _Order_Sell_Delta.ToString("N");
                uc1.greeksData.Report_Sell_Vega = _Order_Sell_Vega.ToString("N");
            }
            else
            {
                uc1.greeksData.Report_Sell_Delta = "-";
                uc1.greeksData.Report_Sell_Vega = "-";
            }
        }
    }
}
