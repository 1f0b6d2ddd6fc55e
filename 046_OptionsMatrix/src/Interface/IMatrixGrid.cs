/*
 * Contracts for the matrix grid and for per-expiry option info. The grid owns observable Columns
 * and Rows and exposes the SynchronizationContext that QuoteRow uses to change its cells. It loads
 * symbols either in bulk or one at a time with a future symbol. IOptionInfo carries month, expiry,
 * volume and IV strings refreshed by UpdateInfo.
 */
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace OptionsMatrix.Interface
{
	public interface IMatrixGrid : IDisposable
	{
		SynchronizationContext SynchronizationContext { get; }
		ObservableCollection<IColumn> Columns { get; }

		ObservableCollection<IRow> Rows { get; }

		void ClearData();

		void InsertOrReplaceSymbolData(IList<SymbolInfoBase> symbolInfos);

		void InsertOrReplaceSymbolData(SymbolInfoBase symbolInfo, string strFutureSymbol);

		bool IsShow { get; set; }
	}

	public interface IOptionInfo
	{
		string Month { get; set; }
		string ExpireDateString { get; }
		DateTime ExpireDate { get; }
		string ExpireDaysString { get; }
		int ExpireDays { get; }
		string Volume { get; }

		string IV { get; set; }

		void UpdateInfo(OptionSymbolInfo optionSymbolInfo);
	}
}
