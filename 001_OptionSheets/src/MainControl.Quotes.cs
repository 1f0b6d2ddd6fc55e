/*
 * Decodes each quote callback from the quote service into the option sheet's display state.
 * DataType and SymbolType pick one branch: user-defined volatility figures, option Greeks, or
 * stock, future and option prices. Each branch turns fixed-point Int64 fields into formatted
 * strings and color codes. It stores them in the control's per-symbol dictionaries and writes
 * matching cells into the shared tables held in Common, while symbols no longer tracked are
 * unsubscribed and dropped. Underlying price quotes record the at-the-money strike index that
 * later Greeks and option quotes read to flag cells. Any exception is logged and ends only that
 * one callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;

using I4Framework;
using TCoreAPI;

using TCQuoteWrapperAPILib;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shell;

namespace OptionSheets
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// QuoteAPI_OnQuoteData (Quote 或 Formula 回報報價觸發函數)
        /// </summary>
        /// <param name="SymbolType"></param>
        /// <param name="DataType"></param>
        /// <param name="QuoteData"></param>
        private void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            // Every step below runs inside this one try block. A failure in any step ends the rest
            // of this quote's updates, for example a failed cast of QuoteData, a missing key in a
            // dictionary indexer, or a symbol with too few dot-separated fields. Dictionaries
            // written before the failure keep their new values, so a symbol can be left partly
            // updated until its next quote arrives. The catch at the end only logs the error.
            try
            {
                // DataType picks the branch. Value 7 is the user-defined volatility quote,
                // Define.DATA_TYPE_GREEKS carries option Greeks, and Define.DATA_TYPE_SYMBOLS
                // carries ordinary price quotes, which SymbolType then splits by instrument. Any
                // other DataType matches no case, so the callback returns without changing
                // anything.
                switch (DataType)
                {
                    // 自訂報價 (歷史波動率 / 隱含波動率)
                    case 7:
                        {
                            // The cast assumes the caller pairs DataType 7 with a UsedefQuote
                            // object. Any other object type throws InvalidCastException here, and
                            // the outer catch logs it.
                            TCQuoteWrapperAPILib.UsedefQuote usedefQuote = (TCQuoteWrapperAPILib.UsedefQuote)QuoteData;
                            // Only the quote whose text field at index 1 equals the fixed prefix
                            // joined with Common.underlying_hot is used. A quote for any other
                            // symbol leaves this case without touching a dictionary. Because the
                            // comparison uses the current hot underlying, a quote that arrives
                            // after underlying_hot has changed is ignored.
                            if (usedefQuote.GetStringFromIndex(1) == "UD.AEQ." + Common.underlying_hot)
                            {
                                // The quote's fields at indexes 10 to 13 and 40 to 42 are read as
                                // the seven volatility figures named by the variables. Each
                                // arrives as a fixed-point Int64 that is decoded below.
                                Int64 hv10 = usedefQuote.GetValueFromIndex(10);
                                Int64 hv20 = usedefQuote.GetValueFromIndex(11);
                                Int64 hv30 = usedefQuote.GetValueFromIndex(12);
                                Int64 hv60 = usedefQuote.GetValueFromIndex(13);
                                Int64 iv30 = usedefQuote.GetValueFromIndex(40);
                                Int64 iv60 = usedefQuote.GetValueFromIndex(41);
                                Int64 iv90 = usedefQuote.GetValueFromIndex(42);
                                // Each figure is divided by 10000000000, rounded to Common.frac_IV
                                // places and formatted with that many decimals. For example, raw
                                // 253000000000 with frac_IV 2 gives 25.3, which prints as 25.30. A
                                // field equal to Int64.MinValue is shown as 0 here, whereas the
                                // Greeks branch below shows a missing value as '-'.
                                string hv10_value = hv10 == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)hv10 / (decimal)10000000000), Common.frac_IV));
                                string hv20_value = hv20 == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)hv20 / (decimal)10000000000), Common.frac_IV));
                                string hv30_value = hv30 == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)hv30 / (decimal)10000000000), Common.frac_IV));
                                string hv60_value = hv60 == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)hv60 / (decimal)10000000000), Common.frac_IV));
                                string iv30_value = iv30 == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)iv30 / (decimal)10000000000), Common.frac_IV));
                                string iv60_value = iv60 == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)iv60 / (decimal)10000000000), Common.frac_IV));
                                string iv90_value = iv90 == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)iv90 / (decimal)10000000000), Common.frac_IV));
                                // The seven strings are cached per underlying, and only the entry
                                // for the current hot underlying is replaced. Entries left by an
                                // earlier hot underlying stay in these dictionaries.
                                dict_iv30[Common.underlying_hot] = iv30_value;
                                dict_iv60[Common.underlying_hot] = iv60_value;
                                dict_iv90[Common.underlying_hot] = iv90_value;
                                dict_hv10[Common.underlying_hot] = hv10_value;
                                dict_hv20[Common.underlying_hot] = hv20_value;
                                dict_hv30[Common.underlying_hot] = hv30_value;
                                dict_hv60[Common.underlying_hot] = hv60_value;

                                // The five-level quote panel is refreshed only while the
                                // UserControl4 view is active, its instance exists and symbol
                                // linking is off. With linking on, that panel follows m_symbol
                                // instead, and the Greeks and option branches refresh it.
                                if (Common.enum_view == Common.EnumView.UserControl4)
                                {
                                    if (UserControl4.self != null)
                                    {
                                        if (Common.uc4_symbol_link == false)
                                        {
                                            UpdateFiveQuote();
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    // A Greeks quote carries one option's implied volatilities and sensitivities.
                    // It fills the Greek caches and the spread caches, starts the alert checks,
                    // and writes the BIV_SIV, BIV_SIV_Change and TradingPrice_IV cells for that
                    // option's strike and month.
                    case Define.DATA_TYPE_GREEKS:
                        {
                            // The cast expects an OptionGreeks object. Any other type throws, and
                            // the outer catch logs it.
                            TCQuoteWrapperAPILib.OptionGreeks optionGreeks = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;

                            // A Greeks quote is kept only for a symbol that is still subscribed,
                            // still in the report list, or equal to the hot underlying. Any other
                            // symbol is unsubscribed from Greeks, and the callback returns before
                            // any cache is touched, so stale entries for it are not overwritten.
                            if (list_sub_symbol.Contains(optionGreeks.Symbol) == false && list_report_symbol.Contains(optionGreeks.Symbol) == false && optionGreeks.Symbol != Common.underlying_hot)
                            {
                                TCoreAPI.Quote.UnSubGreeks(QuoteAPI, optionGreeks.Symbol);//使用TCoreAPI函數退訂商品
                                return;//結束函式
                            }

                            // The main bid-side implied volatility (BIV) is decoded like the
                            // others: divide by 10000000000, round to frac_IV places and format. A
                            // missing value becomes '-'. That text later fails to parse and counts
                            // as 0, which keeps the change cells at '-' and forces the grid color.
                            string impvol_value = optionGreeks.BIV == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)optionGreeks.BIV / (decimal)10000000000), Common.frac_IV));
                            // The four extra bid-side figures are fetched by their key names
                            // through GetGreeksValue. They are used only for the dict_biv list
                            // built near the end of this case, not for any table cell.
                            Int64 biv_call = optionGreeks.GetGreeksValue("BIV2");
                            Int64 biv_call_ask1 = optionGreeks.GetGreeksValue("BIV3");
                            Int64 biv_put = optionGreeks.GetGreeksValue("BIV4");
                            Int64 biv_put_ask1 = optionGreeks.GetGreeksValue("BIV5");
                            // Each extra figure goes through the same divide, round and format
                            // step, with '-' for a missing value.
                            string biv_call_value = biv_call == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)biv_call / (decimal)10000000000), Common.frac_IV));
                            string biv_call_ask1_value = biv_call_ask1 == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)biv_call_ask1 / (decimal)10000000000), Common.frac_IV));
                            string biv_put_value = biv_put == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)biv_put / (decimal)10000000000), Common.frac_IV));
                            string biv_put_ask1_value = biv_put_ask1 == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)biv_put_ask1 / (decimal)10000000000), Common.frac_IV));

                            // These decimals only receive TryParse output. Their starting value of
                            // 0 matters only when parsing fails, and then the string is replaced
                            // anyway.
                            Decimal biv_call_value_decimal = 0;
                            Decimal biv_call_ask1_value_decimal = 0;
                            Decimal biv_put_value_decimal = 0;
                            Decimal biv_put_ask1_value_decimal = 0;
                            // Each extra string is parsed back into a decimal. A parsed number
                            // passes through the divide-by-10000000000, round and format step once
                            // more. The '-' placeholder fails to parse and is replaced with an
                            // empty string, so positions 1 to 4 of dict_biv never hold '-', while
                            // position 0 can.
                            if(Decimal.TryParse(biv_call_value, out biv_call_value_decimal))
                            {
                                biv_call_value = string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)biv_call_value_decimal / (decimal)10000000000), Common.frac_IV));
                            }
                            else
                            {
                                biv_call_value = "";
                            }
                            // Same parse and format step for the first extra ask figure on the bid
                            // side. A failed parse, including '-', gives an empty string.
                            if (Decimal.TryParse(biv_call_ask1_value, out biv_call_ask1_value_decimal))
                            {
                                biv_call_ask1_value = string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)biv_call_ask1_value_decimal / (decimal)10000000000), Common.frac_IV));
                            }
                            else
                            {
                                biv_call_ask1_value = "";
                            }
                            // Same step for the put figure.
                            if (Decimal.TryParse(biv_put_value, out biv_put_value_decimal))
                            {
                                biv_put_value = string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)biv_put_value_decimal / (decimal)10000000000), Common.frac_IV));
                            }
                            else
                            {
                                biv_put_value = "";
                            }
                            // Same step for the put's ask figure.
                            if (Decimal.TryParse(biv_put_ask1_value, out biv_put_ask1_value_decimal))
                            {
                                biv_put_ask1_value = string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)biv_put_ask1_value_decimal / (decimal)10000000000), Common.frac_IV));
                            }
                            else
                            {
                                biv_put_ask1_value = "";
                            }

                            // The main ask-side implied volatility (SIV) becomes impvol_value2,
                            // with '-' when it is missing. It fills the bottom row or second
                            // column of the IV tables and drives the ask-side change percentage.
                            string impvol_value2 = optionGreeks.SIV == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)optionGreeks.SIV / (decimal)10000000000), Common.frac_IV));
                            // The four extra ask-side figures are fetched by name for dict_siv, in
                            // the same order as the bid-side ones.
                            Int64 siv_call = optionGreeks.GetGreeksValue("SIV2");
                            Int64 siv_call_ask1 = optionGreeks.GetGreeksValue("SIV3");
                            Int64 siv_put = optionGreeks.GetGreeksValue("SIV4");
                            Int64 siv_put_ask1 = optionGreeks.GetGreeksValue("SIV5");
                            // These are decoded exactly like the bid-side extras, with '-' for
                            // missing values.
                            string siv_call_value = siv_call == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)siv_call / (decimal)10000000000), Common.frac_IV));
                            string siv_call_ask1_value = siv_call_ask1 == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)siv_call_ask1 / (decimal)10000000000), Common.frac_IV));
                            string siv_put_value = siv_put == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)siv_put / (decimal)10000000000), Common.frac_IV));
                            string siv_put_ask1_value = siv_put_ask1 == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)siv_put_ask1 / (decimal)10000000000), Common.frac_IV));

                            Decimal siv_call_value_decimal = 0;
                            Decimal siv_call_ask1_value_decimal = 0;
                            Decimal siv_put_value_decimal = 0;
                            Decimal siv_put_ask1_value_decimal = 0;
                            // The ask-side extras go through the same parse and format step as the
                            // bid side. Any value that does not parse becomes an empty string.
                            if (Decimal.TryParse(siv_call_value, out siv_call_value_decimal))
                            {
                                siv_call_value = string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)siv_call_value_decimal / (decimal)10000000000), Common.frac_IV));
                            }
                            else
                            {
                                siv_call_value = "";
                            }
                            // Same step for the first extra ask figure on the ask side.
                            if (Decimal.TryParse(siv_call_ask1_value, out siv_call_ask1_value_decimal))
                            {
                                siv_call_ask1_value = string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)siv_call_ask1_value_decimal / (decimal)10000000000), Common.frac_IV));
                            }
                            else
                            {
                                siv_call_ask1_value = "";
                            }
                            // Same step for the put figure.
                            if (Decimal.TryParse(siv_put_value, out siv_put_value_decimal))
                            {
                                siv_put_value = string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)siv_put_value_decimal / (decimal)10000000000), Common.frac_IV));
                            }
                            else
                            {
                                siv_put_value = "";
                            }
                            // Same step for the put's ask figure.
                            if (Decimal.TryParse(siv_put_ask1_value, out siv_put_ask1_value_decimal))
                            {
                                siv_put_ask1_value = string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)siv_put_ask1_value_decimal / (decimal)10000000000), Common.frac_IV));
                            }
                            else
                            {
                                siv_put_ask1_value = "";
                            }

                            // ImpVol is the value shown in the TradingPrice_IV table and compared
                            // for the IV alert. PreImpVol is the previous value that every change
                            // percentage and up/down IV color below is measured against.
                            string impvol_value3 = optionGreeks.ImpVol == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)optionGreeks.ImpVol / (decimal)10000000000), Common.frac_IV));
                            string pre_imp_vol = optionGreeks.PreImpVol == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)optionGreeks.PreImpVol / (decimal)10000000000), Common.frac_IV));
                            // Delta is divided by an extra 100 after the 10000000000 scale. Raw
                            // 5000000000 gives 0.5 and then 0.005 before rounding to
                            // Common.frac_Delta places. Gamma, theta and vega use only the
                            // 10000000000 scale, each rounded to its own decimal count from
                            // Common.
                            string delta = optionGreeks.Delta == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_Delta + "}", Math.Round(((decimal)optionGreeks.Delta / (decimal)10000000000) / 100, Common.frac_Delta));
                            string gamma = optionGreeks.Gamma == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_Gamma + "}", Math.Round(((decimal)optionGreeks.Gamma / (decimal)10000000000), Common.frac_Gamma));
                            string theta = optionGreeks.Theta == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_Theta + "}", Math.Round(((decimal)optionGreeks.Theta / (decimal)10000000000), Common.frac_Theta));
                            string vega = optionGreeks.Vega == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_Vega + "}", Math.Round(((decimal)optionGreeks.Vega / (decimal)10000000000), Common.frac_Vega));

                            // The raw fixed-point Greeks are stored unformatted, with
                            // Int64.MinValue kept as it is. The symbol is then queued, and
                            // StartQueueTimer is called, so the queued symbols are handled later
                            // rather than inside this callback. Each Greeks quote enqueues its
                            // symbol again, so the queue can hold duplicates.
                            dict_delta_long[optionGreeks.Symbol] = optionGreeks.Delta;
                            dict_gamma_long[optionGreeks.Symbol] = optionGreeks.Gamma;
                            dict_theta_long[optionGreeks.Symbol] = optionGreeks.Theta;
                            dict_vega_long[optionGreeks.Symbol] = optionGreeks.Vega;
                            calc_greeks_queue.Enqueue(optionGreeks.Symbol);
                            StartQueueTimer();

                            // The formatted strings are cached separately from the raw values
                            // above, keyed by the full option symbol. The same symbol's entries
                            // are overwritten by each new Greeks quote.
                            dict_delta[optionGreeks.Symbol] = delta;
                            dict_gamma[optionGreeks.Symbol] = gamma;
                            dict_theta[optionGreeks.Symbol] = theta;
                            dict_vega[optionGreeks.Symbol] = vega;

                            // Beyond the mapping in the trailing comments, a raw value of exactly
                            // zero falls into the last branch and is colored 2, the same as a
                            // negative value. Only a missing value keeps the grid color.
                            int delta_color = optionGreeks.Delta == Int64.MinValue ? 0 : (optionGreeks.Delta > 0 ? 1 : 2);// 0: 格線色, 1: 紅, 2: 綠
                            int gamma_color = optionGreeks.Gamma == Int64.MinValue ? 0 : (optionGreeks.Gamma > 0 ? 1 : 2);// 0: 格線色, 1: 紅, 2: 綠
                            int theta_color = optionGreeks.Theta == Int64.MinValue ? 0 : (optionGreeks.Theta > 0 ? 1 : 2);// 0: 格線色, 1: 紅, 2: 綠
                            int vega_color = optionGreeks.Vega == Int64.MinValue ? 0 : (optionGreeks.Vega > 0 ? 1 : 2);// 0: 格線色, 1: 紅, 2: 綠

                            dict_delta_color[optionGreeks.Symbol] = delta_color;
                            dict_gamma_color[optionGreeks.Symbol] = gamma_color;
                            dict_theta_color[optionGreeks.Symbol] = theta_color;
                            dict_vega_color[optionGreeks.Symbol] = vega_color;

                            // The display strings are parsed back to decimals for arithmetic. A
                            // '-' fails TryParse and leaves 0, so a missing value acts as zero in
                            // the comparisons below. The string checks further down correct that
                            // only for the BIV and SIV colors.
                            Decimal impvol_value_decimal = 0;
                            Decimal impvol_value2_decimal = 0;
                            Decimal impvol_value3_decimal = 0;
                            Decimal pre_imp_vol_decimal = 0;

                            Decimal.TryParse(impvol_value, out impvol_value_decimal);
                            Decimal.TryParse(impvol_value2, out impvol_value2_decimal);
                            Decimal.TryParse(impvol_value3, out impvol_value3_decimal);
                            Decimal.TryParse(pre_imp_vol, out pre_imp_vol_decimal);

                            // The change percentage is (current − previous) / previous × 100. For
                            // example, BIV 22.00 against PreImpVol 20.00 gives 2 / 20 × 100 =
                            // 10.00%. Both differences are computed at once, but each is used only
                            // when its guard below passes.
                            Decimal defDiv = impvol_value_decimal - pre_imp_vol_decimal;
                            Decimal askdefDiv = impvol_value2_decimal - pre_imp_vol_decimal;
                            string impdiv = "-";
                            string askimpdiv = "-";
                            // The percentage is left as '-' when the previous IV is zero or
                            // missing, which also avoids dividing by zero. It is likewise left as
                            // '-' when the current value is zero or missing, so a missing BIV
                            // never shows as a −100.00% change.
                            if (pre_imp_vol_decimal != Decimal.Zero)
                            {
                                if(impvol_value_decimal != Decimal.Zero)
                                {
                                    impdiv = string.Format("{0:0.00}%", (defDiv / pre_imp_vol_decimal) * 100);
                                }
                                if (impvol_value2_decimal != Decimal.Zero)
                                {
                                    askimpdiv = string.Format("{0:0.00}%", (askdefDiv / pre_imp_vol_decimal) * 100);
                                }
                            }
                            // The change strings are cached per symbol. The option branch reads
                            // them back to rebuild the change cells with fresh volume suffixes.
                            dict_BIVChange[optionGreeks.Symbol] = impdiv;
                            dict_SIVChange[optionGreeks.Symbol] = askimpdiv;

                            // Each IV color compares the current value with the previous IV: equal
                            // gives 0, higher gives 1 and lower gives 2. A missing BIV or SIV
                            // parsed as 0 and would compare lower than a positive previous IV, so
                            // the two checks that follow force the grid color for '-'. ImpVol's
                            // color gets no such check.
                            int IV_color = impvol_value_decimal == pre_imp_vol_decimal ? 0 : (impvol_value_decimal > pre_imp_vol_decimal ? 1 : 2);// 0: 格線色, 1: 紅, 2: 綠
                            int IV_color2 = impvol_value2_decimal == pre_imp_vol_decimal ? 0 : (impvol_value2_decimal > pre_imp_vol_decimal ? 1 : 2);// 0: 格線色, 1: 紅, 2: 綠
                            int IVchange_color = impvol_value3_decimal == pre_imp_vol_decimal ? 0 : (impvol_value3_decimal > pre_imp_vol_decimal ? 1 : 2);// 0: 格線色, 1: 紅, 2: 綠
                            if(impvol_value == "-")
                            {
                                IV_color = 0;
                            }
                            if(impvol_value2 == "-")
                            {
                                IV_color2 = 0;
                            }

                            // check_alert decides whether ResetIVAlert runs for this symbol. It is
                            // set in two cases. The first is the symbol's first Greeks quote
                            // before is_iv_reseted is set. The second is any change in the decoded
                            // ImpVol compared with the last one seen.
                            bool check_alert = false;
                            if (!is_iv_reseted)
                            {
                                // While is_iv_reseted is false, the first Greeks quote of each
                                // symbol records its previous IV in dict_reset_iv. Later quotes
                                // for the same symbol do not overwrite it, because the key already
                                // exists.
                                if (!dict_reset_iv.ContainsKey(optionGreeks.Symbol))
                                {
                                    dict_reset_iv[optionGreeks.Symbol] = pre_imp_vol_decimal;
                                    check_alert = true;
                                }
                            }
                            // dict_iv holds the last decoded ImpVol per symbol. A repeated quote
                            // with an unchanged IV therefore does not trigger the reset again,
                            // while a symbol's first quote always does. A missing ImpVol is stored
                            // as 0.
                            if (!dict_iv.ContainsKey(optionGreeks.Symbol) || dict_iv[optionGreeks.Symbol] != impvol_value3_decimal)
                            {
                                dict_iv[optionGreeks.Symbol] = impvol_value3_decimal;
                                check_alert = true;
                            }

                            // A second cache key drops the first four dot-separated fields of the
                            // symbol and appends the price-adjustment suffix. For a symbol
                            // A.B.C.D.M.C.S, the prefix 'A.B.C.D.' is replaced with '.', giving
                            // '.M.C.S' plus priadj. A symbol with fewer than four fields throws at
                            // the indexing. Replace acts on every occurrence of the prefix, not
                            // only the first.
                            string priadj = TCoreAPI.Util.GetInstrumentInfo(optionGreeks.Symbol).SetPRIADJ;
                            string dict_key_symbol = optionGreeks.Symbol;
                            string[] str_symbol = dict_key_symbol.Split('.');
                            string symbol_string2 = str_symbol[0] + "." + str_symbol[1] + "." + str_symbol[2] + "." + str_symbol[3] + ".";
                            dict_key_symbol = dict_key_symbol.Replace(symbol_string2, ".") + priadj;
                            dict_MonthNStrike2iv[dict_key_symbol] = impvol_value3_decimal;
                            // The reset runs only after dict_iv and dict_MonthNStrike2iv both hold
                            // this quote's ImpVol.
                            if (check_alert)
                            {
                                ResetIVAlert(optionGreeks.Symbol);
                            }

                            // The option symbol is read by position. Field 4 is the month, field 5
                            // is C or P, and fields 6 onward are rejoined with dots into the
                            // strike text. For example, fields '…M.C.100.5' give serial_only
                            // '100.5'. A symbol with only six fields yields an empty strike text.
                            string[] str1 = optionGreeks.Symbol.Split('.');
                            string serial_only = "";
                            for(int s = 6; s < str1.Length; s++)
                            {
                                if (serial_only != "") serial_only += ".";
                                serial_only += str1[s];
                            }
                            // The strike text plus the priadj suffix must be a key of
                            // dict_strikeString_to_strikeDecimal. An absent key makes the indexer
                            // throw, so everything after this point is skipped for that quote,
                            // including the dict_biv and dict_siv caches, and the catch logs the
                            // error.
                            var strikePrice = Common.dict_strikeString_to_strikeDecimal[serial_only + priadj];
                            // priceIndex is the strike's position in the shared strike list, and
                            // monthIndex is the month's position in the month list. IndexOf
                            // returns -1 for an unknown value, and the table writes below need
                            // both to be found.
                            int priceIndex = Common.list_strike.IndexOf(strikePrice);
                            int monthIndex = Common.list_month.IndexOf(str1[4]);
                            int topOrder = 0;
                            int bottomOrder = 0;
                            // The ATM index is looked up under the option's underlying, as
                            // recorded by the stock and future branches from that underlying's
                            // price. Until such a quote has arrived it stays -1, and no cell gets
                            // the +10 flag.
                            string order_underlying2 = TCoreAPI.Util.GetUnderlying(optionGreeks.Symbol);
                            int atm_index = -1;
                            if (Common.dict_month_atm_index.ContainsKey(order_underlying2))
                            {
                                atm_index = Common.dict_month_atm_index[order_underlying2];
                            }
                            // When the strike or month is unknown, all table writes are skipped.
                            // The dict_biv and dict_siv caches, the month IV refresh and the panel
                            // refresh after this block still run.
                            if (priceIndex >= 0 && monthIndex >= 0)
                            {
                                // Each table is addressed by a provider name. If a horizontal
                                // table exists under that name, only it is updated. Only when it
                                // does not exist is the vertical table for this month searched, so
                                // a provider never gets both forms updated by the same quote.
                                var dataProvider = "";
                                dataProvider = "BIV_SIV";
                                if (Common.dict_quoteTableDatas.ContainsKey(dataProvider))
                                {
                                    // Horizontal tables hold five rows per month. Calls use rows
                                    // monthIndex*5+1 (BIV) and +2 (SIV), and puts use +3 and +4.
                                    // For monthIndex 2, a call writes rows 11 and 12 and a put
                                    // writes rows 13 and 14. Row monthIndex*5 is not written here,
                                    // and a field 5 other than C or P leaves both rows at 0.
                                    if (str1[5] == "C")
                                    {
                                        topOrder = monthIndex * 5 + 1;
                                        bottomOrder = monthIndex * 5 + 2;
                                        // Adding 10 flags a cell on top of its 0, 1 or 2 color.
                                        // The flag applies to a call whose strike index is above
                                        // the ATM index, or a put whose strike index is at or
                                        // below it. With strikes 100, 105 and 110 and ATM index 1,
                                        // a call at 110 and puts at 100 and 105 are flagged.
                                        if (atm_index >= 0 && priceIndex > atm_index)
                                        {
                                            IV_color += 10;
                                            IV_color2 += 10;
                                        }
                                    }
                                    else if (str1[5] == "P")
                                    {
                                        topOrder = monthIndex * 5 + 3;
                                        bottomOrder = monthIndex * 5 + 4;
                                        // Puts are flagged on the opposite side from calls, and
                                        // the put test includes the ATM index itself.
                                        if (atm_index >= 0 && priceIndex <= atm_index)
                                        {
                                            IV_color += 10;
                                            IV_color2 += 10;
                                        }
                                    }
                                    // The row-count checks skip rows the table does not have, so a
                                    // month block beyond the table's size is left alone without an
                                    // error.
                                    if (Common.dict_quoteTableDatas[dataProvider].Count > topOrder)
                                    {
                                        // With ShowBidAskVolume set to 1 and a cached five-level
                                        // list for this option, the first-level bid volume is
                                        // appended in parentheses, for example '25.30 (12)'.
                                        // Without a cached list, only the IV text is written.
                                        if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(optionGreeks.Symbol))
                                        {
                                            Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, impvol_value + " (" + dict_bidVolume[optionGreeks.Symbol][0] + ")");
                                        }
                                        else
                                        {
                                            Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, impvol_value);
                                        }
                                        Common.dict_quoteTableDatas[dataProvider][topOrder].SetColor(priceIndex, IV_color);
                                    }
                                    // The SIV row follows the same rule, using the first-level ask
                                    // volume from dict_askVolume.
                                    if (Common.dict_quoteTableDatas[dataProvider].Count > bottomOrder)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(optionGreeks.Symbol))
                                        {
                                            Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, impvol_value2 + " (" + dict_askVolume[optionGreeks.Symbol][0] + ")");
                                        }
                                        else
                                        {
                                            Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, impvol_value2);
                                        }
                                        Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetColor(priceIndex, IV_color2);
                                    }
                                    // Subtracting 10 restores the plain colors, so the next
                                    // table's own ATM check starts from an unflagged value. This
                                    // happens only when the horizontal BIV_SIV table was used.
                                    if (IV_color >= 10) IV_color -= 10;
                                    if (IV_color2 >= 10) IV_color2 -= 10;
                                }
                                else if (Common.dict_quoteTableVerticalDatas.ContainsKey(dataProvider) && Common.dict_quoteTableVerticalDatas[dataProvider].ContainsKey(str1[4]))
                                {
                                    // In the vertical layout, each row object is one strike within
                                    // a month. The first row whose StrikePrice matches is updated,
                                    // and the loop then breaks. Calls use columns 0 (BIV) and 1
                                    // (SIV), puts use columns 3 and 4, and column 2 is not written
                                    // here.
                                    foreach (QuoteTableVerticalData quoteTableVerticalData in Common.dict_quoteTableVerticalDatas[dataProvider][str1[4]])
                                    {
                                        if (quoteTableVerticalData.StrikePrice == strikePrice)
                                        {
                                            // A call gets the same +10 flag test as in the
                                            // horizontal layout, applied only to the matched row.
                                            if (str1[5] == "C")
                                            {
                                                if (atm_index >= 0 && priceIndex > atm_index)
                                                {
                                                    IV_color += 10;
                                                    IV_color2 += 10;
                                                }
                                                if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(optionGreeks.Symbol))
                                                {
                                                    quoteTableVerticalData.SetData(0, impvol_value + " (" + dict_bidVolume[optionGreeks.Symbol][0] + ")");
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetData(0, impvol_value);
                                                }
                                                quoteTableVerticalData.SetColor(0, IV_color);

                                                if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(optionGreeks.Symbol))
                                                {
                                                    quoteTableVerticalData.SetData(1, impvol_value2 + " (" + dict_askVolume[optionGreeks.Symbol][0] + ")");
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetData(1, impvol_value2);
                                                }
                                                quoteTableVerticalData.SetColor(1, IV_color2);
                                            }
                                            else if (str1[5] == "P")
                                            {
                                                // A put row uses the at-or-below ATM test and writes
                                                // columns 3 and 4.
                                                if (atm_index >= 0 && priceIndex <= atm_index)
                                                {
                                                    IV_color += 10;
                                                    IV_color2 += 10;
                                                }
                                                if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(optionGreeks.Symbol))
                                                {
                                                    quoteTableVerticalData.SetData(3, impvol_value + " (" + dict_bidVolume[optionGreeks.Symbol][0] + ")");
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetData(3, impvol_value);
                                                }
                                                quoteTableVerticalData.SetColor(3, IV_color);

                                                if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(optionGreeks.Symbol))
                                                {
                                                    quoteTableVerticalData.SetData(4, impvol_value2 + " (" + dict_askVolume[optionGreeks.Symbol][0] + ")");
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetData(4, impvol_value2);
                                                }
                                                quoteTableVerticalData.SetColor(4, IV_color2);
                                            }
                                            // The flags are removed after the matched row is
                                            // written, so the change table below starts from the
                                            // plain colors.
                                            if (IV_color >= 10) IV_color -= 10;
                                            if (IV_color2 >= 10) IV_color2 -= 10;
                                            break;
                                        }
                                    }
                                }
                                // The change table shows the percentage strings computed above.
                                // Change_color carries only the ATM flag. A '-' or empty
                                // percentage is therefore drawn in the grid color, plus the flag,
                                // while a real percentage takes the IV up/down color.
                                var dataProvider2 = "BIV_SIV_Change";
                                if (Common.dict_quoteTableDatas.ContainsKey(dataProvider2))
                                {
                                    int Change_color = 0;
                                    // The rows follow the same five-per-month layout as BIV_SIV.
                                    // The ATM flag is added to Change_color and to both IV colors
                                    // together, so whichever color a cell ends up with carries it.
                                    if (str1[5] == "C")
                                    {
                                        topOrder = monthIndex * 5 + 1;
                                        bottomOrder = monthIndex * 5 + 2;
                                        if (atm_index >= 0 && priceIndex > atm_index)
                                        {
                                            Change_color += 10;
                                            IV_color += 10;
                                            IV_color2 += 10;
                                        }
                                    }
                                    else if (str1[5] == "P")
                                    {
                                        topOrder = monthIndex * 5 + 3;
                                        bottomOrder = monthIndex * 5 + 4;

                                        if (atm_index >= 0 && priceIndex <= atm_index)
                                        {
                                            Change_color += 10;
                                            IV_color += 10;
                                            IV_color2 += 10;
                                        }
                                    }
                                    // If volumes are shown and cached, the first-level bid volume
                                    // is appended to the BIV change text, the same way as in the
                                    // BIV_SIV table.
                                    if (Common.dict_quoteTableDatas[dataProvider2].Count > topOrder)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(optionGreeks.Symbol))
                                        {
                                            Common.dict_quoteTableDatas[dataProvider2][topOrder].SetData(priceIndex, impdiv + " (" + dict_bidVolume[optionGreeks.Symbol][0] + ")");
                                        }
                                        else
                                        {
                                            Common.dict_quoteTableDatas[dataProvider2][topOrder].SetData(priceIndex, impdiv);
                                        }
                                        // When no percentage could be computed, the cell uses
                                        // Change_color rather than the IV comparison color. A '-'
                                        // cell therefore is never drawn red or green.
                                        if(impdiv == "" || impdiv == "-")
                                        {
                                            Common.dict_quoteTableDatas[dataProvider2][topOrder].SetColor(priceIndex, Change_color);
                                        }
                                        else
                                        {
                                            Common.dict_quoteTableDatas[dataProvider2][topOrder].SetColor(priceIndex, IV_color);
                                        }
                                    }
                                    // The SIV change row follows the same rules with the ask-side
                                    // percentage and volume.
                                    if (Common.dict_quoteTableDatas[dataProvider2].Count > bottomOrder)
                                    {
                                        if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(optionGreeks.Symbol))
                                        {
                                            Common.dict_quoteTableDatas[dataProvider2][bottomOrder].SetData(priceIndex, askimpdiv + " (" + dict_askVolume[optionGreeks.Symbol][0] + ")");
                                        }
                                        else
                                        {
                                            Common.dict_quoteTableDatas[dataProvider2][bottomOrder].SetData(priceIndex, askimpdiv);
                                        }
                                        if (askimpdiv == "" || askimpdiv == "-")
                                        {
                                            Common.dict_quoteTableDatas[dataProvider2][bottomOrder].SetColor(priceIndex, Change_color);
                                        }
                                        else
                                        {
                                            Common.dict_quoteTableDatas[dataProvider2][bottomOrder].SetColor(priceIndex, IV_color2);
                                        }
                                    }
                                }
                                else if (Common.dict_quoteTableVerticalDatas.ContainsKey(dataProvider2) && Common.dict_quoteTableVerticalDatas[dataProvider2].ContainsKey(str1[4]))
                                {
                                    // The vertical form uses the same columns as the vertical
                                    // BIV_SIV table: 0 and 1 for calls, 3 and 4 for puts.
                                    // Change_color is created fresh for the matched row before its
                                    // ATM check.
                                    foreach (QuoteTableVerticalData quoteTableVerticalData in Common.dict_quoteTableVerticalDatas[dataProvider2][str1[4]])
                                    {
                                        if (quoteTableVerticalData.StrikePrice == strikePrice)
                                        {
                                            int Change_color = 0;
                                            if (str1[5] == "C")
                                            {
                                                if (atm_index >= 0 && priceIndex > atm_index)
                                                {
                                                    Change_color += 10;
                                                    IV_color += 10;
                                                    IV_color2 += 10;
                                                }
                                                if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(optionGreeks.Symbol))
                                                {
                                                    quoteTableVerticalData.SetData(0, impdiv + " (" + dict_bidVolume[optionGreeks.Symbol][0] + ")");
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetData(0, impdiv);
                                                }
                                                // A '-' or empty change text is colored with the ATM
                                                // flag alone, as in the horizontal form.
                                                if (impdiv == "" || impdiv == "-")
                                                {
                                                    quoteTableVerticalData.SetColor(0, Change_color);
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetColor(0, IV_color);
                                                }

                                                if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(optionGreeks.Symbol))
                                                {
                                                    quoteTableVerticalData.SetData(1, askimpdiv + " (" + dict_askVolume[optionGreeks.Symbol][0] + ")");
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetData(1, askimpdiv);
                                                }
                                                if (askimpdiv == "" || askimpdiv == "-")
                                                {
                                                    quoteTableVerticalData.SetColor(1, Change_color);
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetColor(1, IV_color2);
                                                }
                                            }
                                            else if (str1[5] == "P")
                                            {
                                                // The put row uses the at-or-below ATM test and
                                                // writes columns 3 and 4.
                                                if (atm_index >= 0 && priceIndex <= atm_index)
                                                {
                                                    Change_color += 10;
                                                    IV_color += 10;
                                                    IV_color2 += 10;
                                                }
                                                if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(optionGreeks.Symbol))
                                                {
                                                    quoteTableVerticalData.SetData(3, impdiv + " (" + dict_bidVolume[optionGreeks.Symbol][0] + ")");
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetData(3, impdiv);
                                                }
                                                if (impdiv == "" || impdiv == "-")
                                                {
                                                    quoteTableVerticalData.SetColor(3, Change_color);
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetColor(3, IV_color);
                                                }

                                                if (ShowBidAskVolume == 1 && dict_askVolume.ContainsKey(optionGreeks.Symbol))
                                                {
                                                    quoteTableVerticalData.SetData(4, askimpdiv + " (" + dict_askVolume[optionGreeks.Symbol][0] + ")");
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetData(4, askimpdiv);
                                                }
                                                if (askimpdiv == "" || askimpdiv == "-")
                                                {
                                                    quoteTableVerticalData.SetColor(4, Change_color);
                                                }
                                                else
                                                {
                                                    quoteTableVerticalData.SetColor(4, IV_color2);
                                                }
                                            }
                                            // Only the first matching strike row is updated.
                                            break;
                                        }
                                    }
                                }

                                // TradingPrice_IV receives ImpVol only in its second position: row
                                // monthIndex*5+2 or +4, or vertical column 1 or 4. The option
                                // branch fills the other position with the trading price. The
                                // color compares ImpVol with PreImpVol and carries the same +10
                                // ATM flag.
                                var dataProvider3 = "TradingPrice_IV";
                                if (Common.dict_quoteTableDatas.ContainsKey(dataProvider3))
                                {
                                    if (str1[5] == "C")
                                    {
                                        bottomOrder = monthIndex * 5 + 2;
                                        if (atm_index >= 0 && priceIndex > atm_index)
                                        {
                                            IVchange_color += 10;
                                        }
                                    }
                                    else if (str1[5] == "P")
                                    {
                                        bottomOrder = monthIndex * 5 + 4;
                                        if (atm_index >= 0 && priceIndex <= atm_index)
                                        {
                                            IVchange_color += 10;
                                        }
                                    }
                                    // Only the ImpVol row is written here. topOrder is not used in
                                    // this block.
                                    if (Common.dict_quoteTableDatas[dataProvider3].Count > bottomOrder)
                                    {
                                        Common.dict_quoteTableDatas[dataProvider3][bottomOrder].SetData(priceIndex, impvol_value3);
                                        Common.dict_quoteTableDatas[dataProvider3][bottomOrder].SetColor(priceIndex, IVchange_color);
                                    }
                                }
                                else if (Common.dict_quoteTableVerticalDatas.ContainsKey(dataProvider3) && Common.dict_quoteTableVerticalDatas[dataProvider3].ContainsKey(str1[4]))
                                {
                                    // The vertical form writes ImpVol to column 1 for a call or
                                    // column 4 for a put on the matching strike row.
                                    foreach (QuoteTableVerticalData quoteTableVerticalData in Common.dict_quoteTableVerticalDatas[dataProvider3][str1[4]])
                                    {
                                        if (quoteTableVerticalData.StrikePrice == strikePrice)
                                        {
                                            if (str1[5] == "C")
                                            {
                                                if (atm_index >= 0 && priceIndex > atm_index)
                                                {
                                                    IVchange_color += 10;
                                                }
                                                quoteTableVerticalData.SetData(1, impvol_value3);
                                                quoteTableVerticalData.SetColor(1, IVchange_color);

                                            }
                                            else if (str1[5] == "P")
                                            {
                                                if (atm_index >= 0 && priceIndex <= atm_index)
                                                {
                                                    IVchange_color += 10;
                                                }
                                                quoteTableVerticalData.SetData(4, impvol_value3);
                                                quoteTableVerticalData.SetColor(4, IVchange_color);

                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            #region 計算市價價差用到的
                            // Position 0 holds the main BIV text, which can be '-', and positions
                            // 1 to 4 hold the extra figures, which are empty when missing. The
                            // option branch reads position 0 to rebuild the BIV_SIV cells with new
                            // volumes. A new list replaces the old one on each quote.
                            List<string> list_biv = new List<string>();
                            list_biv.Add(impvol_value);
                            list_biv.Add(biv_call_value);
                            list_biv.Add(biv_call_ask1_value);
                            list_biv.Add(biv_put_value);
                            list_biv.Add(biv_put_ask1_value);
                            dict_biv[optionGreeks.Symbol] = list_biv;

                            // dict_siv has the same five-slot layout for the ask side. The option
                            // branch reads position 0 of it for the SIV cells.
                            List<string> list_siv = new List<string>();
                            list_siv.Add(impvol_value2);
                            list_siv.Add(siv_call_value);
                            list_siv.Add(siv_call_ask1_value);
                            list_siv.Add(siv_put_value);
                            list_siv.Add(siv_put_ask1_value);
                            dict_siv[optionGreeks.Symbol] = list_siv;
                            #endregion

                            // If the symbol contains any string listed for this month in
                            // dic_Month2ATM, the month IV summary is refreshed. UpdateMonthIV is
                            // called once per matching string, so several matches cause several
                            // calls for one quote.
                            if (Common.dic_Month2ATM.ContainsKey(str1[4]))
                            {
                                foreach (string s in Common.dic_Month2ATM[str1[4]])
                                {
                                    if (optionGreeks.Symbol.Contains(s))
                                    {
                                        UpdateMonthIV(str1[4], 0);
                                    }
                                }
                            }

                            // With symbol linking on, the five-level panel refreshes only when
                            // this Greeks quote is for the symbol it shows (m_symbol).
                            if (Common.enum_view == Common.EnumView.UserControl4)
                            {
                                if (UserControl4.self != null)
                                {
                                    if (Common.uc4_symbol_link == true)
                                    {
                                        if (optionGreeks.Symbol == m_symbol)
                                        {
                                            UpdateFiveQuote();
                                        }
                                    }                                
                                }
                            }
                            break;
                        }
                    // 回報報價 (Stock)
                    case Define.DATA_TYPE_SYMBOLS:
                        {
                            // Price quotes are split by instrument type into stock, future and
                            // option. Any other SymbolType matches no case and does nothing.
                            switch(SymbolType)
                            {
                                #region DATA_TYPE_STOCK
                                case Define.DATA_TYPE_STOCK:
                                    {
                                        // The cast expects the stock quote type. Any other object
                                        // throws, and the outer catch logs it.
                                        TCQuoteWrapperAPILib.QuoteDataStock qd = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                                        // The first quote for the hot underlying is logged once at
                                        // debug level, with its raw fixed-point fields. The flag
                                        // is shared with the future branch, so only the first such
                                        // quote from either branch is logged.
                                        if (qd.Symbol == Common.underlying_hot && is_underlying_hot_first_quote == true)
                                        {
                                            is_underlying_hot_first_quote = false;
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnQuoteData] underlying_hot " + 
                                                "Symbol=" + qd.Symbol +
                                                " TradingPrice=" + qd.TradingPrice + 
                                                " Bid=" + qd.Bid + 
                                                " Ask=" + qd.Ask +
                                                " BidVolume=" + qd.BidVolume +
                                                " AskVolume=" + qd.AskVolume
                                                );
                                        }

                                        // 處理建權 大小共用同個symbol 所以跳過不用處理大的建權 小的建權自已回的底層報價會不正確
                                        if (list_underlying.Contains(qd.Symbol) == false && Common.underlying_hot != qd.Symbol)
                                        {
                                            // Symbols that are neither in list_underlying nor the
                                            // hot underlying are unsubscribed using this quote's
                                            // DataType. The callback then returns before any cache
                                            // is touched.
                                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, DataType, qd.Symbol);//使用TCoreAPI函數退訂商品
                                            return; //結束函式
                                        }

                                        // The trading price is formatted by ConvertToDisplay2.
                                        // When it is zero, negative or missing (Int64.MinValue is
                                        // negative), the reference price is shown instead, and the
                                        // text is '-' only when that is missing too. The ATM
                                        // search below parses this same text, so before the first
                                        // trade it uses the reference price.
                                        string trading_price = (qd.TradingPrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, qd.TradingPrice, true, 0);
                                        if (qd.TradingPrice <= 0)
                                        {
                                            trading_price = (qd.ReferencePrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, qd.ReferencePrice, true, 0);
                                        }

                                        // This block marks which trailing characters of the price
                                        // text changed since the symbol's previous positive
                                        // trading price. The color is 1 for a rise, 2 for a fall,
                                        // and stays -1 when the price is unchanged or has no
                                        // earlier value.
                                        string tradingpricechange_string = "";
                                        Int64 yesp_tradingpricechange = 0;
                                        Int64 trading_price_long = qd.TradingPrice;
                                        int tradingpricechange_color = -1;
                                        // Only a positive trading price is compared and stored in
                                        // Common.dict_symbol_tradingPrice, a dictionary shared by
                                        // all three price branches and keyed by symbol. A missing
                                        // or zero price neither updates that history nor produces
                                        // a change marker.
                                        if (trading_price_long > 0)
                                        {
                                            if (Common.dict_symbol_tradingPrice.TryGetValue(qd.Symbol, out yesp_tradingpricechange))
                                            {
                                                Int64 diff_tmp = trading_price_long - yesp_tradingpricechange;
                                                if (diff_tmp > 0)
                                                {
                                                    tradingpricechange_color = 1;
                                                }
                                                else if (diff_tmp < 0)
                                                {
                                                    tradingpricechange_color = 2;
                                                }
                                                // An unchanged raw price leaves the marker empty
                                                // even though the color stays -1.
                                                if (diff_tmp != 0)
                                                {
                                                    string tradingpricechange = (yesp_tradingpricechange == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, yesp_tradingpricechange, true, 0);
                                                    int tradingpricechange_length = trading_price.Length;
                                                    int tradingpricechange_length2 = tradingpricechange.Length;
                                                    int tradingpricechangei = -1;
                                                    // With price texts of equal length, the first
                                                    // differing character is found and everything from
                                                    // it onward is kept. For example, '18250' to '18265'
                                                    // differs at index 3 and keeps '65'.
                                                    if (tradingpricechange_length == tradingpricechange_length2)
                                                    {
                                                        char[] tradingpricechange_stringChar = trading_price.ToArray();
                                                        char[] tradingpricechange_stringChar2 = tradingpricechange.ToArray();
                                                        for (int j = 0; j < tradingpricechange_length; j++)
                                                        {
                                                            if (tradingpricechange_stringChar[j] != tradingpricechange_stringChar2[j])
                                                            {
                                                                tradingpricechangei = j;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // When the texts differ in length, for example
                                                        // '99.5' to '100.5', the whole new text counts as
                                                        // changed.
                                                        tradingpricechangei = 0;
                                                    }
                                                    // Equal-length texts that are identical leave the
                                                    // index at -1, so no marker is set. This happens
                                                    // when two raw prices display the same.
                                                    if (tradingpricechangei >= 0)
                                                    {
                                                        tradingpricechange_string = trading_price.Substring(tradingpricechangei);
                                                    }
                                                }
                                            }
                                            // The new price is stored even when there was no
                                            // earlier entry, so the next quote has a baseline to
                                            // compare with.
                                            Common.dict_symbol_tradingPrice[qd.Symbol] = trading_price_long;
                                        }

                                        // The kept marker must be a suffix of the current price
                                        // text; otherwise it is cleared.
                                        if (tradingpricechange_string != "" && !trading_price.EndsWith(tradingpricechange_string))
                                        {
                                            tradingpricechange_string = "";
                                        }

                                        // The display price, the change marker and the raw trading
                                        // price are cached only for symbols in list_underlying.
                                        // Missing raw prices are stored as 0.
                                        if (list_underlying.Contains(qd.Symbol))
                                        {
                                            dict_tradingPrice[qd.Symbol] = trading_price;
                                            dict_tradingPriceChange[qd.Symbol] = tradingpricechange_string;
                                            dict_tradingPrice_long[qd.Symbol] = qd.TradingPrice == Int64.MinValue ? 0 : qd.TradingPrice;
                                        }
                                        // The reference price is stored for every symbol that
                                        // passed the subscription check, including the hot
                                        // underlying. The option branch reads it under each
                                        // option's underlying to compute the baseline time value.
                                        dict_referencePrice_long[qd.Symbol] = qd.ReferencePrice == Int64.MinValue ? 0 : qd.ReferencePrice;

                                        // The ATM strike is found by parsing the price text and
                                        // scanning Common.list_strike, which the interval test
                                        // treats as ascending. Either an exact match or the gap up
                                        // to the next strike gives index i. With strikes 100, 105
                                        // and 110, a price of 105 or 107 gives i = 1 (ATM 105,
                                        // next strike 110), and 110 gives i = 2 with the next
                                        // strike repeated as 110. A price outside the list, or the
                                        // text '-', changes no ATM state.
                                        decimal decimal_atm = 0;
                                        if (Decimal.TryParse(trading_price, out decimal_atm))
                                        {
                                            ThreadStart starter_atm;
                                            for (int i = 0; i < Common.list_strike.Count; i++)
                                            {
                                                if (Common.list_strike[i] == decimal_atm)
                                                {
                                                    // The index is written at once because the Greeks
                                                    // and option branches read it under the underlying.
                                                    // The two strike dictionaries below are written
                                                    // later, on the UI dispatcher at Background
                                                    // priority.
                                                    Common.dict_month_atm_index[qd.Symbol] = i;
                                                    // The lambda captures the loop variable i. It still
                                                    // holds the matched index when the dispatcher runs
                                                    // only because the loop breaks right after, so
                                                    // changing that break would change which strikes get
                                                    // stored.
                                                    starter_atm = new ThreadStart(() =>
                                                    {
                                                        Common.dict_month_atm[qd.Symbol] = Common.list_strike[i];
                                                        Common.dict_month_atm2[qd.Symbol] = (i + 1 < Common.list_strike.Count) ? Common.list_strike[i + 1] : Common.list_strike[i];
                                                    });
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, starter_atm);

                                                    // UpdateMonthATM gets the ATM strike, the next
                                                    // strike (or the same one at the end of the list),
                                                    // the parsed price and an empty month. The future
                                                    // branch passes the month field instead.
                                                    UpdateMonthATM(Common.list_strike[i], (i + 1 < Common.list_strike.Count) ? Common.list_strike[i + 1] : Common.list_strike[i], decimal_atm, "");
                                                    // needJumpToATM makes the sheet scroll to the ATM
                                                    // strike index once. It is cleared before the
                                                    // message is sent, so later quotes do not scroll
                                                    // again.
                                                    if (needJumpToATM == true)
                                                    {
                                                        needJumpToATM = false;
                                                        Func.SendMessage(this, Define.MessageType.JumpScrollViewer, i, DispatcherPriority.ContextIdle, "OptionSheets_JumpToATM");
                                                    }
                                                    break;
                                                }
                                                else if (i < Common.list_strike.Count - 1 && Common.list_strike[i] < decimal_atm && decimal_atm < Common.list_strike[i + 1])
                                                {
                                                    Common.dict_month_atm_index[qd.Symbol] = i;
                                                    starter_atm = new ThreadStart(() =>
                                                    {
                                                        Common.dict_month_atm[qd.Symbol] = Common.list_strike[i];
                                                        Common.dict_month_atm2[qd.Symbol] = (i + 1 < Common.list_strike.Count) ? Common.list_strike[i + 1] : Common.list_strike[i];
                                                    });
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, starter_atm);

                                                    UpdateMonthATM(Common.list_strike[i], (i + 1 < Common.list_strike.Count) ? Common.list_strike[i + 1] : Common.list_strike[i], decimal_atm, "");
                                                    if (needJumpToATM == true)
                                                    {
                                                        needJumpToATM = false;
                                                        Func.SendMessage(this, Define.MessageType.JumpScrollViewer, i, DispatcherPriority.ContextIdle, "OptionSheets_JumpToATM");
                                                    }
                                                    break;
                                                }
                                            }
                                        }

                                        // The change text, high and low, volume and five-level
                                        // depth are built only for the hot underlying. Other
                                        // underlyings get only the price caches above.
                                        if (qd.Symbol == Common.underlying_hot)
                                        {
                                            // The change is shown with ▲ or ▼ and its absolute
                                            // amount, through ConvertToDisplay. A zero change
                                            // gives empty text, and a missing one gives '-'.
                                            string change = "";
                                            if (qd.Change == Int64.MinValue)
                                            {
                                                change = "-";
                                            }
                                            else
                                            {
                                                if (qd.Change < 0)
                                                {
                                                    change = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, Math.Abs(qd.Change)));
                                                }
                                                else if (qd.Change > 0)
                                                {
                                                    change = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Change));
                                                }
                                                else
                                                {
                                                    change = "";
                                                }
                                            }

                                            // The percentage is Change / ReferencePrice × 100 on
                                            // the raw fixed-point values, whose scales cancel: a
                                            // change of 50 on a reference of 10000 gives 0.50%. A
                                            // zero reference gives the full-width dash. A missing
                                            // change or reference leaves the default 0.00%.
                                            string change_percent = "0.00%";
                                            if (qd.Change != Int64.MinValue && qd.ReferencePrice != Int64.MinValue)
                                            {
                                                if (qd.ReferencePrice == 0)
                                                {
                                                    change_percent = "－";
                                                }
                                                else
                                                {
                                                    change_percent = string.Format("{0:0.00}%", (double)qd.Change / (double)qd.ReferencePrice * 100);
                                                }
                                            }

                                            // A missing change is stored alone. Otherwise the
                                            // percentage is appended, so an unchanged price stores
                                            // ' (0.00%)' with empty change text in front.
                                            if (change == "-")
                                            {
                                                dict_change[qd.Symbol] = change;
                                            }
                                            else
                                            {
                                                dict_change[qd.Symbol] = change + " (" + change_percent + ")";
                                            }
                                                                                        
                                            // The high and low use ConvertToDisplay without the
                                            // decimal-count argument used for the trading price,
                                            // and show '-' when missing.
                                            string high = (qd.HighPrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.HighPrice);
                                            string low = (qd.LowPrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.LowPrice);
                                            dict_high[qd.Symbol] = high;
                                            dict_low[qd.Symbol] = low;

                                            // Stock volumes, including every depth level below,
                                            // are divided by 100 with integer division, so 12345
                                            // shows as 123. A negative volume shows as '-'.
                                            string tradeVolume = qd.TradeVolume < 0 ? "-" : (qd.TradeVolume / 100).ToString();
                                            dict_tradeVolume[qd.Symbol] = tradeVolume;
                                            
                                            // GetColorType turns each price, compared with the
                                            // reference and limit prices, into a highlight code.
                                            // The high and low codes are cached together with the
                                            // trading-price change color.
                                            int tradingPrice_highlightType = GetColorType(1, qd.TradingPrice, qd.ReferencePrice, qd.UpperLimitPrice, qd.LowerLimitPrice);
                                            int high_highlightType = GetColorType(1, qd.HighPrice, qd.ReferencePrice, qd.UpperLimitPrice, qd.LowerLimitPrice);
                                            int low_highlightType = GetColorType(1, qd.LowPrice, qd.ReferencePrice, qd.UpperLimitPrice, qd.LowerLimitPrice);
                                                                                        
                                            dict_tradingPriceChange_color[qd.Symbol] = tradingpricechange_color;
                                            dict_high_color[qd.Symbol] = high_highlightType;
                                            dict_low_color[qd.Symbol] = low_highlightType;
                                            #region 五檔五買五賣
                                            // The five depth levels of the stock use '-' for
                                            // missing prices. Volumes of the same level stay in
                                            // matching list positions, from index 0 for Bid/Ask to
                                            // index 4 for Bid4/Ask4.
                                            string _bid = qd.Bid == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid);
                                            string _bid1 = qd.Bid1 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid1);
                                            string _bid2 = qd.Bid2 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid2);
                                            string _bid3 = qd.Bid3 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid3);
                                            string _bid4 = qd.Bid4 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid4);
                                            string _ask = qd.Ask == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask);
                                            string _ask1 = qd.Ask1 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask1);
                                            string _ask2 = qd.Ask2 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask2);
                                            string _ask3 = qd.Ask3 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask3);
                                            string _ask4 = qd.Ask4 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask4);
                                            string _bidvol = qd.BidVolume >= 0 ? (qd.BidVolume / 100).ToString() : "-";
                                            string _bid1vol = qd.BidVolume1 >= 0 ? (qd.BidVolume1 / 100).ToString() : "-";
                                            string _bid2vol = qd.BidVolume2 >= 0 ? (qd.BidVolume2 / 100).ToString() : "-";
                                            string _bid3vol = qd.BidVolume3 >= 0 ? (qd.BidVolume3 / 100).ToString() : "-";
                                            string _bid4vol = qd.BidVolume4 >= 0 ? (qd.BidVolume4 / 100).ToString() : "-";

                                            string _askvol = qd.AskVolume >= 0 ? (qd.AskVolume / 100).ToString() : "-";
                                            string _ask1vol = qd.AskVolume1 >= 0 ? (qd.AskVolume1 / 100).ToString() : "-";
                                            string _ask2vol = qd.AskVolume2 >= 0 ? (qd.AskVolume2 / 100).ToString() : "-";
                                            string _ask3vol = qd.AskVolume3 >= 0 ? (qd.AskVolume3 / 100).ToString() : "-";
                                            string _ask4vol = qd.AskVolume4 >= 0 ? (qd.AskVolume4 / 100).ToString() : "-";


                                            // Each list is rebuilt and replaces the previous
                                            // entry, so a reader holding the old list never sees
                                            // it change. The volume dictionaries are the same ones
                                            // the Greeks branch reads for volume suffixes.
                                            List<string> list_bid = new List<string>();
                                            list_bid.Add(_bid);
                                            list_bid.Add(_bid1);
                                            list_bid.Add(_bid2);
                                            list_bid.Add(_bid3);
                                            list_bid.Add(_bid4);
                                            dict_bid[qd.Symbol] = list_bid;

                                            List<string> list_ask = new List<string>();
                                            list_ask.Add(_ask);
                                            list_ask.Add(_ask1);
                                            list_ask.Add(_ask2);
                                            list_ask.Add(_ask3);
                                            list_ask.Add(_ask4);
                                            dict_ask[qd.Symbol] = list_ask;

                                            List<string> list_bidvol = new List<string>();
                                            list_bidvol.Add(_bidvol);
                                            list_bidvol.Add(_bid1vol);
                                            list_bidvol.Add(_bid2vol);
                                            list_bidvol.Add(_bid3vol);
                                            list_bidvol.Add(_bid4vol);
                                            dict_bidVolume[qd.Symbol] = list_bidvol;

                                            List<string> list_askvol = new List<string>();
                                            list_askvol.Add(_askvol);
                                            list_askvol.Add(_ask1vol);
                                            list_askvol.Add(_ask2vol);
                                            list_askvol.Add(_ask3vol);
                                            list_askvol.Add(_ask4vol);
                                            dict_askVolume[qd.Symbol] = list_askvol;
                                            #endregion

                                            // The panel refresh follows the same rule as in the
                                            // volatility case: only with UserControl4 active and
                                            // symbol linking off.
                                            if (Common.enum_view == Common.EnumView.UserControl4)
                                            {
                                                if (UserControl4.self != null)
                                                {
                                                    if (Common.uc4_symbol_link == false)
                                                    {
                                                        UpdateFiveQuote();
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                #endregion
                                #region DATA_TYPE_FUTURE
                                // Future quotes follow the stock flow with these differences. The
                                // settlement price is also cached, and volumes are not divided by
                                // 100. Missing depth prices show as empty text with their volumes
                                // blanked. The ATM update and the scroll depend on the future's
                                // month field.
                                case Define.DATA_TYPE_FUTURE:
                                    {
                                        // The cast expects the future quote type. A mismatch
                                        // throws, and the outer catch logs it.
                                        TCQuoteWrapperAPILib.QuoteDataFuture qd = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;

                                        // This check shares is_underlying_hot_first_quote with the
                                        // stock branch, so only the first hot-underlying quote of
                                        // either type is logged.
                                        if (qd.Symbol == Common.underlying_hot && is_underlying_hot_first_quote == true)
                                        {
                                            is_underlying_hot_first_quote = false;
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnQuoteData] underlying_hot " +
                                                "Symbol=" + qd.Symbol +
                                                " TradingPrice=" + qd.TradingPrice +
                                                " Bid=" + qd.Bid +
                                                " Ask=" + qd.Ask +
                                                " BidVolume=" + qd.BidVolume +
                                                " AskVolume=" + qd.AskVolume
                                                );
                                        }

                                        // Futures outside list_underlying that are not the hot
                                        // underlying are unsubscribed and dropped, as in the stock
                                        // branch.
                                        if (list_underlying.Contains(qd.Symbol) == false && Common.underlying_hot != qd.Symbol)
                                        {
                                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, DataType, qd.Symbol);//使用TCoreAPI函數退訂商品
                                            return; //結束函式
                                        }

                                        // When there is no positive trade, the reference price is
                                        // shown, as for stocks.
                                        string trading_price = (qd.TradingPrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, qd.TradingPrice, true, 0);
                                        if (qd.TradingPrice <= 0)
                                        {
                                            trading_price = (qd.ReferencePrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, qd.ReferencePrice, true, 0);
                                        }

                                        // This is the same trailing-character change marker as in
                                        // the stock branch, sharing
                                        // Common.dict_symbol_tradingPrice.
                                        string tradingpricechange_string = "";
                                        Int64 yesp_tradingpricechange = 0;
                                        Int64 trading_price_long = qd.TradingPrice;
                                        int tradingpricechange_color = -1;
                                        if (trading_price_long > 0)
                                        {
                                            if (Common.dict_symbol_tradingPrice.TryGetValue(qd.Symbol, out yesp_tradingpricechange))
                                            {
                                                Int64 diff_tmp = trading_price_long - yesp_tradingpricechange;
                                                if (diff_tmp > 0)
                                                {
                                                    tradingpricechange_color = 1;
                                                }
                                                else if (diff_tmp < 0)
                                                {
                                                    tradingpricechange_color = 2;
                                                }
                                                if (diff_tmp != 0)
                                                {
                                                    string tradingpricechange = (yesp_tradingpricechange == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, yesp_tradingpricechange, true, 0);
                                                    int tradingpricechange_length = trading_price.Length;
                                                    int tradingpricechange_length2 = tradingpricechange.Length;
                                                    int tradingpricechangei = -1;
                                                    if (tradingpricechange_length == tradingpricechange_length2)
                                                    {
                                                        char[] tradingpricechange_stringChar = trading_price.ToArray();
                                                        char[] tradingpricechange_stringChar2 = tradingpricechange.ToArray();
                                                        for (int j = 0; j < tradingpricechange_length; j++)
                                                        {
                                                            if (tradingpricechange_stringChar[j] != tradingpricechange_stringChar2[j])
                                                            {
                                                                tradingpricechangei = j;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        tradingpricechangei = 0;
                                                    }
                                                    if (tradingpricechangei >= 0)
                                                    {
                                                        tradingpricechange_string = trading_price.Substring(tradingpricechangei);
                                                    }
                                                }
                                            }
                                            // Only positive trading prices are stored as the
                                            // baseline for the next comparison.
                                            Common.dict_symbol_tradingPrice[qd.Symbol] = trading_price_long;
                                        }

                                        if (tradingpricechange_string != "" && !trading_price.EndsWith(tradingpricechange_string))
                                        {
                                            tradingpricechange_string = "";
                                        }

                                        // The caches are kept only for listed underlyings, with
                                        // missing raw values stored as 0.
                                        if (list_underlying.Contains(qd.Symbol))
                                        {
                                            dict_tradingPrice[qd.Symbol] = trading_price;
                                            dict_tradingPriceChange[qd.Symbol] = tradingpricechange_string;
                                            dict_tradingPrice_long[qd.Symbol] = qd.TradingPrice == Int64.MinValue ? 0 : qd.TradingPrice;
                                            // The settlement price is stored only by this branch.
                                            // The option branch prefers it over the trading price
                                            // as the underlying price for bid and ask time values.
                                            dict_settlementPrice_long[qd.Symbol] = qd.SettlementPrice == Int64.MinValue ? 0 : qd.SettlementPrice;
                                        }
                                        // The reference price is cached for any future that passed
                                        // the subscription check, and missing is stored as 0.
                                        dict_referencePrice_long[qd.Symbol] = qd.ReferencePrice == Int64.MinValue ? 0 : qd.ReferencePrice;

                                        // The ATM search is the same as in the stock branch: an
                                        // exact strike match or the strike gap containing the
                                        // price. The dispatcher lambda likewise relies on the
                                        // break that follows to keep i.
                                        decimal decimal_atm = 0;
                                        if (Decimal.TryParse(trading_price, out decimal_atm))
                                        {
                                            ThreadStart starter_atm;
                                            for (int i = 0; i < Common.list_strike.Count; i++)
                                            {
                                                if (Common.list_strike[i] == decimal_atm)
                                                {
                                                    Common.dict_month_atm_index[qd.Symbol] = i;
                                                    starter_atm = new ThreadStart(() =>
                                                    {
                                                        Common.dict_month_atm[qd.Symbol] = Common.list_strike[i];
                                                        Common.dict_month_atm2[qd.Symbol] = (i + 1 < Common.list_strike.Count) ? Common.list_strike[i + 1] : Common.list_strike[i];
                                                    });
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, starter_atm);
                                                    // The one-time scroll happens only when the future's
                                                    // month field (index 4) equals HotMonth. With an
                                                    // empty HotMonth, or a symbol of fewer than five
                                                    // fields, this branch never scrolls, and
                                                    // needJumpToATM stays set.
                                                    if (HotMonth != "")
                                                    {
                                                        string[] str2 = qd.Symbol.Split('.');
                                                        if (str2.Length > 4)
                                                        {
                                                            if (HotMonth == str2[4] && needJumpToATM == true)
                                                            {
                                                                needJumpToATM = false;
                                                                Func.SendMessage(this, Define.MessageType.JumpScrollViewer, i, DispatcherPriority.ContextIdle, "OptionSheets_JumpToATM");
                                                            }
                                                        }
                                                    }
                                                    // UpdateMonthATM receives this future's month field,
                                                    // so each month's ATM follows its own future.
                                                    // Symbols with fewer than five fields are also
                                                    // skipped.
                                                    string[] str = qd.Symbol.Split('.');
                                                    if (str.Length > 4 && str[4].Contains("HOT") == false) //不注意特定期貨價格 不然HOT會被蓋
                                                    {
                                                        UpdateMonthATM(Common.list_strike[i], (i + 1 < Common.list_strike.Count) ? Common.list_strike[i + 1] : Common.list_strike[i], decimal_atm, str[4]);
                                                    }
                                                    break;
                                                }
                                                else if (i < Common.list_strike.Count - 1 && Common.list_strike[i] < decimal_atm && decimal_atm < Common.list_strike[i + 1])
                                                {
                                                    Common.dict_month_atm_index[qd.Symbol] = i;
                                                    starter_atm = new ThreadStart(() =>
                                                    {
                                                        Common.dict_month_atm[qd.Symbol] = Common.list_strike[i];
                                                        Common.dict_month_atm2[qd.Symbol] = (i + 1 < Common.list_strike.Count) ? Common.list_strike[i + 1] : Common.list_strike[i];
                                                    });
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, starter_atm);

                                                    if (HotMonth != "")
                                                    {
                                                        string[] str2 = qd.Symbol.Split('.');
                                                        if (str2.Length > 4)
                                                        {
                                                            if (HotMonth == str2[4] && needJumpToATM == true)
                                                            {
                                                                needJumpToATM = false;
                                                                Func.SendMessage(this, Define.MessageType.JumpScrollViewer, i, DispatcherPriority.ContextIdle, "OptionSheets_JumpToATM");
                                                            }
                                                        }
                                                    }
                                                    string[] str = qd.Symbol.Split('.');
                                                    if (str.Length > 4 && str[4].Contains("HOT") == false) //不注意特定期貨價格 不然HOT會被蓋
                                                    {
                                                        UpdateMonthATM(Common.list_strike[i], (i + 1 < Common.list_strike.Count) ? Common.list_strike[i + 1] : Common.list_strike[i], decimal_atm, str[4]);
                                                    }
                                                    break;
                                                }
                                            }
                                        }

                                        // The summary and depth figures are built only for the hot
                                        // underlying, as in the stock branch.
                                        if (Common.underlying_hot == qd.Symbol)
                                        {
                                            string change = "";
                                            if (qd.Change == Int64.MinValue)
                                            {
                                                change = "-";
                                            }
                                            else
                                            {
                                                if (qd.Change < 0)
                                                {
                                                    change = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, Math.Abs(qd.Change)));
                                                }
                                                else if (qd.Change > 0)
                                                {
                                                    change = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Change));
                                                }
                                                else
                                                {
                                                    change = "";
                                                }
                                            }

                                            // The percentage uses the same raw Change /
                                            // ReferencePrice × 100 formula, with the full-width
                                            // dash for a zero reference.
                                            string change_percent = "0.00%";
                                            if (qd.Change != Int64.MinValue && qd.ReferencePrice != Int64.MinValue)
                                            {
                                                if (qd.ReferencePrice == 0)
                                                {
                                                    change_percent = "－";
                                                }
                                                else
                                                {
                                                    change_percent = string.Format("{0:0.00}%", (double)qd.Change / (double)qd.ReferencePrice * 100);
                                                }
                                            }

                                            if (change == "-")
                                            {
                                                dict_change[qd.Symbol] = change;
                                            }
                                            else
                                            {
                                                dict_change[qd.Symbol] = change + " (" + change_percent + ")";
                                            }
                                            
                                            // The high and low use '-' when missing, while the
                                            // depth prices below use empty text.
                                            string high = (qd.HighPrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.HighPrice);
                                            string low = (qd.LowPrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.LowPrice);
                                            dict_high[qd.Symbol] = high;
                                            dict_low[qd.Symbol] = low;

                                            // Future volumes are shown as received, without the
                                            // division by 100 used for stocks.
                                            string tradeVolume = qd.TradeVolume < 0 ? "-" : qd.TradeVolume.ToString();
                                            dict_tradeVolume[qd.Symbol] = tradeVolume;

                                            // The highlight codes come from the same GetColorType
                                            // call as for stocks, and only the high and low codes
                                            // are cached.
                                            int tradingPrice_highlightType = GetColorType(1, qd.TradingPrice, qd.ReferencePrice, qd.UpperLimitPrice, qd.LowerLimitPrice);
                                            int high_highlightType = GetColorType(1, qd.HighPrice, qd.ReferencePrice, qd.UpperLimitPrice, qd.LowerLimitPrice);
                                            int low_highlightType = GetColorType(1, qd.LowPrice, qd.ReferencePrice, qd.UpperLimitPrice, qd.LowerLimitPrice);

                                            dict_tradingPriceChange_color[qd.Symbol] = tradingpricechange_color;
                                            dict_high_color[qd.Symbol] = high_highlightType;
                                            dict_low_color[qd.Symbol] = low_highlightType;
                                            #region 五檔五買五賣
                                            // A missing future depth price becomes empty text
                                            // rather than '-'. The checks below then blank the
                                            // volume of that level, so a level with no price shows
                                            // nothing at all.
                                            string _bid = (qd.Bid == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid);
                                            string _bid1 = (qd.Bid1 == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid1);
                                            string _bid2 = (qd.Bid2 == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid2);
                                            string _bid3 = (qd.Bid3 == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid3);
                                            string _bid4 = (qd.Bid4 == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid4);
                                            string _ask = (qd.Ask == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask);
                                            string _ask1 = (qd.Ask1 == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask1);
                                            string _ask2 = (qd.Ask2 == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask2);
                                            string _ask3 = (qd.Ask3 == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask3);
                                            string _ask4 = (qd.Ask4 == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask4);
                                            string _bidvol = (qd.BidVolume >= 0) ? qd.BidVolume.ToString() : "-";
                                            string _bid1vol = (qd.BidVolume1 >= 0) ? qd.BidVolume1.ToString() : "-";
                                            string _bid2vol = (qd.BidVolume2 >= 0) ? qd.BidVolume2.ToString() : "-";
                                            string _bid3vol = (qd.BidVolume3 >= 0) ? qd.BidVolume3.ToString() : "-";
                                            string _bid4vol = (qd.BidVolume4 >= 0) ? qd.BidVolume4.ToString() : "-";

                                            string _askvol = (qd.AskVolume >= 0) ? qd.AskVolume.ToString() : "-";
                                            string _ask1vol = (qd.AskVolume1 >= 0) ? qd.AskVolume1.ToString() : "-";
                                            string _ask2vol = (qd.AskVolume2 >= 0) ? qd.AskVolume2.ToString() : "-";
                                            string _ask3vol = (qd.AskVolume3 >= 0) ? qd.AskVolume3.ToString() : "-";
                                            string _ask4vol = (qd.AskVolume4 >= 0) ? qd.AskVolume4.ToString() : "-";

                                            // Each level is blanked on its own. Bid level 2 can be
                                            // empty while level 1 still shows a price and volume.
                                            if(_bid == "")
                                            {
                                                _bidvol = "";
                                            }
                                            if (_bid1 == "")
                                            {
                                                _bid1vol = "";
                                            }
                                            if (_bid2 == "")
                                            {
                                                _bid2vol = "";
                                            }
                                            if (_bid3 == "")
                                            {
                                                _bid3vol = "";
                                            }
                                            if (_bid4 == "")
                                            {
                                                _bid4vol = "";
                                            }
                                            if (_ask == "")
                                            {
                                                _askvol = "";
                                            }
                                            if (_ask1 == "")
                                            {
                                                _ask1vol = "";
                                            }
                                            if (_ask2 == "")
                                            {
                                                _ask2vol = "";
                                            }
                                            if (_ask3 == "")
                                            {
                                                _ask3vol = "";
                                            }
                                            if (_ask4 == "")
                                            {
                                                _ask4vol = "";
                                            }
                                            // The lists keep the same five-slot order as in the
                                            // stock branch and replace the previous entries.
                                            List<string> list_bid = new List<string>();
                                            list_bid.Add(_bid);
                                            list_bid.Add(_bid1);
                                            list_bid.Add(_bid2);
                                            list_bid.Add(_bid3);
                                            list_bid.Add(_bid4);
                                            dict_bid[qd.Symbol] = list_bid;

                                            List<string> list_ask = new List<string>();
                                            list_ask.Add(_ask);
                                            list_ask.Add(_ask1);
                                            list_ask.Add(_ask2);
                                            list_ask.Add(_ask3);
                                            list_ask.Add(_ask4);
                                            dict_ask[qd.Symbol] = list_ask;

                                            List<string> list_bidvol = new List<string>();
                                            list_bidvol.Add(_bidvol);
                                            list_bidvol.Add(_bid1vol);
                                            list_bidvol.Add(_bid2vol);
                                            list_bidvol.Add(_bid3vol);
                                            list_bidvol.Add(_bid4vol);
                                            dict_bidVolume[qd.Symbol] = list_bidvol;

                                            List<string> list_askvol = new List<string>();
                                            list_askvol.Add(_askvol);
                                            list_askvol.Add(_ask1vol);
                                            list_askvol.Add(_ask2vol);
                                            list_askvol.Add(_ask3vol);
                                            list_askvol.Add(_ask4vol);
                                            dict_askVolume[qd.Symbol] = list_askvol;
                                            #endregion

                                            // The panel refresh applies only while linking is off,
                                            // as for stocks.
                                            if (Common.enum_view == Common.EnumView.UserControl4)
                                            {
                                                if (UserControl4.self != null)
                                                {
                                                    if (Common.uc4_symbol_link == false)
                                                    {
                                                        UpdateFiveQuote();
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                #endregion
                                #region DATA_TYPE_OPTION
                                // Option price quotes fill the Bid_Ask, TradingPrice_IV, Bid_Ask2
                                // and TimeValue cells and refresh the volume suffixes of the IV
                                // tables. They also cache the option's depth and summary strings
                                // for the five-level panel.
                                case Define.DATA_TYPE_OPTION:
                                    {
                                        // The cast expects the option quote type. Any other object
                                        // throws, and the outer catch logs it.
                                        TCQuoteWrapperAPILib.QuoteDataOption qd = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;

                                        // 回報時若不在訂閱清單中則退訂
                                        if (list_sub_symbol.Contains(qd.Symbol) == false)
                                        {
                                            // Only list_sub_symbol is checked here, unlike the
                                            // Greeks branch, which also keeps report-list symbols
                                            // and the hot underlying.
                                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, DataType, qd.Symbol);//使用TCoreAPI函數退訂商品
                                            return; //結束函式
                                        }
                                        
                                        // tickSizeDecimalCount counts the digits after the decimal
                                        // point of the instrument's tick size: '0.05' gives 2 and
                                        // '5' gives 0. A tick size that does not parse leaves -1,
                                        // which keeps the default formatting. Decimal keeps
                                        // trailing zeros, so '0.050' gives 3.
                                        int tickSizeDecimalCount = -1;

                                        // The instrument information is fetched again below for
                                        // SetPRIADJ. Here only TickSize is used.
                                        TCoreAPI.Util.InstrumentInfo ii_tmp = TCoreAPI.Util.GetInstrumentInfo(qd.Symbol);
                                        decimal _tickSize = 0;
                                        if (decimal.TryParse(ii_tmp.TickSize, out _tickSize))
                                        {
                                            string tickSizeString = _tickSize.ToString();
                                            if (tickSizeString.IndexOf('.') > 0)
                                            {
                                                tickSizeDecimalCount = tickSizeString.Length - tickSizeString.IndexOf('.') - 1;
                                            }
                                            else
                                            {
                                                tickSizeDecimalCount = 0;
                                            }
                                        }

                                        //成交價
                                        string trading_price = (qd.TradingPrice == Int64.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, qd.TradingPrice, true, 0);

                                        // This is the same trailing-character change marker as in
                                        // the stock branch. It is computed on the default-format
                                        // price text before any tick-size reformatting below, and
                                        // unlike stocks there is no fallback to the reference
                                        // price.
                                        string tradingpricechange_string = "";
                                        Int64 yesp_tradingpricechange = 0;
                                        Int64 trading_price_long = qd.TradingPrice;
                                        int tradingpricechange_color = -1;
                                        if (trading_price_long > 0)
                                        {
                                            if (Common.dict_symbol_tradingPrice.TryGetValue(qd.Symbol, out yesp_tradingpricechange))
                                            {
                                                Int64 diff_tmp = trading_price_long - yesp_tradingpricechange;
                                                if (diff_tmp > 0)
                                                {
                                                    tradingpricechange_color = 1;
                                                }
                                                else if (diff_tmp < 0)
                                                {
                                                    tradingpricechange_color = 2;
                                                }
                                                if (diff_tmp != 0)
                                                {
                                                    string tradingpricechange = (yesp_tradingpricechange == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, yesp_tradingpricechange, true, 0);
                                                    int tradingpricechange_length = trading_price.Length;
                                                    int tradingpricechange_length2 = tradingpricechange.Length;
                                                    int tradingpricechangei = -1;
                                                    if (tradingpricechange_length == tradingpricechange_length2)
                                                    {
                                                        char[] tradingpricechange_stringChar = trading_price.ToArray();
                                                        char[] tradingpricechange_stringChar2 = tradingpricechange.ToArray();
                                                        for (int j = 0; j < tradingpricechange_length; j++)
                                                        {
                                                            if (tradingpricechange_stringChar[j] != tradingpricechange_stringChar2[j])
                                                            {
                                                                tradingpricechangei = j;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        tradingpricechangei = 0;
                                                    }
                                                    if (tradingpricechangei >= 0)
                                                    {
                                                        tradingpricechange_string = trading_price.Substring(tradingpricechangei);
                                                    }
                                                }
                                            }
                                            // The positive trading price becomes the baseline for
                                            // the option's next quote.
                                            Common.dict_symbol_tradingPrice[qd.Symbol] = trading_price_long;
                                        }

                                        if (tradingpricechange_string != "" && !trading_price.EndsWith(tradingpricechange_string))
                                        {
                                            tradingpricechange_string = "";
                                        }

                                        // 買價
                                        string bid = qd.Bid == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid);
                                        // 賣價
                                        string ask = qd.Ask == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask);
                                        // 最高
                                        string high = qd.HighPrice == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.HighPrice);
                                        // 最低
                                        string low = qd.LowPrice == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.LowPrice);
                                        // The limit prices are cached with missing values stored
                                        // as 0.
                                        Int64 upperLimitPrice = qd.UpperLimitPrice == Int64.MinValue ? 0 : qd.UpperLimitPrice;
                                        Int64 lowerLimitPrice = qd.LowerLimitPrice == Int64.MinValue ? 0 : qd.LowerLimitPrice;
                                        dict_upperLimitPrice_long[qd.Symbol] = upperLimitPrice;
                                        dict_lowerLimitPrice_long[qd.Symbol] = lowerLimitPrice;

                                        // With a known tick size, the five price texts are rebuilt
                                        // with that many decimals, and missing values become empty
                                        // text instead of '-'. The change marker computed earlier
                                        // is not recomputed from the new text.
                                        if (tickSizeDecimalCount >= 0)
                                        {
                                            trading_price = (qd.TradingPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, qd.TradingPrice, true, tickSizeDecimalCount);
                                            bid = (qd.Bid == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, qd.Bid, true, tickSizeDecimalCount);
                                            ask = (qd.Ask == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, qd.Ask, true, tickSizeDecimalCount);
                                            high = (qd.HighPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, qd.HighPrice, true, tickSizeDecimalCount);
                                            low = (qd.LowPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay2(qd.Symbol, qd.LowPrice, true, tickSizeDecimalCount);
                                        }

                                        //成交單量
                                        string tmpTradeQuantity = qd.TradeVolume < 0 ? "-" : qd.TradeVolume.ToString();
                                        // totalTradeQuantity treats a negative TradeQuantity as 0
                                        // and drives the volume alert check below.
                                        int totalTradeQuantity = qd.TradeQuantity < 0 ? 0 : qd.TradeQuantity;
                                        // The mid price comes from CalcMidPrice using the bid, ask
                                        // and trading price texts in their final format, and it is
                                        // cached per option.
                                        string mid = TCoreAPI.Util.CalcMidPrice(qd.Symbol, bid, ask, trading_price);
                                        dict_mid[qd.Symbol] = mid;

                                        int _totalQuantity = (int)qd.TradeVolume;
                                        int yes_totalQuantity = (int)qd.YTradeVolume;
                                        if (_totalQuantity < 0)
                                        {
                                            _totalQuantity = 0;
                                        }
                                        if (yes_totalQuantity < 0)
                                        {
                                            yes_totalQuantity = 0;
                                        }
                                        // When the trade quantity differs from the cached value,
                                        // or the symbol is new, the cache is updated and the
                                        // volume alert is reset. The first quote of every option
                                        // therefore always resets it.
                                        if (dict_tradQuantity.ContainsKey(qd.Symbol) == false || dict_tradQuantity[qd.Symbol] != totalTradeQuantity)
                                        {
                                            dict_tradQuantity[qd.Symbol] = totalTradeQuantity;
                                            ResetVolumeAlert(qd.Symbol);//交易量異動警戒重置
                                        }

                                        // The change text is built the same way as for
                                        // underlyings, using the option's own reference price for
                                        // the percentage.
                                        string change = "";
                                        if (qd.Change == Int64.MinValue)
                                        {
                                            change = "-";
                                        }
                                        else
                                        {
                                            if (qd.Change < 0)
                                            {
                                                change = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, Math.Abs(qd.Change)));
                                            }
                                            else if (qd.Change > 0)
                                            {
                                                change = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Change));
                                            }
                                            else
                                            {
                                                change = "";
                                            }
                                        }

                                        string change_percent = "0.00%";
                                        if (qd.Change != Int64.MinValue && qd.ReferencePrice != Int64.MinValue)
                                        {
                                            if (qd.ReferencePrice == 0)
                                            {
                                                change_percent = "－";
                                            }
                                            else
                                            {
                                                change_percent = string.Format("{0:0.00}%", (double)qd.Change / (double)qd.ReferencePrice * 100);
                                            }
                                        }

                                        if (change == "-")
                                        {
                                            dict_change[qd.Symbol] = change;
                                        }
                                        else
                                        {
                                            dict_change[qd.Symbol] = change + " (" + change_percent + ")";
                                        }

                                        // The bid, ask, high and low highlight codes come from
                                        // GetColorType against the option's own reference and
                                        // limit prices. The bid and ask codes also receive the +10
                                        // ATM flag in the tables below.
                                        int bid_highlightType = GetColorType(1, qd.Bid, qd.ReferencePrice, qd.UpperLimitPrice, qd.LowerLimitPrice);
                                        int ask_highlightType = GetColorType(1, qd.Ask, qd.ReferencePrice, qd.UpperLimitPrice, qd.LowerLimitPrice);
                                        int high_highlightType = GetColorType(1, qd.HighPrice, qd.ReferencePrice, qd.UpperLimitPrice, qd.LowerLimitPrice);
                                        int low_highlightType = GetColorType(1, qd.LowPrice, qd.ReferencePrice, qd.UpperLimitPrice, qd.LowerLimitPrice);

                                        // The symbol is parsed by position as in the Greeks
                                        // branch: month in field 4, C or P in field 5, and strike
                                        // text from field 6. A strike key missing from
                                        // dict_strikeString_to_strikeDecimal throws and ends this
                                        // quote's handling.
                                        string priadj = TCoreAPI.Util.GetInstrumentInfo(qd.Symbol).SetPRIADJ;
                                        string[] str = qd.Symbol.Split('.');
                                        string serial_only = "";
                                        for (int j = 6; j < str.Length; j++)
                                        {
                                            if (serial_only != "") serial_only += ".";
                                            serial_only += str[j];
                                        }
                                        var strikePrice = Common.dict_strikeString_to_strikeDecimal[serial_only + priadj];
                                        int priceIndex = Common.list_strike.IndexOf(strikePrice);
                                        int monthIndex = Common.list_month.IndexOf(str[4]);
                                        int topOrder = 0;
                                        int bottomOrder = 0;
                                        // The ATM index comes from the option's underlying. It
                                        // stays -1, with no flagging, until that underlying has
                                        // been quoted.
                                        string order_underlying2 = TCoreAPI.Util.GetUnderlying(qd.Symbol);
                                        int atm_index = -1;
                                        if (Common.dict_month_atm_index.ContainsKey(order_underlying2))
                                        {
                                            atm_index = Common.dict_month_atm_index[order_underlying2];
                                        }
                                        // All Bid_Ask, TradingPrice_IV, Bid_Ask2 and
                                        // volume-refresh writes require both the strike and the
                                        // month to be known. The depth caches and time values
                                        // further down do not.
                                        if (priceIndex >= 0 && monthIndex >= 0)
                                        {
                                            var dataProvider = "";
                                            // Bid_Ask shows the bid in the first row or column and
                                            // the ask in the second. When ShowBidAskVolume is 1,
                                            // the first-level volumes carried by this same quote
                                            // are appended in parentheses.
                                            dataProvider = "Bid_Ask";
                                            if (Common.dict_quoteTableDatas.ContainsKey(dataProvider))
                                            {
                                                if (str[5] == "C")
                                                {
                                                    topOrder = monthIndex * 5 + 1;
                                                    bottomOrder = monthIndex * 5 + 2;
                                                    // The +10 ATM flag rule is the same as in the Greeks
                                                    // branch: calls above the ATM index, puts at or
                                                    // below it.
                                                    if (atm_index >= 0 && priceIndex > atm_index)
                                                    {
                                                        bid_highlightType += 10;
                                                        ask_highlightType += 10;
                                                    }
                                                }
                                                else if (str[5] == "P")
                                                {
                                                    topOrder = monthIndex * 5 + 3;
                                                    bottomOrder = monthIndex * 5 + 4;
                                                    if (atm_index >= 0 && priceIndex <= atm_index)
                                                    {
                                                        bid_highlightType += 10;
                                                        ask_highlightType += 10;
                                                    }
                                                }
                                                // Rows beyond the table's row count are skipped
                                                // without error.
                                                if (Common.dict_quoteTableDatas[dataProvider].Count > topOrder)
                                                {
                                                    if (ShowBidAskVolume == 1)
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, bid + " (" + qd.BidVolume + ")");
                                                    }
                                                    else
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, bid);
                                                    }
                                                    Common.dict_quoteTableDatas[dataProvider][topOrder].SetColor(priceIndex, bid_highlightType);
                                                }
                                                if (Common.dict_quoteTableDatas[dataProvider].Count > bottomOrder)
                                                {
                                                    if (ShowBidAskVolume == 1)
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, ask + " (" + qd.AskVolume + ")");
                                                    }
                                                    else
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, ask);
                                                    }
                                                    Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetColor(priceIndex, ask_highlightType);
                                                }
                                            }
                                            else if (Common.dict_quoteTableVerticalDatas.ContainsKey(dataProvider) && Common.dict_quoteTableVerticalDatas[dataProvider].ContainsKey(str[4]))
                                            {
                                                // The vertical form writes the bid to column 0 and
                                                // the ask to column 1 for a call, or to columns 3
                                                // and 4 for a put, on the first row with the
                                                // matching strike.
                                                foreach (QuoteTableVerticalData quoteTableVerticalData in Common.dict_quoteTableVerticalDatas[dataProvider][str[4]])
                                                {
                                                    if (quoteTableVerticalData.StrikePrice == strikePrice)
                                                    {
                                                        if (str[5] == "C")
                                                        {
                                                            if (atm_index >= 0 && priceIndex > atm_index)
                                                            {
                                                                bid_highlightType += 10;
                                                                ask_highlightType += 10;
                                                            }
                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                quoteTableVerticalData.SetData(0, bid + " (" + qd.BidVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                quoteTableVerticalData.SetData(0, bid);
                                                            }
                                                            quoteTableVerticalData.SetColor(0, bid_highlightType);

                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                quoteTableVerticalData.SetData(1, ask + " (" + qd.AskVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                quoteTableVerticalData.SetData(1, ask);
                                                            }
                                                            quoteTableVerticalData.SetColor(1, ask_highlightType);
                                                        }
                                                        else if (str[5] == "P")
                                                        {
                                                            if (atm_index >= 0 && priceIndex <= atm_index)
                                                            {
                                                                bid_highlightType += 10;
                                                                ask_highlightType += 10;
                                                            }
                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                quoteTableVerticalData.SetData(3, bid + " (" + qd.BidVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                quoteTableVerticalData.SetData(3, bid);
                                                            }
                                                            quoteTableVerticalData.SetColor(3, bid_highlightType);

                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                quoteTableVerticalData.SetData(4, ask + " (" + qd.AskVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                quoteTableVerticalData.SetData(4, ask);
                                                            }
                                                            quoteTableVerticalData.SetColor(4, ask_highlightType);
                                                        }
                                                        break;
                                                    }
                                                }
                                            }

                                            // TradingPrice_IV gets the trading price in its first
                                            // position: row +1 or +3, or column 0 or 3. The
                                            // changed-character suffix and its up/down color are
                                            // sent through SetDataChange and SetColorChange. Those
                                            // calls are skipped when there is no marker or the
                                            // color is -1.
                                            dataProvider = "TradingPrice_IV";
                                            if (Common.dict_quoteTableDatas.ContainsKey(dataProvider))
                                            {
                                                if (str[5] == "C")
                                                {
                                                    topOrder = monthIndex * 5 + 1;
                                                }
                                                else if (str[5] == "P")
                                                {
                                                    topOrder = monthIndex * 5 + 3;
                                                }
                                                if (Common.dict_quoteTableDatas[dataProvider].Count > topOrder)
                                                {
                                                    Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, trading_price);
                                                    if (tradingpricechange_string != "")
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][topOrder].SetDataChange(priceIndex, tradingpricechange_string);
                                                    }
                                                    if (tradingpricechange_color >= 0)
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][topOrder].SetColorChange(priceIndex, tradingpricechange_color);
                                                    }
                                                }
                                            }
                                            else if (Common.dict_quoteTableVerticalDatas.ContainsKey(dataProvider) && Common.dict_quoteTableVerticalDatas[dataProvider].ContainsKey(str[4]))
                                            {
                                                // The vertical form puts the trading price in column
                                                // 0 for calls and column 3 for puts, next to the
                                                // ImpVol column the Greeks branch fills.
                                                foreach (QuoteTableVerticalData quoteTableVerticalData in Common.dict_quoteTableVerticalDatas[dataProvider][str[4]])
                                                {
                                                    if (quoteTableVerticalData.StrikePrice == strikePrice)
                                                    {
                                                        if (str[5] == "C")
                                                        {
                                                            quoteTableVerticalData.SetData(0, trading_price);
                                                            if (tradingpricechange_string != "")
                                                            {
                                                                quoteTableVerticalData.SetDataChange(0, tradingpricechange_string);
                                                            }
                                                            if (tradingpricechange_color >= 0)
                                                            {
                                                                quoteTableVerticalData.SetColorChange(0, tradingpricechange_color);
                                                            }
                                                        }
                                                        else if (str[5] == "P")
                                                        {
                                                            quoteTableVerticalData.SetData(3, trading_price);
                                                            if (tradingpricechange_string != "")
                                                            {
                                                                quoteTableVerticalData.SetDataChange(3, tradingpricechange_string);
                                                            }
                                                            if (tradingpricechange_color >= 0)
                                                            {
                                                                quoteTableVerticalData.SetColorChange(3, tradingpricechange_color);
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                            // In horizontal form, Bid_Ask2 gets the same bid and
                                            // ask writes as Bid_Ask. In vertical form it writes
                                            // '-' placeholders instead, with the volumes when
                                            // ShowBidAskVolume is 1, colored by anotherColor,
                                            // which holds only the ATM flag.
                                            dataProvider = "Bid_Ask2";
                                            if (Common.dict_quoteTableDatas.ContainsKey(dataProvider))
                                            {
                                                if (str[5] == "C")
                                                {
                                                    topOrder = monthIndex * 5 + 1;
                                                    bottomOrder = monthIndex * 5 + 2;
                                                    if (atm_index >= 0 && priceIndex > atm_index)
                                                    {
                                                        bid_highlightType += 10;
                                                        ask_highlightType += 10;
                                                    }
                                                }
                                                else if (str[5] == "P")
                                                {
                                                    topOrder = monthIndex * 5 + 3;
                                                    bottomOrder = monthIndex * 5 + 4;
                                                    if (atm_index >= 0 && priceIndex <= atm_index)
                                                    {
                                                        bid_highlightType += 10;
                                                        ask_highlightType += 10;
                                                    }
                                                }
                                                if (Common.dict_quoteTableDatas[dataProvider].Count > topOrder)
                                                {
                                                    if (ShowBidAskVolume == 1)
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, bid + " (" + qd.BidVolume + ")");
                                                    }
                                                    else
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, bid);
                                                    }
                                                    Common.dict_quoteTableDatas[dataProvider][topOrder].SetColor(priceIndex, bid_highlightType);
                                                }
                                                if (Common.dict_quoteTableDatas[dataProvider].Count > bottomOrder)
                                                {
                                                    if (ShowBidAskVolume == 1)
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, ask + " (" + qd.AskVolume + ")");
                                                    }
                                                    else
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, ask);
                                                    }
                                                    Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetColor(priceIndex, ask_highlightType);
                                                }
                                            }
                                            else if (Common.dict_quoteTableVerticalDatas.ContainsKey(dataProvider) && Common.dict_quoteTableVerticalDatas[dataProvider].ContainsKey(str[4]))
                                            {
                                                foreach (QuoteTableVerticalData quoteTableVerticalData in Common.dict_quoteTableVerticalDatas[dataProvider][str[4]])
                                                {
                                                    if (quoteTableVerticalData.StrikePrice == strikePrice)
                                                    {
                                                        // anotherColor starts at 0 for the matched row, so
                                                        // the placeholders get the grid color plus the ATM
                                                        // flag and never an up/down color.
                                                        int anotherColor = 0;
                                                        if (str[5] == "C")
                                                        {
                                                            if (atm_index >= 0 && priceIndex > atm_index)
                                                            {
                                                                anotherColor += 10;
                                                                bid_highlightType += 10;
                                                                ask_highlightType += 10;
                                                            }
                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                quoteTableVerticalData.SetData(0, "- (" + qd.BidVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                quoteTableVerticalData.SetData(0, "-");
                                                            }
                                                            quoteTableVerticalData.SetColor(0, anotherColor);

                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                quoteTableVerticalData.SetData(1, "- (" + qd.AskVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                quoteTableVerticalData.SetData(1, "-");
                                                            }
                                                            quoteTableVerticalData.SetColor(1, anotherColor);
                                                        }
                                                        else if (str[5] == "P")
                                                        {
                                                            if (atm_index >= 0 && priceIndex <= atm_index)
                                                            {
                                                                anotherColor += 10;
                                                                bid_highlightType += 10;
                                                                ask_highlightType += 10;
                                                            }
                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                quoteTableVerticalData.SetData(3, "- (" + qd.BidVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                quoteTableVerticalData.SetData(3, "-");
                                                            }
                                                            quoteTableVerticalData.SetColor(3, anotherColor);

                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                quoteTableVerticalData.SetData(4, "- (" + qd.AskVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                quoteTableVerticalData.SetData(4, "-");
                                                            }
                                                            quoteTableVerticalData.SetColor(4, anotherColor);
                                                        }
                                                        break;
                                                    }
                                                }
                                            }

                                            // When volumes are shown and the volume caches have
                                            // this option, the BIV_SIV and BIV_SIV_Change cells
                                            // are rewritten. Each cell gets the cached Greeks
                                            // strings plus the first-level volume, and the colors
                                            // are left as the Greeks branch set them. The two
                                            // volume caches are filled later in this branch, so
                                            // the volumes used here come from the option's
                                            // previous quote, and the block is skipped on its
                                            // first one.
                                            if (ShowBidAskVolume == 1 && dict_bidVolume.ContainsKey(qd.Symbol) && dict_askVolume.ContainsKey(qd.Symbol))
                                            {
                                                dataProvider = "BIV_SIV";
                                                if (Common.dict_quoteTableDatas.ContainsKey(dataProvider))
                                                {
                                                    // Position 0 of dict_biv is the main BIV text. '-'
                                                    // is shown when no Greeks quote has been cached for
                                                    // this option yet.
                                                    string impvol_value = "-";
                                                    if (dict_biv.ContainsKey(qd.Symbol))
                                                    {
                                                        impvol_value = dict_biv[qd.Symbol][0];
                                                    }

                                                    string impvol_value2 = "-";
                                                    if (dict_siv.ContainsKey(qd.Symbol))
                                                    {
                                                        impvol_value2 = dict_siv[qd.Symbol][0];
                                                    }

                                                    // Rows follow the same five-per-month layout as in
                                                    // the Greeks branch.
                                                    if (str[5] == "C")
                                                    {
                                                        topOrder = monthIndex * 5 + 1;
                                                        bottomOrder = monthIndex * 5 + 2;
                                                    }
                                                    else if (str[5] == "P")
                                                    {
                                                        topOrder = monthIndex * 5 + 3;
                                                        bottomOrder = monthIndex * 5 + 4;
                                                    }
                                                    if (Common.dict_quoteTableDatas[dataProvider].Count > topOrder)
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, impvol_value + " (" + dict_bidVolume[qd.Symbol][0] + ")");
                                                    }
                                                    if (Common.dict_quoteTableDatas[dataProvider].Count > bottomOrder)
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, impvol_value2 + " (" + dict_askVolume[qd.Symbol][0] + ")");
                                                    }
                                                }
                                                else if (Common.dict_quoteTableVerticalDatas.ContainsKey(dataProvider) && Common.dict_quoteTableVerticalDatas[dataProvider].ContainsKey(str[4]))
                                                {
                                                    foreach (QuoteTableVerticalData quoteTableVerticalData in Common.dict_quoteTableVerticalDatas[dataProvider][str[4]])
                                                    {
                                                        // The vertical form rewrites columns 0 and 1 for
                                                        // calls, or 3 and 4 for puts, on the matching strike
                                                        // row, with the same cached texts.
                                                        if (quoteTableVerticalData.StrikePrice == strikePrice)
                                                        {
                                                            string impvol_value = "-";
                                                            if (dict_biv.ContainsKey(qd.Symbol))
                                                            {
                                                                impvol_value = dict_biv[qd.Symbol][0];
                                                            }

                                                            string impvol_value2 = "-";
                                                            if (dict_siv.ContainsKey(qd.Symbol))
                                                            {
                                                                impvol_value2 = dict_siv[qd.Symbol][0];
                                                            }

                                                            if (str[5] == "C")
                                                            {
                                                                quoteTableVerticalData.SetData(0, impvol_value + " (" + dict_bidVolume[qd.Symbol][0] + ")");
                                                                quoteTableVerticalData.SetData(1, impvol_value2 + " (" + dict_askVolume[qd.Symbol][0] + ")");
                                                            }
                                                            else if (str[5] == "P")
                                                            {
                                                                quoteTableVerticalData.SetData(3, impvol_value + " (" + dict_bidVolume[qd.Symbol][0] + ")");
                                                                quoteTableVerticalData.SetData(4, impvol_value2 + " (" + dict_askVolume[qd.Symbol][0] + ")");
                                                            }
                                                            break;
                                                        }
                                                    }
                                                }

                                                // The change cells use the percentage strings cached
                                                // by the Greeks branch, with '-' when none is
                                                // cached. Their colors are likewise left unchanged.
                                                dataProvider = "BIV_SIV_Change";
                                                if (Common.dict_quoteTableDatas.ContainsKey(dataProvider))
                                                {
                                                    string impvol_value = "-";
                                                    if (dict_BIVChange.ContainsKey(qd.Symbol))
                                                    {
                                                        impvol_value = dict_BIVChange[qd.Symbol];
                                                    }

                                                    string impvol_value2 = "-";
                                                    if (dict_SIVChange.ContainsKey(qd.Symbol))
                                                    {
                                                        impvol_value2 = dict_SIVChange[qd.Symbol];
                                                    }

                                                    if (str[5] == "C")
                                                    {
                                                        topOrder = monthIndex * 5 + 1;
                                                        bottomOrder = monthIndex * 5 + 2;
                                                    }
                                                    else if (str[5] == "P")
                                                    {
                                                        topOrder = monthIndex * 5 + 3;
                                                        bottomOrder = monthIndex * 5 + 4;
                                                    }
                                                    if (Common.dict_quoteTableDatas[dataProvider].Count > topOrder)
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, impvol_value + " (" + dict_bidVolume[qd.Symbol][0] + ")");
                                                    }
                                                    if (Common.dict_quoteTableDatas[dataProvider].Count > bottomOrder)
                                                    {
                                                        Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, impvol_value2 + " (" + dict_askVolume[qd.Symbol][0] + ")");
                                                    }
                                                }
                                                else if (Common.dict_quoteTableVerticalDatas.ContainsKey(dataProvider) && Common.dict_quoteTableVerticalDatas[dataProvider].ContainsKey(str[4]))
                                                {
                                                    foreach (QuoteTableVerticalData quoteTableVerticalData in Common.dict_quoteTableVerticalDatas[dataProvider][str[4]])
                                                    {
                                                        if (quoteTableVerticalData.StrikePrice == strikePrice)
                                                        {
                                                            string impvol_value = "-";
                                                            if (dict_BIVChange.ContainsKey(qd.Symbol))
                                                            {
                                                                impvol_value = dict_BIVChange[qd.Symbol];
                                                            }

                                                            string impvol_value2 = "-";
                                                            if (dict_SIVChange.ContainsKey(qd.Symbol))
                                                            {
                                                                impvol_value2 = dict_SIVChange[qd.Symbol];
                                                            }

                                                            if (str[5] == "C")
                                                            {
                                                                quoteTableVerticalData.SetData(0, impvol_value + " (" + dict_bidVolume[qd.Symbol][0] + ")");
                                                                quoteTableVerticalData.SetData(1, impvol_value2 + " (" + dict_askVolume[qd.Symbol][0] + ")");
                                                            }
                                                            else if (str[5] == "P")
                                                            {
                                                                quoteTableVerticalData.SetData(3, impvol_value + " (" + dict_bidVolume[qd.Symbol][0] + ")");
                                                                quoteTableVerticalData.SetData(4, impvol_value2 + " (" + dict_askVolume[qd.Symbol][0] + ")");
                                                            }
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        #region 市價變動
                                        {
                                            // The option depth lists use '-' for missing prices
                                            // and negative volumes. Volumes are shown as received,
                                            // and the five-slot layout matches the underlying
                                            // branches.
                                            string _bid = qd.Bid == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid);
                                            string _bid1 = qd.Bid1 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid1);
                                            string _bid2 = qd.Bid2 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid2);
                                            string _bid3 = qd.Bid3 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid3);
                                            string _bid4 = qd.Bid4 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Bid4);
                                            string _ask = qd.Ask == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask);
                                            string _ask1 = qd.Ask1 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask1);
                                            string _ask2 = qd.Ask2 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask2);
                                            string _ask3 = qd.Ask3 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask3);
                                            string _ask4 = qd.Ask4 == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(qd.Symbol, qd.Ask4);
                                            string _bidvol = qd.BidVolume >= 0 ? qd.BidVolume.ToString() : "-";
                                            string _bid1vol = qd.BidVolume1 >= 0 ? qd.BidVolume1.ToString() : "-";
                                            string _bid2vol = qd.BidVolume2 >= 0 ? qd.BidVolume2.ToString() : "-";
                                            string _bid3vol = qd.BidVolume3 >= 0 ? qd.BidVolume3.ToString() : "-";
                                            string _bid4vol = qd.BidVolume4 >= 0 ? qd.BidVolume4.ToString() : "-";

                                            string _askvol = qd.AskVolume >= 0 ? qd.AskVolume.ToString() : "-";
                                            string _ask1vol = qd.AskVolume1 >= 0 ? qd.AskVolume1.ToString() : "-";
                                            string _ask2vol = qd.AskVolume2 >= 0 ? qd.AskVolume2.ToString() : "-";
                                            string _ask3vol = qd.AskVolume3 >= 0 ? qd.AskVolume3.ToString() : "-";
                                            string _ask4vol = qd.AskVolume4 >= 0 ? qd.AskVolume4.ToString() : "-";

                                            if (_bid == "")
                                            {
                                                _bidvol = "";
                                            }
                                            if (_bid1 == "")
                                            {
                                                _bid1vol = "";
                                            }
                                            if (_bid2 == "")
                                            {
                                                _bid2vol = "";
                                            }
                                            if (_bid3 == "")
                                            {
                                                _bid3vol = "";
                                            }
                                            if (_bid4 == "")
                                            {
                                                _bid4vol = "";
                                            }
                                            if (_ask == "")
                                            {
                                                _askvol = "";
                                            }
                                            if (_ask1 == "")
                                            {
                                                _ask1vol = "";
                                            }
                                            if (_ask2 == "")
                                            {
                                                _ask2vol = "";
                                            }
                                            if (_ask3 == "")
                                            {
                                                _ask3vol = "";
                                            }
                                            if (_ask4 == "")
                                            {
                                                _ask4vol = "";
                                            }

                                            // Each rebuilt list replaces the option's previous
                                            // entry. The next option quote's IV volume refresh
                                            // above reads these entries.
                                            List<string> list_bid = new List<string>();
                                            list_bid.Add(_bid);
                                            list_bid.Add(_bid1);
                                            list_bid.Add(_bid2);
                                            list_bid.Add(_bid3);
                                            list_bid.Add(_bid4);
                                            dict_bid[qd.Symbol] = list_bid;

                                            List<string> list_ask = new List<string>();
                                            list_ask.Add(_ask);
                                            list_ask.Add(_ask1);
                                            list_ask.Add(_ask2);
                                            list_ask.Add(_ask3);
                                            list_ask.Add(_ask4);
                                            dict_ask[qd.Symbol] = list_ask;

                                            List<string> list_bidvol = new List<string>();
                                            list_bidvol.Add(_bidvol);
                                            list_bidvol.Add(_bid1vol);
                                            list_bidvol.Add(_bid2vol);
                                            list_bidvol.Add(_bid3vol);
                                            list_bidvol.Add(_bid4vol);
                                            dict_bidVolume[qd.Symbol] = list_bidvol;

                                            List<string> list_askvol = new List<string>();
                                            list_askvol.Add(_askvol);
                                            list_askvol.Add(_ask1vol);
                                            list_askvol.Add(_ask2vol);
                                            list_askvol.Add(_ask3vol);
                                            list_askvol.Add(_ask4vol);
                                            dict_askVolume[qd.Symbol] = list_askvol;

                                            // The summary caches take the final price texts, which
                                            // are tick-size formatted when a tick size was known.
                                            // The trade volume here is the TradeVolume text, not
                                            // totalTradeQuantity.
                                            dict_tradingPrice[qd.Symbol] = trading_price;
                                            dict_tradingPriceChange[qd.Symbol] = tradingpricechange_string;
                                            dict_high[qd.Symbol] = high;
                                            dict_low[qd.Symbol] = low;
                                            dict_tradeVolume[qd.Symbol] = tmpTradeQuantity;
                                            dict_tradingPriceChange_color[qd.Symbol] = tradingpricechange_color;
                                            dict_high_color[qd.Symbol] = high_highlightType;
                                            dict_low_color[qd.Symbol] = low_highlightType;

                                            // With symbol linking on, the panel refreshes only
                                            // when this option is the symbol it shows.
                                            if (Common.enum_view == Common.EnumView.UserControl4)
                                            {
                                                if (UserControl4.self != null)
                                                {
                                                    if (Common.uc4_symbol_link == true)
                                                    {
                                                        if (qd.Symbol == m_symbol)
                                                        {
                                                            UpdateFiveQuote();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        #endregion
                                        #region 市場行情用 新的更新方式
                                        {
                                            // The baseline time value starts from the underlying's
                                            // cached reference price. CalcInnerValue gives the
                                            // inner value at that price, and CalcTimeValue pairs
                                            // it with the option's own reference price. When the
                                            // underlying has no positive reference price, the
                                            // baseline stays 0.
                                            long referencePrice = 0;
                                            if (dict_referencePrice_long.ContainsKey(order_underlying2))
                                            {
                                                referencePrice = dict_referencePrice_long[order_underlying2];
                                            }
                                            Int64 timeValue = 0;
                                            if (referencePrice > 0)
                                            {
                                                #region 內含價值
                                                Int64 innerValue = CalcInnerValue(qd.Symbol, referencePrice, qd.StrikePrice);
                                                #endregion

                                                #region 平盤時間價值
                                                timeValue = CalcTimeValue(qd.ReferencePrice, innerValue);
                                                #endregion
                                            }

                                            // The underlying price for live time values prefers
                                            // the cached settlement price, which only futures
                                            // store, and falls back to the cached trading price.
                                            // Missing prices were stored as 0, so 0 here means no
                                            // price.
                                            long settlementPrice = 0;
                                            if (dict_settlementPrice_long.ContainsKey(order_underlying2))
                                            {
                                                settlementPrice = dict_settlementPrice_long[order_underlying2];
                                            }
                                            if (settlementPrice == 0 && dict_tradingPrice_long.ContainsKey(order_underlying2))
                                            {
                                                settlementPrice = dict_tradingPrice_long[order_underlying2];
                                            }
                                            if(settlementPrice > 0)
                                            {
                                                // The inner value is computed at that underlying
                                                // price, and then the bid and ask time values from
                                                // the option's raw bid and ask. A result of
                                                // Int64.MinValue is shown as '-'. The display
                                                // divides by 10000000000 without rounding, so raw
                                                // 12500000000 shows as 1.25.
                                                Int64 innerValue = CalcInnerValue(qd.Symbol, settlementPrice, qd.StrikePrice);
                                                Int64 bidTimeValue = CalcTimeValue(qd.Bid, innerValue);
                                                Int64 askTimeValue = CalcTimeValue(qd.Ask, innerValue);
                                                
                                                string bidTimeValue_display = bidTimeValue == Int64.MinValue ? "-" : ((decimal)bidTimeValue / (decimal)10000000000).ToString();
                                                string askTimeValue_display = askTimeValue == Int64.MinValue ? "-" : ((decimal)askTimeValue / (decimal)10000000000).ToString();
                                                
                                                dict_timeValueBuy[qd.Symbol] = bidTimeValue_display;
                                                dict_timeValueSell[qd.Symbol] = askTimeValue_display;
                                                
                                                // Each live time value is compared with the
                                                // baseline: higher gives 1, lower gives 2, equal
                                                // gives 0. A '-' value is then forced to 0, so a
                                                // missing bid or ask is never drawn red or green.
                                                int tvBuyhl = 0;
                                                int tvSellhl = 0;
                                                if (bidTimeValue > timeValue)
                                                    tvBuyhl = 1;
                                                else if (bidTimeValue < timeValue)
                                                    tvBuyhl = 2;

                                                if (askTimeValue > timeValue)
                                                    tvSellhl = 1;
                                                else if (askTimeValue < timeValue)
                                                    tvSellhl = 2;
                                                
                                                if (bidTimeValue_display == "-") {
                                                    tvBuyhl = 0;
                                                }
                                                if (askTimeValue_display == "-")
                                                {
                                                    tvSellhl = 0;
                                                }

                                                // The TimeValue table uses the same row and column
                                                // layout and the same +10 ATM flag as Bid_Ask. The
                                                // volumes appended come from this quote.
                                                if (priceIndex >= 0 && monthIndex >= 0)
                                                {
                                                    var dataProvider = "TimeValue";
                                                    if (Common.dict_quoteTableDatas.ContainsKey(dataProvider))
                                                    {
                                                        if (str[5] == "C")
                                                        {
                                                            topOrder = monthIndex * 5 + 1;
                                                            bottomOrder = monthIndex * 5 + 2;
                                                            if (atm_index >= 0 && priceIndex > atm_index)
                                                            {
                                                                tvBuyhl += 10;
                                                                tvSellhl += 10;
                                                            }
                                                        }
                                                        else if (str[5] == "P")
                                                        {
                                                            topOrder = monthIndex * 5 + 3;
                                                            bottomOrder = monthIndex * 5 + 4;
                                                            if (atm_index >= 0 && priceIndex <= atm_index)
                                                            {
                                                                tvBuyhl += 10;
                                                                tvSellhl += 10;
                                                            }
                                                        }
                                                        if (Common.dict_quoteTableDatas[dataProvider].Count > topOrder)
                                                        {
                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, bidTimeValue_display + " (" + qd.BidVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, bidTimeValue_display);
                                                            }
                                                            Common.dict_quoteTableDatas[dataProvider][topOrder].SetColor(priceIndex, tvBuyhl);
                                                        }
                                                        if (Common.dict_quoteTableDatas[dataProvider].Count > bottomOrder)
                                                        {
                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, askTimeValue_display + " (" + qd.AskVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, askTimeValue_display);
                                                            }
                                                            Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetColor(priceIndex, tvSellhl);
                                                        }
                                                    }
                                                    else if (Common.dict_quoteTableVerticalDatas.ContainsKey(dataProvider) && Common.dict_quoteTableVerticalDatas[dataProvider].ContainsKey(str[4]))
                                                    {
                                                        // The vertical form writes the bid time value to
                                                        // column 0 or 3 and the ask time value to column 1
                                                        // or 4 on the matching strike row.
                                                        foreach (QuoteTableVerticalData quoteTableVerticalData in Common.dict_quoteTableVerticalDatas[dataProvider][str[4]])
                                                        {
                                                            if (quoteTableVerticalData.StrikePrice == strikePrice)
                                                            {
                                                                if (str[5] == "C")
                                                                {
                                                                    if (atm_index >= 0 && priceIndex > atm_index)
                                                                    {
                                                                        tvBuyhl += 10;
                                                                        tvSellhl += 10;
                                                                    }
                                                                    if (ShowBidAskVolume == 1)
                                                                    {
                                                                        quoteTableVerticalData.SetData(0, bidTimeValue_display + " (" + qd.BidVolume + ")");
                                                                    }
                                                                    else
                                                                    {
                                                                        quoteTableVerticalData.SetData(0, bidTimeValue_display);
                                                                    }
                                                                    quoteTableVerticalData.SetColor(0, tvBuyhl);

                                                                    if (ShowBidAskVolume == 1)
                                                                    {
                                                                        quoteTableVerticalData.SetData(1, askTimeValue_display + " (" + qd.AskVolume + ")");
                                                                    }
                                                                    else
                                                                    {
                                                                        quoteTableVerticalData.SetData(1, askTimeValue_display);
                                                                    }
                                                                    quoteTableVerticalData.SetColor(1, tvSellhl);
                                                                }
                                                                else if (str[5] == "P")
                                                                {
                                                                    if (atm_index >= 0 && priceIndex <= atm_index)
                                                                    {
                                                                        tvBuyhl += 10;
                                                                        tvSellhl += 10;
                                                                    }
                                                                    if (ShowBidAskVolume == 1)
                                                                    {
                                                                        quoteTableVerticalData.SetData(3, bidTimeValue_display + " (" + qd.BidVolume + ")");
                                                                    }
                                                                    else
                                                                    {
                                                                        quoteTableVerticalData.SetData(3, bidTimeValue_display);
                                                                    }
                                                                    quoteTableVerticalData.SetColor(3, tvBuyhl);

                                                                    if (ShowBidAskVolume == 1)
                                                                    {
                                                                        quoteTableVerticalData.SetData(4, askTimeValue_display + " (" + qd.AskVolume + ")");
                                                                    }
                                                                    else
                                                                    {
                                                                        quoteTableVerticalData.SetData(4, askTimeValue_display);
                                                                    }
                                                                    quoteTableVerticalData.SetColor(4, tvSellhl);
                                                                }
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without any underlying price, the TimeValue cells
                                                // show '-', with the volumes when enabled. Each cell
                                                // is colored only by the ATM flag.
                                                int tvBuyhl = 0;
                                                int tvSellhl = 0;

                                                if (priceIndex >= 0 && monthIndex >= 0)
                                                {
                                                    var dataProvider = "TimeValue";
                                                    if (Common.dict_quoteTableDatas.ContainsKey(dataProvider))
                                                    {
                                                        if (str[5] == "C")
                                                        {
                                                            topOrder = monthIndex * 5 + 1;
                                                            bottomOrder = monthIndex * 5 + 2;
                                                            if (atm_index >= 0 && priceIndex > atm_index)
                                                            {
                                                                tvBuyhl += 10;
                                                                tvSellhl += 10;
                                                            }
                                                        }
                                                        else if (str[5] == "P")
                                                        {
                                                            topOrder = monthIndex * 5 + 3;
                                                            bottomOrder = monthIndex * 5 + 4;
                                                            if (atm_index >= 0 && priceIndex <= atm_index)
                                                            {
                                                                tvBuyhl += 10;
                                                                tvSellhl += 10;
                                                            }
                                                        }
                                                        if (Common.dict_quoteTableDatas[dataProvider].Count > topOrder)
                                                        {
                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, "- (" + qd.BidVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                Common.dict_quoteTableDatas[dataProvider][topOrder].SetData(priceIndex, "-");
                                                            }
                                                            Common.dict_quoteTableDatas[dataProvider][topOrder].SetColor(priceIndex, tvBuyhl);
                                                        }
                                                        if (Common.dict_quoteTableDatas[dataProvider].Count > bottomOrder)
                                                        {
                                                            if (ShowBidAskVolume == 1)
                                                            {
                                                                Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, "- (" + qd.AskVolume + ")");
                                                            }
                                                            else
                                                            {
                                                                Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetData(priceIndex, "-");
                                                            }
                                                            Common.dict_quoteTableDatas[dataProvider][bottomOrder].SetColor(priceIndex, tvSellhl);
                                                        }
                                                    }
                                                    else if (Common.dict_quoteTableVerticalDatas.ContainsKey(dataProvider) && Common.dict_quoteTableVerticalDatas[dataProvider].ContainsKey(str[4]))
                                                    {
                                                        // In this vertical placeholder form, only the put
                                                        // rows get the +10 flag test before writing.
                                                        foreach (QuoteTableVerticalData quoteTableVerticalData in Common.dict_quoteTableVerticalDatas[dataProvider][str[4]])
                                                        {
                                                            if (quoteTableVerticalData.StrikePrice == strikePrice)
                                                            {
                                                                if (str[5] == "C")
                                                                {
                                                                    if (ShowBidAskVolume == 1)
                                                                    {
                                                                        quoteTableVerticalData.SetData(0, "- (" + qd.BidVolume + ")");
                                                                    }
                                                                    else
                                                                    {
                                                                        quoteTableVerticalData.SetData(0, "-");
                                                                    }
                                                                    quoteTableVerticalData.SetColor(0, tvBuyhl);

                                                                    if (ShowBidAskVolume == 1)
                                                                    {
                                                                        quoteTableVerticalData.SetData(1, "- (" + qd.AskVolume + ")");
                                                                    }
                                                                    else
                                                                    {
                                                                        quoteTableVerticalData.SetData(1, "-");
                                                                    }
                                                                    quoteTableVerticalData.SetColor(1, tvSellhl);
                                                                }
                                                                else if (str[5] == "P")
                                                                {
                                                                    if (atm_index >= 0 && priceIndex <= atm_index)
                                                                    {
                                                                        tvBuyhl += 10;
                                                                        tvSellhl += 10;
                                                                    }
                                                                    if (ShowBidAskVolume == 1)
                                                                    {
                                                                        quoteTableVerticalData.SetData(3, "- (" + qd.BidVolume + ")");
                                                                    }
                                                                    else
                                                                    {
                                                                        quoteTableVerticalData.SetData(3, "-");
                                                                    }
                                                                    quoteTableVerticalData.SetColor(3, tvBuyhl);

                                                                    if (ShowBidAskVolume == 1)
                                                                    {
                                                                        quoteTableVerticalData.SetData(4, "- (" + qd.AskVolume + ")");
                                                                    }
                                                                    else
                                                                    {
                                                                        quoteTableVerticalData.SetData(4, "-");
                                                                    }
                                                                    quoteTableVerticalData.SetColor(4, tvSellhl);
                                                                }

                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        #endregion

                                        // The option case ends here. Its depth, summary and
                                        // time-value caches are written even when the strike or
                                        // month was not found in the shared lists.
                                        break;
                                    }
                                #endregion
                            }
                        }
                        // This break closes the price-quote case after the SymbolType switch,
                        // whichever instrument branch ran.
                        break;                    
                }
            }
            catch (Exception err)
            {
                // The error is logged with its message and stack trace and is not rethrown, so a
                // bad quote does not propagate to the caller of this handler.
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
    }
}
