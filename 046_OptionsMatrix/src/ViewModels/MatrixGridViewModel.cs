using OptionsMatrix.DataStruct;
using OptionsMatrix.Interface;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace OptionsMatrix.ViewModels
{
    /// <summary>
    /// One grid of a month panel (underlying, calls or puts): its columns, and a QuoteRow per
    /// symbol. The view parameter is the matrix view model, which is also the rows' IService.
    /// Rows change on the context the grid was made on.
    /// </summary>
    public class MatrixGridViewModel : BindableBase, IMatrixGrid
    {
        private readonly IViewParameter viewParameter;
        private bool isShow = true;

        public MatrixGridViewModel(IViewParameter viewParameter)
        {
            this.viewParameter = viewParameter;
            SynchronizationContext = SynchronizationContext.Current;
        }

        public SynchronizationContext SynchronizationContext { get; }

        public ObservableCollection<IColumn> Columns { get; } = new ObservableCollection<IColumn>();

        public ObservableCollection<IRow> Rows { get; } = new ObservableCollection<IRow>();

        public bool IsShow
        {
            get { return isShow; }
            set { SetProperty(ref isShow, value); }
        }

        public void ClearData()
        {
            foreach (var row in Rows)
            {
                row.ClearData();
            }
        }

        public void InsertOrReplaceSymbolData(IList<SymbolInfoBase> symbolInfos)
        {
            InsertOrReplace(symbolInfos, string.Empty);
        }

        public void InsertOrReplaceSymbolData(SymbolInfoBase symbolInfo, string strFutureSymbol)
        {
            InsertOrReplace(new List<SymbolInfoBase> { symbolInfo }, strFutureSymbol);
        }

        /// <summary>
        /// Row i shows symbol i: each gets a new row (the one it replaces is disposed, which drops
        /// its subscriptions), and rows past the list are removed.
        /// </summary>
        private void InsertOrReplace(IList<SymbolInfoBase> symbolInfos, string strFutureSymbol)
        {
            SynchronizationContext.Send(_ =>
            {
                for (int i = 0; i < symbolInfos.Count; i++)
                {
                    var row = new QuoteRow(this, (IService)viewParameter, viewParameter);
                    row.SetSymbolInfo(symbolInfos[i], strFutureSymbol);
                    if (i < Rows.Count)
                    {
                        Rows[i].Dispose();
                        Rows[i] = row;
                    }
                    else
                    {
                        Rows.Add(row);
                    }
                }
                while (Rows.Count > symbolInfos.Count)
                {
                    Rows[Rows.Count - 1].Dispose();
                    Rows.RemoveAt(Rows.Count - 1);
                }
            }, null);
        }

        public void Dispose()
        {
            foreach (var row in Rows)
            {
                row.Dispose();
            }
            Rows.Clear();
        }
    }
}
