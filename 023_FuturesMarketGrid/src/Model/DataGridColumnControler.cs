/*
 * Persists a DataGrid's column layout in a config store and restores it. At construction, each
 * column whose header is a string is wrapped in a DataGridColumnSetting. It is keyed by the
 * display index it had at that moment and exposed through ItemsSource for binding. Reordering a
 * column saves every setting as JSON under one fixed key. Apply reads that JSON back and hands
 * each entry to the setting with the same original index, while RestoreDefaultValue returns each
 * setting to its initial state.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using FuturesMarketGrid.Interface;
using Predefine.Interfaces.Infrastructure.Config;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Puzzle.Predefine.Utilities;

namespace FuturesMarketGrid.Model
{
    /// <summary>
    /// 防输出循环引用, 此类不会引用任何业务相关代码, 比如股票,期货
    /// </summary>
    public class DataGridColumnControler : IDataGridColumnControler, System.IDisposable
    {
        /// <summary>
        /// Fixed key under which Save writes and Apply reads the serialized layout.
        /// </summary>
        static readonly string configStoreKey = "DataGridColumnControler";
        readonly DataGrid dataGrid;
        readonly IConfigStore configStore = null;
        public ObservableCollection<object> ItemsSource { get; } = new ObservableCollection<object>();
        /// <summary>
        /// Maps each column's display index at construction time to its setting; this original
        /// index is the identity Apply uses to match saved entries back to columns.
        /// </summary>
        readonly Dictionary<int, DataGridColumnSetting> defaultIndexMap = new Dictionary<int, DataGridColumnSetting>();
        readonly object itemsSourceLocker = new object();
        /// <summary>
        /// <see cref="DataGrid.Columns"/>
        /// </summary>
        /// <param name="dataGrid"><see cref="DataGrid"/></param>
        public DataGridColumnControler(IConfigStore configStore, DataGrid dataGrid, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            this.configStore = configStore;
            this.dataGrid = dataGrid;
            Init(this.dataGrid);
        }
        void Init(DataGrid dataGrid)
        {
            #region GRD行顺序记忆
            // Registers itemsSourceLocker with WPF so that bindings take this lock when they read
            // ItemsSource across threads.
            BindingOperations.EnableCollectionSynchronization(ItemsSource, itemsSourceLocker);
            ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
            dataGrid.ColumnReordered += DataGrid_ColumnReordered;
            foreach (var item in dataGrid.Columns)
            {
                // Columns whose header is not a string are left out, so they are neither listed in
                // ItemsSource nor saved.
                var header = item.Header as string;
                if (header != null)
                {
                    // If two columns report the same display index, only the first one is tracked.
                    if (!defaultIndexMap.ContainsKey(item.DisplayIndex))
                    {
                        var setting = new DataGridColumnSetting(dataGrid, item);
                        defaultIndexMap.Add(item.DisplayIndex, setting);
                        ItemsSource.Add(setting);

                    }
                }
            }
            #endregion
        }

        void DataGrid_ColumnReordered(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
        {
            // Every column drag persists the whole layout at once.
            Save();
        }
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Settings removed from ItemsSource are disposed here; Clear raises a Reset with no
            // OldItems, which is why Dispose disposes the settings itself before clearing.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var model = item as DataGridColumnSetting;
                    if (model != null)
                    {
                        model.Dispose();
                    }
                }
            }
        }
        void PushLogger(string message)
        {
            Debug.Fail(message);
        }
        public void Dispose()
        {
            // Unhooking the grid event removes the grid's reference to this controller.
            dataGrid.ColumnReordered -= DataGrid_ColumnReordered;
            foreach (var item in defaultIndexMap.Values)
            {
                item.Dispose();
            }
            ItemsSource.Clear();
            ItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
        }
        /// <summary>
        /// 重置顺序为初始设定
        /// </summary>
        public void RestoreDefaultValue()
        {
            // Resets every tracked column to the state captured at construction; this method does
            // not call Save itself.
            foreach (var item in defaultIndexMap.Values)
            {
                item.RestoreDefault();
            }
        }
        public void Save()
        {
            // One entry per tracked column, in dictionary enumeration order; the order does not
            // matter on load because Apply matches entries by DefaultDisplayIndex.
            DataGridColumnSave[] saveValue = new DataGridColumnSave[defaultIndexMap.Count];
            int index = 0;
            foreach (var item in defaultIndexMap.Values)
            {
                saveValue[index++] = new DataGridColumnSave()
                {
                    DefaultDisplayIndex = item.DefaultDisplayIndex,
                    DisplayIndex = item.DisplayIndex,
                    IsShow = item.IsShow,
                    Width = item.Width
                };
            }
            configStore.SavePrivateConfig(configStoreKey, Utility.SerializableToJson(saveValue));
        }
        /// <summary>
        /// Runs asynchronously: the caller continues before the stored layout has been read and
        /// applied.
        /// </summary>
        public async void Apply()
        {
            var data = await configStore.GetPrivateConfig(configStoreKey);
            // No stored layout, or an empty one, leaves the current columns as they are.
            if (string.IsNullOrEmpty(data)) return;
            var loadValue = Utility.DeserializableFromJson<DataGridColumnSave[]>(data);
            foreach (var item in loadValue)
            {
                // Saved entries whose original index matches no tracked column are skipped.
                if (defaultIndexMap.ContainsKey(item.DefaultDisplayIndex))
                {
                    var currentSetting = defaultIndexMap[item.DefaultDisplayIndex];
                    currentSetting.Update(item);
                }
            }
        }
    }
}
