/*
 * Wraps one DataGridColumn so its width, position and visibility can be bound and saved. Each
 * property reads and writes the live column directly, and raises PropertyChanged only when the
 * value really changes. The constructor records the column's starting state as defaults, which
 * RestoreDefault puts back, while Update applies a DataGridColumnSave record. It also listens to
 * the owning grid's ColumnReordered event so that a user drag refreshes DisplayIndex bindings.
 * Dispose removes that handler, so call it once the setting is no longer used.
 */
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FuturesMarketGrid.Model
{
    public class DataGridColumnSetting : BindableBase, IDisposable
    {
        private DataGridColumn dataGridColumn;
        private DataGrid dataGrid;

        public string Header { get => dataGridColumn.Header.ToString(); }
        public double DefaultWidth { get; private set; }
        public int DefaultDisplayIndex { get; private set; }
        public bool DefaultIsShow { get; private set; }

        /// <summary>
        /// NaN stands for Auto width: an Auto column reads as NaN, and assigning NaN switches the
        /// column back to Auto. Any other value becomes a fixed pixel width, e.g. 120 gives new
        /// DataGridLength(120).
        /// </summary>
        public double Width
        {
            get
            {
                if (dataGridColumn.Width.IsAuto)
                {
                    return double.NaN;
                }
                else
                    return dataGridColumn.Width.DisplayValue;
            }

            set
            {
                if (double.IsNaN(value))
                {
                    if (!dataGridColumn.Width.IsAuto)
                    {
                        dataGridColumn.Width = new DataGridLength(0, DataGridLengthUnitType.Auto);
                        RaisePropertyChanged("Width");
                    }
                }
                else
                {
                    if (dataGridColumn.Width.DisplayValue != value)
                    {
                        dataGridColumn.Width = new DataGridLength(value);
                        RaisePropertyChanged("Width");
                    }
                }
            }
        }

        public int DisplayIndex
        {
            get { return dataGridColumn.DisplayIndex; }
            set
            {
                if (dataGridColumn.DisplayIndex != value)
                {
                    dataGridColumn.DisplayIndex = value;
                    RaisePropertyChanged("DisplayIndex");
                }
            }
        }
        
        public bool IsShow
        {
            get { return dataGridColumn.Visibility == Visibility.Visible; }
            set
            {
                if (value)
                {
                    if (dataGridColumn.Visibility != Visibility.Visible)
                    {
                        dataGridColumn.Visibility = Visibility.Visible;
                        RaisePropertyChanged("IsShow");
                    }
                }
                else
                {
                    // Only a Visible column is collapsed here, so a Hidden column reads as not
                    // shown and stays Hidden when set to false.
                    if (dataGridColumn.Visibility == Visibility.Visible)
                    {
                        dataGridColumn.Visibility = Visibility.Collapsed;
                        RaisePropertyChanged("IsShow");
                    }
                }
            }
        }

        public DataGridColumnSetting(DataGrid dataGrid, DataGridColumn dataGridColumn)
        {
            System.Diagnostics.Contracts.Contract.Assert(dataGrid != null);
            System.Diagnostics.Contracts.Contract.Assert(dataGridColumn != null);
            this.dataGrid = dataGrid;
            this.dataGrid.ColumnReordered += DataGrid_ColumnReordered;
            this.dataGridColumn = dataGridColumn;
            DefaultDisplayIndex = this.dataGridColumn.DisplayIndex;
            DefaultIsShow = this.dataGridColumn.Visibility == Visibility.Visible;
            // Uses the same NaN-for-Auto encoding as Width, so RestoreDefault can pass this value
            // straight back through the Width setter.
            DefaultWidth = this.dataGridColumn.Width.IsAuto ? double.NaN : this.dataGridColumn.Width.DisplayValue;
        }

        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // The grid raises this for whichever column was dragged, so only the wrapper of that
            // column notifies.
            if(e.Column == this.dataGridColumn)
            {
                RaisePropertyChanged("DisplayIndex");
            }
        }

        public void RestoreDefault()
        {
            DisplayIndex = DefaultDisplayIndex;
            IsShow = DefaultIsShow;
            Width = DefaultWidth;
        }

        public void Dispose()
        {
            dataGrid.ColumnReordered -= DataGrid_ColumnReordered;
        }
        public void Update(DataGridColumnSave dataGridColumnSave)
        {
            // The saved record must belong to this column, matched by default display index. The
            // null check below still guards builds that leave the assertion out.
            System.Diagnostics.Contracts.Contract.Assert(dataGridColumnSave != null && DefaultDisplayIndex == dataGridColumnSave.DefaultDisplayIndex);
            if (dataGridColumnSave != null )
            {
                DisplayIndex = dataGridColumnSave.DisplayIndex;
                IsShow = dataGridColumnSave.IsShow;
                Width = dataGridColumnSave.Width;
            }
        }
    }
}
