/*
 * View model for one row of a strategy order. It is bound to the grid through
 * INotifyPropertyChanged and holds the symbol, side, quantity, price type, quotes and execution
 * state. Creating the row or calling UpdateAccount finds the row's account through
 * Common.GetAccount, then builds two combo-box lists. The position-effect list comes from the
 * instrument's flags. The time-in-force list comes from the account service's order-type matrix.
 * Both lists are filled later on the view's dispatcher, so their selected index is set to -1 at
 * once and set again when the list has been rebuilt.
 */
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;
using static StrategyOrder.Common;

namespace StrategyOrder
{
	public class SymbolItem : INotifyPropertyChanged
	{
		#region Event
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Every setter returns early when the value is unchanged, so Notify only fires on a real
		/// change.
		/// </summary>
		protected void Notify(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
		}
		#endregion

		#region private variable
		private Views.StrategyOrderView view;

		private string _Guid = null;

		private string _Symbol = null;

		private string _ProductName = null;

		private int _PriceType = 0;

		private int _Qty = 1;

		private int _Side = 1;

		private int _ColorSide;

		private bool _EnableSliced = true;

		private bool _Selected = false;

		private string _Price = null;

		private string _TradingPrice = null;

		private string _Bid = null;

		private string _Ask = null;

		private string _AvgPrice = null;

		private int _CumQty = 0;

		private int _LeavesQty = 0;

		private int _ExecType = -1;

		private int _ColorExecType = -1;

		private int[] error_exectype = { 8, 10 };

		private DateTime _SendOrderTime;

		private TradingAccount _Account = null;

		private int _PositionEffectIndex = 0;

		private int _TimeInForceIndex = 0;

		/// <summary>
		/// Refers to the item itself, as set in the constructor, so bindings can reach the whole
		/// row through dataObj.
		/// </summary>
		private object _dataObj;

		/// <summary>
		/// Items carry a numeric code in Tag and a localized label in Content; the selected-index
		/// properties point into these lists.
		/// </summary>
		ObservableCollection<ComboBoxItem> _listTimeInForce = new ObservableCollection<ComboBoxItem>();

		ObservableCollection<ComboBoxItem> _listPositionEffect = new ObservableCollection<ComboBoxItem>();

		/// <summary>
		/// Maps an upper-case order type such as LIMIT to its allowed time-in-force names;
		/// GetOrderTypeMatrix fills it and SetTimeInForceByOrderType reads it.
		/// </summary>
		Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
		#endregion

		#region Construct
		/// <summary>
		/// The sign of qty sets the side, and its absolute value becomes the quantity. For example,
		/// qty -3 gives Qty 3, Side 2 and ColorSide 4. A qty of 0 counts as a sell with quantity 0.
		/// The fields are assigned directly, so no change notifications fire during construction.
		/// </summary>
		public SymbolItem(Views.StrategyOrderView view, string guid, string symbol, int qty, int pricetype, bool enablesliced)
		{
			_dataObj = this;
			this.view = view;
			_Symbol = symbol;
			_Qty = Math.Abs(qty);
			_Side = ((qty > 0) ? 1 : 2);
			_PriceType = pricetype;
			_EnableSliced = enablesliced;
			_ProductName = Util.GetSymbolName(_Symbol);
			if (_Side == 1)
			{
				ColorSide = 3;
			}
			else if (_Side == 2)
			{
				ColorSide = 4;
			}
			// Resolves the account and starts building both combo lists straight away, so the view
			// must already have a dispatcher.
			UpdateAccount();
		}
		#endregion

		#region 資料屬性

		/// <summary>
		/// 列標題
		/// </summary>
		public string RowTitle
		{
			get
			{
				return "";
			}
			set { }
		}

		/// <summary>
		/// GUID
		/// </summary>
		public string Guid
		{
			get
			{
				return _Guid;
			}
			set
			{
				if (_Guid == value)
				{
					return;
				}
				_Guid = value;
				Notify("Guid");
			}
		}

		/// <summary>
		/// 商品代碼
		/// </summary>
		public string Symbol
		{
			get
			{
				return _Symbol;
			}
			set
			{
				if (_Symbol == value)
				{
					return;
				}
				_Symbol = value;
				Notify("Symbol");
			}
		}

		/// <summary>
		/// 商品名稱
		/// </summary>
		public string ProductName
		{
			get
			{
				return _ProductName;
			}
			set
			{
				if (_ProductName == value)
				{
					return;
				}
				_ProductName = value;
				Notify("ProductName");
			}
		}

		/// <summary>
		/// 價格類型 0-3: 限價類 4: 市價
		/// </summary>
		public int PriceType
		{
			get
			{
				return _PriceType;
			}
			set
			{
				if (_PriceType == value)
				{
					return;
				}
				_PriceType = value;
				Notify("PriceType");
				// A new price type can allow a different set of time-in-force values, so that list
				// is rebuilt.
				SetTimeInForceByOrderType();
			}
		}

		/// <summary>
		/// 數量
		/// </summary>
		public int Qty
		{
			get
			{
				return _Qty;
			}
			set
			{
				if (_Qty == value)
				{
					return;
				}
				_Qty = value;
				Notify("Qty");
			}
		}

		/// <summary>
		/// 方向 1: 買進 2: 賣出
		/// </summary>
		public int Side
		{
			get
			{
				return _Side;
			}
			set
			{
				if (_Side == value)
				{
					return;
				}
				_Side = value;
				Notify("Side");
				// SideString depends on Side, so a change to Side must also refresh the text.
				Notify("SideString");
			}
		}

		/// <summary>
		/// 方向文字
		/// </summary>
		public string SideString
		{
			get
			{
				return Side == 1 ? Func.GetResource("StrategyOrder.Buy", "Buy").ToString() : Func.GetResource("StrategyOrder.Sell", "Sell").ToString();
			}
			set { }
		}

		/// <summary>
		/// 選擇的顏色
		/// </summary>
		public int ColorSide
		{
			get
			{
				return _ColorSide;
			}
			set
			{
				if (_ColorSide == value)
				{
					return;
				}
				_ColorSide = value;
				Notify("ColorSide");
			}
		}

		/// <summary>
		/// 策略委託下單數量未滿下拆單
		/// </summary>
		public bool EnableSliced
		{
			get
			{
				return _EnableSliced;
			}
			set
			{
				if (_EnableSliced == value)
				{
					return;
				}
				_EnableSliced = value;
				Notify("EnableSliced");
			}
		}

		/// <summary>
		/// 選擇
		/// </summary>
		public bool Selected
		{
			get
			{
				return _Selected;
			}
			set
			{
				if (_Selected == value)
				{
					return;
				}
				_Selected = value;
				Notify("Selected");
			}
		}

		/// <summary>
		/// 發單時訂價
		/// </summary>
		public string Price
		{
			get
			{
				return _Price;
			}
			set
			{
				if (_Price == value)
				{
					return;
				}
				_Price = value;
				Notify("Price");
			}
		}

		/// <summary>
		/// 交易價
		/// </summary>
		public string TradingPrice
		{
			get
			{
				return _TradingPrice;
			}
			set
			{
				if (_TradingPrice == value)
				{
					return;
				}
				_TradingPrice = value;
				Notify("TradingPrice");
			}
		}

		/// <summary>
		/// 買價
		/// </summary>
		public string Bid
		{
			get
			{
				return _Bid;
			}
			set
			{
				if (_Bid == value)
				{
					return;
				}
				_Bid = value;
				Notify("Bid");
			}
		}

		/// <summary>
		/// 賣價
		/// </summary>
		public string Ask
		{
			get
			{
				return _Ask;
			}
			set
			{
				if (_Ask == value)
				{
					return;
				}
				_Ask = value;
				Notify("Ask");
			}
		}

		/// <summary>
		/// 成交均價
		/// </summary>
		public string AvgPrice
		{
			get
			{
				return _AvgPrice;
			}
			set
			{
				if (_AvgPrice == value)
				{
					return;
				}
				_AvgPrice = value;
				Notify("AvgPrice");
			}
		}

		/// <summary>
		/// 成交張數
		/// </summary>
		public int CumQty
		{
			get
			{
				return _CumQty;
			}
			set
			{
				if (_CumQty == value)
				{
					return;
				}
				_CumQty = value;
				Notify("CumQty");
				// The quantity text and the cancel, chase and resend flags all depend on this
				// value, so each is refreshed as well.
				Notify("CumQtyString");
				Notify("EnableCancel");
				Notify("EnableChase");
				Notify("EnableResend");
			}
		}

		public string CumQtyString
		{
			get
			{
				// No quantity is shown before the order has a status (ExecType -1) or while the
				// count is zero.
				if (ExecType == -1 || CumQty == 0)
				{
					return "";
				}
				else
				{
					return CumQty.ToString();
				}
			}
			set { }
		}

		/// <summary>
		/// 剩餘口數
		/// </summary>
		public int LeavesQty
		{
			get
			{
				return _LeavesQty;
			}
			set
			{
				if (_LeavesQty == value)
				{
					return;
				}
				_LeavesQty = value;
				Notify("LeavesQty");
				Notify("LeavesQtyString");
				Notify("EnableCancel");
				Notify("EnableChase");
				Notify("EnableResend");
			}
		}

		public string LeavesQtyString
		{
			get
			{
				if (ExecType == -1 || LeavesQty == 0)
				{
					return "";
				}
				else
				{
					return LeavesQty.ToString();
				}
			}
			set { }
		}

		/// <summary>
		/// 狀態碼
		/// </summary>
		public int ExecType
		{
			get
			{
				return _ExecType;
			}
			set
			{
				if (_ExecType == value)
				{
					return;
				}
				_ExecType = value;
				// Status, both quantity strings and all three action flags read ExecType, so each
				// is refreshed together with it.
				Notify("ExecType");
				Notify("Status");
				Notify("CumQtyString");
				Notify("LeavesQtyString");
				Notify("EnableCancel");
				Notify("EnableChase");
				Notify("EnableResend");
				// Maps the status code to a colour index: 2, 7, 10 and 12 give 0; 0 gives 1; 3
				// gives 2; 13 gives 4; anything else gives 3.
				if (_ExecType == 2 || _ExecType == 7 || _ExecType == 10 || _ExecType == 12)
				{
					ColorExecType = 0;
				}
				else if (_ExecType == 0)
				{
					ColorExecType = 1;
				}
				else if (_ExecType == 3)
				{
					ColorExecType = 2;
				}
				else if (_ExecType == 13)
				{
					ColorExecType = 4;
				}
				else
				{
					ColorExecType = 3;
				}
				// The second chain overrides the first for the row-level codes. For example, 100
				// first falls into the default 3 and is then set to 1, and 101 becomes 0.
				if (_ExecType == -1)
				{
					ColorExecType = 3;
				}
				else if (_ExecType == 100)
				{
					ColorExecType = 1;
				}
				else if (_ExecType == 101)
				{
					ColorExecType = 0;
				}
			}
		}

		public string Status
		{
			get
			{
				// The codes -1, 100 and 101 take their text from this module's resources. Any
				// other code is shown as "code: text", for example "2: " followed by the text
				// Trade gives for 2.
				if (ExecType == -1 || ExecType == 100 || ExecType == 101)
				{
					return Func.GetResource("StrategyOrder.ExecType." + ExecType, "").ToString();
				}
				else
				{
					return ExecType + ": " + Trade.GetExecTypeText(ExecType);
				}
			}
			set { }
		}

		public int ColorExecType
		{
			get
			{
				return _ColorExecType;
			}
			set
			{
				if (_ColorExecType == value)
				{
					return;
				}
				_ColorExecType = value;
				Notify("ColorExecType");
			}
		}

		/// <summary>
		/// 刪除
		/// </summary>
		public bool EnableCancel
		{
			get
			{
				if (ExecType == -1)
				{
					return false;
				}

				// Cancel and chase are offered only when a status exists and some quantity is
				// still open.
				if (LeavesQty > 0)
				{
					return true;
				}
				return false;
			}
			set { }
		}

		/// <summary>
		/// 追價
		/// </summary>
		public bool EnableChase
		{
			get
			{
				if (ExecType == -1)
				{
					return false;
				}

				if (LeavesQty > 0)
				{
					return true;
				}
				return false;
			}
			set { }
		}

		/// <summary>
		/// 重送
		/// </summary>
		public bool EnableResend
		{
			get
			{
				if (ExecType == -1)
				{
					return false;
				}

				// Resend is offered only for status codes 5, 7, 8 and 10; every other status
				// returns false.
				if (ExecType == 5
					|| ExecType == 7
					|| ExecType == 8
					|| ExecType == 10)
				{
					return true;
				}

				if (LeavesQty > 0)
				{
					return false;
				}

				return false;
			}
			set { }
		}

		/// <summary>
		/// 發單時間
		/// </summary>
		public DateTime SendOrderTime
		{
			get
			{
				return _SendOrderTime;
			}
			set
			{
				if (_SendOrderTime == value)
				{
					return;
				}
				_SendOrderTime = value;
				Notify("SendOrderTime");
			}
		}

		/// <summary>
		/// 交易帳號
		/// </summary>
		public TradingAccount Account
		{
			get
			{
				return _Account;
			}
			set
			{
				if (_Account == value)
				{
					return;
				}
				_Account = value;
				Notify("Account");
			}
		}

		/// <summary>
		/// 委託餘額沖銷
		/// </summary>
		public int PositionEffectIndex
		{
			get
			{
				return _PositionEffectIndex;
			}
			set
			{
				if (_PositionEffectIndex == value)
				{
					return;
				}
				_PositionEffectIndex = value;
				Notify("PositionEffectIndex");
			}
		}

		/// <summary>
		/// 委託效期
		/// </summary>
		public int TimeInForceIndex
		{
			get
			{
				return _TimeInForceIndex;
			}
			set
			{
				if (_TimeInForceIndex == value)
				{
					return;
				}
				_TimeInForceIndex = value;
				Notify("TimeInForceIndex");
			}
		}
		public ObservableCollection<ComboBoxItem> ListTimeInForce
		{
			get
			{
				return _listTimeInForce;
			}
			set
			{
				if (_listTimeInForce == value)
				{
					return;
				}
				_listTimeInForce = value;
				Notify("ListTimeInForce");
			}
		}
		public ObservableCollection<ComboBoxItem> ListPositionEffect
		{
			get
			{
				return _listPositionEffect;
			}
			set
			{
				if (_listPositionEffect == value)
				{
					return;
				}
				_listPositionEffect = value;
				Notify("ListPositionEffect");
			}
		}

		public object dataObj
		{
			get
			{
				return _dataObj;
			}
			set
			{
				if (_dataObj == value)
				{
					return;
				}
				_dataObj = value;
				Notify("dataObj");
			}
		}
		#endregion

		#region private method
		/// <summary>
		/// 設定委託餘額
		/// </summary>
		private void SetPositionEffectBySymbol()
		{
			try
			{
				// Reset synchronously so that no stale index points into the old list while the
				// rebuild is still queued.
				PositionEffectIndex = -1;
				// The list is rebuilt at ContextIdle on the UI thread. This try/catch only covers
				// queuing the work, so an exception inside the lambda is raised later on the
				// dispatcher and is not caught here.
				view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
				{
					ListPositionEffect.Clear();
					string fleg = Util.GetInstrumentInfo(Symbol).PositionEffect;
					// The flags are semicolon separated, and Contains matches whole entries; for
					// example, "O;C" gives the entries O and C.
					List<string> strs = fleg.Split(';').ToList();
					ComboBoxItem item = null;
					if ((strs.Contains("A") || strs.Contains("AC")))
					{
						item = new ComboBoxItem();
						item.FontSize = 13;
						item.Tag = "4";
						item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
						ListPositionEffect.Add(item);
					}
					// An empty flag string allows both open (tag 0) and close entries.
					if (strs.Contains("O") || fleg == "")
					{
						item = new ComboBoxItem();
						item.FontSize = 13;
						item.Tag = "0";
						item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
						ListPositionEffect.Add(item);
					}
					if (strs.Contains("C") || fleg == "")
					{
						// SHFE and INE symbols get two close entries, tags 2 and 3; every other
						// exchange gets a single tag 1.
						if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))     //上海主力商品
						{
							item = new ComboBoxItem();
							item.FontSize = 13;
							item.Tag = "2";
							item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
							ListPositionEffect.Add(item);

							item = new ComboBoxItem();
							item.FontSize = 13;
							item.Tag = "3";
							item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
							ListPositionEffect.Add(item);
						}
						else
						{
							item = new ComboBoxItem();
							item.FontSize = 13;
							item.Tag = "1";
							item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
							ListPositionEffect.Add(item);
						}
					}
					// SSE and SZSE option symbols that contain ".C." also get tags 10 and 11, in
					// addition to whatever the flags produced.
					if (Symbol.StartsWith("TC.O.SSE.") || Symbol.StartsWith("TC.O.SZSE."))     //上海ETF選擇權/深圳ETF選擇權
					{
						if (Symbol.Contains(".C."))
						{
							item = new ComboBoxItem();
							item.FontSize = 13;
							item.Tag = "10";
							item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
							ListPositionEffect.Add(item);

							item = new ComboBoxItem();
							item.FontSize = 13;
							item.Tag = "11";
							item.Content = Func.GetResource("PositionEffect." + item.Tag.ToString(), "").ToString();
							ListPositionEffect.Add(item);
						}
					}
					// Tag 4 is selected by default when it is present, otherwise the first item.
					// For example, flags "O;C" on a DCE future give tags 0 and 1, so index 0 is
					// selected. An empty list leaves the index at -1.
					PositionEffectIndex = -1;
					if (ListPositionEffect.Count > 0)
					{
						foreach (ComboBoxItem effectItem in ListPositionEffect)
						{
							if (effectItem.Tag.ToString() == "4")
							{
								PositionEffectIndex = ListPositionEffect.IndexOf(effectItem);
								break;
							}
						}
						if (PositionEffectIndex == -1)
						{
							PositionEffectIndex = 0;
						}
					}
					else
					{
						PositionEffectIndex = -1;
					}
				}));
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 匯入矩陣
		/// 國內市場請參考：交易時間矩陣-國內
		/// </summary>
		private void SetTimeInForceByOrderType()
		{
			try
			{
				// Cleared synchronously for the same reason as in SetPositionEffectBySymbol; the
				// rebuild below runs later on the dispatcher.
				TimeInForceIndex = -1;
				view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
				{
					ListTimeInForce.Clear();
					string orderType = "";
					// Price types 0 to 3 all use the LIMIT entry and 4 uses MARKET. Any other
					// value leaves orderType empty, so the list stays empty.
					switch (PriceType)
					{
						case 0:
							orderType = "LIMIT";
							break;

						case 1:
							orderType = "LIMIT";
							break;

						case 2:
							orderType = "LIMIT";
							break;

						case 3:
							orderType = "LIMIT";
							break;

						case 4:
							orderType = "MARKET";
							break;
					}
					if (!string.IsNullOrEmpty(orderType))
					{
						if (dict_orderTypeMatrix.ContainsKey(orderType))
						{
							foreach (var timeinforce in dict_orderTypeMatrix[orderType])
							{
								ComboBoxItem item = new ComboBoxItem();
								item.FontSize = 13;
								// Turns each time-in-force name into its numeric tag; the tag also
								// selects the label's resource key "TimeInForce.<tag>.Show".
								switch (timeinforce)
								{
									case "ROD":
										item.Tag = "1";
										break;

									case "IOC":
										item.Tag = "2";
										break;

									case "FOK":
										item.Tag = "3";
										break;

									case "GTC":
										item.Tag = "4";
										break;

									case "GTD":
										item.Tag = "5";
										break;

									case "OPG":
										item.Tag = "6";
										break;

									case "TFXQ":
										item.Tag = "8";
										break;
								}
								item.Content = Func.GetResource("TimeInForce." + item.Tag + ".Show", "").ToString();
								ListTimeInForce.Add(item);
							}
						}
						else if (orderType == "LAST" || orderType == "MID" || orderType == "HIT" || orderType == "JOIN")
						{
							if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
							{
								foreach (var timeinforce in dict_orderTypeMatrix["LIMIT"])
								{
									ComboBoxItem item = new ComboBoxItem();
									item.FontSize = 13;
									switch (timeinforce)
									{
										case "ROD":
											item.Tag = "1";
											break;

										case "IOC":
											item.Tag = "2";
											break;

										case "FOK":
											item.Tag = "3";
											break;

										case "GTC":
											item.Tag = "4";
											break;

										case "GTD":
											item.Tag = "5";
											break;

										case "OPG":
											item.Tag = "6";
											break;

										case "TFXQ":
											item.Tag = "8";
											break;
									}
									item.Content = Func.GetResource("TimeInForce." + item.Tag + ".Show", "").ToString();
									ListTimeInForce.Add(item);
								}
							}
						}
					}
					// When there are real entries, a hidden blank item is put first and index 1 is
					// selected. For example, LIMIT mapped to ROD and IOC gives [blank, ROD(1),
					// IOC(2)] with ROD selected.
					if (ListTimeInForce.Count > 0)
					{
						ComboBoxItem item = new ComboBoxItem();
						item.FontSize = 13;
						item.Content = "";
						item.Tag = "";
						item.Visibility = Visibility.Collapsed;
						ListTimeInForce.Insert(0, item);
						TimeInForceIndex = 1;
					}
					else
					{
						TimeInForceIndex = -1;
					}
				}));
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 下單類別矩陣
		/// </summary>
		/// <param name="BrokerID"></param>
		/// <param name="AccountID"></param>
		/// <param name="Symbol"></param>
		private void GetOrderTypeMatrix(string BrokerID, string AccountID, string Symbol)
		{
			try
			{
				// Cleared first so the matrix of a previous account or symbol does not carry over.
				dict_orderTypeMatrix.Clear();
				if (!string.IsNullOrEmpty(Symbol))
				{
					// The service returns a string such as "limit:rod,ioc;market:ioc". Once
					// upper-cased, this becomes LIMIT→[ROD, IOC] and MARKET→[IOC]. If a type
					// appears twice, the later entry overwrites the earlier one.
					string[] orderMatrix = StrategyOrderModule.AccountService.GetTimeInForce(BrokerID, AccountID, Symbol, 0).ToUpper().Split(';');
					foreach (var data in orderMatrix)
					{
						if (data != "")
						{
							// An entry without a colon makes arry[1] throw. The catch below logs
							// it, and the entries parsed before it are kept.
							string[] arry = data.Split(':');
							List<string> list = arry[1].Split(',').ToList();
							dict_orderTypeMatrix[arry[0]] = list;
						}
					}
				}
				if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
				{
					// HIT, JOIN and LAST share the same list object as LIMIT rather than a copy.
					dict_orderTypeMatrix["HIT"] = dict_orderTypeMatrix["LIMIT"];
					dict_orderTypeMatrix["JOIN"] = dict_orderTypeMatrix["LIMIT"];
					dict_orderTypeMatrix["LAST"] = dict_orderTypeMatrix["LIMIT"];
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		#endregion

		#region public method

		/// <summary>
		/// Runs the full refresh for the row's current Symbol; call it again after Symbol or the
		/// contents of Common's account list change.
		/// </summary>
		public void UpdateAccount()
		{
			Account = GetAccount(Symbol);
			SetPositionEffectBySymbol();
			if (Account != null)
			{
				// The matrix is filled synchronously before the time-in-force rebuild is queued,
				// so it is ready when the dispatcher runs that rebuild.
				GetOrderTypeMatrix(Account.BrokerId, Account.AccountId, Symbol);
				SetTimeInForceByOrderType();
			}
			else
			{
				// Without an account there is no matrix, so the time-in-force list is emptied on
				// the UI thread instead of rebuilt.
				view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
				{
					ListTimeInForce.Clear();
					TimeInForceIndex = -1;
				}));
			}
		}
		#endregion
	}
}
