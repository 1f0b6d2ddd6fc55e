/*
 * Keeps a WPF-bindable snapshot of one underlying instrument's quote for the option chains screen,
 * covering price, bid/ask, high/low, change, historical and implied volatility, and a derived
 * standard-deviation move. Assigning Symbol drops the old subscriptions on
 * OptionChainsModule.QuoteService and opens new ones for quotes, greeks and a per-instance
 * user-defined volatility feed. After SetServiceEvents has been called, the service's callbacks
 * are filtered by symbol or subscription key and copied into properties that the view binds to.
 * Three long-valued properties share the long.MinValue sentinel and each recomputes SD when it
 * changes. The parent and view fields must be assigned before Symbol is set or a quote arrives,
 * because both paths dereference them.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Mvvm;
using System;
using System.Runtime.Remoting.Contexts;
using CommonServiceLocator;
using OptionChains.Views;
using TCoreAPI;

namespace OptionChains.ViewModels
{
    /// <summary>
    /// Every property setter returns early on an unchanged value, so bound views are only notified
    /// on real changes.
    /// </summary>
    public class TargetQuoteViewModel : BindableBase
    {
        /// <summary>
        /// Made once per instance and appended to the user-defined subscription key, so two view
        /// models on the same symbol get distinct keys and each receives only its own feed.
        /// </summary>
        Guid guid = Guid.NewGuid();

        /// <summary>
        /// The Symbol setter reaches through parent to refresh position quantities, and OnQuoteData
        /// uses view.parent for its price cache, so both fields need to be set first.
        /// </summary>
        public OptionChainsView parent;
        public TargetQuoteView view;

        #region variables

        #region target quote
        string _Symbol;
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                // Unsubscribing happens before SetProperty, while _Symbol still holds the old
                // value; reversing these steps would unsubscribe the new symbol instead.
                UnSubSymbol(_Symbol);
                SetProperty(ref _Symbol, value);
                SubSymbol(_Symbol);
                // ConvertFromHOT also sets IsHOT, which ConvertToHOT later relies on, so this call
                // must stay after every symbol change.
                RealSymbol = this.ConvertFromHOT(_Symbol);

                // Runs on every change, including a change to null or empty, after the new symbol
                // and RealSymbol are in place.
                parent.tQuoteView.viewModel.UpdateUnderlyingPositionQty();
                parent.tQuoteView.viewModel.UpdateUnderlyingSIMPositionQty();
            }
        }

        string _RealSymbol;
        /// <summary>
        /// Holds the symbol after HOT/HOT2 resolution, or Symbol unchanged when its fifth
        /// dot-separated part is neither.
        /// </summary>
        public string RealSymbol
        {
            get { return _RealSymbol; }
            set
            {
                if (_RealSymbol == value) return;
                SetProperty(ref _RealSymbol, value);
            }
        }

        decimal _TradingPrice;
        public decimal TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                if (_TradingPrice == value) return;
                SetProperty(ref _TradingPrice, value);
            }
        }

        string _TradingPriceString;
        public string TradingPriceString
        {
            get { return _TradingPriceString; }
            set
            {
                if (_TradingPriceString == value) return;
                SetProperty(ref _TradingPriceString, value);
            }
        }

        string _TradingPriceChange;
        public string TradingPriceChange
        {
            get { return _TradingPriceChange; }
            set
            {
                if (_TradingPriceChange == value) return;
                SetProperty(ref _TradingPriceChange, value);
            }
        }

        /// <summary>
        /// Display text of the change from the feed; OnQuoteData reads its arrow character to pick
        /// ColorTrade.
        /// </summary>
        string _Change = "";
        public string Change
        {
            get { return _Change; }
            set
            {
                if (_Change == value) return;
                SetProperty(ref _Change, value);
            }
        }

        /// <summary>
        /// Raw fixed-point change from the feed, scaled by 10^10; long.MinValue means "not received
        /// yet" and keeps SD at "-".
        /// </summary>
        long _ChangeLong = long.MinValue;
        public long ChangeLong
        {
            get { return _ChangeLong; }
            set
            {
                if (_ChangeLong == value) return;
                SetProperty(ref _ChangeLong, value);
                CalcSD();
            }
        }

        string _ChangePercent = "";
        public string ChangePercent
        {
            get { return _ChangePercent; }
            set
            {
                if (_ChangePercent == value) return;
                SetProperty(ref _ChangePercent, value);
            }
        }

        string _BidString;
        public string BidString
        {
            get { return _BidString; }
            set
            {
                if (_BidString == value) return;
                SetProperty(ref _BidString, value);
            }
        }

        string _AskString;
        public string AskString
        {
            get { return _AskString; }
            set
            {
                if (_AskString == value) return;
                SetProperty(ref _AskString, value);
            }
        }

        int _BidVolume;
        public int BidVolume
        {
            get { return _BidVolume; }
            set
            {
                if (_BidVolume == value) return;
                SetProperty(ref _BidVolume, value);
            }
        }

        int _AskVolume;
        public int AskVolume
        {
            get { return _AskVolume; }
            set
            {
                if (_AskVolume == value) return;
                SetProperty(ref _AskVolume, value);
            }
        }

        string _HighString;
        public string HighString
        {
            get { return _HighString; }
            set
            {
                if (_HighString == value) return;
                SetProperty(ref _HighString, value);
            }
        }

        string _LowString;
        public string LowString
        {
            get { return _LowString; }
            set
            {
                if (_LowString == value) return;
                SetProperty(ref _LowString, value);
            }
        }

        string _HV_W4String;
        public string HV_W4String
        {
            get { return _HV_W4String; }
            set
            {
                if (_HV_W4String == value) return;
                SetProperty(ref _HV_W4String, value);
            }
        }

        string _HV_W8String;
        public string HV_W8String
        {
            get { return _HV_W8String; }
            set
            {
                if (_HV_W8String == value) return;
                SetProperty(ref _HV_W8String, value);
            }
        }

        string _HV_W13String;
        public string HV_W13String
        {
            get { return _HV_W13String; }
            set
            {
                if (_HV_W13String == value) return;
                SetProperty(ref _HV_W13String, value);
            }
        }

        string _HV_W26String;
        public string HV_W26String
        {
            get { return _HV_W26String; }
            set
            {
                if (_HV_W26String == value) return;
                SetProperty(ref _HV_W26String, value);
            }
        }

        string _IV_30String;
        public string IV_30String
        {
            get { return _IV_30String; }
            set
            {
                if (_IV_30String == value) return;
                SetProperty(ref _IV_30String, value);
            }
        }

        string _IV_60String;
        public string IV_60String
        {
            get { return _IV_60String; }
            set
            {
                if (_IV_60String == value) return;
                SetProperty(ref _IV_60String, value);
            }
        }

        string _IV_90String;
        public string IV_90String
        {
            get { return _IV_90String; }
            set
            {
                if (_IV_90String == value) return;
                SetProperty(ref _IV_90String, value);
            }
        }


        int _Position_Underlying;
        public int Position_Underlying
        {
            get { return _Position_Underlying; }
            set
            {
                if (_Position_Underlying == value) return;
                SetProperty(ref _Position_Underlying, value);
            }
        }


        int _Available_Underlying;
        public int Available_Underlying
        {
            get { return _Available_Underlying; }
            set
            {
                if (_Available_Underlying == value) return;
                SetProperty(ref _Available_Underlying, value);
            }
        }



        int _Position_SIM_Underlying;
        public int Position_SIM_Underlying
        {
            get { return _Position_SIM_Underlying; }
            set
            {
                if (_Position_SIM_Underlying == value) return;
                SetProperty(ref _Position_SIM_Underlying, value);
            }
        }

        string _IV = "";
        public string IV
        {
            get { return _IV; }
            set
            {
                if (_IV == value) return;
                SetProperty(ref _IV, value);
            }
        }

        string _IVChangeString = "";
        public string IVChangeString
        {
            get { return _IVChangeString; }
            set
            {
                if (_IVChangeString == value) return;
                SetProperty(ref _IVChangeString, value);
            }
        }

        /// <summary>
        /// Previous implied volatility, scaled by 10^10 like the other long inputs; while it stays
        /// long.MinValue, CalcSD always writes "-".
        /// </summary>
        long _PreIVLong = long.MinValue;
        public long PreIVLong
        {
            get { return _PreIVLong; }
            set
            {
                if (_PreIVLong == value) return;
                SetProperty(ref _PreIVLong, value);
                CalcSD();
            }
        }

        string _IVChange = "";
        public string IVChange
        {
            get { return _IVChange; }
            set
            {
                if (_IVChange == value) return;
                SetProperty(ref _IVChange, value);
            }
        }

        string _IVChangePercent = "";
        public string IVChangePercent
        {
            get { return _IVChangePercent; }
            set
            {
                if (_IVChangePercent == value) return;
                SetProperty(ref _IVChangePercent, value);
            }
        }

        /// <summary>
        /// Number of decimals used when formatting SD.
        /// </summary>
        int frac_IV = 2;

        string _HV_30String;
        public string HV_30String
        {
            get { return _HV_30String; }
            set
            {
                if (_HV_30String == value) return;
                SetProperty(ref _HV_30String, value);
            }
        }

        string _HV_60String;
        public string HV_60String
        {
            get { return _HV_60String; }
            set
            {
                if (_HV_60String == value) return;
                SetProperty(ref _HV_60String, value);
            }
        }

        string _HV_90String;
        public string HV_90String
        {
            get { return _HV_90String; }
            set
            {
                if (_HV_90String == value) return;
                SetProperty(ref _HV_90String, value);
            }
        }

        /// <summary>
        /// Previous close in the same 10^10 fixed-point scale; used as the price base in CalcSD.
        /// </summary>
        long _YClosedPriceLong = long.MinValue;
        public long YClosedPriceLong
        {
            get { return _YClosedPriceLong; }
            set
            {
                if (_YClosedPriceLong == value) return;
                SetProperty(ref _YClosedPriceLong, value);
                CalcSD();
            }
        }

        string _SD;
        /// <summary>
        /// Daily move expressed in standard deviations, or "-" while any input is missing.
        /// </summary>
        public string SD
        {
            get { return _SD; }
            set
            {
                if (_SD == value) return;
                SetProperty(ref _SD, value);
            }
        }

        int _ColorTrade;
        /// <summary>
        /// Holds a TickUD value cast to int so the view can colour the change text.
        /// </summary>
        public int ColorTrade
        {
            get { return _ColorTrade; }
            set
            {
                if (_ColorTrade != value)
                {
                    _ColorTrade = value;
                    RaisePropertyChanged("ColorTrade");
                }
            }
        }

        int _ColorTrade2;
        /// <summary>
        /// Colour code returned by Util.GetPriceChangeStringAndColor for a tick-to-tick price
        /// change, as opposed to ColorTrade's day change.
        /// </summary>
        public int ColorTrade2
        {
            get { return _ColorTrade2; }
            set
            {
                if (_ColorTrade2 != value)
                {
                    _ColorTrade2 = value;
                    RaisePropertyChanged("ColorTrade2");
                }
            }
        }

        int _ColorIV;
        public int ColorIV
        {
            get { return _ColorIV; }
            set
            {
                if (_ColorIV != value)
                {
                    _ColorIV = value;
                    RaisePropertyChanged("ColorIV");
                }
            }
        }

        int _ColorIVChangeString;
        public int ColorIVChangeString
        {
            get { return _ColorIVChangeString; }
            set
            {
                if (_ColorIVChangeString != value)
                {
                    _ColorIVChangeString = value;
                    RaisePropertyChanged("ColorIVChangeString");
                }
            }
        }

        #endregion

        #region fields

        /// <summary>
        /// Key of the current user-defined subscription; OnUserDefineData ignores data under any
        /// other key. It is replaced on each SubSymbol and not cleared on unsubscribe.
        /// </summary>
        string ud_quote_sub_key = "";

        #endregion

        #endregion
        
        #region constructor, eventhanlder and destructor

        /// <summary>
        /// Nothing is wired here; SetServiceEvents must be called for any data to arrive.
        /// </summary>
        public TargetQuoteViewModel()
        {            
        }

        /// <summary>
        /// Each call adds the handlers again, so calls should be paired one-to-one with
        /// UnSetServiceEvents to avoid duplicate updates.
        /// </summary>
        public void SetServiceEvents()
        {            
            OptionChainsModule.QuoteService.OnInitialized += OnInitialized;
            OptionChainsModule.QuoteService.OnQuoteData += OnQuoteData;
            OptionChainsModule.QuoteService.OnGreeksData += OnGreeksData;
            OptionChainsModule.QuoteService.OnUserDefineData += OnUserDefineData;
        }

        public void UnSetServiceEvents()
        {
            OptionChainsModule.QuoteService.OnInitialized -= OnInitialized;
            OptionChainsModule.QuoteService.OnQuoteData -= OnQuoteData;
            OptionChainsModule.QuoteService.OnGreeksData -= OnGreeksData;
            OptionChainsModule.QuoteService.OnUserDefineData -= OnUserDefineData;
        }

        protected void OnInitialized()
        {
        }
        

        /// <summary>
        /// Runs for every quote the service publishes; the guard below keeps only the current
        /// Symbol.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quote)
        {
            if (symbol != Symbol) return;

            TradingPriceString = quote.TradingPriceString;

            BidString = quote.BidString;
            AskString = quote.AskString;
            BidVolume = quote.BidVolume;
            AskVolume = quote.AskVolume;
            HighString = quote.HighPriceString;
            LowString = quote.LowPriceString;

            Change = quote.ChangeString;
            // Setting ChangeLong and then YClosedPriceLong each call CalcSD, so SD may be computed
            // once with the new change and old close before the close is updated.
            ChangeLong = quote.Change;            

            // ChangePercent is always wrapped in parentheses, so an empty percent string still
            // shows as "()".
            ChangePercent = "(" + quote.ChangePercentString + ")";
            YClosedPriceLong = quote.YClosedPrice;


            // Colour comes from the arrow in the change text: empty means NEUTRAL, "▲" UP, "▼"
            // DOWN; text with neither arrow leaves ColorTrade at its previous value.
            if (string.IsNullOrEmpty(Change))
                ColorTrade = (int)TickUD.NEUTRAL;
            else if (Change.IndexOf("▲") >= 0)
                ColorTrade = (int)TickUD.UP;
            else if (Change.IndexOf("▼") >= 0)
                ColorTrade = (int)TickUD.DOWN;

            {
                string newTradingPriceString = quote.TradingPriceString;
                string oldTradingPriceString = "";

                // The cache is shared through view.parent and keyed by quote.Symbol; on the first
                // quote TryGetValue leaves the old value null.
                view.parent.dict_symbol_tradingPriceString.TryGetValue(quote.Symbol, out oldTradingPriceString);

                int color = 0;
                string adornedText = "";

                // Compares the previous and new price strings and fills in the decorated text and
                // a colour code.
                TCoreAPI.Util.GetPriceChangeStringAndColor(oldTradingPriceString, newTradingPriceString, ref adornedText, ref color);

                // A negative colour is treated as "no update", so the last change text and colour
                // stay on screen.
                if (color >= 0)
                {
                    TradingPriceChange = adornedText;
                    ColorTrade2 = color;
                }

                // Stored only after the comparison, so the next quote is compared against this
                // one.
                view.parent.dict_symbol_tradingPriceString[quote.Symbol] = quote.TradingPriceString;
            }
        }

        private void OnGreeksData(string symbol, Puzzle.Predefine.Domains.Services.Quote.GreeksData greeks)
        {
            if (symbol != Symbol) return;
        }

        /// <summary>
        /// Computes change / (previous close × IV / √365), the day's change measured in daily
        /// standard deviations.
        /// </summary>
        private void CalcSD()
        {
            // All three inputs must have arrived; any still at long.MinValue gives "-".
            if (ChangeLong != long.MinValue && YClosedPriceLong != long.MinValue && PreIVLong != long.MinValue)
            {
                // Each long is divided by 10^10 to get its decimal value. Example: ChangeLong
                // 20000000000 gives 2, YClosedPriceLong 1000000000000 gives 100, PreIVLong
                // 2000000000 gives 0.2.
                decimal change = (decimal)ChangeLong / (decimal)10000000000.0;
                decimal tradingPrice = (decimal)YClosedPriceLong / (decimal)10000000000.0;
                decimal iv = (decimal)PreIVLong / (decimal)10000000000.0;
                // With the example above, 100 × 0.2 = 20, divided by √365 ≈ 19.105 gives ≈ 1.0468,
                // and 2 / 1.0468 ≈ 1.91. A zero close or IV makes the decimal division throw
                // DivideByZeroException.
                decimal sd = change / ((tradingPrice * iv) / (decimal)Math.Sqrt(365));
                // Builds a format like "{0:F2}" from frac_IV, so the example prints "1.91".
                SD = String.Format("{0:F" + frac_IV + "}", sd);
            }
            else
            {
                SD = "-";
            }
        }

        /// <summary>
        /// The key, not the symbol, identifies this instance's user-defined feed, because SubSymbol
        /// registered it with the guid suffix.
        /// </summary>
        private void OnUserDefineData(string symbol, Puzzle.Predefine.Domains.Services.Quote.UserDefineData quote)
        {
            if (symbol != ud_quote_sub_key)
            {
                return;
            }

            // The first, second and third RTHV values fill the 30, 60 and 90 HV slots, and GVX1–3
            // fill the matching IV slots.
            HV_30String = quote.RTHV1String.ToString();
            HV_60String = quote.RTHV2String.ToString();
            HV_90String = quote.RTHV3String.ToString();

            IV_30String = quote.GVX1String;
            IV_60String = quote.GVX2String;
            IV_90String = quote.GVX3String;
        }

        /// <summary>
        /// Called by the Symbol setter with the new value; null or empty symbols subscribe to
        /// nothing.
        /// </summary>
        public void SubSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return;

            OptionChainsModule.QuoteService.SubSymbol(symbol);
            // Greeks are subscribed with an empty second argument, and the same empty argument is
            // passed when unsubscribing.
            OptionChainsModule.QuoteService.SubGreeks(symbol, "");

            // Requests implied volatility and real-time historical volatility for the 1, 30, 60
            // and 90 periods on the target symbol.
            var field = "TargetSymbol=" + symbol + ";IVAge=1,30,60,90;RTHV=1,30,60,90";
            // Example: symbol "X" gives "UD.AEQ.X.<guid>", which is stored so OnUserDefineData can
            // match it.
            ud_quote_sub_key = "UD.AEQ." + symbol + "." + guid.ToString();
            OptionChainsModule.QuoteService.SubUserDefine(ud_quote_sub_key, field);
        }

        /// <summary>
        /// Called by the Symbol setter with the old value before it is replaced; a null or empty
        /// old symbol skips all unsubscribes.
        /// </summary>
        public void UnSubSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return;

            OptionChainsModule.QuoteService.UnSubSymbol(symbol);
            OptionChainsModule.QuoteService.UnSubGreeks(symbol, "");

            var field = "TargetSymbol=" + symbol + ";RTHV=1,5,20,45,60,90";

            // Rebuilds the key from the symbol and this instance's guid, so it matches the key
            // SubSymbol built for the same symbol.
            OptionChainsModule.QuoteService.UnSubUserDefine("UD.AEQ." + symbol + "." + guid.ToString(), field);
        }
        #endregion

        /// <summary>
        /// 0 when the last converted symbol was a plain contract, 1 for HOT and 2 for HOT2;
        /// ConvertToHOT reads it.
        /// </summary>
        int IsHOT = 0;
        /// <summary>
        /// Resolves a symbol whose fifth dot-separated part is "HOT" or "HOT2" to the concrete
        /// month reported by Util.GetInstrumentInfo. Example: "A.B.C.D.HOT" sets IsHOT to 1 and
        /// returns HotMonth. Symbols with four or fewer parts are returned as they are.
        /// </summary>
        string ConvertFromHOT(string strSymbol)
        {
            string resultSymbol = strSymbol;
            IsHOT = 0;
            // IsHOT was already reset to 0, so a null symbol leaves the view in plain mode.
            if (strSymbol == null) return resultSymbol;
            
            var info = strSymbol.Split('.');
            if (info.Length > 4)
            {
                if (info[4] == "HOT")
                {
                    IsHOT = 1;
                    resultSymbol = TCoreAPI.Util.GetInstrumentInfo(strSymbol).HotMonth;
                }
                else if (info[4] == "HOT2")
                {
                    IsHOT = 2;
                    resultSymbol = TCoreAPI.Util.GetInstrumentInfo(strSymbol).HotMonth2;
                }
            }
            return resultSymbol;
        }
        /// <summary>
        /// Reverses ConvertFromHOT using the IsHOT left by the last conversion: the fifth part of
        /// strSymbol is replaced by "HOT" or "HOT2". Example: with IsHOT 1, "A.B.C.D.M1" becomes
        /// "A.B.C.D.HOT".
        /// </summary>
        public string ConvertToHOT(string strSymbol)
        {
            string resultSymbol = strSymbol;
            if (IsHOT > 0)
            {
                var info = resultSymbol.Split('.');
                if (info.Length > 4)
                {
                    string str = info[4];
                    if (IsHOT == 1)
                    {
                        // string.Replace changes every occurrence of "." plus the fifth part, not
                        // only the one in fifth position.
                        resultSymbol = resultSymbol.Replace("." + str, ".HOT");
                    }
                    else if (IsHOT == 2)
                    {
                        resultSymbol = resultSymbol.Replace("." + str, ".HOT2");
                    }
                }
            }
            return resultSymbol;
        }
    }
}
