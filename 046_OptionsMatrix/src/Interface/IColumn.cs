/*
 * Contract for a matrix column. Its value source type decides which cell kind QuoteRow creates,
 * and it also exposes the header, shared size group, widths, and events for removal, type change
 * and width change.
 */
using OptionsMatrix.DataStruct;
using Puzzle.Predefine.Domains;
using System;

namespace OptionsMatrix.Interface
{
	public interface IColumn : IDisposable
	{
		ColumnValueSourceTypeEnum ColumnValueSourceType { get; }

		string ColumnSharedSizeGroup { get; set; }
		string Header { get; }

		double MinWidth { get; set; }
		double Width { get; set; }

		event Action<IColumn> Removed;

		event Action<IColumn> ColumnValueSourceTypeChanged;

		event Action<IColumn> WidthChanged;
	}
}
