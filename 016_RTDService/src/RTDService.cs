/*
 * Builds Excel RTD formula text for one or more symbols, with a tab between cells and a newline
 * between rows, and puts it on the clipboard. Public SetRTDToClipboard overloads either choose a
 * built-in column list or resolve symbol strings through the symbol info service. They then reach
 * builders that write a header line from GetHeader, a localized title row, and formula rows from
 * GetRTD. Mode 1 means quotes and other values mean positions; options quoted in mode 1 get a call
 * block, the strike and a mirrored put block. The column lists and the quote-field map are filled
 * once, in the constructor.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using TCoreAPI;
using System.Linq;
using I4Framework;

namespace RTDService
{
    internal class RTDService : IRTDService
    {
        /// <summary>
        /// Resolves symbol strings to SymbolInfoBase; a null result makes the string overloads skip
        /// that symbol.
        /// </summary>
        private readonly ISymbolInfoService symbolInfoService;
        /// <summary>
        /// Supplies the localized column titles, looked up under keys of the form "RTDService."
        /// plus the column name.
        /// </summary>
        private readonly ILanguageSupport languageSupport;
        /// <summary>
        /// Supplies SystemName for the header formula.
        /// </summary>
        private readonly IGobalSetting gobalSetting;

        /// <summary>
        /// Quote-mode columns; each entry becomes the field argument of one RTD formula, in this
        /// order.
        /// </summary>
        private readonly List<string> DefaultRTDColumns;
        /// <summary>
        /// Position-mode columns, in output order; the ones that are also keys of _mapQuoteFiled
        /// are emitted as quote formulas instead of position formulas.
        /// </summary>
        private readonly List<string> RTDPositionColumns;


        /// <summary>
        /// Excel splits pasted text into cells on tabs and into rows on newlines, so these two
        /// separators decide the grid shape.
        /// </summary>
        private const char EXCEL_CELL_SPLIT = '\t';
        readonly string EXCEL_NEWLINE = Environment.NewLine;
        private readonly string header;

        /// <summary>
        /// Holds the position columns that come from the quote feed rather than from the account
        /// position; GetRTD(symbol, account) tests membership with ContainsKey only.
        /// </summary>
        Dictionary<string, string> _mapQuoteFiled = new Dictionary<string, string>();
        public RTDService(ILanguageSupport languageSupport, IGobalSetting gobalSetting, ISymbolInfoService symbolInfoService)
        {
            this.languageSupport = languageSupport;
            this.gobalSetting = gobalSetting;
            this.symbolInfoService = symbolInfoService;

            // Must run after gobalSetting is assigned, because GetHeader reads SystemName from it.
            header = GetHeader();

            DefaultRTDColumns = GetDefaultRTDColumns();
            // GetRTDPositionColumns also fills _mapQuoteFiled with Dictionary.Add, so calling it a
            // second time on the same instance would throw on the duplicate keys.
            RTDPositionColumns = GetRTDPositionColumns();
        }

        private List<string> GetDefaultRTDColumns()
        {
            return new List<string>()
            {
                "Instrument",
                "Description",                
                "Bid" ,                 
                "Ask" ,                 
                "Last",                  
                "Netchg",                
                "PercentChange" ,
                "LTQ" ,                  
                "Volume" ,          
                "SymbolCode",
                "TradeSymbol",         
                "EndDate",
                "BeginDate",            
                "Exchange" ,
                "BidQty",              
                "AskQty" ,             
                "OpeningPrice",
                "ReferencePrice" ,     
                "Mid" ,                
                "HighPrice",         
                "LowPrice",             
                "UpperLimitPrice",      
                "LowerLimitPrice",     
                "SettlementPrice",      
                "YesterdayClosedPrice",
                "YesterdayTradeVolume" ,
                "YesterdayOpenInterest" ,
                "OpenInterest",
                "Pos",  
                "WrkBuys" ,
                "WrkSells",
                "Time",
                "TradeVolume",
                "Delta",
                "Gamma",
                "Theta",
                "Vega",
                "Rho",
                "BIV",
                "SIV",
                "IV",
                "CPIV",
                "MIV",
                "Charm",
                "Vanna",
                "Vomma",
                "Speed",
                "Zomma",
                "TV",
                "ATV",
            };
        }
        private List<string> GetRTDPositionColumns()
        {
            // These ten keys appear in the position list below, so in the account-based position
            // rows those columns read quote data for the symbol.
            _mapQuoteFiled.Add("Instrument", "Instrument");
            _mapQuoteFiled.Add("Description", "Description");
            _mapQuoteFiled.Add("SymbolType", "SymbolType");
            _mapQuoteFiled.Add("Exchange", "Exchange");
            _mapQuoteFiled.Add("Last", "Last");
            _mapQuoteFiled.Add("PercentChange", "PercentChange");
            _mapQuoteFiled.Add("Bid", "Bid");
            _mapQuoteFiled.Add("Ask", "Ask");
            _mapQuoteFiled.Add("BidQty", "BidQty");
            _mapQuoteFiled.Add("AskQty", "AskQty");

            return new List<string>()
            {
                "Account",
                "Instrument",
                "Description",
                "SymbolType",
                "Exchange",
                "Quantity" ,
                "SumLongQty",
                "SumShortQty",
                "TodayQty" ,
                "TodayLongQty" ,
                "TodayShortQty",
                "YesterdayQuantity",
                "YdLongQty" ,
                "YdShortQty",
                "Covered",      
                "LongAvailable" ,
                "ShortAvailable",  
                "AveragePrice",  
                "OpenPrice" ,    
                "LongAvgPrice" , 
                "ShortAvgPrice",   
                "FloatProfitByDate" ,
                "FloatProfitByDatePercent",
                "FloatProfitByTrade" ,    
                "FloatProfitByTradePercent",  
                "MarketPrice",             
                "Last",                  
                "PercentChange" ,          
                "Bid" ,                 
                "Ask" ,                 
                "BidQty",              
                "AskQty" ,   
                "UsedMargin",
                "FrozenMargin",   
                "Commission",     
                "OpenVolume",     
                "CloseVolume",    
                "OpenAmount" ,    
                "CloseAmount",    
                "CloseProfitByDate",
                "CloseProfitByTrade",
                "TodayBuyQty" ,  
                "TodaySellQty",
                "TodayTotalQty",
                "TodayNetQty",
                "Currency",
                "TransactionTime",
                "LongOpenPrice"  ,
                "ShortOpenPrice",
                "HedgeFlag",
                "PosDelta",
                "$Delta",          
                "$Gamma",          
                "$Theta",          
                "$Vega" ,          
                "$Rho" ,           
                "$Charm" ,         
                "$Vanna",          
                "$Vomma",          
                "$Speed",          
                "$Zomma",
                "PosTimeValue",
                "PNL" ,
                "TheoPNL" ,
            };
        }
        /// <summary>
        /// Decides whether a new title row is needed when the symbol type changes in a multi-symbol
        /// quote copy. Stock and Options only match themselves, BenchMark and Futures match each
        /// other, and any other type never matches.
        /// </summary>
        private bool IsSameColumns(SymbolType oldSymbolType, SymbolType newSymbolType)
        {
            switch (oldSymbolType)
            {
                case SymbolType.Stock:
                    return oldSymbolType == newSymbolType;
                case SymbolType.BenchMark:
                    {
                        return newSymbolType == SymbolType.BenchMark ||
                            newSymbolType == SymbolType.Futures;
                    }
                case SymbolType.Futures:
                    {
                        return newSymbolType == SymbolType.BenchMark ||
                            newSymbolType == SymbolType.Futures;
                    }
                case SymbolType.Options:
                    {
                        return oldSymbolType == newSymbolType; ;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Joins the localized titles with tabs and trims the trailing tab. For example,
        /// ["Bid","Ask"] gives the translations of RTDService.Bid and RTDService.Ask separated by
        /// one tab, and an empty list gives an empty string.
        /// </summary>
        private string GetColumns(List<string> columns)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < columns.Count; i++)
            {
                sb.Append(languageSupport.GetString("RTDService." + columns[i]));
                sb.Append(EXCEL_CELL_SPLIT);
            }
            if (sb.Length > 0)
            {
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }
            return string.Empty;
        }

        /// <summary>
        /// Produces the mirrored option title row: the columns in order, the localized StrikePrice
        /// title, then the same columns reversed. For example, ["Bid","Ask"] becomes Bid, Ask,
        /// StrikePrice, Ask, Bid, which matches the cell layout written by GetRTDByOption.
        /// </summary>
        private string GetColumnsByOption(List<string> columns)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < columns.Count; i++)
            {
                sb.Append(languageSupport.GetString("RTDService." + columns[i]));
                sb.Append(EXCEL_CELL_SPLIT);
            }

            sb.Append(languageSupport.GetString("RTDService.StrikePrice"));
            sb.Append(EXCEL_CELL_SPLIT);

            for (int i = columns.Count - 1; i >= 0; i--)
            {
                sb.Append(languageSupport.GetString("RTDService." + columns[i]));
                sb.Append(EXCEL_CELL_SPLIT);
            }
            if (sb.Length > 0)
            {
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }
            return string.Empty;
        }
        /// <param name="nType">1:Quote,2:Position</param>
        private string GetRTD(SymbolInfoBase symbolInfoBase, int nType = 1)
        {
            // An option in quote mode takes the call/strike/put layout. Every other case writes
            // one formula per built-in column for the symbol alone, with no account. Any nType
            // other than 1 uses the position list.
            if (symbolInfoBase is OptionSymbolInfo oSymbolInfo && nType == 1)
            {
                return GetRTDByOption(oSymbolInfo);
            }

            StringBuilder sb = new StringBuilder();
            if (nType == 1)
            {
                // The formulas follow the built-in list, not the cells list the caller passed for
                // the title row, so titles and formulas only line up when the two lists match.
                for (int i = 0; i < DefaultRTDColumns.Count; i++)
                {
                    SetColumn(sb, symbolInfoBase.Symbol, DefaultRTDColumns[i]);
                }
            }
            else
            {
                for (int i = 0; i < RTDPositionColumns.Count; i++)
                {
                    SetColumn(sb, symbolInfoBase.Symbol, RTDPositionColumns[i]);
                }
            }

            if (sb.Length > 0)
            {
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }
            return string.Empty;
        }
        private string GetRTD(string symbol, string account)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < RTDPositionColumns.Count; i++)
            {
                // Quote-field columns take the plain symbol formula. For example, "Last" becomes
                // =RTD("IRTDQ",,"<symbol>","Last"), while "Quantity" goes through SetPosColumn and
                // carries the account.
                if (_mapQuoteFiled.ContainsKey(RTDPositionColumns[i]))
                {
                    SetColumn(sb, symbol, RTDPositionColumns[i]);
                }
                else
                {
                    SetPosColumn(sb, symbol, account, RTDPositionColumns[i]);
                }
            }

            if (sb.Length > 0)
            {
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }
            return string.Empty;
        }
        private string GetRTDByOption(OptionSymbolInfo optionSymbolInfo)
        {
            StringBuilder sb = new StringBuilder();

            string strFirst, strSecond;
            // The call symbol always goes on the left and the put on the right. The counterpart is
            // derived by swapping ".C." and ".P." in the symbol, so X.C.Y pairs with X.P.Y. A
            // symbol without that marker comes back unchanged, and both sides then quote the same
            // instrument.
            if (optionSymbolInfo.CallPutType == CallPutTypeEnum.Call)
            {
                strFirst = optionSymbolInfo.Symbol;
                strSecond = strFirst.Replace(".C.", ".P.");
            }
            else
            {
                strSecond = optionSymbolInfo.Symbol;
                strFirst = strSecond.Replace(".P.", ".C.");
            }
            for (int i = 0; i < DefaultRTDColumns.Count; i++)
            {
                SetColumn(sb, strFirst, DefaultRTDColumns[i]);
            }
            // The strike value sits in the middle cell, under the StrikePrice title.
            sb.Append(optionSymbolInfo.Strike);
            sb.Append(EXCEL_CELL_SPLIT);

            // The put side runs in reverse column order so that each field sits as far from the
            // strike as its call counterpart.
            for (int i = DefaultRTDColumns.Count - 1; i >= 0; i--)
            {
                SetColumn(sb, strSecond, DefaultRTDColumns[i]);
            }
            if (sb.Length > 0)
            {
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }
            return string.Empty;
        }

        private void SetColumn(StringBuilder sb, string symbol, string column)
        {
            // Writes one quote formula, =RTD("IRTDQ",,"<symbol>","<column>"), followed by a tab.
            // The symbol and column are inserted exactly as given.
            sb.Append("=RTD(\"IRTDQ\",,\"");
            sb.Append(symbol);
            sb.Append("\",\"");
            sb.Append(column);
            sb.Append("\")");
            sb.Append(EXCEL_CELL_SPLIT);
        }
        //=RTD("IRTDQ",,"Position","1620","BHAIV2",Quantity)
        private void SetPosColumn(StringBuilder sb, string symbol, string account, string column)
        {
            // Differs from the quote formula in that it uses the fixed "Position" topic and
            // inserts the account between the symbol and the column.
            sb.Append("=RTD(\"IRTDQ\",,\"Position\",\"");//Position
            sb.Append(symbol);
            sb.Append("\",\"");
            sb.Append(account);
            sb.Append("\",\"");
            sb.Append(column);
            sb.Append("\")");
            sb.Append(EXCEL_CELL_SPLIT);
        }
        private void SetColumn(StringBuilder sb, string symbol, string RtdKey, string column)
        {
            sb.Append("=RTD(\"IRTDQ\",,\"");
            sb.Append(RtdKey);
            sb.Append("\",\"");
            sb.Append(symbol);
            sb.Append("\",\"");
            sb.Append(column);
            sb.Append("\")");
            sb.Append(EXCEL_CELL_SPLIT);
        }

        /// <summary>
        /// Builds the first line of every copy: an RTD formula with the "System" topic and the
        /// configured system name.
        /// </summary>
        private string GetHeader()
        {
            string servName = gobalSetting.SystemName;
            string version = I4Framework.Prop.AppManagerPath;
            version = version.Replace(@"\", @"\\");
            string servKey = TCoreAPI.Util.RSADecrypt(I4Framework.Prop.AppServiceKey);
            if (string.IsNullOrEmpty(servKey))
            {
                servKey = I4Framework.Prop.AppServiceKey;
            }
            return "=RTD(\"IRTDQ\",,\"System\",\"" + servName + "\")";
        }

        /// <summary>
        /// Every copy ends here. WPF's clipboard needs an STA thread (the UI thread) and
        /// PresentationCore, so tests take the text by overriding this.
        /// </summary>
        protected virtual void SetClipboard(string text)
        {
            Clipboard.SetDataObject(text);
        }

        public void SetRTDToClipboard(string symbol)
        {
            SetRTDToClipboard(symbol, 1);
        }

        public void SetRTDToClipboard(string symbol, int nType)
        {
            // Mode 1 uses the quote columns. Every other value, not only 2, falls through to the
            // position columns.
            if (nType == 1)
            {
                SetRTDToClipboard(symbol, DefaultRTDColumns, nType);
                return;
            }

            SetRTDToClipboard(symbol, RTDPositionColumns, nType);
        }

        public void SetRTDToClipboard(string[] symbolArray)
        {
            SetRTDToClipboard(symbolArray, 1);
        }

        public void SetRTDToClipboard(string[] symbolArray, int nType)
        {
            if (nType == 1)
            {
                SetRTDToClipboard(symbolArray, DefaultRTDColumns, nType);
                return;
            }
            SetRTDToClipboard(symbolArray, RTDPositionColumns, nType);
        }

        public void SetRTDToClipboard(SymbolInfoBase symbolInfoBase, List<string> cells)
        {
            SetRTDToClipboard(symbolInfoBase, cells, 1);
        }

        /// <summary>
        /// A null symbol copies nothing. Otherwise the output is three lines: the header, the title
        /// row (mirrored for options in quote mode), and one formula row.
        /// </summary>
        public void SetRTDToClipboard(SymbolInfoBase symbolInfoBase, List<string> cells, int nType)
        {
            if (symbolInfoBase == null)
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(GetHeader());
            sb.Append(EXCEL_NEWLINE);


            if (symbolInfoBase.SymbolType == SymbolType.Options && nType == 1)
            {
                sb.Append(GetColumnsByOption(cells));
                sb.Append(Environment.NewLine);
            }
            else
            {
                sb.Append(GetColumns(cells));
                sb.Append(Environment.NewLine);
            }


            sb.Append(GetRTD(symbolInfoBase, nType));
            if (sb.Length > 0)
            {
                SetClipboard(sb.ToString());
            }
        }

        public void SetRTDToClipboard(SymbolInfoBase[] symbolArray, List<string> cells)
        {
            SetRTDToClipboard(symbolArray, cells, 1);
        }

        /// <summary>
        /// Position mode writes a single title row at the top. In quote mode a title row is written
        /// each time the symbol type moves to a group with different columns, and null entries are
        /// skipped.
        /// </summary>
        public void SetRTDToClipboard(SymbolInfoBase[] symbolArray, List<string> cells, int nType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetHeader());
            sb.Append(EXCEL_NEWLINE);

            // Because st starts as Stock, stock symbols at the start of the array get no title
            // row. A type that has no case in the switch below updates st without writing one.
            SymbolType st = SymbolType.Stock;
            if (nType != 1)
            {
                sb.Append(GetColumns(cells));
                sb.Append(Environment.NewLine);
            }

            for (int i = 0; i < symbolArray.Length; i++)
            {
                SymbolInfoBase symbolInfo = symbolArray[i];
                if (symbolInfo != null)
                {
                    // Trace for Futures, BenchMark, Options: Futures does not match Stock, so a
                    // plain title row is written. BenchMark then matches Futures and writes
                    // nothing. Options does not match, so a mirrored title row is written.
                    if (nType == 1 && !IsSameColumns(st, symbolInfo.SymbolType))
                    {
                        switch (symbolInfo.SymbolType)
                        {
                            case SymbolType.Futures:
                            case SymbolType.BenchMark:
                                {
                                    sb.Append(GetColumns(cells));
                                    sb.Append(Environment.NewLine);
                                    break;
                                }
                            case SymbolType.Options:
                                {
                                    sb.Append(GetColumnsByOption(cells));
                                    sb.Append(Environment.NewLine);
                                    break;
                                }
                        }
                        st = symbolInfo.SymbolType;
                    }
                    sb.Append(GetRTD(symbolInfo, nType));
                    // Rows are separated by newlines with no trailing newline. If the last entry
                    // is null, the row before it keeps its newline.
                    if (i != symbolArray.Length - 1)
                    {
                        sb.Append(Environment.NewLine);
                    }
                }
            }
            if (sb.Length > 0)
            {
                SetClipboard(sb.ToString());
            }
        }

        public void SetRTDToClipboard(string symbol, List<string> cells)
        {
            SetRTDToClipboard(symbol, cells, 1);
        }
        public void SetRTDToClipboard(string symbol, List<string> cells, int nType)
        {
            // In position mode the string may be "symbol#:@account". The separator has no regex
            // meaning here, so the split is literal. Only exactly two parts take the account path;
            // any other shape is looked up as a whole symbol.
            if (nType == 2)
            {
                string[] SymbolAccountArray = System.Text.RegularExpressions.Regex.Split(symbol, "#:@");
                if (SymbolAccountArray.Length == 2)
                {
                    SetRTDToClipboard(SymbolAccountArray[0], SymbolAccountArray[1], cells);
                    return;
                }
            }

            // An unknown symbol copies nothing.
            var info = symbolInfoService.GetSymbolInfo(symbol);
            if (info != null)
            {
                SetRTDToClipboard(info, cells, nType);
            }
        }
        /// <summary>
        /// Copies nothing unless the symbol resolves. The formula row mixes quote and account
        /// position formulas as decided in GetRTD(symbol, account).
        /// </summary>
        public void SetRTDToClipboard(string symbol, string account, List<string> cells)
        {
            var info = symbolInfoService.GetSymbolInfo(symbol);
            if (info != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(GetHeader());
                sb.Append(EXCEL_NEWLINE);
                sb.Append(GetColumns(cells));
                sb.Append(Environment.NewLine);
                sb.Append(GetRTD(symbol, account));

                if (sb.Length > 0)
                {
                    SetClipboard(sb.ToString());
                }
            }
        }
        public void SetRTDToClipboard(string[] symbolArray, List<string> cells)
        {
            SetRTDToClipboard(symbolArray, cells, 1);
        }
        public void SetRTDToClipboard(string[] symbolArray, List<string> cells, int nType)
        {
            if (nType == 2)
            {
                List<string> symbolList = new List<string>();
                List<string> accountList = new List<string>();
                // Entries that are not in symbol#:@account form, or whose symbol does not resolve,
                // are dropped. Both lists are appended together, so index i always pairs a symbol
                // with its own account.
                for (int i = 0; i < symbolArray.Length; i++)
                {
                    string[] parameters = Regex.Split(symbolArray[i], "#:@");
                    if (parameters.Length == 2)
                    {
                        var info = symbolInfoService.GetSymbolInfo(parameters[0]);
                        if (info != null)
                        {
                            symbolList.Add(parameters[0]);
                            accountList.Add(parameters[1]);
                        }
                    }
                }

                // The header and title rows are written even if every entry was dropped, so the
                // copy can hold no formula rows.
                StringBuilder sb = new StringBuilder();
                sb.Append(GetHeader());
                sb.Append(EXCEL_NEWLINE);
                sb.Append(GetColumns(cells));
                sb.Append(Environment.NewLine);

                for (int i = 0; i < symbolList.Count; i++)
                {
                    sb.Append(GetRTD(symbolList[i], accountList[i]));

                    if (i != symbolList.Count - 1)
                    {
                        sb.Append(Environment.NewLine);
                    }
                }
                if (sb.Length > 0)
                {
                    SetClipboard(sb.ToString());
                }
                return;
            }

            // Unresolved symbols stay as null slots, and the array overload skips them.
            SymbolInfoBase[] infoArray = new SymbolInfoBase[symbolArray.Length];
            for (int i = 0; i < symbolArray.Length; i++)
            {
                infoArray[i] = symbolInfoService.GetSymbolInfo(symbolArray[i]);
            }
            SetRTDToClipboard(infoArray, cells, nType);
        }

        public void SetRTDToClipboard(SymbolInfoBase symbolInfoBase)
        {
            SetRTDToClipboard(symbolInfoBase, 1);
        }
        public void SetRTDToClipboard(SymbolInfoBase symbolInfoBase, int nType)
        {
            // Mode 1 takes the quote columns and any other value takes the position columns, for
            // both the titles and the formulas.
            SetRTDToClipboard(symbolInfoBase, nType == 1 ? DefaultRTDColumns : RTDPositionColumns, nType);
        }
        public void SetRTDToClipboard(SymbolInfoBase[] symbolInfoBaseArray)
        {
            SetRTDToClipboard(symbolInfoBaseArray, 1);
        }
        public void SetRTDToClipboard(SymbolInfoBase[] symbolInfoBaseArray, int nType)
        {
            SetRTDToClipboard(symbolInfoBaseArray, nType == 1 ? DefaultRTDColumns : RTDPositionColumns, nType);
        }
    }
}
