using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OptionChains.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;

namespace OptionChains.ViewModels
{
    /// <summary>
    /// The Greeks calculator's option, its inputs and the Greeks engine's answer, over the
    /// module's services (part 005's calculator is the same job over the quote client itself).
    /// SetGreeksData loads an option and subscribes its price and its underlying's; StartCalc
    /// checks the inputs and sends the engine a custom Greeks setting of type "Calculator"; the
    /// engine answers on the quote topic "GREEKS.RETURN" under this calculator's RequestID.
    /// Prices travel as longs scaled by 10^10.
    /// </summary>
    public class GreeksCalculatorWindowViewModel : BindableBase
    {
        private const string GREEKS_RETURN = "GREEKS.RETURN";
        private const string EMPTY_RESULT = "--";

        /// <summary>
        /// The window, set by it; told which input is wrong. Kept as object, so that the view
        /// model loads without the window's assembly (PresentationFramework) until it is told.
        /// </summary>
        public GreeksCalculatorWindowView view
        {
            get { return (GreeksCalculatorWindowView)_view; }
            set { _view = value; }
        }
        private object _view;

        public int frac_Greeks = 4;
        public int frac_RF = 5;
        public int frac_IV = 4;

        /// <summary>The month's strikes as text (strike plus SetPRIADJ), in text order, and the option under each.</summary>
        public List<string> list_StrikePrice = new List<string>();
        public ConcurrentDictionary<string, string> dic_StrikePrice2Symbol = new ConcurrentDictionary<string, string>();

        /// <summary>Ties the engine's replies to this calculator.</summary>
        private readonly string requestID;
        /// <summary>The default request (engine's IV and rate) goes out once per loaded option.</summary>
        private bool bSetDefault = true;

        // What this calculator subscribed, so that it unsubscribes even after the view cleared
        // the symbols.
        private string subOption;
        private string subTarget;
        private string subUserDefine;
        private string subUserDefineParam;

        public GreeksCalculatorWindowViewModel()
        {
            requestID = GetHashCode().ToString();
        }

        #region inputs
        private string _strSymbol = "";
        public string strSymbol { get { return _strSymbol; } set { SetProperty(ref _strSymbol, value); } }

        /// <summary>"C" for a call, "P" for a put.</summary>
        private string _strCP = "";
        public string strCP { get { return _strCP; } set { SetProperty(ref _strCP, value); } }

        /// <summary>Expiry as a short date.</summary>
        private string _strEndDate = "";
        public string strEndDate { get { return _strEndDate; } set { SetProperty(ref _strEndDate, value); } }

        /// <summary>Days to the expiry the calculation assumes (at most the days left).</summary>
        private string _strLeftDate = "";
        public string strLeftDate { get { return _strLeftDate; } set { SetProperty(ref _strLeftDate, value); } }

        /// <summary>The option's own price.</summary>
        private string _strTradingPrice = "";
        public string strTradingPrice { get { return _strTradingPrice; } set { SetProperty(ref _strTradingPrice, value); } }

        private string _strStrikePrice = "";
        public string strStrikePrice { get { return _strStrikePrice; } set { SetProperty(ref _strStrikePrice, value); } }

        private string _strIV = "";
        public string strIV { get { return _strIV; } set { SetProperty(ref _strIV, value); } }

        private string _strRate = "";
        public string strRate { get { return _strRate; } set { SetProperty(ref _strRate, value); } }

        private string _strTargetSymbol = "";
        public string strTargetSymbol { get { return _strTargetSymbol; } set { SetProperty(ref _strTargetSymbol, value); } }

        private string _strTargetPriceTickSize = "";
        public string strTargetPriceTickSize { get { return _strTargetPriceTickSize; } set { SetProperty(ref _strTargetPriceTickSize, value); } }

        /// <summary>The underlying's price; "-" while the underlying has none.</summary>
        private string _strTargetPrice = "";
        public string strTargetPrice { get { return _strTargetPrice; } set { SetProperty(ref _strTargetPrice, value); } }
        #endregion

        #region results
        // Each result notifies its captioned form, which the window shows.
        private string _strDelta = EMPTY_RESULT;
        public string strDelta { get { return _strDelta; } set { if (SetProperty(ref _strDelta, value)) RaisePropertyChanged(nameof(strShowDelta)); } }
        private string _strGamma = EMPTY_RESULT;
        public string strGamma { get { return _strGamma; } set { if (SetProperty(ref _strGamma, value)) RaisePropertyChanged(nameof(strShowGamma)); } }
        private string _strTheta = EMPTY_RESULT;
        public string strTheta { get { return _strTheta; } set { if (SetProperty(ref _strTheta, value)) RaisePropertyChanged(nameof(strShowTheta)); } }
        private string _strVega = EMPTY_RESULT;
        public string strVega { get { return _strVega; } set { if (SetProperty(ref _strVega, value)) RaisePropertyChanged(nameof(strShowVega)); } }
        private string _strRho = EMPTY_RESULT;
        public string strRho { get { return _strRho; } set { if (SetProperty(ref _strRho, value)) RaisePropertyChanged(nameof(strShowRho)); } }
        private string _strTheory = EMPTY_RESULT;
        public string strTheory { get { return _strTheory; } set { if (SetProperty(ref _strTheory, value)) RaisePropertyChanged(nameof(strShowTheory)); } }

        public string strShowDelta { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k06", "Delta:").ToString() + "  " + _strDelta; } }
        public string strShowGamma { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k07", "Gamma:").ToString() + "  " + _strGamma; } }
        public string strShowTheta { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k08", "Theta:").ToString() + "  " + _strTheta; } }
        public string strShowVega { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k09", "Vega:").ToString() + "  " + _strVega; } }
        public string strShowRho { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k10", "Rho:").ToString() + "  " + _strRho; } }
        public string strShowTheory { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k11", "理論價格:").ToString() + "  " + _strTheory; } }
        #endregion

        /// <summary>
        /// Paired with UnSetServiceEvents when the window closes. The engine's replies come on a
        /// topic of the quote client.
        /// </summary>
        public void SetServiceEvents()
        {
            OptionChainsModule.QuoteService.OnQuoteData += OnQuoteData;
            OptionChainsModule.QuoteService.OnGreeksData += OnGreeksData;
            OptionChainsModule.QuoteService.OnUserDefineData += OnUserDefineData;
            OptionChainsModule.QuoteService.OnSetTopic += OnSetTopic;
            OptionChainsModule.QuoteService.TopicSub(GREEKS_RETURN);
        }

        public void UnSetServiceEvents()
        {
            OptionChainsModule.QuoteService.OnQuoteData -= OnQuoteData;
            OptionChainsModule.QuoteService.OnGreeksData -= OnGreeksData;
            OptionChainsModule.QuoteService.OnUserDefineData -= OnUserDefineData;
            OptionChainsModule.QuoteService.OnSetTopic -= OnSetTopic;
            UnSubQuotes();
        }

        /// <summary>
        /// Loads an option: every input and result starts over, the underlying, expiry (yyyyMMdd
        /// from the quote service), strike and side are read, and the option's and underlying's
        /// prices subscribed. A symbol that gives no expiry or strike is logged and left half
        /// loaded, as in 005.
        /// </summary>
        public void SetGreeksData(string symbol)
        {
            try
            {
                bSetDefault = true;
                UnSubQuotes();
                strTradingPrice = strTargetPrice = strIV = strRate = strEndDate = strLeftDate = strStrikePrice = strCP = "";
                strDelta = strGamma = strTheta = strVega = strRho = strTheory = EMPTY_RESULT;

                strSymbol = symbol;
                strTargetSymbol = Util.GetUnderlying(symbol);
                strTargetPriceTickSize = Util.GetInstrumentInfo(strTargetSymbol).TickSize;

                string strDate = OptionChainsModule.QuoteService.GetExpirationDate(symbol);
                strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);
                DateTime date1;
                DateTime.TryParse(strDate, out date1);
                strEndDate = date1.ToShortDateString();
                strLeftDate = (date1 - DateTime.Today).Days.ToString();

                subOption = symbol;
                OptionChainsModule.QuoteService.SubSymbol(subOption);
                // The underlying's Greeks give its historical volatility while no IV is known.
                subTarget = strTargetSymbol;
                OptionChainsModule.QuoteService.SubSymbol(subTarget);
                OptionChainsModule.QuoteService.SubGreeks(subTarget, "");

                strStrikePrice = StrikeText(symbol);
                if (symbol.Contains(".C."))
                {
                    strCP = "C";
                }
                else if (symbol.Contains(".P."))
                {
                    strCP = "P";
                }
                SendRequest(false);

                // The strike list is built once per window.
                if (dic_StrikePrice2Symbol.Count <= 0)
                {
                    SetStrikePrice(symbol);
                }
            }
            catch (Exception ex)
            {
                OptionChainsModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checks the inputs (the window tells which one is wrong) and asks the engine with the
        /// user's IV and rate; the results show "--" until the answer comes.
        /// </summary>
        public void StartCalc()
        {
            try
            {
                long check = CheckDataCorrect();
                if (check != 0)
                {
                    ShowErrorMsg(check);
                    return;
                }
                SendRequest(true);
                strDelta = strGamma = strTheta = strVega = strRho = strTheory = EMPTY_RESULT;
            }
            catch (Exception ex)
            {
                OptionChainsModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ShowErrorMsg(long check)
        {
            view.ShowErrorMsg(check);
        }

        /// <summary>
        /// 0 when the inputs hold: an underlying price above zero, an IV and a rate of zero or
        /// more, whole days between 0 and the days left; otherwise the window's error code.
        /// </summary>
        private long CheckDataCorrect()
        {
            try
            {
                double value;
                if (!double.TryParse(strTargetPrice, out value) || value <= 0)
                {
                    return (long)GreeksCalculatorWindowView.ErrorCode.TargetPriceError;
                }
                if (!double.TryParse(strIV, out value) || value < 0)
                {
                    return (long)GreeksCalculatorWindowView.ErrorCode.IVError;
                }
                if (!double.TryParse(strRate, out value) || value < 0)
                {
                    return (long)GreeksCalculatorWindowView.ErrorCode.RateError;
                }
                int days;
                DateTime date1;
                DateTime.TryParse(strEndDate, out date1);
                if (!int.TryParse(strLeftDate, out days) || days < 0 || days > (date1 - DateTime.Today).Days)
                {
                    return (long)GreeksCalculatorWindowView.ErrorCode.EndDateError;
                }
            }
            catch (Exception ex)
            {
                OptionChainsModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                return (long)GreeksCalculatorWindowView.ErrorCode.OtherError;
            }
            return 0;
        }

        /// <summary>
        /// Sends the engine a "Calculator" request once the days, the symbol and both prices are
        /// known. The expiry sent is today plus the days asked (yyyyMMdd). calculate: the user's
        /// IV and rate go with it; otherwise it is the one default request of the loaded option
        /// ("DEFAULT" with the underlying), whose answer fills in the engine's IV and rate.
        /// </summary>
        private void SendRequest(bool calculate)
        {
            if (strLeftDate == "" || strEndDate == "" || strSymbol == "" || strTargetPrice == "-"
                || strTargetPrice == "" || strTradingPrice == "" || strTradingPrice == "-")
            {
                return;
            }
            try
            {
                int leftdays = 0;
                int.TryParse(strLeftDate, out leftdays);
                JObject jobjPara = new JObject();
                jobjPara["GreeksType"] = "Calculator";
                jobjPara["RequestID"] = requestID;
                jobjPara["Symbol"] = strSymbol;
                jobjPara["TargetPrice"] = double.Parse(strTargetPrice);
                jobjPara["TradingPrice"] = double.Parse(strTradingPrice);
                jobjPara["EndDate"] = long.Parse(DateTime.Today.AddDays(leftdays).ToString("yyyyMMdd"));
                if (calculate)
                {
                    jobjPara["IV"] = double.Parse(strIV);
                    jobjPara["RF"] = double.Parse(strRate);
                }
                else
                {
                    if (!bSetDefault || strTargetSymbol == "")
                    {
                        return;
                    }
                    jobjPara["TargetSymbol"] = strTargetSymbol;
                    jobjPara["RequestFunc"] = "DEFAULT";
                    bSetDefault = false;
                }
                OptionChainsModule.GreeksService.SetCustomGreekSetting(jobjPara.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                OptionChainsModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The option's price falls back from the trading price to the reference price to
        /// yesterday's close (the first above zero); none gives "0". The underlying's price is
        /// taken once (a price the user typed stays), none gives "-".
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quote)
        {
            if (symbol == strSymbol)
            {
                long price = QuotedPrice(quote);
                strTradingPrice = price == long.MinValue ? "0" : (price / 10000000000m).ToString();
                SendRequest(false);
            }
            else if (symbol == strTargetSymbol && (strTargetPrice == "" || strTargetPrice == "-"))
            {
                long price = QuotedPrice(quote);
                strTargetPrice = price == long.MinValue ? "-" : (price / 10000000000m).ToString();
                SendRequest(false);
            }
        }

        private static long QuotedPrice(QuoteData quote)
        {
            long price = quote.TradingPrice;
            if (price <= 0)
            {
                price = quote.ReferencePrice;
            }
            if (price <= 0)
            {
                price = quote.YClosedPrice;
            }
            return price;
        }

        /// <summary>
        /// While no IV is known, the underlying's 20-day historical volatility (HV_W4, scaled by
        /// 100 and 10^10) stands in; without one it is asked for as a user-defined quote.
        /// </summary>
        private void OnGreeksData(string symbol, GreeksData greeks)
        {
            if (symbol != strTargetSymbol || greeks.GreeksType == "OptionTraderGreeks" || (strIV != "" && strIV != "-"))
            {
                return;
            }
            if (greeks.HV_W4 == long.MinValue)
            {
                if (subUserDefine == null)
                {
                    subUserDefine = "UD.AEQ." + strTargetSymbol + "." + requestID;
                    subUserDefineParam = "TargetSymbol=" + strTargetSymbol + ";RTHV=1,20";
                    OptionChainsModule.QuoteService.SubUserDefine(subUserDefine, subUserDefineParam);
                }
                return;
            }
            strIV = string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)greeks.HV_W4 / 100 / 10000000000, frac_IV));
        }

        private void OnUserDefineData(string symbol, UserDefineData data)
        {
            if (symbol != subUserDefine || (strIV != "" && strIV != "-"))
            {
                return;
            }
            strIV = data.HV1 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)data.HV1 / 100 / 10000000000, frac_IV));
        }

        /// <summary>
        /// The engine's answer to this calculator (a JSON object; a field absent or long.MinValue
        /// leaves its value): delta scaled by 10^12, the rest by 10^10. The engine's rate and IV
        /// replace the inputs.
        /// </summary>
        private void OnSetTopic(string topic, int lParam, string strParam, object pvParam)
        {
            if (topic != GREEKS_RETURN || strParam != requestID)
            {
                return;
            }
            try
            {
                JObject jObj = JsonConvert.DeserializeObject(pvParam.ToString()) as JObject;
                if (jObj == null)
                {
                    return;
                }
                string value;
                if ((value = Scaled(jObj, "Delta", 1000000000000m, frac_Greeks)) != null) strDelta = value;
                if ((value = Scaled(jObj, "Gamma", 10000000000m, frac_Greeks)) != null) strGamma = value;
                if ((value = Scaled(jObj, "Vega", 10000000000m, frac_Greeks)) != null) strVega = value;
                if ((value = Scaled(jObj, "Theta", 10000000000m, frac_Greeks)) != null) strTheta = value;
                if ((value = Scaled(jObj, "Rho", 10000000000m, frac_Greeks)) != null) strRho = value;
                if ((value = Scaled(jObj, "Theory", 10000000000m, frac_Greeks)) != null) strTheory = value;
                if ((value = Scaled(jObj, "RF", 10000000000m, frac_RF)) != null) strRate = value;
                if ((value = Scaled(jObj, "IV", 10000000000m, frac_IV)) != null) strIV = value;
            }
            catch (Exception ex)
            {
                OptionChainsModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private static string Scaled(JObject jObj, string name, decimal scale, int digits)
        {
            if (jObj[name] == null)
            {
                return null;
            }
            decimal value = decimal.Parse(jObj[name].ToString());
            return value == long.MinValue ? null : (value / scale).ToString("F" + digits);
        }

        /// <summary>
        /// The strike as the calculator shows it: the text after the symbol's last 'C' (or 'P')
        /// without its dot, plus the symbol's SetPRIADJ.
        /// </summary>
        private static string StrikeText(string symbol)
        {
            string strCallValue = "";
            if (symbol.Contains(".C."))
            {
                string[] strarr = symbol.Split('C');
                strCallValue = strarr[strarr.Length - 1];
            }
            else if (symbol.Contains(".P."))
            {
                string[] strarr = symbol.Split('P');
                strCallValue = strarr[strarr.Length - 1];
            }
            return strCallValue.Substring(1, strCallValue.Length - 1) + Util.GetInstrumentInfo(symbol).SetPRIADJ;
        }

        /// <summary>
        /// The strikes of the option's month (its product's options of the same month), each
        /// strike text once, the last option seen winning.
        /// </summary>
        private void SetStrikePrice(string symbol)
        {
            OptionSymbolInfo info = OptionChainsModule.SymbolInfoService.GetSymbolInfo(symbol) as OptionSymbolInfo;
            if (info == null || info.ClassTypeInfo == null)
            {
                return;
            }
            foreach (OptionSymbolInfo option in info.ClassTypeInfo.SymbolInfoHashSet.OfType<OptionSymbolInfo>().Where(o => o.Month == info.Month))
            {
                dic_StrikePrice2Symbol[StrikeText(option.Symbol)] = option.Symbol;
            }
            list_StrikePrice.Clear();
            list_StrikePrice.AddRange(dic_StrikePrice2Symbol.Keys);
            list_StrikePrice.Sort((a, b) => decimal.TryParse(a, out decimal da) && decimal.TryParse(b, out decimal db) ? da.CompareTo(db) : string.CompareOrdinal(a, b));
        }

        private void UnSubQuotes()
        {
            if (subOption != null)
            {
                OptionChainsModule.QuoteService.UnSubSymbol(subOption);
                subOption = null;
            }
            if (subTarget != null)
            {
                OptionChainsModule.QuoteService.UnSubSymbol(subTarget);
                OptionChainsModule.QuoteService.UnSubGreeks(subTarget, "");
                subTarget = null;
            }
            if (subUserDefine != null)
            {
                OptionChainsModule.QuoteService.UnSubUserDefine(subUserDefine, subUserDefineParam);
                subUserDefine = null;
            }
        }
    }
}
