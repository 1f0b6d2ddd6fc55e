/*
 * Models tradable contracts. SymbolInfoBase holds the symbol, the name and the exchange links, and
 * derives display text and a quote count; it gets the factor and tick size from a static
 * ISymbolInfoService and caches each after its first read. Stock, futures and option subclasses
 * fix SymbolType in their constructors, and CreateSymbolInfo picks one of them by type.
 * SettlementSymbolInfo adds a month code and a hot flag, and can build a
 * VirtualSettlementSymbolInfo whose symbol and name carry a given hot string in place of the month
 * while it keeps a reference to the real contract.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace Puzzle.Predefine.Domains
{
        /// <summary>
        /// Stands for a settlement contract under a substituted symbol. It copies the contract's
        /// type and shows the wrapped contract's DisplayContract instead of deriving one from its
        /// own symbol.
        /// </summary>
        public class VirtualSettlementSymbolInfo : SymbolInfoBase
        {
            public SettlementSymbolInfo SymbolInfo { get; private set; }
            public override string DisplayContract
            {
                get
                {
                    if (null != SymbolInfo)
                    {
                        return SymbolInfo.DisplayContract;
                    }
                    return base.DisplayContract;
                }
            }

            /// <summary>
            /// settlementSymbolInfo must not be null; Symbol and Name are left for the caller to
            /// set, as CreateVirtualSettlementSymbolInfo does.
            /// </summary>
            public VirtualSettlementSymbolInfo(SettlementSymbolInfo settlementSymbolInfo)
            {
                SymbolType = settlementSymbolInfo.SymbolType;
                SymbolInfo = settlementSymbolInfo;
            }
        }

        public class StockSymbolInfo : SymbolInfoBase
        {
            public StockSymbolInfo()
            {
                SymbolType = SymbolType.Stock;
            }
        }

        public abstract class SettlementSymbolInfo : SymbolInfoBase
        {
            public DateTime SettlementTime { get; set; }
            public string Month { get; set; } = string.Empty;

            private string displayContract = string.Empty;
            /// <summary>
            /// Starts from the prefix-stripped base text and shortens the month inside it by
            /// dropping the month's first two characters: with Month "ABCDEF", "EX.ABCDEF" becomes
            /// "EX.CDEF". Once the value is non-empty it is cached, so later changes to Symbol or
            /// Month do not show.
            /// </summary>
            public override string DisplayContract
            {
                get
                {
                    if (string.IsNullOrEmpty(displayContract) && !string.IsNullOrEmpty(Symbol))
                    {
                        displayContract = base.DisplayContract;
                        if (!string.IsNullOrEmpty(Month) && displayContract.Contains(Month))
                        {
                            displayContract = displayContract.Replace(Month, Month.Substring(2));
                        }
                    }
                    return displayContract;
                }
            }

            private const string MonthChinese = "月";

            private bool isLoadHot;
            private bool isHot = false;
            /// <summary>
            /// Asks SymbolInfoService once and remembers the answer, even a false one;
            /// CreateVirtualSettlementSymbolInfo sets it to true without asking.
            /// </summary>
            public bool IsHot
            {
                get
                {
                    if(!isLoadHot)
                    {
                        isLoadHot = true;
                        isHot = SymbolInfoService.IsHot(this);
                    }
                    return isHot;
                }
            }

            public VirtualSettlementSymbolInfo HotSymbolInfo { get; private set; }

            public VirtualSettlementSymbolInfo CreateVirtualSettlementSymbolInfo(string hotString)
            {
                VirtualSettlementSymbolInfo virtualSettlementSymbolInfo = new VirtualSettlementSymbolInfo(this);
                HotSymbolInfo = virtualSettlementSymbolInfo;
                virtualSettlementSymbolInfo.Symbol = string.IsNullOrEmpty(Month) ? Symbol : Symbol.Replace(Month, hotString);
                if (!string.IsNullOrEmpty(Month) && Name.Contains(Month))
                {
                    virtualSettlementSymbolInfo.Name = Name.Replace(Month, hotString);
                }
                else if (!string.IsNullOrEmpty(Month))
                {
                    // Month must be at least two characters long here; a shorter one throws
                    // outside the try.
                    var year = Month.Substring(2);
                    if (Name.Contains(year))
                    {
                        virtualSettlementSymbolInfo.Name = Name.Replace(year, hotString);
                    }
                    else if (Name.Contains(MonthChinese))
                    {
                        try
                        {
                            // The digits after the fourth character are parsed as an int, so "07"
                            // gives "7月". A month that is too short or has non-digits there is
                            // caught and logged, and the Name stays empty.
                            year = int.Parse(Month.Substring(4)).ToString() + MonthChinese;
                            virtualSettlementSymbolInfo.Name = Name.Replace(year, hotString);
                        }
                        catch(Exception ex)
                        {
                            Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                // Marks this contract hot without consulting the service.
                isLoadHot = true;
                isHot = true;
                return virtualSettlementSymbolInfo;
            }
        }

        public class FutureSymbolInfo : SettlementSymbolInfo
        {
            public string ContractID { get; set; }
            public bool IsIndex { get; set; }

            public FutureSymbolInfo()
            {
                SymbolType = SymbolType.Futures;
            }
        }

        public class OptionSymbolInfo : SettlementSymbolInfo
        {
            public string Strike { get; set; }

            private string displayStrike = string.Empty;
            /// <summary>
            /// Strike plus the service's suffix for this symbol. It is cached once non-empty, and
            /// an empty result is computed again on each read.
            /// </summary>
            public string DisplayStrike
            {
                get
                {
                    if(string.IsNullOrEmpty(displayStrike))
                    {
                        displayStrike = Strike + SymbolInfoService.GetADJ(Symbol);
                    }

                    return displayStrike;
                }
            }

            public CallPutTypeEnum CallPutType { get; set; }


            private string adj = string.Empty;

            /// <summary>
            /// Fetched from the service on the first read and cached; an empty answer is asked for
            /// again on each read.
            /// </summary>
            public string Adj
            {
                get
                {
                    if(string.IsNullOrEmpty(adj))
                    {
                        adj = SymbolInfoService.GetADJ(Symbol);
                    }

                    return adj;
                }
            }

            public OptionSymbolInfo()
            {
                SymbolType = SymbolType.Options;
            }
        }

        public abstract class SymbolInfoBase : IEquatable<SymbolInfoBase>
        {
            /// <summary>
            /// Maps the upper-cased exchange code to a quote count; QuoteCount falls back to 10 for
            /// any code not listed.
            /// </summary>
            private static readonly System.Collections.Generic.Dictionary<string, int> qutoeCountDictionary;
            /// <summary>
            /// Shared by all symbols. Factor, TickSize, IsHot, DisplayStrike and Adj call it
            /// without a null check, so it must be assigned before any of them is read.
            /// </summary>
            public static ISymbolInfoService SymbolInfoService { get; set; }
            static SymbolInfoBase()
            {
                qutoeCountDictionary = new System.Collections.Generic.Dictionary<string, int>();
                qutoeCountDictionary.Add("TWF", 5);
                qutoeCountDictionary.Add("SHFE", 5);
                qutoeCountDictionary.Add("SSE", 5);
                qutoeCountDictionary.Add("CFFEX", 1);
                qutoeCountDictionary.Add("DCE", 1);
                qutoeCountDictionary.Add("INE", 1);
                qutoeCountDictionary.Add("CZCE", 1);
            }

            public string Symbol { get; set; } = string.Empty;
            public virtual string Name { get; set; } = string.Empty;

            private string displayContract = string.Empty;
            public ExchangeInfo ExchangeInfo { get; set; }
            public ClassTypeInfo ClassTypeInfo { get; set; }
            /// <summary>
            /// Removes the "TC.S.", "TC.F." and "TC.O." prefixes wherever they occur, so
            /// "TC.O.EX.ABC" gives "EX.ABC". The result is computed once, and an empty Symbol is
            /// tried again on every read.
            /// </summary>
            public virtual string DisplayContract
            {
                get
                {
                    if (string.IsNullOrEmpty(displayContract) && !string.IsNullOrEmpty(Symbol))
                    {
                        displayContract = Symbol.Replace("TC.S.", string.Empty).Replace("TC.F.", string.Empty).Replace("TC.O.", string.Empty);
                    }
                    return displayContract;
                }
            }
            public SymbolType SymbolType { get; protected set; }

            private decimal factor;
            /// <summary>
            /// Zero means not yet loaded. The first non-zero value from the service is kept, but a
            /// service answer of 0, or setting the value to 0, sends the next read back to the
            /// service.
            /// </summary>
            public decimal Factor
            {
                get
                {
                    if (factor == 0m)
                    {
                        factor = SymbolInfoService.GetFactor(Symbol);
                    }
                    return factor;
                }
                set
                {
                    factor = value;
                }
            }

            private decimal tickSize;
            /// <summary>
            /// Follows the same zero-means-unloaded caching rule as Factor.
            /// </summary>
            public decimal TickSize
            {
                get
                {
                    if (tickSize == 0m)
                    {
                        tickSize = SymbolInfoService.GetTickSize(Symbol);
                    }
                    return tickSize;
                }
                set
                {
                    tickSize = value;
                }
            }

            private int quoteCount = 0;
            /// <summary>
            /// Without an exchange code it answers 10 and caches nothing. Otherwise the upper-cased
            /// code is looked up once: "shfe" gives 5, "DCE" gives 1 and any other code gives 10.
            /// The cached count is not refreshed if ExchangeInfo changes later.
            /// </summary>
            public int QuoteCount
            {
                get
                {
                    if(null == this.ExchangeInfo || string.IsNullOrEmpty(this.ExchangeInfo.Code))
                    {
                        return 10;
                    }
                    if(0==quoteCount)
                    {
                        if (qutoeCountDictionary.ContainsKey(this.ExchangeInfo.Code.ToUpper()))
                        {
                            quoteCount = qutoeCountDictionary[this.ExchangeInfo.Code.ToUpper()];
                        }
                        else
                        {
                            quoteCount = 10;
                        }
                    }
                    return quoteCount;
                }
            }

            /// <summary>
            /// 附加信息，主要用于用户进行外直外围数据扩展
            /// </summary>
            public object Tag { get; set; }

            public override string ToString()
            {
                return Symbol;
            }

            /// <summary>
            /// Two symbols are equal when their Symbol strings match exactly, using ordinal and
            /// case-sensitive comparison, whatever their subclass.
            /// </summary>
            public bool Equals(SymbolInfoBase other)
            {
                return this.Symbol == other.Symbol;
            }

            /// <summary>
            /// Returns null for any SymbolType value other than Stock, Futures and Options.
            /// </summary>
            public static SymbolInfoBase CreateSymbolInfo(SymbolType symbolType)
            {
                switch (symbolType)
                {
                    case SymbolType.Stock:
                        return new StockSymbolInfo();
                    case SymbolType.Futures:
                        return new FutureSymbolInfo();
                    case SymbolType.Options:
                        return new OptionSymbolInfo();
                }
                return null;
            }
        }
}
