/*
 * Keeps per-account position tables filled from the order service's reports, forwards position
 * queries back to that service, and turns the platform's 10^10-scaled long prices into decimals
 * and display strings. A report is fed to a first dedicated event service, the work set. Its
 * handler passes each AddAccountPositionCommand as a store context to a second one, the store,
 * whose handler writes it into one of two nested dictionaries under a reader-writer lock. Queries
 * skip the work set and are fed straight to the store. Initialize must run before any query is
 * fed, because the store calls the order service it assigns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Puzzle.Predefine.Interfaces.Services.PositionService;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using CommonServiceLocator;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Constants;
using System.Threading;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Infrastructure;
using System.Collections.Concurrent;
using TCoreOrderService;
using TCoreQuoteService;
using System.Net.NetworkInformation;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains;
using System.Windows;
using Puzzle.Predefine.Domains.Services;

namespace DaltaRio
{
	/// <summary>
	///  the atomic position report service instance
	/// </summary>
	public class DaltaRio : IPositionService
	{
		private IOrderService _orderService;
		private IQuoteService _quoteService;

		private IEventPlatformFactory _eventPlatformFactory;
		/// <summary>
		/// Resolves the factory from the service locator on the first read and returns the cached
		/// reference on later reads.
		/// </summary>
		private IEventPlatformFactory EventPlatformFactory {
			get {
				if (this._eventPlatformFactory == null) {
					this._eventPlatformFactory = ServiceLocator.Current.GetInstance<IEventPlatformFactory>();
				}
				return this._eventPlatformFactory;
			}
		}
		private Dictionary<EventPlatformChannelEnum, IEventPlatform> eventPlatformDictionary = new Dictionary<EventPlatformChannelEnum, IEventPlatform>();
		
		static readonly Dictionary<string, SymbolInfoBase> allSymbolMap = new Dictionary<string, SymbolInfoBase>();
		string _shortID;

		private ICommonLogs _logManager;
		private IDedicatedEventServiceFactory _dsFactor;
		private IGobalSetting _gobalSetting;

		public DaltaRio()
		{
			// Field initializers run before this body, so _serviceGUID already holds a fresh GUID
			// here. The short ID is the text before its first hyphen (eight hex digits for the
			// default GUID format) and prefixes every log line.
			this._shortID = this._serviceGUID.Substring(0, this._serviceGUID.IndexOf('-'));
			ICommonLogsFactory commonLogsFactory = ServiceLocator.Current.GetInstance<ICommonLogsFactory>();
			_logManager = commonLogsFactory.GetInstance();
            _dsFactor = ServiceLocator.Current.GetInstance<IDedicatedEventServiceFactory>();
			this._gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();


			//step 1. process dev command work set
			this.SetWorkSetAndStore(_serviceGUID);

			_logManager.Info(string.Format("[{0}] DaltaRio Created _serviceGUID[{1}]", this._shortID, this._serviceGUID));
			// SumGreeksPositionByUnderlying is not started: it sums nothing (the month Greeks that
			// 033 and 004 show come from the order service's position tracker on
			// SummaryPositionGreeksUpdate), and its loop never ended, spinning one thread per service.
		}
		
		public void Initialize()
		{
			_logManager.Info(string.Format("[{0}] DaltaRio Initialize", this._shortID));
			var orderServiceFactory = ServiceLocator.Current.GetInstance<IOrderServiceFactory>();
			// OnReportStoreTask answers queries through _orderService, so this assignment has to
			// happen before any query reaches the store.
			this._orderService = orderServiceFactory.FetchOrderService();

			var quoteServiceFactory = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>();
			this._quoteService = quoteServiceFactory.FetchQuoteService();

			// The order service's account and position reports fill this service's store.
			this._orderService.OnAccountUpdate += OnAPIAccountUpdate;
			// Both position events feed the same command. StorePosition, not the event that
			// delivered it, picks the table from the position's iUpdateType.
			this._orderService.OnPosition += OnAPIPosition;
			this._orderService.OnGrpAcctPosition += OnAPIGrpAcctPosition;
		}
		
		//1. Collaboration Rule => Every thread group belongs to one object instance only.
		//2. Thread Rule 
		//	(1) Base rule should based on information unit which is not divided anymore but keep business integraty.
		//	(2) Prohibited operation for the same logic or each dependent logic has the chance to use multi-thread pool at the same time in different information unit ex: client queue and database queue.

		//WorkSet: handle message input
		private void SetWorkSetAndStore(string serviceGUID) {
			try {
				// One GUID prefixes both service IDs, so each call makes a matching pair. Services
				// left from an earlier call are destroyed before their replacements are fetched.
				string guid = Guid.NewGuid().ToString();
				if (!string.IsNullOrEmpty(this._orderWorkSetID)) {
					_dsFactor.DestroyDedicatedEventService(this._orderWorkSetID);
				}

				this._orderWorkSetID = guid + "DaltaRio_workSet";
				this._positionWorkSet = this._dsFactor.FetchDedicatedEventService(this._orderWorkSetID);
				// All three context types fed to the work set share OnPositionWorkSetTask, which
				// acts only on AddAccountPositionCommand values. Quote and Greeks contexts have no
				// effect there.
				this._positionWorkSet.AddTask("OnPositionWorkSetTask1", typeof(global::TCoreOrderService.PositionCommandWorkSetContext), OnPositionWorkSetTask)
									.AddTask("OnPositionWorkSetTask2", typeof(global::TCoreQuoteService.QuoteStoreDataContext), OnPositionWorkSetTask)
									.AddTask("OnPositionWorkSetTask3", typeof(GreeksStoreDataContext), OnPositionWorkSetTask);

				if (!string.IsNullOrEmpty(this._reportStoreID)) {
					_dsFactor.DestroyDedicatedEventService(this._reportStoreID);
				}
				this._reportStoreID = guid + "DaltaRio_querySet";
				// The store registers the same three types, with the store command context in
				// place of the work-set one; its handler does the table writes and the query
				// forwarding.
				this._positionStore = this._dsFactor.FetchDedicatedEventService(this._reportStoreID, 1);
				this._positionStore.AddTask("OnPositionStoreTask1", typeof(global::TCoreOrderService.PositionCommandStoreContext), OnReportStoreTask)
									.AddTask("OnPositionStoreTask2", typeof(global::TCoreQuoteService.QuoteStoreDataContext), OnReportStoreTask)
									.AddTask("OnPositionStoreTask3", typeof(GreeksStoreDataContext), OnReportStoreTask);

			} catch (Exception) {

			}
		}

		//dev command WorkSet
		private void OnAPIAccountUpdate() {
			// Both tables are emptied under the writer lock, so no StorePosition write falls
			// between the two clears. The release comes after the catch, so a logged exception
			// still frees the lock.
			_PositionLock.AcquireWriterLock(-1);
			try {
				this._positions.Clear();
				this._grpacctpositions.Clear();
			} catch (Exception ex) {
				this._logManager.Error(this, ex);
			}
			_PositionLock.ReleaseWriterLock();

			// Wakes the wait in SumGreeksPositionByUnderlying when that loop runs.
			this.bCalSum = true;
		}

		private void OnAPIPosition(Position pos, string arg2, bool isLast) {
			// isLast travels with the command, but neither OnReportStoreTask nor StorePosition
			// reads it.
			this._positionWorkSet.Feed(
			new global::TCoreOrderService.PositionCommandWorkSetContext() {
				Key = pos.ToChannelKey(),//0
				Value = new global::TCoreOrderService.AddAccountPositionCommand() { Position = pos, isLast = isLast }
			});
		}

		private void OnAPIGrpAcctPosition(Position pos, string arg2, bool isLast) {
			// Same as OnAPIPosition: group-account reports are told apart later by iUpdateType.
			this._positionWorkSet.Feed(
			new global::TCoreOrderService.PositionCommandWorkSetContext() {
				Key = pos.ToChannelKey(),//0
				Value = new global::TCoreOrderService.AddAccountPositionCommand() { Position = pos, isLast = isLast }
			});
		}

		private void OnAPIQuoteData(string symbol, QuoteData quote) {
			var eventStruct = new QuoteStoreDataContext() {
					Key = quote.Symbol,
					Value = quote
				};
			this._positionWorkSet.Feed(eventStruct);			
		}

		private void OnAPIGreeksData(string symbol, GreeksData greeks) {
			var eventStruct = new GreeksStoreDataContext() {
				Key = greeks.Symbol,
				Value = greeks
			};
			this._positionWorkSet.Feed(eventStruct);
		}

		public void QueryGrpAcctPositionTrack(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid) {
			// _positionStore stays null when SetWorkSetAndStore threw in the constructor. The
			// request is then dropped after a warning, and nothing is fed for this txid.
			if (this._positionStore == null) {
				_logManager.Warn(string.Format("[{0}] DaltaRio QueryGrpAcctPositionTrack[{1},{2},{3}] txid[{4}] fail, _reportStore is null", _shortID, exchange, brokerId, accountId, txid));
				return;
			}
			_logManager.Info(string.Format("[{0}] DaltaRio QueryGrpAcctPositionTrack[{1},{2},{3}] txid[{4}]", this._shortID, exchange, brokerId, accountId, txid));

			// IsGroupAccount true makes OnReportStoreTask call QueryGrpAcctPosition, and the TxID
			// is handed to it unchanged.
			PositionRequestCommand request = new PositionRequestCommand {
				Exchange = exchange,
				Symbols = symbols,
				BrokerID = brokerId,
				AccountID = accountId,
				IsGroupAccount = true,
				TxID = txid
			};

			var eventStruct = new global::TCoreOrderService.PositionCommandStoreContext() {
				Key = request.ToChannelKey(),
				Value = request
			};
			this._positionStore.Feed(eventStruct);
		}

		public void QueryPositionTrack(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid) {
			// Same as QueryGrpAcctPositionTrack except that IsGroupAccount is false, which routes
			// the request to QueryPosition.
			if (this._positionStore == null) {
				_logManager.Warn(string.Format("[{0}] DaltaRio QueryPosition[{1},{2},{3}] txid[{4}] fail, _reportStore is null", this._shortID, exchange, brokerId, accountId, txid));
				return;
			}
			_logManager.Info(string.Format("[{0}] DaltaRio QueryPosition[{1},{2},{3}] txid[{4}]", this._shortID, exchange, brokerId, accountId, txid));
			
			PositionRequestCommand request = new PositionRequestCommand {
				Exchange = exchange,
				Symbols = symbols,
				BrokerID = brokerId,
				AccountID = accountId,
				IsGroupAccount = false,
				TxID = txid
			};

			var eventStruct = new global::TCoreOrderService.PositionCommandStoreContext() {
				Key = request.ToChannelKey(),
				Value = request
			};
			this._positionStore.Feed(eventStruct);
		}


		//WorkSet handle thread and store business object to the other thread group(database group) .
		private void OnPositionWorkSetTask(string key, object value, Dictionary<string, object> cache, Dictionary<string, object> shareCache) {
			// Only AddAccountPositionCommand values move on, rekeyed by the position's channel
			// key. Quote, Greeks or other values end here.
			var cmd = value as AddAccountPositionCommand;
			if (cmd != null) {
				var eventStruct = new global::TCoreOrderService.PositionCommandStoreContext() {
					Key = cmd.Position.ToChannelKey(),
					Value = cmd
				};
				this._positionStore.Feed(eventStruct);
				return;
			}

		}


		//Store WorkSet handle database group business logic to protect model data.
		private void OnReportStoreTask(string key, object value, Dictionary<string, object> cache, Dictionary<string, object> shareCache) {
			// A stored report sets bCalSum whether StorePosition returned the entry or null; the
			// returned value is not used.
			var cmd = value as AddAccountPositionCommand;
			if (cmd != null) {
				var position = cmd.Position;
				StorePosition(position);
				this.bCalSum = true;

			}
			// A query is answered by the order service, which holds the same positions: its answers,
			// with the query's TxID, reach its OnPosition (or OnGrpAcctPosition) subscribers and this store.
			var request = value as PositionRequestCommand;
			if (request != null) {
				if (request.IsGroupAccount) {
					this._orderService.QueryGrpAcctPosition(request.Exchange, request.BrokerID, request.AccountID, request.Symbols, request.TxID);
				} else {
					this._orderService.QueryPosition(request.Exchange, request.BrokerID, request.AccountID, request.Symbols, request.TxID);
				}
			}
		}

		/// <summary>
		/// Puts one report into a two-level table keyed by account key, then by position Key. Sim
		/// reports go to _grpacctpositions and all others to _positions. A new key stores the
		/// incoming object itself. An existing one is updated in place through update, so anyone
		/// holding that object sees the change. Returns the stored entry, or null if anything
		/// throws.
		/// </summary>
		private Position StorePosition(Position position) {
			Position target = null;
			try {
				string acctkey = position.ToAccountKey();//6
				string key = position.Key;
				_PositionLock.AcquireWriterLock(-1);
				if (position.iUpdateType == (int)RtnPosiType.Sim) {//apiPosition 持仓交易所统计  type 33
					if (!(_grpacctpositions.ContainsKey(acctkey))) {
						_grpacctpositions.Add(acctkey, new Dictionary<string, Position>());
					}
					if (_grpacctpositions[acctkey].ContainsKey(key)) {
						_grpacctpositions[acctkey][key].update(position);
					} else {
						_grpacctpositions[acctkey].Add(key, position);
					}
					target = _grpacctpositions[acctkey][key];
				} else {//apiOptimizeOpenPosition 统计 type 32
					if (!(_positions.ContainsKey(acctkey))) {
						_positions.Add(acctkey, new Dictionary<string, Position>());
					}
					if (_positions[acctkey].ContainsKey(key)) {
						_positions[acctkey][key].update(position);
					} else {
						_positions[acctkey].Add(key, position);
					}
					target = _positions[acctkey][key];
				}
			} catch (Exception) {
				target = null;
			} finally {
				_PositionLock.ReleaseWriterLock();
			}
			return target;
		}

		//handle Store business objects which no one can access without demand.
		private readonly object asyncObject = new object();
		private Dictionary<string, String> _accountsName = new Dictionary<string, String>();
		private Dictionary<string, String> _accountsShowName = new Dictionary<string, String>();
		/// <summary>
		/// Account key, then position Key, to Position. _PositionLock guards both tables:
		/// StorePosition writes them and OnAPIAccountUpdate clears them.
		/// </summary>
		private Dictionary<string, Dictionary<string, Position>> _positions = new Dictionary<string, Dictionary<string, Position>>();
		private Dictionary<string, Dictionary<string, global::Puzzle.Predefine.Domains.Services.Order.Position>> _grpacctpositions = new Dictionary<string, Dictionary<string, global::Puzzle.Predefine.Domains.Services.Order.Position>>();
		private readonly ReaderWriterLock _PositionLock = new ReaderWriterLock();

		/// <summary>
		/// Set before the constructor body runs, which reads it for _shortID and passes it to
		/// SetWorkSetAndStore.
		/// </summary>
		private string _serviceGUID = Guid.NewGuid().ToString();

		private string _orderWorkSetID;
		private IDedicatedEventService _positionWorkSet;
		private string _reportStoreID;
		private IDedicatedEventService _positionStore;

		//critical object lock
		private static ReaderWriterLock _coverterLock_ = new ReaderWriterLock();
		/// <summary>
		/// These caches and their locks are static, so every DaltaRio in the process shares them.
		/// _convertDict_ maps a symbol to its price divisor under _coverterLock_, and
		/// _instrumentDict_ caches instrument info under _instrumentLock_.
		/// </summary>
		private static Dictionary<string, decimal> _convertDict_ = new Dictionary<string, decimal>();
		private static Dictionary<string, string> _productShowNameDict_ = new Dictionary<string, string>();
		private static ReaderWriterLock _instrumentLock_ = new ReaderWriterLock();
		private static Dictionary<string, TCoreAPI.Util.InstrumentInfo> _instrumentDict_ = new Dictionary<string, TCoreAPI.Util.InstrumentInfo>();

		/// <summary>
		/// Same conversion with the tick-size digit count discarded.
		/// </summary>
		public decimal TCoreConvertToDecimal(string symbolkey, long lng) {
			int digit = -1;
			return this.TCoreConvertToDecimal(symbolkey, lng, out digit);
		}

		/// <summary>
		/// Divides a 10^10-scaled price into a decimal. long.MinValue gives zero, and so does any
		/// exception. digit is a side output from the tick size: "0.25" gives 2 and "5" gives 0,
		/// while a null or empty tick size leaves -1.
		/// </summary>
		public decimal TCoreConvertToDecimal(string symbolkey, long lng, out int digit) {
			digit = -1;
			decimal result;
			try {
				if (lng == long.MinValue) {
					result = decimal.Zero;
				} else {
					global::TCoreAPI.Util.InstrumentInfo instrumentInfo = default(TCoreAPI.Util.InstrumentInfo);
					try {
						_instrumentLock_.AcquireReaderLock(-1);
						if (_instrumentDict_.ContainsKey(symbolkey)) {
							instrumentInfo = _instrumentDict_[symbolkey];
						}
					} finally {
						_instrumentLock_.ReleaseReaderLock();
					}
					// A default InstrumentInfo has a null Future. That is taken as not cached, so
					// the info is fetched and stored (again on each call for a symbol without a future).
					if (instrumentInfo.Future == null) {
						instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbolkey);
						try {
							_instrumentLock_.AcquireWriterLock(-1);
							_instrumentDict_[symbolkey] = instrumentInfo;
						} finally {
							_instrumentLock_.ReleaseWriterLock();
						}
					}
					if (!(instrumentInfo.TickSize == null) && !(instrumentInfo.TickSize == "")) {
						if (instrumentInfo.TickSize.Contains(".")) {
							string[] tickSizeParts = instrumentInfo.TickSize.Split(new char[] {
						'.'
					});
							digit = tickSizeParts[1].Length;
						} else {
							digit = 0;
						}
					}
					try {
						_coverterLock_.AcquireReaderLock(-1);
						if (_convertDict_.ContainsKey(symbolkey)) {
							// A cached divisor answers under the reader lock alone, e.g.
							// 12345000000000 / 10000000000 = 1234.5.
							result = (decimal)lng / _convertDict_[symbolkey];
							return result;
						}
					} finally {
						_coverterLock_.ReleaseReaderLock();
					}
					try {
						_coverterLock_.AcquireWriterLock(-1);
						bool isFractional = false;
						string numerator = instrumentInfo.Numerator;
						string denominator = instrumentInfo.Denominator;
						// A symbol counts as fractional when its numerator or denominator parses
						// to more than 1. An unparsable value leaves d at 0 and does not count.
						if (numerator != null) {
							decimal d = default(decimal);
							decimal.TryParse(numerator, out d);
							if (d > decimal.One) {
								isFractional = true;
							}
						}
						if (denominator != null) {
							decimal d = default(decimal);
							decimal.TryParse(denominator, out d);
							if (d > decimal.One) {
								isFractional = true;
							}
						}
						// The divisor is always 10000000000, but as in the display conversion it is
						// not cached for a fractional symbol, so the display keeps showing fractions.
						if (!isFractional) {
							_convertDict_.Add(symbolkey, 10000000000m);
						}
						result = (decimal)lng / 10000000000m;
					} finally {
						_coverterLock_.ReleaseWriterLock();
					}
				}
			} catch {
				result = decimal.Zero;
			}
			return result;
		}

		/// <summary>
		/// Null or empty text gives zero. Other text must be a whole number, because a long.Parse
		/// failure is thrown from here and not caught.
		/// </summary>
		public decimal TCoreConvertToDecimal(string symbolkey, string getitemdata) {
			decimal result;
			if (string.IsNullOrEmpty(getitemdata)) {
				result = decimal.Zero;
			} else {
				result = this.TCoreConvertToDecimal(symbolkey, long.Parse(getitemdata));
			}
			return result;
		}

		/// <summary>
		/// Builds a display string for a scaled price. This overload calls
		/// TCoreAPI.Util.GetInstrumentInfo on each use and does not read _instrumentDict_.
		/// long.MinValue or any exception gives "-".
		/// </summary>
		public string TCoreConvertToDisplay(string symbolkey, long lng) {
			int digit = -1;
			string result;
			try {
				if (lng == long.MinValue) {
					result = "-";
				} else {
					TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbolkey);
					if (!(instrumentInfo.TickSize == null) && !(instrumentInfo.TickSize == "")) {
						if (instrumentInfo.TickSize.Contains(".")) {
							digit = instrumentInfo.TickSize.Split(new char[] {
						'.'
					})[1].Length;
						} else {
							digit = 0;
						}
					}
					try {
						_coverterLock_.AcquireReaderLock(-1);
						if (_convertDict_.ContainsKey(symbolkey)) {
							// The tick digits set the fixed-point width, e.g. tick "0.05" gives
							// "f2", so 1234.5 prints as 1234.50.
							result = Normalize((decimal)lng / _convertDict_[symbolkey]).ToString("f" + digit);
							return result;
						}
					} finally {
						_coverterLock_.ReleaseReaderLock();
					}
					try {
						_coverterLock_.AcquireWriterLock(-1);
						bool isFractional = false;
						if (TCoreAPI.Util.GetInstrumentInfo(symbolkey).Numerator != null) {
							decimal value;
							decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbolkey).Numerator, out value);
							if (value > decimal.One) {
								isFractional = true;
							}
						}
						if (TCoreAPI.Util.GetInstrumentInfo(symbolkey).Denominator != null) {
							decimal value2;
							decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbolkey).Denominator, out value2);
							if (value2 > decimal.One) {
								isFractional = true;
							}
						}
						if (isFractional) {
							// Fractional symbols go to TCoreAPI.Util.ConvertToDisplay2 and never
							// get a cached divisor, so each call for them ends up in this branch
							// again.
							result = TCoreAPI.Util.ConvertToDisplay2(symbolkey, lng, true, 0);
						} else {
							_convertDict_.Add(symbolkey, 10000000000m);
							result = Normalize((decimal)lng / 10000000000m).ToString("f" + digit);
						}
					} finally {
						_coverterLock_.ReleaseWriterLock();
					}
				}
			} catch {
				result = "-";
			}
			return result;
		}
		
		/// <summary>
		/// digit is either a decimal count or a DigitalFormatIndex code that is swapped for a count
		/// before formatting. Output uses "N", so it carries group separators, e.g. 12345000000000
		/// with 2 digits gives 1,234.50 under a culture that groups with commas.
		/// </summary>
		public string TCoreConvertToDisplay(string symbolkey, long lng, int digit) {
			string result;
			try {
				if (lng == long.MinValue) {
					result = "-";
				} else {
					global::TCoreAPI.Util.InstrumentInfo instrumentInfo = default(global::TCoreAPI.Util.InstrumentInfo);
					try {
						_instrumentLock_.AcquireReaderLock(-1);
						if (_instrumentDict_.ContainsKey(symbolkey)) {
							instrumentInfo = _instrumentDict_[symbolkey];
						}
					} finally {
						_instrumentLock_.ReleaseReaderLock();
					}
					if (instrumentInfo.Future == null) {
						instrumentInfo = global::TCoreAPI.Util.GetInstrumentInfo(symbolkey);
						try {
							_instrumentLock_.AcquireWriterLock(-1);
							_instrumentDict_[symbolkey] = instrumentInfo;
						} finally {
							_instrumentLock_.ReleaseWriterLock();
						}
					}
					// Example: tick size "0.01" gives 2 tick digits. CommonWithSymbolDigit becomes
					// 2, and AvgPriceShowDigitLength becomes 2 plus the global
					// AvgPriceShowDigitLength setting, e.g. 4 when that setting is 2.
					if (digit == (int)DigitalFormatIndex.CommonWithSymbolDigit || digit == (int)DigitalFormatIndex.AvgPriceShowDigitLength) {
						int tickDigits = 0;
						if (instrumentInfo.TickSize != null && instrumentInfo.TickSize != "") {
							if (instrumentInfo.TickSize.Contains(".")) {
								tickDigits = instrumentInfo.TickSize.Split(new char[] {
							'.'
						})[1].Length;
							} else {
								tickDigits = 0;
							}
						}
						if (digit == (int)DigitalFormatIndex.CommonWithSymbolDigit) {
							digit = tickDigits;
						}
						if (digit == (int)DigitalFormatIndex.AvgPriceShowDigitLength) {
							digit = tickDigits + _gobalSetting.AvgPriceShowDigitLength;
						}
					} else if (digit == (int)DigitalFormatIndex.MarginIsInteger) {
						// The margin code ignores the symbol: the global setting gives 0 digits
						// for Integer and 2 for anything else.
						if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer) {
							digit = 0;
						} else {
							digit = 2;
						}

					}
					try {
						_coverterLock_.AcquireReaderLock(-1);
						if (_convertDict_.ContainsKey(symbolkey)) {
							// The long is widened to decimal by this division, so the quotient
							// keeps full precision before formatting.
							result = (lng / _convertDict_[symbolkey]).ToString("N" + digit);
							return result;
						}
					} finally {
						_coverterLock_.ReleaseReaderLock();
					}
					try {
						_coverterLock_.AcquireWriterLock(-1);
						bool isFractional = false;
						string numerator = instrumentInfo.Numerator;
						string denominator = instrumentInfo.Denominator;
						if (numerator != null) {
							decimal d = default(decimal);
							decimal.TryParse(numerator, out d);
							if (d > decimal.One) {
								isFractional = true;
							}
						}
						if (denominator != null) {
							decimal d = default(decimal);
							decimal.TryParse(denominator, out d);
							if (d > decimal.One) {
								isFractional = true;
							}
						}
						// Fractional symbols are formatted by TCoreAPI.Util.ConvertToDisplay, and
						// digit plays no part.
						if (isFractional) {
							result = global::TCoreAPI.Util.ConvertToDisplay(symbolkey, lng);
						} else {
							_convertDict_.Add(symbolkey, 10000000000m);
							result = (lng / 10000000000m).ToString("N" + digit);
						}
					} finally {
						_coverterLock_.ReleaseWriterLock();
					}
				}
			} catch {
				result = "-";
			}
			return result;
		}

		public string TCoreConvertToDisplay(string symbolkey, decimal price, int digit) {
			try {
				// Scales back to the platform's long form, e.g. 1234.5 becomes 12345000000000. A
				// price above about 922,337,203 exceeds the long range and throws on the cast.
				// That is logged and gives an empty string, not the "-" of the long overload.
				return TCoreConvertToDisplay(symbolkey, (long)(price * 10000000000), digit);
			} catch(Exception ex) {
				_logManager.Error(this, ex);
			}
			return "";
		}

		private decimal Normalize(decimal value) {
			// Dividing by one written with 28 decimal places strips trailing zeros from a
			// decimal's scale, e.g. 1234.5000000000 becomes 1234.5, while the value itself is
			// unchanged.
			return value / 1.0000000000000000000000000000m;
		}

		private static Dictionary<string, string> _UpdateDicct = new Dictionary<string, string>();

		/// <summary>
		/// Set by OnReportStoreTask after each stored report and by OnAPIAccountUpdate;
		/// SumGreeksPositionByUnderlying reads it and clears it.
		/// </summary>
		private bool bCalSum;

		/// <summary>
		/// Spins in SpinWait.SpinUntil until bCalSum is set, waits another 200 ms, clears the flag
		/// and starts over. Nothing else happens between waits.
		/// </summary>
		public void SumGreeksPositionByUnderlying() {
			while (true) {
				SpinWait.SpinUntil(() => { return this.bCalSum; });
				Thread.Sleep(200);
				bCalSum = false;
			}
		}
		private Dictionary<string, UnderlyingSumPosGreeks> dctUndSum = new Dictionary<string, UnderlyingSumPosGreeks>();

		private ConcurrentQueue<string> _UptQueue = new ConcurrentQueue<string>();
	}
}
