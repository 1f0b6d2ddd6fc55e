/*
 * Drives a WPF order-entry ticket for one symbol and one trading account at a time, holding every
 * value the view binds to. Prices are kept as long integers scaled by 10^10 and mirrored into
 * display strings, so numeric setters and string setters feed each other. Changing the symbol or
 * account unsubscribes the old quote, subscribes the new one, and rebuilds the order-type,
 * time-in-force and position-effect choices from per-account rules and instrument info, with some
 * of that work queued onto the view's dispatcher. Quote, position and can-open-volume events
 * update the bound fields, and NewOrder, CloseNetPosition and the cancel methods turn the current
 * selections into calls on the order service. SetServiceEvents and UnSetServiceEvents attach and
 * detach all service handlers and must be called as a pair.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OrderTicket.Views;
using Prism.Commands;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Util = TCoreAPI.Util;

namespace OrderTicket.ViewModels
{
	/// <summary>
	/// Bindable state and actions behind one order ticket view; each instance keeps its own symbol,
	/// account, selections and query id, while the services it talks to are shared statics.
	/// </summary>
	public class OrderTicketViewModel : Prism.Mvvm.BindableBase
	{
		/// <summary>
		/// Assigned from outside after construction; many members use its Dispatcher or its fields
		/// without a null check, so it has to be set before Symbol, SetAccount or
		/// GetTradePreferenceSetting are used.
		/// </summary>
		public OrderTicket.Views.OrderTicketView view;

		#region private field

		/// <summary>
		/// The services are read once from the module when the type initializes, so every ticket
		/// instance shares the same quote, order, account and symbol-info objects and their static
		/// events.
		/// </summary>
		private static readonly ICommonLogs commonLogs = OrderTicketModule.CommonLogs;
		private static readonly IOrderService TradeAPI = OrderTicketModule.OrderService;
		private static readonly IQuoteService QuoteAPI = OrderTicketModule.QuoteService;
		private static readonly IAccountService AccountAPI = OrderTicketModule.AccountService;
		private static readonly ISymbolInfoService SymbolInfoService = OrderTicketModule.SymbolInfoService;

		/// <summary>
		/// Background pair for the smart-order control: brush1 while smart order is off, brush2
		/// while it is on, chosen in the EnableSmartOrder setter.
		/// </summary>
		private static SolidColorBrush brush1 = new BrushConverter().ConvertFromString("#3E3E42") as SolidColorBrush;
		private static SolidColorBrush brush2 = new BrushConverter().ConvertFromString("#3D5B99") as SolidColorBrush;
		/// <summary>
		/// Profit text brushes looked up from application resources: up for a positive value, down
		/// for a negative one, par for zero or an unparsable value.
		/// </summary>
		private static SolidColorBrush brush_up = Func.GetResource("OM_FG_Up") as SolidColorBrush;
		private static SolidColorBrush brush_down = Func.GetResource("OM_FG_Down") as SolidColorBrush;
		private static SolidColorBrush brush_par = Func.GetResource("DataGridFG") as SolidColorBrush;

		/// <summary>
		/// One lock per combo list, registered with WPF in the constructor so bindings read these
		/// collections under the same lock that guards changes made off the UI thread.
		/// </summary>
		private readonly object uiThreadLockObject_OrderType = new object();
		private readonly object uiThreadLockObject_TimeInForce = new object();
		private readonly object uiThreadLockObject_PositionEffect = new object();

		#endregion private field

		#region public field

		/// <summary>
		/// 0 for a plain symbol, 1 when the last symbol set was a HOT alias, 2 for HOT2; written by
		/// ConvertFromHOT and read back by ConvertToHOT.
		/// </summary>
		private int _isHot;

		public int IsHOT { get => _isHot; set { if (_isHot == value) { return; } SetProperty(ref _isHot, value); } }

		private long _Price;

		/// <summary>
		/// Main order price as a long scaled by 10^10; long.MinValue is the no-price sentinel and
		/// shows as "-".
		/// </summary>
		public long Price
		{
			get => _Price;

			set
			{
				if (_Price == value)
					return;
				SetProperty(ref _Price, value);

				// Reformat the display text through the quote service; setting PriceString then
				// parses it back, and the equality checks in both setters stop the round trip from
				// looping.
				PriceString = _Price == long.MinValue ? "-" : QuoteAPI.TCoreConvertToDisplay(Symbol, _Price);

				// Buy and sell prices follow this price, so any price change refreshes them.
				ChangeBuySellPriceByOrderType();
			}
		}

		private string _PriceString;

		public string PriceString
		{
			get => _PriceString;
			set
			{
				if (_PriceString == value)
					return;
				SetProperty(ref _PriceString, value);

				// The text is scaled to the long form: "12.5" becomes 125000000000. Text that does
				// not parse, such as "-" or "", leaves price at 0, so Price becomes 0.
				decimal price;
				if (decimal.TryParse(_PriceString, out price))
				{
					price = price * 10000000000m;
				}
				this.Price = (long)price;
			}
		}

		private long _Price2;

		/// <summary>
		/// Second price, shown only for tags 4, 400 and 8, where NewOrder sends it as the limit
		/// price beside the stop price taken from Price.
		/// </summary>
		public long Price2
		{
			get => _Price2;

			set
			{
				if (_Price2 == value)
					return;
				SetProperty(ref _Price2, value);

				// Same display conversion and sentinel handling as Price.
				PriceString2 = _Price2 == long.MinValue ? "-" : QuoteAPI.TCoreConvertToDisplay(Symbol, _Price2);

				ChangeBuySellPriceByOrderType();
			}
		}

		private string _PriceString2;

		public string PriceString2
		{
			get => _PriceString2;
			set
			{
				if (_PriceString2 == value)
					return;
				SetProperty(ref _PriceString2, value);

				decimal price;
				// Same parsing as PriceString: "3.25" gives 32500000000, and unparsable text gives
				// 0.
				if (decimal.TryParse(_PriceString2, out price))
				{
					price = price * 10000000000m;
				}
				this.Price2 = (long)price;
			}
		}

		private long _BuyPrice;

		/// <summary>
		/// Always set from Price by ChangeBuySellPriceByOrderType; its string form is what the buy
		/// side shows.
		/// </summary>
		public long BuyPrice
		{
			get => _BuyPrice;

			set
			{
				if (_BuyPrice == value)
					return;
				SetProperty(ref _BuyPrice, value);

				BuyPriceString = _BuyPrice == long.MinValue ? "-" : QuoteAPI.TCoreConvertToDisplay(Symbol, _BuyPrice);
			}
		}

		private string _BuyPriceString;

		public string BuyPriceString { get => _BuyPriceString; set { if (_BuyPriceString == value) { return; } SetProperty(ref _BuyPriceString, value); } }

		private long _SellPrice;

		/// <summary>
		/// Set from Price together with BuyPrice; its string form is what the sell side shows.
		/// </summary>
		public long SellPrice
		{
			get => _SellPrice;

			set
			{
				if (_SellPrice == value)
					return;
				SetProperty(ref _SellPrice, value);

				SellPriceString = _SellPrice == long.MinValue ? "-" : QuoteAPI.TCoreConvertToDisplay(Symbol, _SellPrice);
			}
		}

		private string _SellPriceString;

		public string SellPriceString { get => _SellPriceString; set { if (_SellPriceString == value) { return; } SetProperty(ref _SellPriceString, value); } }

		/// <summary>
		/// Qty starts at 1 and changes by QtyIncrement steps in ChangeQty; both can be reset from
		/// the trade preference files.
		/// </summary>
		private int _Qty = 1;
		private int _QtyIncrement = 1;

		public int Qty { get => _Qty; set { if (_Qty == value) { return; } SetProperty(ref _Qty, value); } }

		public int QtyIncrement { get => _QtyIncrement; set { if (_QtyIncrement == value) { return; } SetProperty(ref _QtyIncrement, value); } }

		private string _symbol;

		/// <summary>
		/// The incoming value may be a HOT alias; it is resolved to the real contract first, and
		/// the comparison and everything after it use the resolved symbol.
		/// </summary>
		public string Symbol
		{
			get => _symbol; set
			{
				// ConvertFromHOT also sets IsHOT, even when the resolved symbol equals the current
				// one and the setter returns early.
				var hot = ConvertFromHOT(value);
				if (_symbol == hot)
					return;
				// Unsubscribing the old symbol also runs ClearSymbolData, so quotes, prices,
				// quantity and profit fields are reset before the new symbol is stored.
				if (!string.IsNullOrEmpty(_symbol))
				{
					UnSubSymbol(_symbol);
				}
				SetProperty(ref _symbol, hot);
				// The order-type and position-effect lists are rebuilt later on the UI thread, so
				// right after this setter returns they still hold the previous symbol's choices.
				view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
				{
					GetOrderTypeMatrix();
					SetPositionEffectBySymbol();
				}));
				// Subscribe only after the new symbol is stored, because OnQuoteData drops quotes
				// whose symbol differs from Symbol.
				SubSymbol(_symbol);

				// Position results come back through OnPosition or OnGrpAcctPosition, which filter
				// on this symbol and the selected account.
				QueryPosition();

				if (view != null)
				{
					view.ChangeTextBySymbol();
				}
			}
		}

		private long _bid;

		/// <summary>
		/// A new bid may make a sell-side can-open query possible, so QueryCanOpenVolume runs on
		/// every change.
		/// </summary>
		public long Bid
		{
			get => _bid;

			set
			{
				if (_bid == value)
					return;
				SetProperty(ref _bid, value);

				QueryCanOpenVolume();
			}
		}

		private long _ask;

		/// <summary>
		/// A new ask may make a buy-side can-open query possible; see QueryCanOpenVolume.
		/// </summary>
		public long Ask
		{
			get => _ask;

			set
			{
				if (_ask == value)
					return;
				SetProperty(ref _ask, value);

				QueryCanOpenVolume();
			}
		}

		private long _tradingPrice;

		/// <summary>
		/// Last trade price; OnQuoteData uses it to seed Price and Price2 when they are not
		/// positive, and SetPrice(1) copies it into Price.
		/// </summary>
		public long TradingPrice { get => _tradingPrice; set { if (_tradingPrice == value) { return; } SetProperty(ref _tradingPrice, value); } }

		private string _bidString;

		public string BidString { get => _bidString; set { if (_bidString == value) { return; } SetProperty(ref _bidString, value); } }

		private string _askString;

		public string AskString { get => _askString; set { if (_askString == value) { return; } SetProperty(ref _askString, value); } }

		private string _tradingPriceString;

		public string TradingPriceString { get => _tradingPriceString; set { if (_tradingPriceString == value) { return; } SetProperty(ref _tradingPriceString, value); } }

		private int _bidVolume;

		public int BidVolume { get => _bidVolume; set { if (_bidVolume == value) { return; } SetProperty(ref _bidVolume, value); } }

		private int _askVolume;

		public int AskVolume { get => _askVolume; set { if (_askVolume == value) { return; } SetProperty(ref _askVolume, value); } }

		private long _tradeVolume;

		public long TradeVolume { get => _tradeVolume; set { if (_tradeVolume == value) { return; } SetProperty(ref _tradeVolume, value); } }

		/// <summary>
		/// Selected position in ListOrderType, or -1 for none. The tag of the selected item drives
		/// the time-in-force list, the visible price inputs and the order type NewOrder sends.
		/// </summary>
		private int _orderTypeIndex = 0;

		public int OrderTypeIndex
		{
			get => _orderTypeIndex;
			set
			{
				if (_orderTypeIndex == value)
					return;
				SetProperty(ref _orderTypeIndex, value);

				// The text shown for the type comes from the "OrderType." resource for its tag;
				// SetTimeInForceByOrderType then uses that text as its key into
				// dict_orderTypeMatrix.
				if (ListOrderType.Count > 0 && _orderTypeIndex >= 0)
				{
					OrderTypeTag = ListOrderType[_orderTypeIndex].Tag.ToString();
					OrderTypeString = Func.GetResource("OrderType." + OrderTypeTag, "").ToString();
				}
				else
				{
					OrderTypeTag = "";
					OrderTypeString = "";
				}
				// The time-in-force list is rebuilt for each new order type, so the previous
				// time-in-force selection is discarded.
				SetTimeInForceByOrderType();
				ChangeBuySellPriceByOrderType();

				// Tags 4, 400 and 8 need both a stop price and a limit price, so only they show
				// the Price2 input.
				if (OrderTypeTag == "4" || OrderTypeTag == "400" || OrderTypeTag == "8")
				{
					this.Price2Visibility = Visibility.Visible;
				}
				else
				{
					this.Price2Visibility = Visibility.Collapsed;
				}

				// Tags 1, 10, 11 and 100 take no typed limit price: the limit box is disabled and
				// a single label for market, HIT, JOIN or last is shown instead of the bid/ask
				// text.
				if (new string[] { "1", "10", "11", "100" }.Contains(OrderTypeTag))
				{
					this.EnableLimitPrice = false;

					this.MarketStringVisibility = Visibility.Collapsed;
					this.HitStringVisibility = Visibility.Collapsed;
					this.JoinStringVisibility = Visibility.Collapsed;
					this.LastStringVisibility = Visibility.Collapsed;
					this.BidAskStringVisibility = Visibility.Collapsed;

					if (OrderTypeTag == "1")
						MarketStringVisibility = Visibility.Visible;
					if (OrderTypeTag == "10")
						HitStringVisibility = Visibility.Visible;
					if (OrderTypeTag == "11")
						JoinStringVisibility = Visibility.Visible;
					if (OrderTypeTag == "100")
						LastStringVisibility = Visibility.Visible;
				}
				else
				{
					this.EnableLimitPrice = true;

					this.MarketStringVisibility = Visibility.Collapsed;
					this.HitStringVisibility = Visibility.Collapsed;
					this.JoinStringVisibility = Visibility.Collapsed;
					this.LastStringVisibility = Visibility.Collapsed;
					this.BidAskStringVisibility = Visibility.Visible;
				}
			}
		}

		private string _orderTypeString;

		public string OrderTypeString
		{
			get => _orderTypeString;
			set
			{
				if (_orderTypeString == value)
					return;
				SetProperty(ref _orderTypeString, value);
			}
		}

		private string _orderTypeTag;

		/// <summary>
		/// Numeric tag of the selected order type as a string, e.g. "2" for LIMIT; empty when
		/// nothing is selected, which makes NewOrder refuse to send.
		/// </summary>
		public string OrderTypeTag
		{
			get => _orderTypeTag;
			set
			{
				if (_orderTypeTag == value)
					return;
				SetProperty(ref _orderTypeTag, value);
			}
		}

		private bool _EnableLimitPrice = true;

		public bool EnableLimitPrice { get => _EnableLimitPrice; set { if (_EnableLimitPrice == value) { return; } SetProperty(ref _EnableLimitPrice, value); } }

		private bool _EnableCloseNetQty;

		public bool EnableCloseNetQty { get => _EnableCloseNetQty; set { if (_EnableCloseNetQty == value) { return; } SetProperty(ref _EnableCloseNetQty, value); } }

		/// <summary>
		/// Defaults to 1 because SetTimeInForceByOrderType inserts a hidden blank item at 0 and
		/// selects the first real choice at 1.
		/// </summary>
		private int _timeInForceIndex = 1;

		public int TimeInForceIndex
		{
			get => _timeInForceIndex;
			set
			{
				// No equality check here: selecting the already displayed index still re-runs the
				// logic below.
				_timeInForceIndex = value;

				if (ListTimeInForce.Count > 0 && _timeInForceIndex >= 0)
				{
					TimeInForceTag = ListTimeInForce[_timeInForceIndex].Tag.ToString();
				}
				else
					TimeInForceTag = "";

				// Choosing a real item at index 1 or above copies its tag and text into the hidden
				// item at 0 and then, via the dispatcher, moves the selection to 0. Picking "IOC"
				// at index 2 leaves TimeInForceTag "2" and item 0 showing IOC.
				if (_timeInForceIndex > 0)
				{
					string tag = ListTimeInForce[_timeInForceIndex].Tag.ToString();

					ListTimeInForce[0].Tag = tag;
					ListTimeInForce[0].Content = Func.GetResource("TimeInForce." + tag, "").ToString();

					if (view != null)
					{
						view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
						{
							// Queued rather than set directly so the combo box finishes its own
							// selection change before being moved to 0.
							SetProperty(ref _timeInForceIndex, 0);
						}));
					}
				}
				else
				{
					// Index 0 or -1 is stored directly; -1 leaves TimeInForceTag empty because the
					// check above fails.
					SetProperty(ref _timeInForceIndex, value);
				}
			}
		}

		private string _timeInForceTag;

		public string TimeInForceTag
		{
			get => _timeInForceTag;
			set
			{
				if (_timeInForceTag == value)
					return;
				SetProperty(ref _timeInForceTag, value);
			}
		}

		/// <summary>
		/// Default 4 matches the automatic open/close choice; SetPositionEffectBySymbol resets it
		/// to the first entry for each symbol.
		/// </summary>
		private int _positionEffectIndex = 4;

		public int PositionEffectIndex
		{
			get => _positionEffectIndex;
			set
			{
				if (_positionEffectIndex == value)
					return;
				SetProperty(ref _positionEffectIndex, value);

				if (ListPositionEffect.Count > 0 && _positionEffectIndex >= 0)
				{
					PositionEffectTag = ListPositionEffect[_positionEffectIndex].Tag.ToString();
				}
				else
					PositionEffectTag = "";

				// Both sides are re-enabled first, then tag "10" disables Buy and tag "11"
				// disables Sell.
				EnableBuy = true;
				EnableSell = true;
				if (PositionEffectTag == "10")
				{
					EnableBuy = false;
				}
				if (PositionEffectTag == "11")
				{
					EnableSell = false;
				}
			}
		}

		private string _positionEffectTag;

		/// <summary>
		/// Numeric position-effect code as a string; NewOrder maps it to OpenCloseType and refuses
		/// to send when it is empty.
		/// </summary>
		public string PositionEffectTag
		{
			get => _positionEffectTag;
			set
			{
				if (_positionEffectTag == value)
					return;
				SetProperty(ref _positionEffectTag, value);
			}
		}

		private int _hedgeFlagIndex;

		public int HedgeFlagIndex { get => _hedgeFlagIndex; set { if (_hedgeFlagIndex == value) { return; } SetProperty(ref _hedgeFlagIndex, value); } }

		private bool _EnableBuy = true;

		public bool EnableBuy { get => _EnableBuy; set { if (_EnableBuy == value) { return; } SetProperty(ref _EnableBuy, value); } }

		private bool _EnableSell = true;

		public bool EnableSell { get => _EnableSell; set { if (_EnableSell == value) { return; } SetProperty(ref _EnableSell, value); } }

		#region 執行交易

		private TradingAccount _SelectTradingAccount;

		/// <summary>
		/// Each account change immediately re-queries can-open volumes and positions; setting null
		/// makes those queries reset their fields instead.
		/// </summary>
		public TradingAccount SelectTradingAccount
		{
			get => _SelectTradingAccount;
			set
			{
				if (_SelectTradingAccount == value)
					return;
				SetProperty(ref _SelectTradingAccount, value);

				QueryCanOpenVolume();

				QueryPosition();
			}
		}

		/// <summary>
		/// Rebuilt by GetOrderTypeMatrix from the account's rules; each item's Tag holds the
		/// numeric order-type code used by the other methods.
		/// </summary>
		private ObservableCollection<ComboBoxItem> _listOrderType;

		public ObservableCollection<ComboBoxItem> ListOrderType { get => _listOrderType; set { if (_listOrderType == value) { return; } SetProperty(ref _listOrderType, value); } }

		private ObservableCollection<ComboBoxItem> _listTimeInForce;

		/// <summary>
		/// Rebuilt by SetTimeInForceByOrderType; item 0 is a hidden blank that mirrors the chosen
		/// entry.
		/// </summary>
		public ObservableCollection<ComboBoxItem> ListTimeInForce { get => _listTimeInForce; set { if (_listTimeInForce == value) { return; } SetProperty(ref _listTimeInForce, value); } }

		private ObservableCollection<ComboBoxItem> _listPositionEffect;

		public ObservableCollection<ComboBoxItem> ListPositionEffect { get => _listPositionEffect; set { if (_listPositionEffect == value) { return; } SetProperty(ref _listPositionEffect, value); } }

		private ObservableCollection<ComboBoxItem> _listHedgeFlag;

		public ObservableCollection<ComboBoxItem> ListHedgeFlag { get => _listHedgeFlag; set { if (_listHedgeFlag == value) { return; } SetProperty(ref _listHedgeFlag, value); } }

		private bool _enableSmartOrder;

		/// <summary>
		/// Only switches the background brush here; the selected smart-order entry is kept in
		/// SmartOrderIndex.
		/// </summary>
		public bool EnableSmartOrder
		{
			get => _enableSmartOrder;
			set
			{
				if (_enableSmartOrder == value)
					return;
				SetProperty(ref _enableSmartOrder, value);

				BrushSmartOrder = _enableSmartOrder ? brush2 : brush1;
			}
		}

		private int _SmartOrderIndex;

		public int SmartOrderIndex
		{
			get => _SmartOrderIndex;
			set
			{
				if (_SmartOrderIndex == value) return;
				SetProperty(ref _SmartOrderIndex, value);
			}
		}

		private int _SumLongQty;

		/// <summary>
		/// Long quantity from the latest position callback for this symbol and account.
		/// </summary>
		public int SumLongQty
		{
			get => _SumLongQty;
			set
			{
				if (_SumLongQty == value) return;
				SetProperty(ref _SumLongQty, value);
			}
		}

		private int _SumShortQty;

		public int SumShortQty
		{
			get => _SumShortQty;
			set
			{
				if (_SumShortQty == value) return;
				SetProperty(ref _SumShortQty, value);
			}
		}

		private string _FloatProfitByTrade;

		/// <summary>
		/// Colored by sign: "0" or unparsable text such as "" gives the par brush, "15.2" the up
		/// brush, "-3" the down brush.
		/// </summary>
		public string FloatProfitByTrade
		{
			get => _FloatProfitByTrade;
			set
			{
				if (_FloatProfitByTrade == value) return;
				SetProperty(ref _FloatProfitByTrade, value);

				// GetRealDecimalPrice returns long.MinValue for text that does not parse, which
				// the next check treats like zero.
				decimal price = GetRealDecimalPrice(_FloatProfitByTrade);
				if (price == Decimal.Zero || price == long.MinValue)//若是0就是灰色
				{
					this.BrushProfitByTrade = brush_par;
				}
				else if (price > Decimal.Zero)
				{
					this.BrushProfitByTrade = brush_up;//上漲
				}
				else if (price < Decimal.Zero)
				{
					this.BrushProfitByTrade = brush_down;//下跌
				}
			}
		}

		private string _FloatProfitByDate;

		/// <summary>
		/// Same sign-based coloring as FloatProfitByTrade; the text comes from position callbacks.
		/// </summary>
		public string FloatProfitByDate
		{
			get => _FloatProfitByDate;
			set
			{
				if (_FloatProfitByDate == value) return;
				SetProperty(ref _FloatProfitByDate, value);

				decimal price = GetRealDecimalPrice(_FloatProfitByDate);
				if (price == Decimal.Zero || price == long.MinValue)//若是0就是灰色
				{
					this.BrushProfitByDate = brush_par;
				}
				else if (price > Decimal.Zero)
				{
					this.BrushProfitByDate = brush_up;//上漲
				}
				else if (price < Decimal.Zero)
				{
					this.BrushProfitByDate = brush_down;//下跌
				}
			}
		}

		/// <summary>
		/// Negative means unknown: the display shows "-" and QueryCanOpenVolume is allowed to ask
		/// again.
		/// </summary>
		private long _CanBuyQty = -1;
		public long CanBuyQty
		{
			get => _CanBuyQty;
			set
			{
				if (_CanBuyQty == value)
					return;
				SetProperty(ref _CanBuyQty, value);
				CanBuyQtyString = _CanBuyQty < 0 ? "-" : _CanBuyQty.ToString();
			}
		}

		private string _CanBuyQtyString = "-";

		public string CanBuyQtyString { get => _CanBuyQtyString; set { if (_CanBuyQtyString == value) { return; } SetProperty(ref _CanBuyQtyString, value); } }

		private long _CanSellQty = -1;

		/// <summary>
		/// Negative means unknown, as for CanBuyQty; a reply of 0 or more shows the number and
		/// stops further sell-side queries until cleared.
		/// </summary>
		public long CanSellQty
		{
			get => _CanSellQty;
			set
			{
				if (_CanSellQty == value)
					return;
				SetProperty(ref _CanSellQty, value);
				CanSellQtyString = _CanSellQty < 0 ? "-" : _CanSellQty.ToString();
			}
		}

		private string _CanSellQtyString = "-";

		public string CanSellQtyString { get => _CanSellQtyString; set { if (_CanSellQtyString == value) { return; } SetProperty(ref _CanSellQtyString, value); } }

		/// <summary>
		/// Random per-instance id sent with each can-open query and checked on each reply, so a
		/// ticket only takes answers to its own queries.
		/// </summary>
		private readonly string QueryCanOpenVolumeTxid = Guid.NewGuid().ToString("N");

		private Visibility _Price2Visibility = Visibility.Collapsed;

		public Visibility Price2Visibility { get => _Price2Visibility; set { if (_Price2Visibility == value) { return; } SetProperty(ref _Price2Visibility, value); } }

		private ObservableCollection<ComboBoxItem> _ListSmartOrder;

		public ObservableCollection<ComboBoxItem> ListSmartOrder { get => _ListSmartOrder; set { if (_ListSmartOrder == value) { return; } SetProperty(ref _ListSmartOrder, value); } }

		private SolidColorBrush _BrushSmartOrder = brush1;

		public SolidColorBrush BrushSmartOrder { get => _BrushSmartOrder; set { if (_BrushSmartOrder == value) { return; } SetProperty(ref _BrushSmartOrder, value); } }

		private SolidColorBrush _BrushProfitByTrade = brush_par;

		public SolidColorBrush BrushProfitByTrade { get => _BrushProfitByTrade; set { if (_BrushProfitByTrade == value) { return; } SetProperty(ref _BrushProfitByTrade, value); } }

		private SolidColorBrush _BrushProfitByDate = brush_par;

		public SolidColorBrush BrushProfitByDate { get => _BrushProfitByDate; set { if (_BrushProfitByDate == value) { return; } SetProperty(ref _BrushProfitByDate, value); } }

		private Visibility _BidAskStringVisibility;

		public Visibility BidAskStringVisibility { get => _BidAskStringVisibility; set { if (_BidAskStringVisibility == value) { return; } SetProperty(ref _BidAskStringVisibility, value); } }

		private Visibility _MarketStringVisibility = Visibility.Collapsed;

		public Visibility MarketStringVisibility { get => _MarketStringVisibility; set { if (_MarketStringVisibility == value) { return; } SetProperty(ref _MarketStringVisibility, value); } }

		private Visibility _HitStringVisibility = Visibility.Collapsed;

		public Visibility HitStringVisibility { get => _HitStringVisibility; set { if (_HitStringVisibility == value) { return; } SetProperty(ref _HitStringVisibility, value); } }

		private Visibility _JoinStringVisibility = Visibility.Collapsed;

		public Visibility JoinStringVisibility { get => _JoinStringVisibility; set { if (_JoinStringVisibility == value) { return; } SetProperty(ref _JoinStringVisibility, value); } }

		private Visibility _LastStringVisibility = Visibility.Collapsed;

		public Visibility LastStringVisibility { get => _LastStringVisibility; set { if (_LastStringVisibility == value) { return; } SetProperty(ref _LastStringVisibility, value); } }

		#endregion 執行交易

		#endregion public field

		#region private iDictionary

		/// <summary>
		/// Order-type name (upper case, e.g. "LIMIT") to its allowed time-in-force names, filled by
		/// GetOrderTypeMatrix and read by SetTimeInForceByOrderType.
		/// </summary>
		private Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

		#endregion private iDictionary

		#region constructor

		/// <summary>
		/// Builds the empty combo lists and the fixed hedge-flag and smart-order lists and fetches
		/// the event channels; no service handlers are attached until SetServiceEvents is called.
		/// </summary>
		public OrderTicketViewModel()
		{
			ListOrderType = new ObservableCollection<ComboBoxItem>();
			ListTimeInForce = new ObservableCollection<ComboBoxItem>();
			ListPositionEffect = new ObservableCollection<ComboBoxItem>();
			// The three lists rebuilt at runtime are registered for cross-thread binding; the two
			// fixed lists below are not.
			BindingOperations.EnableCollectionSynchronization(ListOrderType, uiThreadLockObject_OrderType);
			BindingOperations.EnableCollectionSynchronization(ListTimeInForce, uiThreadLockObject_TimeInForce);
			BindingOperations.EnableCollectionSynchronization(ListPositionEffect, uiThreadLockObject_PositionEffect);

			ListHedgeFlag = new ObservableCollection<ComboBoxItem>();
			// Four hedge flags with tags "1" to "4" and text from resources.
			ListHedgeFlag.Add(new ComboBoxItem() { Content = Func.GetResource("HedgeFlag.1", "").ToString(), Tag = "1", FontSize = 13 });
			ListHedgeFlag.Add(new ComboBoxItem() { Content = Func.GetResource("HedgeFlag.2", "").ToString(), Tag = "2", FontSize = 13 });
			ListHedgeFlag.Add(new ComboBoxItem() { Content = Func.GetResource("HedgeFlag.3", "").ToString(), Tag = "3", FontSize = 13 });
			ListHedgeFlag.Add(new ComboBoxItem() { Content = Func.GetResource("HedgeFlag.4", "").ToString(), Tag = "4", FontSize = 13 });

			ListSmartOrder = new ObservableCollection<ComboBoxItem>();
			// Five smart-order entries with tags "0" to "4".
			ListSmartOrder.Add(new ComboBoxItem() { Content = Func.GetResource("OrderTicket.SmartOrder.k0", "").ToString(), Tag = "0", FontSize = 13 });
			ListSmartOrder.Add(new ComboBoxItem() { Content = Func.GetResource("OrderTicket.SmartOrder.k1", "").ToString(), Tag = "1", FontSize = 13 });
			ListSmartOrder.Add(new ComboBoxItem() { Content = Func.GetResource("OrderTicket.SmartOrder.k2", "").ToString(), Tag = "2", FontSize = 13 });
			ListSmartOrder.Add(new ComboBoxItem() { Content = Func.GetResource("OrderTicket.SmartOrder.k3", "").ToString(), Tag = "3", FontSize = 13 });
			ListSmartOrder.Add(new ComboBoxItem() { Content = Func.GetResource("OrderTicket.SmartOrder.k4", "").ToString(), Tag = "4", FontSize = 13 });

			// Queries are published on one channel and answers arrive on another; the answer
			// channel is subscribed in SetServiceEvents.
			QueryCanOpenVolumeEventPlatform = OrderTicketModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.QueryCanOpenVolume);
			CanOpenVolumeUpdateEventPlatform = OrderTicketModule.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.CanOpenVolumeUpdate);
		}

		/// <summary>
		/// Expects a (side, volume, txid) tuple; anything else, or a reply carrying another
		/// instance's txid, is ignored. A Buy reply of 40 sets CanBuyQty to 40 and the text to
		/// "40".
		/// </summary>
		private void CanOpenVolumeUpdate(object obj)
		{
			if (obj is Tuple<BSType, long, string> data && data.Item3 == QueryCanOpenVolumeTxid)
			{
				if (data.Item1 == BSType.Buy)
				{
					CanBuyQty = data.Item2;
				}
				else if (data.Item1 == BSType.Sell)
				{
					CanSellQty = data.Item2;
				}
			}
		}
		#endregion constructor

		#region Service control function

		private readonly IEventPlatform QueryCanOpenVolumeEventPlatform;
		private readonly IEventPlatform CanOpenVolumeUpdateEventPlatform;

		/// <summary>
		/// Handlers stay attached to the shared static services until UnSetServiceEvents runs, so
		/// every call here needs a matching call there or this instance keeps receiving events.
		/// </summary>
		public void SetServiceEvents()
		{
			QuoteAPI.OnInitialized += OnInitialized;
			QuoteAPI.OnQuoteData += OnQuoteData;
			QuoteAPI.OnGreeksData += OnGreeksData;
			SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
			TradeAPI.OnPosition += OnPosition;
			TradeAPI.OnGrpAcctPosition += OnGrpAcctPosition;
			CanOpenVolumeUpdateEventPlatform.Subscribe(CanOpenVolumeUpdate);
		}

		private void SymbolInfoService_SymbolInfoUpdate()
		{
			view.OnSymbolClassificationsUpdate();
		}

		/// <summary>
		/// Detaches exactly the handlers attached in SetServiceEvents.
		/// </summary>
		public void UnSetServiceEvents()
		{
			QuoteAPI.OnInitialized -= OnInitialized;
			QuoteAPI.OnQuoteData -= OnQuoteData;
			QuoteAPI.OnGreeksData -= OnGreeksData;
			SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
			CanOpenVolumeUpdateEventPlatform.Unsubscribe(CanOpenVolumeUpdate);
			TradeAPI.OnPosition -= OnPosition;
			TradeAPI.OnGrpAcctPosition -= OnGrpAcctPosition;
		}

		protected void OnInitialized()
		{
		}

		/// <summary>
		/// Group-account position update; only the selected account and current symbol are used,
		/// and net close is enabled whenever there is any long or short quantity.
		/// </summary>
		private void OnGrpAcctPosition(Position position, string txid, bool isLast)
		{
			if (SelectTradingAccount == null)
				return;
			if (position.BrokerID != SelectTradingAccount.BrokerId || position.AccountID != SelectTradingAccount.AccountId)
				return;
			if (position.Symbol != Symbol)
				return;

			SumLongQty = position.SumLongQty;
			SumShortQty = position.SumShortQty;
			if (SumLongQty > 0 || SumShortQty > 0)
			{
				EnableCloseNetQty = true;
			}
			else
			{
				EnableCloseNetQty = false;
			}
			FloatProfitByDate = position.FloatProfitByDateString;
		}

		/// <summary>
		/// Single-account position update; unlike the group handler, net close stays off when long
		/// equals short, since the net is zero. Example: 3 long and 3 short leaves it disabled, 3
		/// long and 1 short enables it.
		/// </summary>
		private void OnPosition(Position position, string txid, bool isLast)
		{
			if (SelectTradingAccount == null)
				return;
			if (position.BrokerID != SelectTradingAccount.BrokerId || position.AccountID != SelectTradingAccount.AccountId)
				return;
			if (position.Symbol != Symbol)
				return;

			SumLongQty = position.SumLongQty;
			SumShortQty = position.SumShortQty;
			if (SumLongQty > 0 || SumShortQty > 0)
			{
				if (SumLongQty == SumShortQty)
				{
					EnableCloseNetQty = false;
				}
				else
				{
					EnableCloseNetQty = true;
				}
			}
			else
			{
				EnableCloseNetQty = false;
			}
			FloatProfitByDate = position.FloatProfitByDateString;
		}

		/// <summary>
		/// Quote handler for the subscribed symbol; quotes for other symbols or null quotes are
		/// ignored, and any exception is traced instead of reaching the quote service.
		/// </summary>
		private void OnQuoteData(string symbol, QuoteData quote)
		{
			try
			{
				if (symbol != Symbol || quote == null)
					return;

				// Bid and Ask setters may start a can-open volume query as a side effect.
				Bid = quote.Bid;
				Ask = quote.Ask;
				TradingPrice = quote.TradingPrice;

				BidString = quote.BidString;
				AskString = quote.AskString;
				TradingPriceString = quote.TradingPriceString;

				// After ClearSymbolData sets Price and Price2 to 0, the first quote seeds both
				// with the last trade price; a price already typed by the user is kept.
				if (Price <= 0)
				{
					Price = TradingPrice;
				}
				if (Price2 <= 0)
				{
					Price2 = TradingPrice;
				}

				BidVolume = quote.BidVolume;
				AskVolume = quote.AskVolume;
				// A long.MinValue trade volume, used as a missing value, is shown as 0.
				TradeVolume = quote.TradeVolume == long.MinValue ? 0 : quote.TradeVolume;

				ChangeBuySellPriceByOrderType();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void OnGreeksData(string symbol, GreeksData greeks)
		{
			try
			{
				if (symbol != Symbol)
					return;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Resets quote-driven and price fields when the symbol changes: quote prices go to
		/// long.MinValue, order prices to 0 so the next quote can seed them, and can-open volumes
		/// to -1 so they are queried again.
		/// </summary>
		public void ClearSymbolData()
		{
			//清空計價
			Bid = long.MinValue;
			Ask = long.MinValue;
			TradingPrice = long.MinValue;

			BidString = "";
			AskString = "";
			TradingPriceString = "";

			Price = 0;
			Price2 = 0;
			Qty = 1;

			BidVolume = 0;
			AskVolume = 0;
			TradeVolume = 0;

			FloatProfitByDate = "";
			FloatProfitByTrade = "";

			// -1 marks both volumes unknown, which lets QueryCanOpenVolume ask for them for the
			// new symbol.
			CanBuyQty = -1;
			CanSellQty = -1;
		}

		/// <summary>
		/// Clears what depends on the account; quote and price fields are kept.
		/// </summary>
		public void ClearAccountData()
		{
			CanBuyQty = -1;
			CanSellQty = -1;
			SumLongQty = 0;
			SumShortQty = 0;
			FloatProfitByDate = "";
			FloatProfitByTrade = "";
		}

		/// <summary>
		/// Always clears symbol data, even for an empty symbol, before unsubscribing through the
		/// quote service.
		/// </summary>
		public void UnSubSymbol(string symbol)
		{
			ClearSymbolData();

			if (!string.IsNullOrEmpty(symbol))
			{
				QuoteAPI.UnSubSymbol(symbol);
			}
		}

		/// <summary>
		/// Subscribes quotes for a non-empty symbol and, once the UI is idle, hides the
		/// position-effect combo for symbols starting with "TC.S".
		/// </summary>
		public void SubSymbol(string symbol)
		{
			if (!string.IsNullOrEmpty(symbol))
			{
				QuoteAPI.SubSymbol(symbol);
			}

			if (view != null)
			{
				view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
				{
					// Reads the Symbol property when the queued work runs, not the argument passed
					// in.
					if (Symbol.StartsWith("TC.S"))
					{
						view.comboBox_positionEffect.Visibility = Visibility.Collapsed;
					}
					else
					{
						view.comboBox_positionEffect.Visibility = Visibility.Visible;
					}
				}));
			}
		}

		/// <summary>
		/// Rebuilds the order-type list from the account's rules for the current symbol, then
		/// selects the first entry so the time-in-force list and price inputs follow.
		/// </summary>
		public void GetOrderTypeMatrix()
		{
			try
			{
				dict_orderTypeMatrix.Clear();

				string brokerId = "", accountId = "";
				if (SelectTradingAccount != null)
				{
					brokerId = SelectTradingAccount.BrokerId;
					accountId = SelectTradingAccount.AccountId;
				}
				if (!string.IsNullOrEmpty(Symbol))
				{
					// The rule text is upper-cased and read as "TYPE:TIF,TIF;TYPE:TIF;", e.g.
					// "LIMIT:ROD,IOC;MARKET:IOC" gives LIMIT→[ROD, IOC] and MARKET→[IOC]. Without
					// a selected account, empty broker and account ids are passed.
					var orderTypeMatrix = AccountAPI.GetTimeInForce(brokerId, accountId, Symbol).ToUpper();
					commonLogs.Debug(this, "[GetOrderTypeMatrix] BrokerId=" + brokerId + " AccountId=" + accountId + " Symbol=" + Symbol + " orderTypeMatrix=" + orderTypeMatrix);
					foreach (var ot in orderTypeMatrix.Split(';'))
					{
						if (ot != "")
						{
							// Each non-empty entry must contain a colon; one that does not throws
							// here and the catch below logs it, before ListOrderType is cleared.
							string[] option = ot.Split(':');
							var tifs = option[1].Split(',').ToList();
							dict_orderTypeMatrix[option[0]] = tifs;
						}
					}
				}

				// HIT, JOIN and LAST exist only as price styles of a limit order, so they are
				// added whenever LIMIT is allowed and share its time-in-force list.
				if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
				{
					dict_orderTypeMatrix["HIT"] = dict_orderTypeMatrix["LIMIT"];
					dict_orderTypeMatrix["JOIN"] = dict_orderTypeMatrix["LIMIT"];
					dict_orderTypeMatrix["LAST"] = dict_orderTypeMatrix["LIMIT"];
				}

				// Dropping the selection before clearing keeps the index from pointing into the
				// emptied list, and makes the later assignment of 0 a real change so the setter
				// recomputes everything even if 0 was selected before.
				OrderTypeIndex = -1;
				ListOrderType.Clear();
				// Each rule name becomes an item whose Tag is the numeric code used by
				// OrderTypeIndex, NewOrder and CloseNetPosition; e.g. "STPLMT" becomes "4" and
				// "LAST" becomes "100".
				foreach (var item in dict_orderTypeMatrix.Keys)
				{
					ComboBoxItem cbi = new ComboBoxItem();
					cbi.FontSize = 13;
					switch (item)
					{
						case "MARKET":
							cbi.Tag = "1";
							break;

						case "LIMIT":
							cbi.Tag = "2";
							break;

						case "STOP":
							cbi.Tag = "3";
							break;

						case "STPLMT":
							cbi.Tag = "4";
							break;

						case "TSTOP":
							cbi.Tag = "5";
							break;

						case "TSTPLMT":
							cbi.Tag = "6";
							break;

						case "MIT":
							cbi.Tag = "7";
							break;

						case "LIT":
							cbi.Tag = "8";
							break;

						case "TLMT":
							cbi.Tag = "9";
							break;

						case "HIT":
							cbi.Tag = "10";
							break;

						case "JOIN":
							cbi.Tag = "11";
							break;

						case "DTS":
							cbi.Tag = "12";
							break;

						case "DTSL":
							cbi.Tag = "13";
							break;

						case "BE":
							cbi.Tag = "14";
							break;

						case "MID":
							cbi.Tag = "15";
							break;

						case "BST":
							cbi.Tag = "20";
							break;

						case "BSTL":
							cbi.Tag = "21";
							break;

						case "5LVLMKT":
							cbi.Tag = "22";
							break;

						case "5LVLMTL":
							cbi.Tag = "23";
							break;

						case "MTL":
							cbi.Tag = "24";
							break;

						case "MWP":
							cbi.Tag = "25";
							break;

						case "LAST":
							cbi.Tag = "100";
							break;
					}
					// Display text comes from the "OrderTypeDisplay." resource for the tag.
					cbi.Content = Func.GetResource("OrderTypeDisplay." + cbi.Tag, "").ToString();
					ListOrderType.Add(cbi);
				}

				// Selecting 0 runs the OrderTypeIndex setter, which rebuilds time in force and
				// price visibility; an empty rule set leaves -1 and empty tags.
				if (ListOrderType.Count > 0)
				{
					OrderTypeIndex = 0;
				}
				else
				{
					OrderTypeIndex = -1;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Buy and sell prices are both set to Price; called from the price setters, the order-type
		/// setter and each quote.
		/// </summary>
		private void ChangeBuySellPriceByOrderType()
		{
			try
			{
				BuyPrice = this.Price;
				SellPrice = this.Price;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Rebuilds the time-in-force list for the selected order type, then puts a hidden blank
		/// item first and selects index 1, which the TimeInForceIndex setter turns into a mirrored
		/// index 0.
		/// </summary>
		private void SetTimeInForceByOrderType()
		{
			try
			{
				// Deselect before clearing so the index never refers to a removed item.
				TimeInForceIndex = -1;
				ListTimeInForce.Clear();

				if (!string.IsNullOrEmpty(OrderTypeString))
				{
					// The key is OrderTypeString, the resource text for the tag, so a list is
					// found only when that text equals one of the upper-case rule names.
					if (dict_orderTypeMatrix.ContainsKey(OrderTypeString))
					{
						foreach (var item in dict_orderTypeMatrix[OrderTypeString])
						{
							ComboBoxItem cbi = new ComboBoxItem();
							cbi.FontSize = 13;
							switch (item)
							{
								case "ROD":
									cbi.Tag = "1";
									break;

								case "IOC":
									cbi.Tag = "2";
									break;

								case "FOK":
									cbi.Tag = "3";
									break;

								case "GTC":
									cbi.Tag = "4";
									break;

								case "GTD":
									cbi.Tag = "5";
									break;

								case "OPG":
									cbi.Tag = "6";
									break;

								case "TFXQ":
									cbi.Tag = "8";
									break;
							}
							cbi.Content = Func.GetResource("TimeInForce." + cbi.Tag + ".Show", "").ToString();
							ListTimeInForce.Add(cbi);
						}
					}
					else if (OrderTypeString == "LAST" || OrderTypeString == "MID" || OrderTypeString == "HIT" || OrderTypeString == "JOIN")
					{
						// When the type name itself has no entry, LAST, MID, HIT and JOIN borrow
						// the LIMIT time-in-force choices.
						if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
						{
							foreach (var item in dict_orderTypeMatrix["LIMIT"])
							{
								ComboBoxItem cbi = new ComboBoxItem();
								cbi.FontSize = 13;
								switch (item)
								{
									case "ROD":
										cbi.Tag = "1";
										break;

									case "IOC":
										cbi.Tag = "2";
										break;

									case "FOK":
										cbi.Tag = "3";
										break;

									case "GTC":
										cbi.Tag = "4";
										break;

									case "GTD":
										cbi.Tag = "5";
										break;

									case "OPG":
										cbi.Tag = "6";
										break;

									case "TFXQ":
										cbi.Tag = "8";
										break;
								}
								cbi.Content = Func.GetResource("TimeInForce." + cbi.Tag + ".Show", "").ToString();
								ListTimeInForce.Add(cbi);
							}
						}
					}
				}

				// Only a non-empty list gets the hidden placeholder; with no choices the selection
				// stays -1 and TimeInForceTag stays empty, which blocks NewOrder.
				if (ListTimeInForce.Count > 0)
				{
					ComboBoxItem cbi = new ComboBoxItem();
					cbi.FontSize = 13;
					cbi.Content = "";
					cbi.Tag = "";
					cbi.Visibility = Visibility.Collapsed;
					ListTimeInForce.Insert(0, cbi);

					// Selecting 1 makes the setter copy item 1 into item 0 and then move the
					// selection to 0.
					TimeInForceIndex = 1;
				}
				else
				{
					TimeInForceIndex = -1;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Builds the open/close choices from the instrument's position-effect codes and the
		/// symbol's exchange, then selects the first one.
		/// </summary>
		private void SetPositionEffectBySymbol()
		{
			try
			{
				PositionEffectIndex = -1;
				ListPositionEffect.Clear();

				// Codes are separated by ';'. For example "O;C" on a symbol outside SHFE and INE
				// gives Open ("0") and Close ("1"); an empty string is treated as both open and
				// close allowed.
				string positionEffect = Util.GetInstrumentInfo(Symbol).PositionEffect;
				string[] pes = positionEffect.Split(';');
				ComboBoxItem item = null;
				// "A" or "AC" adds the automatic choice, tag "4", which NewOrder sends as
				// OpenCloseType.None.
				if (pes.Contains("A") || pes.Contains("AC"))//自動(同時允許送出開平倉)
				{
					item = new ComboBoxItem();
					item.FontSize = 13;
					item.Tag = "4";
					item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
					ListPositionEffect.Add(item);
				}

				if (pes.Contains("O") || positionEffect == "")//開倉
				{
					item = new ComboBoxItem();
					item.FontSize = 13;
					item.Tag = "0";
					item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
					ListPositionEffect.Add(item);
				}
				if (pes.Contains("C") || positionEffect == "")//平倉
				{
					// For these exchanges closing is split into close-today ("2") and
					// close-yesterday ("3") instead of a single close ("1").
					if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))//上期所/能源所，需要區分平今倉平昨倉
					{
						item = new ComboBoxItem();
						item.FontSize = 13;
						item.Tag = "2";//平今倉
						item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
						ListPositionEffect.Add(item);
						item = new ComboBoxItem();
						item.FontSize = 13;
						item.Tag = "3";//平昨倉
						item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
						ListPositionEffect.Add(item);
					}
					else
					{
						item = new ComboBoxItem();
						item.FontSize = 13;
						item.Tag = "1";//平倉
						item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
						ListPositionEffect.Add(item);
					}
				}
				// Call option symbols on these exchanges (containing ".C.") also get the two
				// exercise close choices, "10" and "11"; the PositionEffectIndex setter disables
				// Buy for "10" and Sell for "11".
				if (Symbol.StartsWith("TC.O.SSE.") || Symbol.StartsWith("TC.O.SZSE."))//上交所/深交所期權
				{
					//如果是權利單則需要區分行權平倉/放棄行權平倉
					if (Symbol.Contains(".C."))
					{
						item = new ComboBoxItem();
						item.FontSize = 13;
						item.Tag = "10";//行權平倉
						item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
						ListPositionEffect.Add(item);
						item = new ComboBoxItem();
						item.FontSize = 13;
						item.Tag = "11";//放棄行權平倉
						item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
						ListPositionEffect.Add(item);
					}
				}

				// Going from -1 to 0 always fires the setter, so PositionEffectTag and the
				// Buy/Sell enables are refreshed.
				if (ListPositionEffect.Count > 0)
				{
					PositionEffectIndex = 0;
				}
				else
				{
					PositionEffectIndex = -1;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Steps Qty by QtyIncrement for direction 1 or -1 and ignores other values. The floor is
		/// 1: Qty 3 with increment 5 stepped down gives -2, which is reset to 1.
		/// </summary>
		public void ChangeQty(int direction)
		{
			try
			{

				if (direction == 1)
				{
					Qty += QtyIncrement;
				}
				else if (direction == -1)
				{
					Qty -= QtyIncrement;
				}

				if (Qty <= 0)
				{
					Qty = 1;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Moves Price one tick up or down; if the instrument's tick size text does not parse,
		/// nothing changes.
		/// </summary>
		public void ChangePrice(int direction)
		{
			try
			{
				string tickSize = Util.GetInstrumentInfo(Symbol).TickSize;

				decimal tickSizeData;
				if (decimal.TryParse(tickSize, out tickSizeData))
				{
					// Scaled like the prices: a tick size of "0.5" becomes 5000000000, so one step
					// moves a price of 12.5 to 13.0.
					tickSizeData = tickSizeData * 10000000000m;

					if (direction == 1)
					{
						Price += (long)tickSizeData;
					}
					else if (direction == -1)
					{
						Price -= (long)tickSizeData;
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Same tick stepping as ChangePrice, applied to the second price.
		/// </summary>
		public void ChangePrice2(int direction)
		{
			try
			{
				string tickSize = Util.GetInstrumentInfo(Symbol).TickSize;

				decimal tickSizeData;
				if (decimal.TryParse(tickSize, out tickSizeData))
				{
					tickSizeData = tickSizeData * 10000000000m;

					if (direction == 1)
					{
						Price2 += (long)tickSizeData;
					}
					else if (direction == -1)
					{
						Price2 -= (long)tickSizeData;
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 0 copies Bid, 1 the last trade price, 2 Ask into Price; other values leave Price
		/// unchanged.
		/// </summary>
		public void SetPrice(int price_type)
		{
			try
			{
				if (price_type == 0)//Bid
				{
					Price = Bid;
				}
				else if (price_type == 1)//Trading
				{
					Price = TradingPrice;
				}
				else if (price_type == 2)//Ask
				{
					Price = Ask;
				}
				// Price2 follows Price whatever price_type was passed, so both inputs start equal.
				Price2 = Price;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		//오더
		public void NewOrder(int Side)
		{
			// Builds one order from the current selections and sends it; Side 1 is buy and 2 is
			// sell. Any missing selection or other side value only logs a debug line and sends
			// nothing.
			try
			{
				// The checks run in this order and stop at the first empty value, so the debug log
				// names only the first missing input.
				if (string.IsNullOrEmpty(Symbol))
				{
					commonLogs.Debug("[NewOrder] Symbol error");
					return;
				}
				if (SelectTradingAccount == null)
				{
					commonLogs.Debug("[NewOrder] SelectTradingAccount error");
					return;
				}
				if (string.IsNullOrEmpty(OrderTypeTag))
				{
					commonLogs.Debug("[NewOrder] OrderTypeTag error");
					return;
				}
				if (string.IsNullOrEmpty(TimeInForceTag))
				{
					commonLogs.Debug("[NewOrder] TimeInForceTag error");
					return;
				}
				if (string.IsNullOrEmpty(PositionEffectTag))
				{
					commonLogs.Debug("[NewOrder] PositionEffectTag error ");
					return;
				}

				// UserKey3 marks orders sent from this ticket with a plain string, while
				// CloseNetPosition sends the same marker wrapped in JSON.
				OrderData order = new OrderData();

				//自訂私有欄位
				order.UserKey3 = "OrderTicketView";

				order.Symbol = Symbol;

				order.BrokerId = SelectTradingAccount.BrokerId;
				order.AccountId = SelectTradingAccount.AccountId;

				order.OrderQty = Qty;

				if (Side == 1)
				{
					order.BSType = BSType.Buy;
				}
				else if (Side == 2)
				{
					order.BSType = BSType.Sell;
				}
				else
				{
					commonLogs.Debug("[NewOrder] Side error");
					return;
				}

				// Tags follow the codes built in SetTimeInForceByOrderType; a tag with no branch
				// here leaves the order's default time in force.
				if (TimeInForceTag == "1")
				{
					order.TimeInForce = TimeInForce.ROD;
				}
				else if (TimeInForceTag == "2")
				{
					order.TimeInForce = TimeInForce.IOC;
				}
				else if (TimeInForceTag == "3")
				{
					order.TimeInForce = TimeInForce.FOK;
				}
				else if (TimeInForceTag == "4")
				{
					order.TimeInForce = TimeInForce.GTC;
				}
				else if (TimeInForceTag == "5")
				{
					order.TimeInForce = TimeInForce.GTD;
				}
				else if (TimeInForceTag == "6")
				{
					order.TimeInForce = TimeInForce.OPG;
				}
				else if (TimeInForceTag == "8")
				{
					order.TimeInForce = TimeInForce.TFXQ;
				}

				// Position-effect tags map to OpenCloseType; "4" means automatic and sends None,
				// and an unmatched tag leaves the default.
				if (PositionEffectTag == "0")
				{
					order.OpenClose = OpenCloseType.Open;
				}
				else if (PositionEffectTag == "1")
				{
					order.OpenClose = OpenCloseType.Close;
				}
				else if (PositionEffectTag == "2")
				{
					order.OpenClose = OpenCloseType.CloseToday;
				}
				else if (PositionEffectTag == "3")
				{
					order.OpenClose = OpenCloseType.CloseYesterday;
				}
				else if (PositionEffectTag == "4")//自動
				{
					order.OpenClose = OpenCloseType.None;
				}
				else if (PositionEffectTag == "5")
				{
					order.OpenClose = OpenCloseType.CloseCoverExercise;
				}
				else if (PositionEffectTag == "10")//行權平倉
				{
					order.OpenClose = OpenCloseType.ExerciseClose;
				}
				else if (PositionEffectTag == "11")//放棄行權平倉
				{
					order.OpenClose = OpenCloseType.GiveUpExerciseClose;
				}
				// Prices are sent as display strings, not scaled longs. Stop-style types take the
				// stop from PriceString, and the two-price types 4, 8 and 400 take the limit from
				// PriceString2.
				switch (OrderTypeTag)
				{
					case "1"://市價單(Market)
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MARKET;
						break;

					case "2"://限價單 (Limit 限價)
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
						order.DisplayPrice = PriceString;
						break;

					case "3"://停損單(STOP 限價否)
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.STOP;
						order.StopPrice = PriceString;
						break;

					case "4"://停損限價單(Stop Limit)
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.STOPLIMIT;
						order.StopPrice = PriceString;
						order.DisplayPrice = PriceString2;
						break;

					case "5"://移動停損單
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TSTOP;
						break;

					case "6"://移動停損限價單
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TSTPLMT;
						break;

					case "7"://市價若觸及單
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MIT;
						order.StopPrice = PriceString;
						break;

					case "8"://限價若觸及單
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIT;
						order.StopPrice = PriceString;
						order.DisplayPrice = PriceString2;
						break;

					case "9"://條件限價單
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TLMT;
						break;

					// HIT is sent as a limit order at the opposite side of the book: a buy at
					// "ASK+0T", a sell at "BID+0T".
					case "10"://HIT盤口掛單
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
						if (order.BSType == BSType.Buy)
						{
							order.DisplayPrice = "ASK+0T";
						}
						else
						{
							order.DisplayPrice = "BID+0T";
						}
						break;

					// JOIN is sent as a limit order on its own side of the book: a buy at
					// "BID+0T", a sell at "ASK+0T".
					case "11"://JOIN盤口掛單
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
						if (order.BSType == BSType.Buy)
						{
							order.DisplayPrice = "BID+0T";
						}
						else
						{
							order.DisplayPrice = "ASK+0T";
						}
						break;

					case "12"://移動停損單
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.DTS;
						break;

					case "13"://移動停損限價單
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.DTSL;
						break;

					case "14"://止損平倉
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.BE;
						break;

					case "15":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MID;
						break;

					// These types are sent with a display price of "0" instead of a typed price.
					case "20":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.BST;
						order.DisplayPrice = "0";
						break;

					case "21":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.BSTL;
						order.DisplayPrice = "0";
						break;

					case "22":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LVL5MKT;
						order.DisplayPrice = "0";
						break;

					case "23":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LVL5MKTL;
						order.DisplayPrice = "0";
						break;

					case "24":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MTL;
						order.DisplayPrice = "0";
						break;

					case "25":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MWP;
						break;

					// The LAST choice is sent as a limit order priced at "LAST+0T".
					case "100"://LAST
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
						order.DisplayPrice = "LAST+0T";
						break;

					case "300":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.STOP;
						break;

					case "400":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.STOPLIMIT;
						order.StopPrice = PriceString;
						order.DisplayPrice = PriceString2;
						break;

					case "1000":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
						break;

					case "1100":
						order.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
						break;
				}

				// The order is logged after sending; an exception from building or sending it is
				// logged as an error and not rethrown.
				TradeAPI.SendOrder(order);

				commonLogs.Debug(this, "[NewOrder] Symbol=" + order.Symbol + " BrokerId=" + order.BrokerId + " AccountId=" + order.AccountId + " OrderQty=" + order.OrderQty + " BSType=" + order.BSType + " OrderType=" + order.OrderType + " TimeInForce=" + order.TimeInForce + " OpenClose=" + order.OpenClose + " DisplayPrice=" + order.DisplayPrice + " StopPrice=" + order.StopPrice + " StopLossPrice=" + order.StopLossPrice + " TakeProfitPrice=" + order.TakeProfitPrice);
			}
			catch (Exception ex)
			{
				commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Requests positions for the current symbol and account; results arrive through OnPosition
		/// or OnGrpAcctPosition, which set EnableCloseNetQty again.
		/// </summary>
		public void QueryPosition()
		{
			// Net close stays disabled until a position callback shows quantity.
			EnableCloseNetQty = false;
			if (SelectTradingAccount != null && !string.IsNullOrEmpty(Symbol))
			{
				// The third dot-separated part of the symbol is passed along, e.g. "SSE" from
				// "TC.S.SSE.600000"; a symbol with fewer than three parts throws here.
				string strReserved = Symbol.Split('.')[2];
				// Group accounts are queried through the group position call, which answers
				// through OnGrpAcctPosition.
				if (SelectTradingAccount.AccountGroupType == AccountGroupType.Group)
				{
					TradeAPI.QueryGrpAcctPosition(strReserved, SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, new HashSet<string>() { Symbol }, string.Empty);
				}
				else
				{
					TradeAPI.QueryPosition(strReserved, SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, new HashSet<string>() { Symbol }, string.Empty);
				}
			}
		}

		/// <summary>
		/// Asks the order service to close the net position of the current symbol, using the
		/// selected order type and time in force with no price or quantity; without an account or
		/// symbol nothing is sent.
		/// </summary>
		public void CloseNetPosition()
		{
			if (SelectTradingAccount != null && !string.IsNullOrEmpty(Symbol))
			{
				// Unmatched or empty tags fall back to the enum defaults, so a close can be sent
				// even with nothing selected.
				TimeInForce timeInForce = default(TimeInForce);
				if (TimeInForceTag == "1")
				{
					timeInForce = TimeInForce.ROD;
				}
				else if (TimeInForceTag == "2")
				{
					timeInForce = TimeInForce.IOC;
				}
				else if (TimeInForceTag == "3")
				{
					timeInForce = TimeInForce.FOK;
				}
				else if (TimeInForceTag == "4")
				{
					timeInForce = TimeInForce.GTC;
				}
				else if (TimeInForceTag == "5")
				{
					timeInForce = TimeInForce.GTD;
				}
				else if (TimeInForceTag == "6")
				{
					timeInForce = TimeInForce.OPG;
				}
				else if (TimeInForceTag == "8")
				{
					timeInForce = TimeInForce.TFXQ;
				}

				Puzzle.Predefine.Enum.Services.Order.OrderType orderType = default(Puzzle.Predefine.Enum.Services.Order.OrderType);
				switch (this.OrderTypeTag)
				{
					case "1":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MARKET;
						break;

					case "2":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
						break;

					case "3":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.STOP;
						break;

					case "4":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.STOPLIMIT;
						break;

					case "5":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TSTOP;
						break;

					case "6":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TSTPLMT;
						break;

					case "7":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MIT;
						break;

					case "8":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIT;
						break;

					case "9"://條件限價單

						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.TLMT;
						break;

					// Here tags 10 and 11 map to the HIT and JOIN order types, whereas NewOrder
					// sends them as LIMIT with a book price.
					case "10":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.HIT;
						break;

					case "11":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.JOIN;
						break;

					case "12":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.DTS;
						break;

					case "13":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.DTSL;
						break;

					case "14":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.BE;
						break;

					case "15":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MID;
						break;

					case "20":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.BST;
						break;

					case "21":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.BSTL;
						break;

					case "22":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LVL5MKT;
						break;

					case "23":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LVL5MKTL;
						break;

					case "24":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MTL;
						break;

					case "25":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MWP;
						break;

					case "100":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
						break;

					case "300":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.STOP;
						break;

					case "400":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.STOPLIMIT;
						break;

					case "1000":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
						break;

					case "1100":
						orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
						break;
				}

				// The marker is passed as the JSON text {"UserKey3":"OrderTicketView"}.
				JObject jObject = new JObject();
				jObject["UserKey3"] = "OrderTicketView";
				string userKey3 = jObject.ToString(Formatting.None);
				TradeAPI.CloseNetPosition(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol, orderType, timeInForce, userKey3);
			}
		}

		/// <summary>
		/// Cancels the most recent order for this account and symbol through the order service;
		/// does nothing without both.
		/// </summary>
		public void CancelLast()
		{
			if (SelectTradingAccount != null && !string.IsNullOrEmpty(Symbol))
			{
				TradeAPI.CancelLastOne(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol);
			}
		}

		/// <summary>
		/// Cancels all orders for this account and symbol; does nothing without both.
		/// </summary>
		public void CancelAll()
		{
			if (SelectTradingAccount != null && !string.IsNullOrEmpty(Symbol))
			{
				TradeAPI.CancelAllOrders(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol);
			}
		}

		/// <summary>
		/// Parses a decimal string, returning long.MinValue as a sentinel when it does not parse,
		/// e.g. "" or "-".
		/// </summary>
		private decimal GetRealDecimalPrice(string str)
		{
			decimal price;
			if (decimal.TryParse(str, out price))
			{
				return price;
			}
			else
			{
				return long.MinValue;
			}
		}

		/// <summary>
		/// Chooses the account for this ticket: a broker and account preset on the view win over
		/// the account argument and are used once, and with a symbol set the order types, trade
		/// preferences and positions are reloaded.
		/// </summary>
		public void SetAccount(TradingAccount account, Guid guid)
		{
			ClearAccountData();

			// Setting null first makes the setter fire again even when the same account is chosen,
			// so volumes and positions are always re-queried.
			SelectTradingAccount = null;
			//多開時必須這樣才能選到正確的帳號
			if (!string.IsNullOrEmpty(view.m_broker) && !string.IsNullOrEmpty(view.m_account))
			{
				// Looks for the preset pair in the service's account list; if none matches,
				// SelectTradingAccount stays null.
				foreach (TradingAccount data in GetTradingAccount())
				{
					if (data.BrokerId == view.m_broker && data.AccountId == view.m_account)
					{
						if (SelectTradingAccount == null || SelectTradingAccount != data)
						{
							view.SetAccount(data);
						}
						SelectTradingAccount = data;
						break;
					}
				}

				// The preset is cleared so later calls use the account argument.
				view.m_broker = "";
				view.m_account = "";
			}
			else
			{
				SelectTradingAccount = account;
			}

			// GetOrderTypeMatrix runs before the preferences so the preferred order type, selected
			// through the dispatcher, can be found in the rebuilt list.
			if (SelectTradingAccount != null && !string.IsNullOrEmpty(Symbol))
			{
				GetOrderTypeMatrix();

				GetTradePreferenceSetting(Symbol, true, false);

				QueryPosition();
			}
		}

		/// <summary>
		/// Returns the order service's account list directly.
		/// </summary>
		public List<TradingAccount> GetTradingAccount()
		{
			return TradeAPI.GetTradingAccount();
		}

		/// <summary>
		/// Publishes can-open volume queries for sides whose value is unknown; answers come back
		/// through CanOpenVolumeUpdate.
		/// </summary>
		private void QueryCanOpenVolume()
		{
			if (SelectTradingAccount != null && !string.IsNullOrEmpty(Symbol))
			{
				// Only a negative value is queried, so a known volume is not asked for again until
				// ClearSymbolData or ClearAccountData resets it to -1.
				if (CanBuyQty < 0)
				{
					if (Ask > 0)
					{
						// The price is sent unscaled: an Ask of 125000000000 is sent as 12.5.
						// Without a positive ask the buy value stays unknown.
						var queue_input = Tuple.Create(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol, QueryCanOpenVolumeTxid, BSType.Buy, Ask / 10000000000m);

						QueryCanOpenVolumeEventPlatform.Publish(queue_input);
					}
					else
					{
						CanBuyQty = -1;
					}
				}

				if (CanSellQty < 0)
				{
					if (Bid > 0)
					{
						var queue_input = Tuple.Create(SelectTradingAccount.BrokerId, SelectTradingAccount.AccountId, Symbol, QueryCanOpenVolumeTxid, BSType.Sell, Bid / 10000000000m);
						QueryCanOpenVolumeEventPlatform.Publish(queue_input);
					}
					else
					{
						CanSellQty = -1;
					}
				}
			}
			else
			{
				// Without an account or symbol both volumes are marked unknown.
				CanBuyQty = -1;
				CanSellQty = -1;
			}
		}

		//將HOT格式代號轉換成真實期貨代號
		private string ConvertFromHOT(string strSymbol)
		{
			// Resolves a HOT alias to the real contract and records which alias was used in IsHOT;
			// other symbols are returned unchanged with IsHOT set to 0.
			string hot = strSymbol;
			IsHOT = 0;

			var symbellist = strSymbol.Split('.');
			// The fifth dot-separated part marks the alias: "TC.F.SHFE.rb.HOT" sets IsHOT to 1 and
			// returns the instrument's HotMonth, and ".HOT2" returns HotMonth2.
			if (symbellist.Length > 4)
			{
				if (symbellist[4] == "HOT")
				{
					IsHOT = 1;

					hot = Util.GetInstrumentInfo(strSymbol).HotMonth;
				}
				else if (symbellist[4] == "HOT2")
				{
					IsHOT = 2;

					hot = Util.GetInstrumentInfo(strSymbol).HotMonth2;
				}
			}

			return hot;
		}

		//將真實期貨代號轉換成HOT格式代號
		public string ConvertToHOT(string strSymbol)
		{
			// Reverses ConvertFromHOT for a symbol with at least five parts when IsHOT is set,
			// putting the alias back in place of the fifth part.
			string hot = strSymbol;
			if (IsHOT > 0)
			{
				var symbellist = hot.Split('.');
				if (symbellist.Length > 4)
				{
					string hot_month = symbellist[4];

					if (IsHOT == 1)
					{
						// Replace changes every occurrence of "." followed by the fifth part, not
						// only the last one.
						hot = hot.Replace("." + hot_month, ".HOT");
					}
					else if (IsHOT == 2)
					{
						hot = hot.Replace("." + hot_month, ".HOT2");
					}
				}
			}

			return hot;
		}

		//读取交易偏好
		public void GetTradePreferenceSetting(string symbol, bool change_order_type, bool change_qty)
		{
			// Loads trade preferences for the symbol's kind from two INI files and applies them:
			// PRICE picks an order type when change_order_type is true, ORDER_QTY sets Qty when
			// change_qty is true, and CHANGE_QTY always sets QtyIncrement.
			try
			{
				string sectionkey = "";
				// The section is chosen by prefix: "TC.F" futures, "TC.O." options, "TC.S."
				// stocks, bonds or two specific repo prefixes by bond type; other symbols leave it
				// empty.
				if (symbol.StartsWith("TC.F"))//期货
				{
					sectionkey = "FUTURE";
				}
				else if (symbol.StartsWith("TC.O."))//期权
				{
					sectionkey = "OPTION";
				}
				else if (symbol.StartsWith("TC.S."))//股票
				{
					// An empty bond type means a plain stock, "0" a bond, and "1" one of the two
					// listed prefixes; any other value leaves the section empty.
					string bondstype = Util.GetBondsType(symbol);
					if (bondstype == "")
					{
						sectionkey = "STOCK";
					}
					else if (bondstype == "0")
					{
						sectionkey = "BOND";
					}
					else if (bondstype == "1")
					{
						if (symbol.Contains("TC.S.SSE.204"))
						{
							sectionkey = "TC.S.SSE.204";
						}
						else if (symbol.Contains("TC.S.SZSE.131"))
						{
							sectionkey = "TC.S.SZSE.131";
						}
					}
				}

				Func.SystemLogger(Define.LogStatus.INFO, this, "[GetTradePreferenceSetting] Symbol = " + symbol + ", change_order_type = " + change_order_type + " change_qty=" + change_qty + " sectionkey = " + sectionkey);


				//读取accmgr/TradePreference_default.ini
				#region
				string defaultini = Prop.AppManagerPath + "TradePreference_default.ini";
				// Without a configured manager path the file is looked for in the current
				// directory.
				if (string.IsNullOrEmpty(Prop.AppManagerPath))
					defaultini = Directory.GetCurrentDirectory() + "\\TradePreference_default.ini";

				Dictionary<string, string> dic_child = new Dictionary<string, string>();
				Dictionary<string, Dictionary<string, string>> dic_default = new Dictionary<string, Dictionary<string, string>>();
				// Each section of the default file becomes a dictionary of its keys, with values
				// read through Util.ReadValue.
				if (File.Exists(defaultini))
				{
					var sections = Util.ReadSections(defaultini);
					if (sections != null)
					{
						foreach (var section in sections.ToList())
						{
							//获取key
							var keys = Util.ReadKeys(section, defaultini);
							if (keys != null)
							{
								dic_child = new Dictionary<string, string>();
								foreach (var key in keys.ToList())
								{
									//获取值
									dic_child[key] = Util.ReadValue(sectionkey, key, defaultini, "");
								}
								dic_default[section] = dic_child;
							}
						}
					}
				}
				#endregion

				//读取accmgr/TradePreference.ini
				#region
				string userini = Prop.AppManagerPath + "TradePreference.ini";
				if (string.IsNullOrEmpty(Prop.AppManagerPath))
					userini = Directory.GetCurrentDirectory() + "\\TradePreference.ini";
				// User file sections are read after the defaults, so a user section replaces the
				// whole default section of the same name.
				if (File.Exists(userini))
				{
					var sections = Util.ReadSections(userini);
					if (sections != null)
					{
						foreach (var section in sections.ToList())
						{
							//获取key
							var keys = Util.ReadKeys(section, userini);
							if (keys != null)
							{
								dic_child = new Dictionary<string, string>();
								foreach (var key in keys.ToList())
								{
									//获取值
									dic_child[key] = Util.ReadValue(section, key, userini, "");
								}
								dic_default[section] = dic_child;
							}
						}
					}
				}
				#endregion

				string PRICE = "";
				string ORDER_QTY = "";
				string CHANGE_QTY = "";
				dic_child = new Dictionary<string, string>();
				// Without a matching section, all three settings stay empty and the defaults below
				// apply.
				if (dic_default.ContainsKey(sectionkey))//使用用户自定义
				{
					dic_child = dic_default[sectionkey];
					if (dic_child.ContainsKey("PRICE"))//期货默认最新价
					{
						PRICE = dic_child["PRICE"];
					}
					if (dic_child.ContainsKey("ORDER_QTY"))//期货默认数量
					{
						ORDER_QTY = dic_child["ORDER_QTY"];
					}
					if (dic_child.ContainsKey("CHANGE_QTY"))//增减数量
					{
						CHANGE_QTY = dic_child["CHANGE_QTY"];
					}
				}

				Func.SystemLogger(Define.LogStatus.INFO, this, "[GetTradePreferenceSetting] CHANGE_QTY = " + CHANGE_QTY);
				Func.SystemLogger(Define.LogStatus.INFO, this, "[GetTradePreferenceSetting] ORDER_QTY = " + ORDER_QTY);
				Func.SystemLogger(Define.LogStatus.INFO, this, "[GetTradePreferenceSetting] PRICE = " + PRICE);

				if (change_order_type)
				{
					string order_type = "";
					// PRICE "0" selects limit (tag "2"), "1" JOIN ("11"), "2" HIT ("10"), "3" last
					// ("100"); other values leave the order type alone.
					if (PRICE == "0")
					{
						order_type = "2";//限价单
					}
					else if (PRICE == "1")
					{
						order_type = "11"; //买一价（JOIN）
					}
					else if (PRICE == "2")
					{
						order_type = "10";//卖一价（HIT）
					}
					else if (PRICE == "3")
					{
						order_type = "100";

					}
					if (!string.IsNullOrEmpty(order_type))
					{
						// Selection is queued on the UI thread and searches the list as it is when
						// the work runs; if no item has the tag, the selection is unchanged.
						view.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
						{
							foreach (var item in ListOrderType)
							{
								if (item.Tag.ToString() == order_type)
								{
									this.OrderTypeIndex = ListOrderType.IndexOf(item);

									break;
								}
							}
						}));
					}
				}

				// A non-numeric ORDER_QTY throws in Convert.ToInt32, which the catch logs, and the
				// increment below is then not updated.
				if (change_qty)
				{
					if (ORDER_QTY != "")
					{
						Qty = Convert.ToInt32(ORDER_QTY);
					}
					else
					{
						Qty = 1;
					}
				}

				// An empty CHANGE_QTY resets the increment to 1; this runs whatever change_qty is.
				if (CHANGE_QTY != "")
				{
					QtyIncrement = Convert.ToInt32(CHANGE_QTY);
				}
				else
				{
					QtyIncrement = 1;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		#endregion Service control function
	}
}
