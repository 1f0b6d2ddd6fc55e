/*
 * Base class for adapters that feed the QuikVol view with symbols and chart series. The
 * constructor copies the spread prefix and log tag from the view model and takes the quote, greeks
 * and symbol-info services from QuikVolModule, while subclasses supply initialization, symbol
 * selection and sorting. GetAllWantedSymbols fills the cached symbol list that
 * GetSymbolInfoHashSet later returns, so it has to run first. InitializeSeries builds one chart
 * entry per new symbol, EditSpreadBatch turns call symbols into call-plus-put spread symbols and
 * can register them with the greeks service, and the methods log through WriteLog tagged with the
 * view model's hash.
 */
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using QuikVol.DataStructures;
using QuikVol.Tools;
using QuikVol.ViewModels;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using TCoreAPI;

namespace QuikVol.Adapters
{
  /// <summary>
  /// QuikVol.Adapters.QuikVolAdapterBase
  /// </summary>
  public abstract class QuikVolAdapterBase
  {
    #region Protected 欄位
    /// <summary>
    /// Starts as an empty list in the constructor, so it is never null for subclasses that only add
    /// to it.
    /// </summary>
    protected List<string> _AllSymbolsMightBeUsedToSub;
    protected List<string> _AllSymbols;
    /// <summary>
    /// Set only by GetAllWantedSymbols and returned by GetSymbolInfoHashSet; it stays null until
    /// GetAllWantedSymbols has run once.
    /// </summary>
    protected List<string> _SymbolInfoHashSet;
    protected ObservableCollection<ToggleButtonInfo> _ToggleButtonInfos;
    /// <summary>
    /// Defaults to 100 in the constructor and is read through GetTheLeftToggleButtonWidth.
    /// </summary>
    protected double _LeftToggleButtonWidth;
    /// <summary>
    /// Defaults to 0 in the constructor and is read through GetTheRightToggleButtonWidth.
    /// </summary>
    protected double _RightToggleButtonWidth;
    /// <summary>
    /// Prefix put in front of every spread symbol built by EditSpreadBatch; readonly, so it can
    /// only be set in the constructor.
    /// </summary>
    protected readonly string SPREAD_HEADER;
    /// <summary>
    /// Tag copied from the view model and written at the front of every log line by WriteLog.
    /// </summary>
    protected readonly int HASH;
    protected IQuoteService _QuoteService;
    protected IGreeksService _GreekServices;
    protected ISymbolInfoService _SymbolInfoService;
    protected QuikVolViewModel _QuikVolViewModel;
    protected AutoResetEvent _ARE_ForAdapter;
    protected List<string> _SelectedSymbols;
    protected string _ExchangeCode;
    protected string _ClassTypeInfoCode;
    /// <summary>
    /// Defaults to 0 and is handed out unchanged by GetCompensation unless a subclass sets it.
    /// </summary>
    protected int _Compensation;
    protected bool _IsShowDropDownToggleButton;
    #endregion
    #region 抽象方法 - 必須實作
    /// <summary>
    /// InitializeAdapter(): 初始化 Adapter 的方法
    /// </summary>
    /// <param name="symbols">必須訂閱的 Symbols</param>
    /// <param name="month">商品到期月份(eg: 201805)</param>
    /// <param name="symbolsNeedToBeShowed">因為因子過多的關係造成 ToggleButton 過多, 由使用者挑選要顯示的 ToggleButton</param>
    public abstract void InitializeAdapter(List<string> symbols, string month, List<string> symbolsNeedToBeShowed = null);
    /// <summary>
    /// GetAllSymbolsMightBeUsedToSub(): 取得有可能會成為訂閱對象的 Symbols, 如果只訂閱部分股票必須用此方法重寫
    /// </summary>
    /// <returns>可能被訂閱的股票 List</returns>
    public abstract List<string> GetAllSymbolsMightBeUsedToSub();
    /// <summary>
    /// SortTheList(): 排序 List 的方法
    /// </summary>
    /// <param name="unsortedList">傳入需要被排序的 List</param>
    /// <returns>List, 一定是被排序過後的 List</returns>
    public abstract List<string> SortTheList(List<string> unsortedList);
    /// <summary>
    /// GetTheSymbolsNeedToBeSub(): 取得有可能會被訂閱的 Symbols
    /// </summary>
    public abstract List<string> GetTheSymbolsNeedToBeSub();
    #endregion
    #region Constructor
    /// <summary>
    /// The view model must not be null, because SPREAD_HEADER and HASH are read from it right away.
    /// </summary>
    public QuikVolAdapterBase(QuikVolViewModel vm, AutoResetEvent are)
    {
      _QuikVolViewModel = vm;
      _ARE_ForAdapter = are;
      _QuoteService = QuikVolModule.QuoteService;
      _GreekServices = QuikVolModule.GreekServices;
      _SymbolInfoService = QuikVolModule.SymbolInfoService;
      SPREAD_HEADER = _QuikVolViewModel.SPREAD_HEADER;
      HASH = _QuikVolViewModel.HASH;
      _IsShowDropDownToggleButton = false;
      _LeftToggleButtonWidth = 100;
      _RightToggleButtonWidth = 0;
      _Compensation = 0;
      _AllSymbolsMightBeUsedToSub = new List<string>();
      _ToggleButtonInfos = new ObservableCollection<ToggleButtonInfo>();
    }
    #endregion
    #region 事件與方法
    /// <summary>
    /// InitializeSeries()
    /// 初始化 Series
    /// </summary>
    /// <param name="strSymbols">Symbols</param>
    /// <param name="chart">每個 ChartInfo</param>
    /// <param name="colorManager">顏色管理者</param>
    /// <param name="useColorManager">使用顏色管理者與否, 預設為 true, 外部初始化設定, Columns 請填入 false</param>
    public virtual void InitializeSeries(List<string> strSymbols, ChartInfo<DateTime, double> chart, ColorManager colorManager, bool useColorManager = true)
    {
      // A symbol that already has an entry is skipped, so calling this again, or passing a symbol
      // twice, keeps the existing data and color.
      foreach (var element in strSymbols)
      {
        if (!chart.SeriesInfos.ContainsKey(element))
        {
          // Each new entry starts with empty data lists, an empty queue, one horizontal-line
          // annotation and an unsignaled AutoResetEvent.
          chart.SeriesInfos.TryAdd(element, new SeriesInfo<DateTime, double>
          {
            Name = element, Series = new LineRenderableSeriesViewModel { StrokeThickness = 2, DataSeries = new XyDataSeries<DateTime, double>() },
            AllDatas = new List<Tuple<DateTime, double>>(), AllDatasForPeriodMode = new List<Tuple<DateTime, double>>(),
            DayIndexList = new List<int>(), Queue = new ConcurrentQueue<Tuple<DateTime, double>>(),
            Annotations = new ObservableCollection<IAnnotationViewModel>() { new HorizontalLineAnnotationInQuikVok() },
            StopSign = new AutoResetEvent(false)
          });
          // Only new entries draw a color, so the color manager moves on once per added symbol,
          // and the annotation line gets the same stroke as the series.
          if (useColorManager)
          {
            chart.SeriesInfos[element].Series.Stroke = colorManager.GetNextColor();
            (chart.SeriesInfos[element].Annotations[0] as HorizontalLineAnnotationInQuikVok).Stroke = chart.SeriesInfos[element].Series.Stroke;
          }
        }
      }
    }

    /// <summary>
    /// EditSpreadBatch(): 批次增加價差
    /// </summary>
    /// <param name="symbolInfoBases">SymbolInfoBases 物件</param>
    /// <param name="isEditSpread">是不是要真的添加價差, 如果是 false 則推估 spreadsSymbol 供托管做計算(因無法在 QuikVol 端份呼叫 Predefine 方法)</param>
    /// <returns>List<string>, 回傳 spread 的 symbol, 供托管供讀取</returns>
    public virtual List<string> EditSpreadBatch(List<string> symbolInfoBases, bool isEditSpread)
    {
      // Only symbols containing ".C." are used. For example "X.C.100" is paired with "X.P.100" and
      // becomes SPREAD_HEADER + "X.C.100X.P.100". When isEditSpread is false, the names are only
      // computed and returned.
      try
      {
        List<string> spreadSymbols = new List<string>();
        foreach (var _element in symbolInfoBases)
        {
          if (_element.Contains(".C."))
          {
            // Replace changes every ".C." in the symbol, not just the first one.
            string opposite = _element.Replace(".C.", ".P.");
            spreadSymbols.Add($"{SPREAD_HEADER}{_element}{opposite}");
            WriteLog($"EditSpreadBatch(): Making Spread from [{_element}] => [{spreadSymbols.Last()}]");
            if (isEditSpread)
            {
              // The formula adds the two legs' prices and multiplies the sum by leg A's WGT.
              var spread = new Puzzle.Predefine.Interfaces.SpreadSetting
              {
                Symbol = spreadSymbols.Last(),
                SymbolA = _element,
                SymbolB = opposite,
                Formula = "((A.Price)+(B.Price))*A.WGT"
              };
              _GreekServices.EditSpread(spread);
              WriteLog($"EditSpreadBatch(): Making GreekServices.Spread from [{_element}] => [{spreadSymbols.Last()}]");
            }
          }
        }
        return spreadSymbols;
      }
      catch (Exception ex)
      {
        // The error is logged with the exception flag and then raised again, so callers still see
        // the failure.
        WriteLog($"EditSpreadBatch(): Exception: {ex}", true);
        throw ex;
      }
    }

    public int GetCompensation()
    {
      return _Compensation;
    }

    public bool GetIsShowDropDownToggleButton()
    {
      return _IsShowDropDownToggleButton;
    }

    public virtual List<string> GetAllWantedSymbols(string exchangeCode, string classTypeInfoCode, string symbolType)
    {
      try
      {
        // The exchange and class codes are kept in fields before the lookup, so they are stored
        // even if the lookup then throws.
        _ExchangeCode = exchangeCode;
        _ClassTypeInfoCode = classTypeInfoCode;
        var strHashSet = new List<string>();
        var hashSet = _SymbolInfoService.GetClassTypeInfo(exchangeCode, classTypeInfoCode, symbolType).SymbolInfoHashSet;
        foreach (var element in hashSet)
        {
          // Each hash-set element becomes text through Convert.ToString, and the list follows the
          // hash set's enumeration order.
          string str = Convert.ToString(element);
          strHashSet.Add(str);
        }
        _SymbolInfoHashSet = strHashSet;
        return strHashSet;
      }
      catch (Exception ex)
      {
        WriteLog($"GetAllSymbols(): Exception: {ex}", true);
        throw ex;
      }
    }

    /// <summary>
    /// GetActualTickSize(): 
    /// 取得 Symbol 的 TickSize
    /// </summary>
    /// <param name="symbol">商品名</param>
    /// <returns>打包成 Int 回去, 小數點前代表幾位小數點</returns>
    public virtual int GetActualTickSize(string symbol)
    {
      try
      {
        var _Ins = Util.GetInstrumentInfo(symbol);
        int tickSize;
        // The result is the number of decimal places, not the tick value: "0.05" gives 2, and "1"
        // has no point and gives 0.
        if (_Ins.TickSize.Contains(".")) { tickSize = _Ins.TickSize.Split('.')[1].Length; }
        else { tickSize = 0; }
        WriteLog($"GetActualTickSize(): Symbol: [{symbol}] TickSize: [{tickSize}]");
        return tickSize;
      }
      catch (Exception ex)
      {
        WriteLog($"GetActualTickSize(): Exception: {ex}", true);
        throw ex;
      }
    }

    public virtual List<string> GetSymbolInfoHashSet()
    {
      return _SymbolInfoHashSet;
    }

    /// <summary>
    /// LeftToggleButtonWidth 屬性的取值方法
    /// </summary>
    public double GetTheLeftToggleButtonWidth()
    {
      return _LeftToggleButtonWidth;
    }

    /// <summary>
    /// RightToggleButtonWidth 屬性的取值方法
    /// </summary>
    public double GetTheRightToggleButtonWidth()
    {
      return _RightToggleButtonWidth;
    }
    /// <summary>
    /// WriteLog()
    /// 寫入日誌的方法
    /// </summary>
    /// <param name="strMsg">訊息</param>
    /// <param name="bIsException">此筆日誌是不是錯誤日誌</param>
    protected virtual void WriteLog(string strMsg, bool bIsException = false)
    {
      // For example, with HASH 7 and message "X" the logged text is "[7][QuikVolAdapterBase]X".
      QuikVolModule.WriteLog($"[{HASH}][QuikVolAdapterBase]{strMsg}", bIsException);
    }
    #endregion
  }
}
