/*
 * Builds and feeds three matrix grids for one options chain: one for the underlying quote and one
 * each for calls and puts, all created with the same view parameter. The constructor creates the
 * grids, adds five columns to each, and subscribes to greeks data from the quote service.
 * AddUnderlying records the underlying symbol, which the greeks handler then uses as a filter to
 * copy volatility into OptionInfo. AddOptionSymbolInfos sorts option symbols into the call and put
 * grids. Dispose releases the grids on the captured context and unsubscribes from the quote
 * service.
 */
namespace OptionsMatrix.ViewModels
{
    using OptionsMatrix.DataStruct;
    using OptionsMatrix.Interface;
    using Prism.Mvvm;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Services.Quote;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public class OptionsMatrixQuoteViewModel : SharedSizeGroupModel, IDisposable
    {
        /// <summary>
        /// Compared with GreeksData.GreeksType, so only greeks messages of this type update
        /// OptionInfo.IV.
        /// </summary>
        public const string GREEKS_TYPE_VOLATILITY = "Volatility";

        /// <summary>
        /// Captured in the constructor; Dispose uses it to run grid disposal synchronously on that
        /// context.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;
        private bool isShow;

        /// <summary>
        /// Set by AddUnderlying and cleared by Dispose; the greeks handler ignores any symbol that
        /// does not match it.
        /// </summary>
        private string futuresSymbol = string.Empty;
        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsShow
        {
            get
            {
                return this.isShow;
            }

            set
            {
                this.SetProperty(ref this.isShow, value);
            }
        }

        private IOptionInfo optionInfo = new OptionInfoViewModel();

        public IOptionInfo OptionInfo
        {
            get
            {
                return optionInfo;
            }
            set
            {
                this.SetProperty(ref this.optionInfo, value);
            }
        }
        /// <summary>
        /// 标的行情
        /// </summary>
        private IMatrixGrid underlyingItemsSource;
        public IMatrixGrid UnderlyingItemsSource
        {
            get
            {
                return this.underlyingItemsSource;
            }

            set
            {
                this.SetProperty(ref this.underlyingItemsSource, value);
            }
        }

        /// <summary>
        /// 买权
        /// </summary>
        private IMatrixGrid callItemsSource;
        public IMatrixGrid CallItemsSource
        {
            get
            {
                return this.callItemsSource;
            }

            set
            {
                this.SetProperty(ref this.callItemsSource, value);
            }
        }

        /// <summary>
        /// 卖权
        /// </summary>
        private IMatrixGrid putItemsSource;
        public IMatrixGrid PutItemsSource
        {
            get
            {
                return this.putItemsSource;
            }

            set
            {
                this.SetProperty(ref this.putItemsSource, value);
            }
        }

        private readonly IService service;

        /// <summary>
        /// Handed to every Delta column built for the call and put grids.
        /// </summary>
        public OptionsMatrixViewModel optionsMatrixViewModel;

        /// <summary>
        /// The order matters: the parent view model and ColumnSharedSizeGroup must be set before
        /// the Add*Columns calls, because those calls read both.
        /// </summary>
        public OptionsMatrixQuoteViewModel(Interface.IService service, Interface.IViewParameter viewParameter, string columnSharedSizeGroup, OptionsMatrixViewModel _optionsMatrixViewModel)
        {
            optionsMatrixViewModel = _optionsMatrixViewModel;
            this.synchronizationContext = SynchronizationContext.Current;
            this.ColumnSharedSizeGroup = columnSharedSizeGroup;
            this.UnderlyingItemsSource = new MatrixGridViewModel(viewParameter);
            this.CallItemsSource = new MatrixGridViewModel(viewParameter);
            this.PutItemsSource = new MatrixGridViewModel(viewParameter);
            this.service = service;
            // Paired with the unsubscribe in Dispose; without it the service would keep a
            // reference to this instance after disposal.
            this.service.QuoteService.OnGreeksData += this.QuoteService_OnGreeksData;
            this.AddDefaultUnderlyingColumns(this.UnderlyingItemsSource);
            this.AddDefaultOptionColumns(this.CallItemsSource, "Call");
            this.AddDefaultOptionColumns(this.PutItemsSource, "Put");
        }

        /// <summary>
        /// Suffixes 01 to 05 give each column position its own shared size group, so position N
        /// here shares a group with position N in the call and put grids.
        /// </summary>
        private void AddDefaultUnderlyingColumns(IMatrixGrid optionMatrixQuoteModel)
        {
            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Last)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "01",
            });

            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Impliedvolatility)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "02",
            });

            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.STD)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "03",
            });

            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Model)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "04",
            });

            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Position)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "05",
            });
        }

        /// <summary>
        /// cp tags each column as "Call" or "Put". Positions 01, 02, 04 and 05 mirror the
        /// underlying grid, and the shared groups keep their widths aligned.
        /// </summary>
        private void AddDefaultOptionColumns(IMatrixGrid optionMatrixQuoteModel, string cp)
        {
            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.MidPrice)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "01",
                CP = cp,
            });

            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Impliedvolatility)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "02",
                CP = cp,
            });


            // Unlike the other columns, position 03 is a ValueSourceChangeColumn built with the
            // parent view model. It sits where the underlying grid shows STD, and the two share
            // size group 03.
            optionMatrixQuoteModel.Columns.Add(new ValueSourceChangeColumn(ColumnValueSourceTypeEnum.Delta, optionsMatrixViewModel)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "03",
                CP = cp,
            });

            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Model)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "04",
                CP = cp,
            });

            optionMatrixQuoteModel.Columns.Add(new DefaultColumn(ColumnValueSourceTypeEnum.Position)
            {
                ColumnSharedSizeGroup = this.ColumnSharedSizeGroup + "05",
                CP = cp,
            });
        }

        public void Dispose()
        {
            // Send blocks until all three grids have been disposed on the captured context, and
            // only then does the unsubscribe run.
            this.synchronizationContext.Send(_ =>
            {
                this.UnderlyingItemsSource.Dispose();
                this.CallItemsSource.Dispose();
                this.PutItemsSource.Dispose();
            }, null);

            this.service.QuoteService.OnGreeksData -= this.QuoteService_OnGreeksData;
            // Clearing the symbol means a later greeks event no longer matches the symbol recorded
            // by AddUnderlying.
            this.futuresSymbol = string.Empty;
        }

        /// <summary>
        /// 添加标底资产数据
        /// </summary>
        /// <param name="symbolInfoBase"></param>
        /// <param name="strFutureSymbol">标底资产symbol</param>
        public void AddUnderlying(SymbolInfoBase symbolInfoBase, string strFutureSymbol)
        {
            // Stored before the grid update, so volatility messages for this symbol are accepted
            // from now on.
            this.futuresSymbol = strFutureSymbol;
            this.UnderlyingItemsSource.InsertOrReplaceSymbolData(symbolInfoBase, strFutureSymbol);
        }

        /// <summary>
        /// Volatility 订阅结果
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="greeksData"></param>
        private void QuoteService_OnGreeksData(string symbol, GreeksData greeksData)
        {
            // A message passes only when both the symbol and the greeks type match. For example, a
            // "Volatility" message for another symbol is dropped.
            if (this.futuresSymbol != symbol || greeksData.GreeksType != GREEKS_TYPE_VOLATILITY)
            {
                return;
            }

            // Only the preformatted VolatilityString is copied; other greeks fields are not used.
            this.OptionInfo.IV = greeksData.VolatilityString;
        }

        /// <summary>
        /// Each call builds fresh call and put lists and passes both to their grids, even when one
        /// of them is empty.
        /// </summary>
        public void AddOptionSymbolInfos(IEnumerable<OptionSymbolInfo> optionSymbolInfos)
        {
            IList<SymbolInfoBase> callOptionSymbols = new List<SymbolInfoBase>();
            IList<SymbolInfoBase> putOptionSymbols = new List<SymbolInfoBase>();
            foreach (OptionSymbolInfo optionSymbolInfo in optionSymbolInfos)
            {
                // Any CallPutType other than Call or Put matches no case, so that symbol is
                // silently dropped.
                switch (optionSymbolInfo.CallPutType)
                {
                    case CallPutTypeEnum.Call:
                        callOptionSymbols.Add(optionSymbolInfo);
                        break;
                    case CallPutTypeEnum.Put:
                        putOptionSymbols.Add(optionSymbolInfo);
                        break;
                }
            }

            // The calls go only to CallItemsSource and the puts only to PutItemsSource; the
            // underlying grid is updated only by AddUnderlying.
            this.CallItemsSource.InsertOrReplaceSymbolData(callOptionSymbols);
            this.PutItemsSource.InsertOrReplaceSymbolData(putOptionSymbols);
        }
    }
}
