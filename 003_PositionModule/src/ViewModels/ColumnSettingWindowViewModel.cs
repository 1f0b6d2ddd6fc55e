/*
 * Manages a column chooser for a WPF DataGrid and keeps its column layout persisted and shared.
 * When the grid first loads, every column with a string header gets a DataGridColumnSetting keyed
 * by its display index at that moment. Column reorders trigger Save, which serializes all settings
 * to the config store under configStoreKey and publishes them on the event platform fetched with
 * that key. Other instances receiving such a message apply it, and Apply restores the stored
 * layout. Dispose detaches the handlers and disposes the settings.
 */
using PositionModule.DataStruct;
using FuturesMarketGrid.Model;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Predefine.Interfaces.Infrastructure.Config;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace PositionModule.ViewModels
{
    public class ColumnSettingWindowViewModel : BindableBase, IDisposable
    {
        private readonly IEventPlatform eventPlatform;
        private readonly IConfigStore configStore;
        private readonly DataGrid dataGrid;
        private readonly string configStoreKey;
        /// <summary>
        /// Each read creates a new command; it runs the same reset as RestoreDefaultValue.
        /// </summary>
        public ICommand RestoreDefaultCommand { get { return new RelayCommand(RestoreDefaultCommandExecute); } }
        private readonly object itemsSourceLocker = new object();
        public ObservableCollection<object> ItemsSource { get; } = new ObservableCollection<object>();

        /// <summary>
        /// Keyed by each column's display index at load time; saved records find their column
        /// through DefaultDisplayIndex.
        /// </summary>
        private readonly Dictionary<int, DataGridColumnSetting> defaultIndexMap = new Dictionary<int, DataGridColumnSetting>();

        public ColumnSettingWindowViewModel(
            IEventPlatformFactory eventPlatformFactory,
            IConfigStore configStore,
            DataGrid dataGrid,
            string configStoreKey)
        {
            // Registers the lock so WPF bindings tolerate changes to ItemsSource from threads
            // other than the UI thread.
            BindingOperations.EnableCollectionSynchronization(ItemsSource, itemsSourceLocker);

            this.configStoreKey = configStoreKey;
            this.configStore = configStore;
            this.dataGrid = dataGrid;
            eventPlatform = eventPlatformFactory.FetchEventPlatform(configStoreKey);
            eventPlatform.Subscribe(OnEventPlatformMessage);
            dataGrid.Loaded += DataGrid_Loaded;
            ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;

            this.dataGrid.ColumnReordered += DataGrid_ColumnReordered;
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only once, so a later reload of the grid does not add duplicate settings.
            dataGrid.Loaded -= DataGrid_Loaded;
            Initialize(dataGrid);
        }

        private void RestoreDefaultCommandExecute()
        {
            foreach (var c in defaultIndexMap.Values)
            {
                c.RestoreDefault();
            }
        }

        private void OnEventPlatformMessage(object obj)
        {
            // The instance ignores its own broadcasts, because Save already reflects its layout.
            if (obj is DataGridColumnChangedEventPlatformArgs parameterCache && parameterCache.Sender != this)
            {
                if (parameterCache.Args is IEnumerable<DataGridColumnSave> args)
                {
                    foreach (var f in args)
                    {
                        ApplyDataGridColumnSetting(f);
                    }
                }
            }
        }

        private void Initialize(DataGrid dataGrid)
        {
            foreach (DataGridColumn c in dataGrid.Columns)
            {
                // A column whose load-time index is already mapped is skipped. Example: a
                // string-header column at index 2 is stored under key 2.
                if (c.Header is string && !defaultIndexMap.ContainsKey(c.DisplayIndex))
                {
                    var e = new DataGridColumnSetting(dataGrid, c);
                    defaultIndexMap.Add(c.DisplayIndex, e);
                    // Hidden columns still get a setting so they are saved and restored, but they
                    // are not offered in the list. Only Visibility.Hidden is excluded this way.
                    if (c.Visibility != Visibility.Hidden)
                    {
                        ItemsSource.Add(e);
                    }
                }
            }
        }

        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            Save();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                //  移除的item处理
                foreach (var item in e.OldItems)
                {
                    if (item is DataGridColumnSetting viewDataGridColumnSetting)
                    {
                        // Removed settings are disposed here; Dispose disposes all of them itself
                        // because clearing the list reports no removed items.
                        viewDataGridColumnSetting.Dispose();
                    }
                }
            }
        }

        public void Dispose()
        {
            dataGrid.ColumnReordered -= DataGrid_ColumnReordered;
            foreach (var c in defaultIndexMap.Values)
            {
                c.Dispose();
            }
            ItemsSource.Clear();
            ItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
            eventPlatform.Unsubscribe(OnEventPlatformMessage);
        }

        public void RestoreDefaultValue()
        {
            foreach (var c in defaultIndexMap.Values)
            {
                c.RestoreDefault();
            }
        }

        public void Save()
        {
            // Holds one record per mapped column, in dictionary order.
            var columnSaves = new DataGridColumnSave[defaultIndexMap.Count];
            var i = 0;
            foreach (var c in defaultIndexMap.Values)
            {
                columnSaves[i++] = new DataGridColumnSave()
                {
                    DefaultDisplayIndex = c.DefaultDisplayIndex,
                    DisplayIndex = c.DisplayIndex,
                    IsShow = c.IsShow,
                    Width = c.Width
                };
            }
            // The layout is persisted before broadcasting, so any instance reacting to the message
            // can also read the stored JSON.
            configStore.SavePrivateConfig(configStoreKey, Utility.SerializableToJson(columnSaves));

            eventPlatform.Publish(new DataGridColumnChangedEventPlatformArgs(this, Guid.Empty)
            {
                Args = columnSaves
            });
        }

        public async void Apply()
        {
            var jsonStr = await configStore.GetPrivateConfig(configStoreKey);
            // With no stored layout the grid keeps its current arrangement.
            if (string.IsNullOrEmpty(jsonStr))
            {
                return;
            }

            var dictory = new SortedDictionary<int, DataGridColumnSave>();

            var columnSaves = Utility.DeserializableFromJson<DataGridColumnSave[]>(jsonStr);
            foreach (var columnSave in columnSaves)
            {
                var index = columnSave.DisplayIndex;
                // Add throws if two stored records share a DisplayIndex.
                dictory.Add(index, columnSave);
            }

            // Settings are applied in ascending display index so each column moves into its slot
            // in order.
            foreach (var columnSave in dictory.Values)
            {
                {
                    ApplyDataGridColumnSetting(columnSave);
                }
            }
        }

        private void ApplyDataGridColumnSetting(DataGridColumnSave dataGridColumnSave)
        {
            // Records with no matching column, for example from a layout saved against a different
            // set of columns, are ignored.
            if (defaultIndexMap.ContainsKey(dataGridColumnSave.DefaultDisplayIndex))
            {
                defaultIndexMap[dataGridColumnSave.DefaultDisplayIndex].Update(dataGridColumnSave);
            }
        }
    }
}
