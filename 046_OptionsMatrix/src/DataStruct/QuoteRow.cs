/*
 * Represents one symbol's row in the options matrix, holding one QuoteCell per grid column. Every
 * quote, greeks, position and simulated position event that matches the row's symbol is passed to
 * all its cells through Update(object). SetSymbolInfo switches the symbol: on a background task it
 * unsubscribes the old symbol and the old future's volatility greeks, then subscribes the new
 * ones. Columns added to the grid later add matching cells, and edits in Model cells become
 * simulated positions. Dispose unhooks every service and collection event and ends subscriptions
 * through SetSymbolInfo(null, ""), so a row keeps receiving service events until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Command;
using System.Windows.Input;
using OptionsMatrix.Interface;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;
using OptionsMatrix.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace OptionsMatrix.DataStruct
{
	/// <summary>
	/// Each row subscribes to the shared service events itself, so every live row sees every event
	/// and filters by its own Symbol.
	/// </summary>
	public class QuoteRow : SharedSizeGroupModel, IRow
	{
		private readonly RelayCommand m_objRowClickCommand;
		private IEventPlatform m_objOpenOrderBoxEventPlatform;

		/// <summary>
		/// This is the future whose "Volatility" greeks are subscribed. Greeks for this symbol are
		/// also accepted by QuoteService_OnGreeksData.
		/// </summary>
		private string m_strFutureSymbol = "";

		private SymbolInfoBase symbolInfo = null;
		private long volume = 0;
		private ObservableCollection<QuoteCell> cells = new ObservableCollection<QuoteCell>();
		private IViewParameter viewParameter = null;
		private readonly IMatrixGrid optionMatrixGrid = null;
		private readonly IService service = null;

		/// <summary>
		/// Set from viewParameter by an `as` cast. The constructor dereferences it when building
		/// the event channel name, so viewParameter must be an OptionsMatrixViewModel.
		/// </summary>
		public OptionsMatrixViewModel objOptionsMatrixViewModel;

		public event Action<IRow, long, long, long> VolumeChanged;

		public ICommand RowClickCommand => m_objRowClickCommand;

		public QuoteRow(IMatrixGrid optionMatrixGrid, IService service, IViewParameter viewParameter)
		{
			objOptionsMatrixViewModel = viewParameter as OptionsMatrixViewModel;

			// This is hooked before AddCells, so edit cells created from the existing columns get
			// their ValueChanged and Removed handlers.
			Cells.CollectionChanged += Cells_CollectionChanged;

			this.optionMatrixGrid = optionMatrixGrid;
			this.service = service;
			this.viewParameter = viewParameter;

			AddCells(this.optionMatrixGrid.Columns);

			this.optionMatrixGrid.Columns.CollectionChanged += ColumnDefines_CollectionChanged;

			this.service.OrderService.OnPosition += OrderService_OnPosition;
			this.service.OrderService.OnSimPosition += OrderService_OnSimPosition;
			this.service.OrderService.OnQuerySimPosition += OrderService_OnQuerySimPosition;
			this.service.OrderService.OnPositionRemove += OrderService_OnPositionRemove;

			this.service.QuoteService.OnQuoteData += QuoteService_OnQuoteData;
			this.service.QuoteService.OnGreeksData += QuoteService_OnGreeksData;

			m_objRowClickCommand = new RelayCommand(OnRowClick);

			// The channel name includes the class type code, so rows of the same matrix publish to
			// the same open-order-box channel.
			m_objOpenOrderBoxEventPlatform = OptionsMatrixModule.m_objEventPlatformFactory
				.FetchEventPlatform(string.Format("OptionsMatrixModule.OpenOrderBox-{0}", objOptionsMatrixViewModel.ClassTypeInfo.Code));
		}

		private void OnRowClick()
		{
			// An empty Symbol means no symbol is set, and then a click publishes nothing.
			if (Symbol != "")
			{
				m_objOpenOrderBoxEventPlatform.Publish(Symbol);
			}
		}

		public void SetSymbolInfo(SymbolInfoBase objSymbolInfo, string strFutureSymbol)
		{
			// The old values are captured before the fields are overwritten, because the
			// background task needs them to unsubscribe.
			var strOldFutureSymbol = m_strFutureSymbol;
			var oldSymbol = symbolInfo == null ? string.Empty : symbolInfo.Symbol;
			var oldSymbolType = symbolInfo == null ? SymbolType.Undefined : symbolInfo.SymbolType;
			symbolInfo = objSymbolInfo;
			m_strFutureSymbol = strFutureSymbol;
			System.Threading.Tasks.Task.Run(() =>
			{
				if (!string.IsNullOrEmpty(oldSymbol))
				{
					service.QuoteService.UnSubSymbol(oldSymbol);

					switch (oldSymbolType)
					{
						case SymbolType.Options:
							// Option symbols also had plain greeks subscribed ("" kind), so those
							// are dropped here. The future uses the "Volatility" kind instead.
							service.QuoteService.UnSubGreeks(oldSymbol, "");
							break;
					}
				}

				if (!string.IsNullOrEmpty(strOldFutureSymbol))
					service.QuoteService.UnSubGreeks(strOldFutureSymbol, "Volatility");

				if (!string.IsNullOrEmpty(m_strFutureSymbol))
					service.QuoteService.SubGreeks(m_strFutureSymbol, "Volatility");

				// After SetSymbolInfo(null, "") from Dispose or ClearData, Symbol is empty, so
				// only the unsubscribe steps run.
				if (!string.IsNullOrEmpty(Symbol))
				{
					foreach (var cell in this.cells)
					{
						cell.Symbol = Symbol;
					}

					service.QuoteService.SubSymbol(symbolInfo.Symbol);

					HashSet<string> set = new HashSet<string>();
					set.Add(Symbol);
					// The position query is limited to this one symbol. Any reply arrives through
					// OrderService_OnPosition.
					service.OrderService.QueryPosition("", "", "", set, "");

					switch (symbolInfo.SymbolType)
					{
						case SymbolType.Options:
							service.QuoteService.SubGreeks(symbolInfo.Symbol, "");
							break;
					}
				}
			});
		}

		private void QuoteService_OnGreeksData(string symbol, GreeksData greeksData)
		{
			// Greeks are accepted both for the row's own symbol and for its future symbol, and
			// both go to the cells.
			if (Symbol != symbol && m_strFutureSymbol != symbol)

				return;

			this.Update(greeksData);
		}

		private void QuoteService_OnQuoteData(string symbol, QuoteData quoteData)
		{
			if (Symbol != symbol)

				return;

			// Volume goes through SetProperty, which raises PropertyChanged only when the value
			// differs.
			this.Volume = quoteData.Volume;

			this.Update(quoteData);
		}

		private void OrderService_OnPositionRemove(string arg1, string arg2, string arg3, List<string> symbolList)
		{
			// All cell positions are cleared whatever the removed symbol list holds.
			this.ClearCellsPosition();
		}

		private void OrderService_OnSimPosition(SimPosition simPosition, bool arg2)
		{
			if (Symbol != simPosition.Symbol) {
				return;
			}
			// Cells are updated on a thread-pool task, so this handler returns before the update
			// finishes.
			Task.Run(() =>
			{
				
				this.Update(simPosition);
			});
		}
		private void OrderService_OnQuerySimPosition(List<SimPosition> list)
		{
			foreach (SimPosition simPosition in list)
			{
				if (Symbol != simPosition.Symbol) {
					continue;
				}
				// Each matching entry gets its own task, so the order in which they reach the
				// cells is not fixed.
				Task.Run(() =>
				{
					
					this.Update(simPosition);
				});
			}
		}
		private void OrderService_OnPosition(Position position, string arg2, bool arg3)
		{
			if (Symbol != position.Symbol)
				return;
			// The account key joins broker and account IDs with a dash, for example "B1" and "A7"
			// give "B1-A7". It indexes the view model's position and P&L dictionaries.
			string account = position.BrokerID + "-" + position.AccountID;
			if (!this.objOptionsMatrixViewModel.dict_acc_position.ContainsKey(account))
				this.objOptionsMatrixViewModel.dict_acc_position[account] = new Dictionary<string, int>();
			if (!this.objOptionsMatrixViewModel.dict_acc_pl.ContainsKey(account))
				this.objOptionsMatrixViewModel.dict_acc_pl[account] = new Dictionary<string, decimal>();
			this.objOptionsMatrixViewModel.dict_acc_position[account][position.Symbol] = position.Quantity;
			decimal result;
			// If the string does not parse, TryParse leaves result at 0, and 0 is stored as the
			// P&L.
			decimal.TryParse(position.FloatProfitByDateString, out result);
			this.objOptionsMatrixViewModel.dict_acc_pl[account][position.Symbol] = result;
			Task.Run(() =>
			{
				this.Update(position);
			});
		}


		/// <summary>
		/// Only QuoteEditCell items get these handlers, so only they are unhooked and disposed when
		/// removed.
		/// </summary>
		private void Cells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (var removeItem in e.OldItems)
				{
					if (removeItem is QuoteEditCell)
					{
						((QuoteEditCell)removeItem).ValueChanged -= Cell_ValueChanged;
						((QuoteEditCell)removeItem).Removed -= Cell_Remove;

						((QuoteEditCell)removeItem).Dispose();
					}
				}
			}

			if (e.NewItems != null)
			{
				foreach (var newItem in e.NewItems)
				{
					if (newItem is QuoteEditCell)
					{
						((QuoteEditCell)newItem).ValueChanged += Cell_ValueChanged;
						((QuoteEditCell)newItem).Removed += Cell_Remove;
					}
				}
			}
		}
		private void Cell_ValueChanged(object sender, string oldValue, string newValue)
		{
			var cell = sender as QuoteCell;

			// Only Model-column cells drive simulated positions. Text that is not an integer, such
			// as "1.5", is ignored.
			if (cell != null && cell.ColumnValueSourceType == ColumnValueSourceTypeEnum.Model)
			{
				if (int.TryParse(newValue, out int positon))
				{
					this.service.OrderService.SetSimPosition(Symbol, positon, "");
				}
			}
		}

		private void Cell_Remove(object sender)
		{
			if (sender is QuoteCell cell)
			{
				// Send blocks until the removal has run on the grid's SynchronizationContext, so
				// the bound collection changes on that context's thread.
				this.optionMatrixGrid.SynchronizationContext.Send(_ => this.Cells.Remove(cell), null);
			}
		}

		private void ColumnDefines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only added columns create cells. Other kinds of collection change have no effect
			// here.
			var newColumnDefines = e.NewItems?.OfType<IColumn>();

			if (newColumnDefines != null)
			{
				this.AddCells(newColumnDefines);
			}
		}

		/// <summary>
		/// The column source type picks the cell kind: Model gives an editable cell,
		/// Impliedvolatility gives ValueChangeQuoteCell, anything else gives a plain QuoteCell.
		/// </summary>
		private void AddCells(IEnumerable<IColumn> columnDefines)
		{
			foreach (var item in columnDefines)
			{
				if (item.ColumnValueSourceType == ColumnValueSourceTypeEnum.Model)
				{
					this.Cells.Add(new QuoteEditCell(item, this.objOptionsMatrixViewModel));
				}
				else if (item.ColumnValueSourceType == ColumnValueSourceTypeEnum.Impliedvolatility)
				{
					this.Cells.Add(new ValueChangeQuoteCell(item, this.objOptionsMatrixViewModel));
				}
				else
				{
					this.Cells.Add(new QuoteCell(item, this.objOptionsMatrixViewModel));
				}
			}
		}
		/// <summary>
		/// Cells are unhooked and disposed here by hand. ObservableCollection.Clear raises Reset
		/// with null OldItems, so Cells_CollectionChanged would not do it.
		/// </summary>
		private void ClearCells()
		{
			foreach (var item in this.Cells)
			{
				item.Removed -= Cell_Remove;
				item.ValueChanged -= Cell_ValueChanged;
				item.Dispose();
			}

			this.optionMatrixGrid.SynchronizationContext.Send(_ => this.Cells.Clear(), null);
		}

		/// <summary>
		/// Every cell receives every object, and each cell decides what to do with the data type it
		/// gets.
		/// </summary>
		public void Update(object data)
		{
			foreach (var item in this.Cells)
			{
				item.Update(data);
			}
		}

		public void Dispose()
		{
			// Cells are cleared while Cells_CollectionChanged is still attached, and the
			// subscriptions are ended last through SetSymbolInfo.
			this.ClearCells();
			Cells.CollectionChanged -= Cells_CollectionChanged;
			this.optionMatrixGrid.Columns.CollectionChanged -= ColumnDefines_CollectionChanged;
			this.service.OrderService.OnPosition -= OrderService_OnPosition;
			this.service.OrderService.OnSimPosition -= OrderService_OnSimPosition;
			this.service.OrderService.OnQuerySimPosition -= OrderService_OnQuerySimPosition;
			this.service.OrderService.OnPositionRemove -= OrderService_OnPositionRemove;

			this.service.QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
			this.service.QuoteService.OnGreeksData -= QuoteService_OnGreeksData;

			this.SetSymbolInfo(null, "");
		}

		private void ClearCellsPosition()
		{
			foreach (var item in this.Cells)
			{
				item.ClearPosition();
			}
		}
		public void ClearData()
		{
			// Dropping the symbol info starts the unsubscriptions, and then each cell's shown data
			// is cleared.
			this.SetSymbolInfo(null, "");
			foreach (var item in this.Cells)
			{
				item.CLearData();
			}
		}

		public void Update()
		{
			foreach (var item in this.Cells)
			{
				// The simulated position is looked up by Symbol in the view model's static
				// dictionary. If no entry exists, a cell keeps its previous simPosition.
				if (OptionsMatrixViewModel.dict_acc_sim_position.ContainsKey(Symbol))
				{
					item.simPosition = OptionsMatrixViewModel.dict_acc_sim_position[Symbol];
				}
				item.Update();
			}
		}

		public void ClearPosition()
		{
			foreach (var item in this.Cells)
			{
				item.ClearPosition();
			}
		}

		/// <summary>
		/// Returns an empty string while no symbol info is set, and handlers compare against that
		/// value.
		/// </summary>
		public string Symbol
		{
			get
			{
				if (symbolInfo != null)
				{
					return symbolInfo.Symbol;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		public ObservableCollection<QuoteCell> Cells
		{
			get
			{
				return cells;
			}
			set
			{
				this.SetProperty(ref cells, value);
			}
		}
		public long Volume
		{
            get
            {
                return volume;
            }
            set
            {
				this.SetProperty(ref volume, value);
            }
		}

		public IViewParameter ViewParameter
		{
			get
			{
				return viewParameter;
			}
			set
			{
				this.SetProperty(ref viewParameter, value);
			}
		}
	}

	/// <summary>
	/// Base class that adds a notifying ColumnSharedSizeGroup string to a row.
	/// </summary>
	public class SharedSizeGroupModel : BindableBase
	{
		private string columnSharedSizeGroup;
		public string ColumnSharedSizeGroup
		{
			get
			{
				return columnSharedSizeGroup;
			}

			set
			{
				this.SetProperty(ref columnSharedSizeGroup, value);
			}
		}
	}
}
