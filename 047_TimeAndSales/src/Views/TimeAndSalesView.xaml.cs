/*
 * WPF widget that shows the view model's trade list in a grid filtered by quantity. It restores
 * its symbol from saved layout, waiting for the symbol service if that is not ready. It follows
 * symbols published on the ChangeSymbol channel while syncing is on, and handles tab and sync
 * messages on its own channel. Rows reach the grid through a ListCollectionView rebuilt on each
 * filter click. The view model's Loaded event and threshold changes re-raise that click so the
 * filter covers the current list. The feed starts and stops with the control's Loaded and Unloaded
 * events, and Dispose releases the view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using TimeAndSales.DataStruct;
using TimeAndSales.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Interfaces.Infrastructure;
using System.Threading;
using System.Windows.Threading;
using Predefine.Domains.Infrastructure.ConfigData;

namespace TimeAndSales.Views
{
    /// <summary>
    /// TimeAndSalesView.xaml 的互動邏輯
    /// </summary>
    public partial class TimeAndSalesView : SimpleSymbolWidget
    {
        /// <summary>
        /// Saved as the layout tag when the widget has no Tag.
        /// </summary>
        private const string NoSymbolString = "Select Symbol";
        private TimeAndSalesViewModel viewModel;
        /// <summary>
        /// Rebuilt on each filter click. It can still be null when the control first loads, until a
        /// click or the view model's Loaded event builds it.
        /// </summary>
        private ListCollectionView listCollectionView;
        /// <summary>
        /// Saved layout kept until the symbol service reports ready, then applied and cleared.
        /// </summary>
        private string settings = string.Empty;
        /// <summary>
        /// Limits the sync-state message from the Loaded event to the first load, since WPF can
        /// raise Loaded again when the control is re-added.
        /// </summary>
        private bool isFirstLoad = true;
        private IEventPlatform changeSymbolPlatform;
        /// <summary>
        /// Whether this widget follows symbols published on the ChangeSymbol channel. It is saved
        /// in layout as "1" or "0".
        /// </summary>
        private bool SyncSymbol = false;

        /// <summary>
        /// The view model is read from DataContext after InitializeComponent has built the markup.
        /// </summary>
        public TimeAndSalesView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            viewModel = this.DataContext as TimeAndSalesViewModel;
            viewModel.Loaded += ViewModel_Loaded;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            SymbolInfoService.ServiceReady += SymbolInfoService_ServiceReady;
            this.Loaded += TimeAndSalesView_Loaded;
            changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol);
        }

        private void SymbolInfoService_ServiceReady()
        {
            if (!string.IsNullOrEmpty(settings))
            {
                ApplySettingString(settings);
                settings = string.Empty;
            }
        }

        private void TimeAndSalesView_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;
                SendSetSyncSymbolMessageToSymbolSearch();
            }
        }
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TimeAndSalesViewModel.HihgLightQty))
            {
                DoFilter();
            }
        }

        /// <summary>
        /// Queued at ContextIdle so it runs after pending layout and input work. It publishes the
        /// current SyncSymbol state on the widget's event platform and passes the same message to
        /// the MDI window's title content.
        /// </summary>
        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                SetSyncSymbolEventPlatformArgs setSyncSymbolEventPlatformArgs = new SetSyncSymbolEventPlatformArgs(this, channel);
                setSyncSymbolEventPlatformArgs.IsSync = SyncSymbol;
                if (eventPlatform != null)
                {
                    eventPlatform.Publish(setSyncSymbolEventPlatformArgs);
                }

                if (mdiWindow!=null)
                {
                    mdiWindow.SendMessageToTitleContent(setSyncSymbolEventPlatformArgs);
                }
            }));
        }

        private void ViewModel_Loaded(TimeAndSalesViewModel obj)
        {
            DoFilter();
        }

        /// <summary>
        /// Start does nothing while no symbol is set, so a widget restored later subscribes through
        /// ApplySymbol instead.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PART_DataGrid.ItemsSource = listCollectionView;
            viewModel.Start();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            viewModel.Stop();
        }

        /// <summary>
        /// Acts only on messages for this widget's channel. For AddNewTab with the new-tab flag set
        /// and a symbol already shown, every symbol opens in its own tab with the first one
        /// selected. Otherwise the first symbol replaces the current one and any others open as
        /// unselected tabs.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            if(obj is EventPlatformArgs eventPlatformArgs)
            {
                if (eventPlatformArgs.Guid == channel && eventPlatformArgs.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab)
                {
                    if (eventPlatformArgs is AddNewTabEventPlatformArgs addNewTabEventPlatformArgs && addNewTabEventPlatformArgs.IsAddNewTab && !string.IsNullOrEmpty(viewModel.Symbol))
                    {
                        if (eventPlatformArgs.Args is SymbolInfoBase sib)
                        {
                            mdiWindow.AddTab(sib, sib.Name, true);
                        }
                        else if (eventPlatformArgs.Args is List<SymbolInfoBase> sibList)
                        {
                            for (int i = 0; i < sibList.Count; i++)
                            {
                                mdiWindow.AddTab(sibList[i], sibList[i].Name, i == 0);
                            }
                        }
                    }
                    else
                    {
                        if (eventPlatformArgs.Args is SymbolInfoBase symbolInfoBase)
                        {
                            ApplySymbol(symbolInfoBase);
                        }
                        else if (eventPlatformArgs.Args is List<SymbolInfoBase> sibList)
                        {
                            for (int i = 0; i < sibList.Count; i++)
                            {
                                if (i == 0)
                                    ApplySymbol(sibList[i]);
                                else
                                {
                                    mdiWindow.AddTab(sibList[i], sibList[i].Name, i == 0);
                                }
                            }
                        }
                    }
                }
                else if (eventPlatformArgs.Guid == channel && eventPlatformArgs.EventPlatformChannel == EventPlatformChannelEnum.SetSyncSymbol)
                {
                    // The handler is always removed first so it is attached at most once, then
                    // added back only when syncing is on.
                    if (obj is SetSyncSymbolEventPlatformArgs setSyncSymbolEventPlatformArgs)
                    {
                        SyncSymbol = setSyncSymbolEventPlatformArgs.IsSync;
                        if (changeSymbolPlatform != null)
                        {
                            changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                            if(SyncSymbol)
                                changeSymbolPlatform.Subscribe(OnChangeSymbol);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Exceptions raised while applying the published symbol are caught here and not passed on
        /// to the publisher.
        /// </summary>
        private void OnChangeSymbol(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs eventPlatformArgs)
                {
                    if (eventPlatformArgs.Args is SymbolInfoBase symbolInfoBase)
                    {
                        ApplySymbol(symbolInfoBase);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Setting viewModel.Symbol resubscribes the feed and empties the list when the symbol
        /// differs. The search mask is hidden once a symbol is chosen.
        /// </summary>
        protected override void ApplySymbol(SymbolInfoBase symbolInfoBase)
        {
            base.ApplySymbol(symbolInfoBase);
            viewModel.Symbol = symbolInfoBase.Symbol;
            if (symbolInfoBase != null && mdiWindow != null)
            {
                mdiWindow.HideSearchMask();
            }
        }
        private void DoFilter()
        {
            if (Dispatcher.CheckAccess())
            {
                // RaiseEvent does not change which filter button is checked, so the current filter
                // is rebuilt over the updated list.
                PART_AllRadioButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, PART_AllRadioButton));
                return;
            }
            // Called from a worker thread when the view model loads data, so the control must be
            // reached through the dispatcher. It is queued, not waited for: the worker holds the
            // load lock that a symbol change on the UI thread waits for.
            Dispatcher.InvokeAsync(() =>
            {
                PART_AllRadioButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, PART_AllRadioButton));
            });
            return;
        }

        /// <summary>
        /// Builds a new view over ItemsSource on every click, which discards any earlier filter.
        /// All, or an undetermined state of its button, shows every row. The other two buttons keep
        /// rows with Qty at or above HihgLightQty, or below it. Each filter reads the threshold
        /// whenever a row is evaluated. Example with threshold 10: a trade of 10 shows under the
        /// first filter and not under the second.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            
            listCollectionView = new ListCollectionView(viewModel.ItemsSource);
            if (PART_AllRadioButton.IsChecked == null ||
                true == PART_AllRadioButton.IsChecked)
            {
            }
            else if (PART_GreaterOrEqualToRadioButton.IsChecked != null &&
                true == PART_GreaterOrEqualToRadioButton.IsChecked)
            {
                listCollectionView.Filter = delegate (object item)
                {
                    return (item as TimeSalesData).Qty >= viewModel.HihgLightQty;
                };
            }
            else if (PART_LessThanRadioButton.IsChecked != null &&
                true == PART_LessThanRadioButton.IsChecked)
            {
                listCollectionView.Filter = delegate (object item)
                {
                    return (item as TimeSalesData).Qty < viewModel.HihgLightQty;
                };
            }

            PART_DataGrid.ItemsSource = listCollectionView;
        }

        /// <summary>
        /// Tag is read through the synchronous Dispatcher.Invoke, so this works from any thread.
        /// Data holds the symbol and SyncSymbol is saved as "1" or "0" for ApplySettingString.
        /// </summary>
        public override string GetSettingString()
        {
            LayoutSetting layoutSetting = new LayoutSetting();
            layoutSetting.Data = viewModel.Symbol;
            Dispatcher.Invoke(() =>
            {
                layoutSetting.Tag = Tag == null ? NoSymbolString : Tag.ToString();
            });
            
            layoutSetting.SyncSymbol = SyncSymbol ? "1" : "0";
            return layoutSetting.Serializable();
        }

        /// <summary>
        /// An empty setting shows the search mask. Otherwise the setting is applied now, or kept in
        /// settings until the symbol service is ready.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            if (string.IsNullOrEmpty(setting))
            {
                mdiWindow.ShowSearchMask();
            }
            else
            {
                if (SymbolInfoService.IsSymbolInfoServiceReady)
                {
                    ApplySettingString(setting);
                }
                else
                {
                    settings = setting;
                }
            }
        }
        /// <summary>
        /// Shows the search mask when the saved symbol is empty or no longer known. Otherwise
        /// SyncSymbol is restored before the symbol is applied.
        /// </summary>
        private void ApplySettingString(string setting)
        {
            LayoutSetting layoutSetting = new LayoutSetting();
            layoutSetting = layoutSetting.Deserializable<LayoutSetting>(setting);

            if (string.IsNullOrEmpty(layoutSetting.Data))
            {
                mdiWindow.ShowSearchMask();
            }
            else
            {
                SymbolInfoBase symbolInfo = SymbolInfoService.GetSymbolInfo(layoutSetting.Data);
                if (symbolInfo == null)
                {
                    mdiWindow.ShowSearchMask();
                }
                else
                {
                    if (layoutSetting.SyncSymbol == "1")
                        SyncSymbol = true;
                    else
                        SyncSymbol = false;
                    ApplySymbol(symbolInfo);
                }
            }
        }

        /// <summary>
        /// Detaches the property handler, the service-ready handler and the ChangeSymbol
        /// subscription. Releasing the view model ends its feed subscription.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            SymbolInfoService.ServiceReady -= SymbolInfoService_ServiceReady;
            viewModel.Release();
            if (changeSymbolPlatform != null)
                changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is SymbolInfoBase symbolInfoBase)
            {
                ApplySymbol(symbolInfoBase);
            }
        }

        /// <summary>
        /// Clears each selection as soon as it is made, so rows never stay selected.
        /// </summary>
        private void PART_DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(sender is DataGrid dataGrid)
            {
                dataGrid.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Takes the channel and sync state from the open request and subscribes to symbol changes
        /// when syncing is on, before announcing the sync state.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            base.SetOpenParameter(openWidgetEventPlatformArgs);
            channel = openWidgetEventPlatformArgs.Guid;
            SyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;
            if (SyncSymbol && changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Subscribe(OnChangeSymbol);
            }
            SendSetSyncSymbolMessageToSymbolSearch();
        }
    }
}
