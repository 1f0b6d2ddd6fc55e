using System;
using System.Windows.Controls;
using System.Windows;
using Prism.Mvvm;

namespace ReportModule
{
    /// <summary>
    /// DataGrid의 컬럼의 상태를 뷰모델로 보내어 화면에 표시하기 위하여 사용한다.
    /// DataGrid의 컬럼이 변경되었을 경우에는 뷰모델로 상태를 보내어 화면에 표시한다.
    /// </summary>
    internal class DataGridColumnSetting : BindableBase, IDisposable
    {
        /// <summary>
        /// Every property reads and writes this column directly, so no cached copy can drift from
        /// the grid.
        /// </summary>
        private readonly DataGridColumn               dataGridColumn;
        private readonly DataGrid                     dataGrid;

        /// <summary>
        /// DataGrid 컬럼의 Header 항목의 값
        /// </summary>
        public string Header
        {
            get { return this.dataGridColumn.Header.ToString(); }
        }

        /// <summary>
        /// DataGrid 컬럼의 초기 폭
        /// </summary>
        public double DefaultWidth { get; private set; }

        /// <summary>
        /// DataGrid 컬럼의 초기 순서
        /// </summary>
        public int DefaultDisplayIndex { get; private set; }

        /// <summary>
        /// DataGrid 컬럼의 초기 표시 여부
        /// </summary>
        public bool DefaultIsShow { get; private set; }

        /// <summary>
        /// 컬럼의 폭
        /// </summary>
        public double Width
        {
            get
            {
                // NaN stands for an Auto width, here as well as in DefaultWidth and
                // DataGridColumnSave.Width. Star widths are read back as their rendered pixel
                // value.
                if (this.dataGridColumn.Width.IsAuto)
                    return double.NaN;
                return this.dataGridColumn.Width.DisplayValue;
            }
            set
            {
                // NaN must be tested first because it compares unequal to everything, so the
                // numeric branch would rewrite the width on every set.
                if (double.IsNaN(value))
                {
                    if (!this.dataGridColumn.Width.IsAuto)
                    {
                        this.dataGridColumn.Width = new DataGridLength(0, DataGridLengthUnitType.Auto);
                        this.RaisePropertyChanged();
                    }
                }
                else
                {
                    if (this.dataGridColumn.Width.DisplayValue != value)
                    {
                        // This creates a pixel width, so a star column given a number stays fixed
                        // at that many pixels from then on.
                        this.dataGridColumn.Width = new DataGridLength(value);
                        this.RaisePropertyChanged();
                    }
                }
            }
        }

        /// <summary>
        /// 컬럼의 순서
        /// </summary>
        public int DisplayIndex
        {
            get { return this.dataGridColumn.DisplayIndex; }
            set
            {
                if (this.dataGridColumn.DisplayIndex != value)
                {
                    this.dataGridColumn.DisplayIndex = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// 컬럼 표시 상태
        /// </summary>
        public bool IsShow
        {
            get { return this.dataGridColumn.Visibility == Visibility.Visible; }
            set
            {
                if (value)
                {
                    if (this.dataGridColumn.Visibility != Visibility.Visible)
                    {
                        this.dataGridColumn.Visibility = Visibility.Visible;
                        this.RaisePropertyChanged();
                    }
                }
                else
                {
                    // Only a Visible column is collapsed. A Hidden column already counts as not
                    // shown and stays Hidden.
                    if (this.dataGridColumn.Visibility == Visibility.Visible)
                    {
                        this.dataGridColumn.Visibility = Visibility.Collapsed;
                        this.RaisePropertyChanged();
                    }
                }
            }
        }

        public DataGridColumnSetting(DataGrid dataGrid, DataGridColumn dataGridColumn)
        {
            this.dataGrid = dataGrid;
            // This subscription keeps the setting reachable from the grid until Dispose removes
            // it.
            dataGrid.ColumnReordered += this.DataGrid_ColumnReordered;

            this.dataGridColumn = dataGridColumn;

            // Defaults are whatever the column holds at construction, so create the setting before
            // applying any saved layout.
            this.DefaultDisplayIndex = this.dataGridColumn.DisplayIndex;
            this.DefaultIsShow = this.dataGridColumn.Visibility == Visibility.Visible;
            this.DefaultWidth = this.dataGridColumn.Width.IsAuto ? double.NaN : this.dataGridColumn.Width.DisplayValue;
        }

        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // A user drag changes DisplayIndex without passing through the setter, and shifts
            // the columns in between as well, so every column's setting announces it here.
            this.RaisePropertyChanged(nameof(DisplayIndex));
        }

        public void RestoreDefault()
        {
            //Order of restore process is important because Width is changed in setting DisplayIndex. 
            this.DisplayIndex = this.DefaultDisplayIndex;
            this.IsShow = this.DefaultIsShow;
            this.Width = this.DefaultWidth; // last
        }

        public void Dispose()
        {
            this.dataGrid.ColumnReordered -= this.DataGrid_ColumnReordered;
        }

        public void Update(DataGridColumnSave dataGridColumnSave)
        {
            // Invoke runs synchronously on the grid's thread, so a caller on another thread
            // returns only after the column is updated. The order matches RestoreDefault, with
            // Width last. DefaultDisplayIndex of the saved object is not used.
            dataGrid.Dispatcher.Invoke(new Action(() =>
            {
                DisplayIndex = dataGridColumnSave.DisplayIndex;
                IsShow = dataGridColumnSave.IsShow;
                Width = dataGridColumnSave.Width;
            }));
        }
    }

    /// <summary>
    /// Stored form of one column's layout. Width uses NaN for Auto, as DataGridColumnSetting.Width
    /// does.
    /// </summary>
    public class DataGridColumnSave
    {
        public int DefaultDisplayIndex { get; set; }

        public int DisplayIndex { get; set; }

        public bool IsShow { get; set; }

        public double Width { get; set; }
    }
}
