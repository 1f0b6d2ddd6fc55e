/*
 * Row contract that QuoteRow implements, exposing its cells, symbol and volume. SetSymbolInfo
 * switches the symbol, and Dispose releases subscriptions.
 */
using OptionsMatrix.DataStruct;
using Puzzle.Predefine.Domains;
using System;
using System.Collections.ObjectModel;

namespace OptionsMatrix.Interface
{
	public interface IRow : IDisposable
	{
		event Action<IRow, long, long, long> VolumeChanged;

		void SetSymbolInfo(SymbolInfoBase objSymbolInfo, string strFutureSymbol);
		ObservableCollection<QuoteCell> Cells { get; }

		string Symbol { get; }
		long Volume { get; set; }
		void ClearData();

		void Update();

		void ClearPosition();
	}
}
