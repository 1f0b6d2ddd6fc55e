/*
 * Models one row in a hierarchy of filled trade reports: either a single fill or a summary row at
 * one of four levels. The FilledReport constructor makes a level-0 leaf that holds price, quantity
 * and amount on the buy side or the sell side only. The copying constructor makes summary rows
 * from an existing row and a SummaryEnum, and SumTheNewReport then merges further rows in by
 * adding amounts and quantities and recomputing average prices. Several display properties read
 * SummaryType and iLevel to choose what a row shows. The expand and visibility setters cascade
 * through Children, and VisibleDescendants flattens the currently visible part of the tree.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Puzzle.Predefine.Domains.Services.Order
{
  /// <summary>
  /// A tree node linked through Parent and Children; iLevel is 0 for a single fill, 1 for
  /// PriceBsType, 2 for Symbol and 3 for Security, as assigned in the copying constructor.
  /// </summary>
  public class FilledReportSummary : BindableBase, IReportTemplate, IHierarchyData<FilledReportSummary>
  {

    private string _OrderID;
    public string OrderID { get { return _OrderID; } set { SetProperty(ref _OrderID, value); } }

    private string _Key;
    public string Key { get { return _Key; } set { SetProperty(ref _Key, value); } }

    private string _OrderNo;
    public string OrderNo { get { return _OrderNo; } set { SetProperty(ref _OrderNo, value); } }

    private string _BrokerID;
    public string BrokerID { get { return _BrokerID; } set { SetProperty(ref _BrokerID, value); } }

    private string _Account;
    public string Account { get { return _Account; } set { SetProperty(ref _Account, value); } }

    private string _Showaccount;
    public string ShowAccount { get { return _Showaccount; } set { SetProperty(ref _Showaccount, value); } }

    private string _ReportID;
    public string ReportID { get { return _ReportID; } set { SetProperty(ref _ReportID, value); } }

    private string _Security;
    public string Security { get { return _Security; } set { SetProperty(ref _Security, value); } }

    private string _SecurityGroupSymbol;
    /// <summary>
    /// In Security summaries the stored value is ignored: only a level-3 row that has children
    /// shows its Security, and every other row shows an empty string. Other summary types return
    /// the stored value.
    /// </summary>
    public string SecurityGroupSymbol  { get { return (SummaryType==SummaryEnum.Security) ? ((iLevel==3 && bHasChildren) ? Security : String.Empty) : _SecurityGroupSymbol; } set { SetProperty(ref _SecurityGroupSymbol, value); }  } 

    
    private string _SymbolGroupSymbol;
    /// <summary>
    /// In Symbol summaries only level-2 rows show ProductName and the rest show empty; other
    /// summary types return the stored value.
    /// </summary>
    public string SymbolGroupSymbol { get { return (SummaryType == SummaryEnum.Symbol) ? ((iLevel==2) ? ProductName : String.Empty) : _SymbolGroupSymbol; } set { SetProperty(ref _SymbolGroupSymbol, value); } }

    
    private string _Symbol;
    public string Symbol { get { return _Symbol; } set { SetProperty(ref _Symbol, value); } }

    private string _ProdcutName;
    public string ProductName { get { return _ProdcutName; } set { SetProperty(ref _ProdcutName, value); } }

    private SymbolType _SymbolType;
    public SymbolType  SymbolType { get { return _SymbolType; } set { SetProperty(ref _SymbolType, value); }   }

    private string _Exchange;
    public string Exchange { get { return _Exchange; } set { SetProperty(ref _Exchange, value); } }

    private decimal _MatchBuyAmount;
    public decimal MatchBuyAmount { get { return _MatchBuyAmount; } set { SetProperty(ref _MatchBuyAmount, value); } }

    private long _MatchBuyPrice;
    public long MatchBuyPrice { get { return _MatchBuyPrice; } set { SetProperty(ref _MatchBuyPrice, value); } }

    private string _MatchBuyPriceString;
    public string MatchBuyPriceString { get { return _MatchBuyPriceString; } set { SetProperty(ref _MatchBuyPriceString, value); } }

    private decimal _MatchSellAmount;
    public decimal MatchSellAmount { get { return _MatchSellAmount; } set { SetProperty(ref _MatchSellAmount, value); } }

    private long _MatchSellPrice;
    public long MatchSellPrice { get { return _MatchSellPrice; } set { SetProperty(ref _MatchSellPrice, value); } }

    private string _MatchSellPriceString;
    public string MatchSellPriceString { get { return _MatchSellPriceString; } set { SetProperty(ref _MatchSellPriceString, value); } }

    /// <summary>
    /// Only Detail rows report a filled quantity, taken from whichever side holds it, since a leaf
    /// has quantity on one side only; all other rows give 0.
    /// </summary>
    public int FilledQty { get { return (SummaryType == SummaryEnum.Detail) ? ((MatchBuyQty > 0) ? MatchBuyQty : MatchSellQty) : 0; } }

    /// <summary>
    /// Net buy minus sell for PriceBsType and Symbol rows, e.g. 5 bought and 2 sold gives 3; other
    /// summary types give 0.
    /// </summary>
    public int NetQty { get { return (SummaryType == SummaryEnum.PriceBsType || SummaryType == SummaryEnum.Symbol) ? MatchBuyQty - MatchSellQty : 0; } }

    private int _MatchBuyQty;
    public int MatchBuyQty { get { return _MatchBuyQty; } set { SetProperty(ref _MatchBuyQty, value); } }

    private int _MatchSellQty;
    public int MatchSellQty { get { return _MatchSellQty; } set { SetProperty(ref _MatchSellQty, value); } }

    /// <summary>
    /// Detail rows return the stored price of their own side. PriceBsType rows return the exact
    /// decimal average, e.g. buy amount 30150 over 3 lots gives 10050. Other summary types return
    /// 0.
    /// </summary>
    public decimal MatchPrice
    {
      get {
        switch (SummaryType)
        {
          case SummaryEnum.Detail:
            return (BSType == BSType.Buy) ? MatchBuyPrice : MatchSellPrice;

          case SummaryEnum.PriceBsType:
            // The quantity check keeps a side with no fills from dividing by zero, so that case
            // falls through to 0.
            if (BSType == BSType.Buy && MatchBuyQty > 0) {
                 return MatchBuyAmount / MatchBuyQty;
              }
            else if (BSType == BSType.Sell && MatchSellQty > 0) {
                return MatchSellAmount / MatchSellQty;
              }
            return 0;

          default:
            return 0;
        }
      }
      }

    /// <summary>
    /// A zero price shows as blank; otherwise it is formatted fixed-point with DisplayDigit
    /// decimals, e.g. 10050 with 2 digits gives "10050.00".
    /// </summary>
    public string MatchPriceString { get { return (MatchPrice != 0) ? MatchPrice.ToString("f"+DisplayDigit) : String.Empty; } }

    private BSType _BSType;
    public BSType BSType { get { return _BSType; } set { SetProperty(ref _BSType, value); } }

    /// <summary>
    /// 3 for Buy and 4 for any other side.
    /// </summary>
    public int ColorSide { get { return (BSType == BSType.Buy) ? 3 : 4; } }
    public string PositionEffectString {
      get {
        // Symbols with this prefix show no position effect at all; _Symbol must be non-null here,
        // or the call throws.
        if (_Symbol.StartsWith("TC.S."))
          return "";
        var label = "-";
        // Values below Open keep "-"; otherwise the resource key is built from the enum's integer
        // value, and FindResource throws if that key is absent from the application resources.
        if (this.OpenClose >= OpenCloseType.Open)
          label = Application.Current.FindResource("PositionEffect.k"+((int)OpenClose)).ToString();
        return label;
      }
    }
    public string BuySell {
      get {
        // The buy label gets a full-width space after it and the sell label gets one before it;
        // any other side gives an empty string.
        if (this.BSType == BSType.Buy) {
          return Application.Current.FindResource("TradeReport.k30").ToString() +"　";
        } else if (this.BSType == BSType.Sell) {
          return "　"+Application.Current.FindResource("TradeReport.k31").ToString();
        }
        return "";
      }
    }

    private OpenCloseType _OpenClose;
    public OpenCloseType OpenClose { get { return _OpenClose; } set { SetProperty(ref _OpenClose, value); } }


    private bool _IsMultiLegs;
    public bool IsMultiLegs { get { return _IsMultiLegs; } set { SetProperty(ref _IsMultiLegs, value); } }

    private SummaryEnum _SummaryType;
    public SummaryEnum SummaryType { get { return _SummaryType; } set { SetProperty(ref _SummaryType, value); } }
    public string RowTitle
    {
      get { return ""; }
    }

    private int _DisplayDigit;
    public int DisplayDigit { get { return _DisplayDigit; } set { SetProperty(ref _DisplayDigit, value); } }
    ////層級、顯示迴圈使用
    private FilledReportSummary _Parent;
    public FilledReportSummary Parent { get { return _Parent; } set { SetProperty(ref _Parent, value); } }


    private string _TransactDate;
    public string TransactDate { get { return _TransactDate; } set { SetProperty(ref _TransactDate, value); } }

    private string _TransactTime;
    public string TransactTime { get { return _TransactTime; } set { SetProperty(ref _TransactTime, value); } }

    private DateTime _TransactDateTime;
    public DateTime TransactDateTime { get { return _TransactDateTime; } set { SetProperty(ref _TransactDateTime, value); } }

    public Boolean IsRecoveredReport { get; set; }


    /// <summary>
    /// True only when this row is the first entry in its parent's Children list; a row without a
    /// parent gives false.
    /// </summary>
    public bool bIsLastChild
    {
      get
      {
        if (Parent != null)
          return (Parent.Children.FirstOrDefault() == this) ? true : false;

        return false;
      }
    }

    private bool _isExpanded;
    public bool bIsExpanded
    {
      get
      {
        return _isExpanded;
      }
      set
      {
        SetProperty(ref _isExpanded, value);
        // Expand or Collapse runs on every assignment, even when SetProperty saw no change, so
        // setting true again re-shows the direct children.
        if (_isExpanded)
        {
          Expand();
        }
        else
        {
          Collapse();
        }
      }
    }

    private bool _isVisible = true;
    public bool bIsVisible
    {
      get
      {
        return _isVisible;
      }
      set
      {
        SetProperty(ref _isVisible, value);
        // Showing or hiding a row only cascades according to its own expanded state; see
        // ShowChildren and HideChildren.
        if (_isVisible)
        {
          ShowChildren();
        }
        else
        {
          HideChildren();
        }
      }
    }

    private int _level;
    public int iLevel
    {
      get
      {
        return _level;
      }
      set
      {
        SetProperty(ref _level, value);
      }
    }

    public Boolean bHasChildren { get { return (Children.Count > 0); } }

    private List<FilledReportSummary> _children = new List<FilledReportSummary>();
    public List<FilledReportSummary> Children
    {
      get { return _children; }
      set { SetProperty(ref _children, value); }
    }

    public IEnumerable<FilledReportSummary> VisibleDescendants
    {
      get
      {
        // Pre-order walk that skips hidden children and everything below them, e.g. visible A with
        // visible A1, plus hidden B, yields A, A1.
        return Children.Where(x=>x.bIsVisible).SelectMany(x => new[] { x }.Concat(x.VisibleDescendants));
      }
    }

    private void Collapse()
    {
      // Each child's bIsVisible setter only cascades when that child is collapsed, so the explicit
      // recursive Collapse is what hides grandchildren under expanded children.
      foreach (FilledReportSummary child in Children)
      {
        child.bIsVisible = false;
        child.Collapse();
      }
    }

    private void Expand()
    {
      foreach (FilledReportSummary child in Children)
      {
        // Only direct children are set here; each child's bIsVisible setter then shows its own
        // children if it is expanded, which carries the expansion down the tree.
        child.bIsVisible = true;
      }
    }

    private void HideChildren()
    {
      // Acts only when this row is collapsed, hiding its subtree bottom-up; an expanded row leaves
      // its children as they are.
      if (!this.bIsExpanded)
      {
        foreach (FilledReportSummary item in Children)
        {
          item.HideChildren();
          item.bIsVisible = false;
        }
      }
    }

    private void ShowChildren()
    {
      // Shows direct children only when this row is expanded, and each child's setter continues
      // the cascade.
      if (this.bIsExpanded)
      {
        foreach (FilledReportSummary item in Children)
        {
          item.bIsVisible = true;
        }
      }
    }

    /// <summary>
    /// Builds a summary row from a template row: the account, symbol and side totals are copied,
    /// while order, order number and report identifiers become "-", because a summary spans many
    /// fills.
    /// </summary>
    public FilledReportSummary(FilledReportSummary fr, SummaryEnum se)
    {
      OrderID = "-";
      Key = fr.Key;
      OrderNo = "-";
      BrokerID = fr.BrokerID;
      Account = fr.Account;
      ShowAccount = fr.ShowAccount;
      ReportID = "-";
      Security = fr.Security;
      Symbol = fr.Symbol;
      ProductName = fr.ProductName;
      SymbolType = fr.SymbolType;
      Exchange = fr.Exchange;
      BSType = fr.BSType;
      MatchSellPrice = fr.MatchSellPrice;
      MatchSellQty = fr.MatchSellQty;
      MatchSellAmount = fr.MatchSellAmount;
      MatchBuyPrice = fr.MatchBuyPrice;
      MatchBuyQty = fr.MatchBuyQty;
      MatchBuyAmount = fr.MatchBuyAmount;

      // A SummaryEnum value outside these four cases leaves iLevel at its default of 0.
      switch (se)
      {
        case SummaryEnum.Security:
          iLevel = 3;
          break;
        case SummaryEnum.Symbol:
          iLevel = 2;
          break;
        case SummaryEnum.PriceBsType:
          iLevel = 1;
          break;
        case SummaryEnum.Detail:
          iLevel = 0;
          break;
      }
      SummaryType = se;
      DisplayDigit = fr.DisplayDigit;
      // Children is still empty at this point, so the Expand call this triggers changes nothing;
      // the row simply starts expanded.
      bIsExpanded = true;
    }

    /// <summary>
    /// Makes a level-0 leaf from a single fill, zeroing the opposite side so that later sums add
    /// only real quantities.
    /// </summary>
    public FilledReportSummary(FilledReport fr)
    {
      OrderID = fr.OrderID;
      Key = fr.Key;
      BrokerID = fr.BrokerID;
      Account = fr.Account;
      ShowAccount = fr.ShowAccount;
      ReportID = fr.ReportID;
      Security = fr.Security;
      Symbol = fr.Symbol;
      ProductName = fr.ProductName;
      SymbolType = fr.SymbolType;
      Exchange = fr.Exchange;
      BSType = fr.BSType;
      if (BSType == BSType.Buy)
      {
        MatchSellPrice =0;
        MatchSellQty=0;
        MatchSellAmount=0;
        MatchBuyPrice = fr.MatchPrice;
        MatchBuyQty = fr.MatchQty;
        // Amount is price times quantity, e.g. price 10050 for 2 lots gives 20100; SumTheNewReport
        // relies on these amounts to derive averages.
        MatchBuyAmount = MatchBuyPrice * MatchBuyQty;
      }
      else
      {
        MatchBuyPrice=0;
        MatchBuyQty=0;
        MatchBuyAmount =0;
        MatchSellPrice = fr.MatchPrice;
        MatchSellQty = fr.MatchQty;
        MatchSellAmount = MatchSellPrice*MatchSellQty;
      }
      DisplayDigit = fr.DisplayDigit;
      TransactDate = fr.TransactDate;
      TransactTime = fr.TransactTime;
      TransactDateTime = fr.TransactDateTime;
      iLevel = 0;
      bIsVisible = true;
      bIsExpanded = true;
    }

    /// <summary>
    /// Adds another row's amounts and quantities into this one, then recomputes each side's average
    /// price truncated to a long. For example, 20100 for 2 lots plus 10050 for 1 lot gives 30150
    /// for 3 lots and a price of 10050, while 100 for 3 lots gives 33.
    /// </summary>
    public void SumTheNewReport(FilledReportSummary sm)
    {
      try
      {
        this.MatchBuyAmount = this.MatchBuyAmount + sm.MatchBuyAmount;
        this.MatchSellAmount = this.MatchSellAmount + sm.MatchSellAmount;
        this.MatchBuyQty = this.MatchBuyQty + sm.MatchBuyQty;
        this.MatchSellQty = this.MatchSellQty + sm.MatchSellQty;
        // A side with no quantity keeps its previous price rather than dividing by zero.
        if (MatchBuyQty != 0)
          this.MatchBuyPrice = (long)(MatchBuyAmount / MatchBuyQty);
        if (MatchSellQty != 0)
          this.MatchSellPrice = (long)(MatchSellAmount / MatchSellQty);

        // MatchPrice has no setter, so bindings see the new average only through this explicit
        // notification.
        this.RaisePropertyChanged("MatchPrice");
        this.RaisePropertyChanged("MatchBuyPriceString");
        this.RaisePropertyChanged("MatchSellPriceString");
      }
      catch (Exception ex)
      {
        // Exceptions are traced and swallowed, so any fields already updated before the failure
        // stay changed.
        Trace.WriteLine("[SumTheNewReport] " + ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    public string ToReportKey()
    { 
      return this.Key;
    }
    public string ToExecutionReportKey()
    {
      // Uses the part of Key before its first '-' (see ToExecutionReportID).
      return ToExecutionReportID(Key);
    }


    public string ToAccountKey()
    {
      return String.Format(PuzzleConstant.AccountKeyFormat, this.Exchange, this.BrokerID, this.Account);
    }

    public string ToChannelKey()
    {
      return String.Format(PuzzleConstant.ChannelKeyFormat, this.Exchange, this.Symbol, this.BrokerID, this.Account);
    }

    public string ToPositionKey()
    {
      return ToPositionKey(this.BSType, this.OpenClose);
    }

    public string ToPositionKey(BSType bsType, OpenCloseType openClose)
    {
      // Identical to ToPositionKey() except that the side and open/close values are supplied by
      // the caller instead of read from this row.
      return String.Format(PuzzleConstant.PositionKeyFormat, this.Exchange, this.Symbol, this.BrokerID, this.Account, bsType, openClose);
    }

    protected static string ToExecutionReportID(string id)
    {
      var index = id.IndexOf('-');
      // Only a dash after the first character cuts the string, e.g. "AB-3" gives "AB"; an id with
      // no dash or a leading dash comes back whole, and a null id throws.
      return (index > 0) ? id.Substring(0, index) : id;
    }
  }
}
