/*
 * Base for symbol pickers that need class info from their channel: on load it requests the info if
 * none is held and stores the ClassInfoResponse when it arrives. It also handles system order
 * strategy messages, either adding symbols to the shared strategy list or sending the current
 * selection as an AddNewTab event. Messages for other channel Guids are ignored.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace SymbolPicker.Views
{
    public class SymbolInfoPickerBaseView : BaseUserControl
    {
        private SymbolInfoPickerBaseViewModel symbolInfoPickerBaseViewModel;

        /// <summary>
        /// Lazily cast from the base viewModel field; while the cast gives null it is retried on
        /// each access.
        /// </summary>
        private SymbolInfoPickerBaseViewModel SymbolInfoPickerBaseViewModel
        {
            get
            {
                if (this.symbolInfoPickerBaseViewModel == null)
                {
                    this.symbolInfoPickerBaseViewModel = this.viewModel as SymbolInfoPickerBaseViewModel;
                }
                return this.symbolInfoPickerBaseViewModel;
            }
        }

        /// <summary>
        /// UserControl_Loaded sets the channel before calling this, so eventPlatform is ready to
        /// publish the request.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (SymbolInfoPickerBaseViewModel.ClassInfo == null)
            {
                EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, this.channel);
                eventPlatformArgs.SetChannel(EventPlatformChannelEnum.RequestClassInfo);
                this.eventPlatform.Publish(eventPlatformArgs);
            }
        }

        protected override void OnEventPlatformMessage(object message)
        {
            // Only messages addressed to this view's channel Guid are handled.
            if (message is EventPlatformArgs eventPlatformArgs && eventPlatformArgs.Guid == this.GetChannelId())
            {
                switch (eventPlatformArgs.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.EventPlatformChannel_SystemOrderStrategy:
                        // Only a visible picker handles strategy messages, so a hidden picker on
                        // the same channel does nothing.
                        if (this.Visibility == Visibility.Visible)
                        {
                            if (eventPlatformArgs.Args is string arg)
                            {
                                if (arg == "AddAll")
                                {
                                    // AddAll takes every symbol the view model offers, but only
                                    // when it returns a List<SymbolInfoBase>.
                                    var allSymbols = this.viewModel.GetAllSymbol();
                                    if (allSymbols != null && allSymbols is List<SymbolInfoBase> symbolInfos)
                                    {
                                        foreach (SymbolInfoBase symbolInfo in symbolInfos)
                                        {
                                            // Each symbol is queued at ContextIdle priority and
                                            // checked against the shared strategy list only when
                                            // it runs, so a symbol already present, or queued
                                            // twice, is added once; the match is on the Symbol
                                            // value.
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                            {
                                                bool isAdd = false;
                                                foreach (StrategyItem item in SymbolInfoPickerView.strategyItems)
                                                {
                                                    if (item.Symbol == symbolInfo.Symbol)
                                                    {
                                                        isAdd = true;
                                                        break;
                                                    }
                                                }

                                                if (!isAdd)
                                                {
                                                    SymbolInfoPickerView.strategyItems.Add(new StrategyItem(symbolInfo));
                                                }
                                            }));
                                        }
                                    }
                                }
                                else if (arg == "Add")
                                {
                                    // Add takes the selection, which may be one SymbolInfoBase or
                                    // a list of them; other types add nothing.
                                    var selected = this.viewModel.GetSelected();
                                    if (selected != null)
                                    {
                                        if (selected is SymbolInfoBase symbolInfo)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                            {
                                                bool isAdd = false;
                                                foreach (StrategyItem item in SymbolInfoPickerView.strategyItems)
                                                {
                                                    if (item.Symbol == symbolInfo.Symbol)
                                                    {
                                                        isAdd = true;
                                                        break;
                                                    }
                                                }

                                                if (!isAdd)
                                                {
                                                    SymbolInfoPickerView.strategyItems.Add(new StrategyItem(symbolInfo));
                                                }
                                            }));
                                        }
                                        else if (selected != null && selected is List<SymbolInfoBase> symbolInfos)
                                        {
                                            foreach (SymbolInfoBase listSymbolInfo in symbolInfos)
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                                {
                                                    bool isAdd = false;
                                                    foreach (StrategyItem item in SymbolInfoPickerView.strategyItems)
                                                    {
                                                        if (item.Symbol == listSymbolInfo.Symbol)
                                                        {
                                                            isAdd = true;
                                                            break;
                                                        }
                                                    }

                                                    if (!isAdd)
                                                    {
                                                        SymbolInfoPickerView.strategyItems.Add(new StrategyItem(listSymbolInfo));
                                                    }
                                                }));
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Any other argument sends the selection: a bool sets IsAddNewTab,
                                // and a list sets IsAddNewTab from item 0 and AddType from item 1,
                                // so [true, 2] gives a new tab with add type 2, both then copied
                                // by FireSymbolSelectedEvent.
                                if (eventPlatformArgs.Args is bool addNew)
                                {
                                    IsAddNewTab = addNew;
                                }
                                else if (eventPlatformArgs.Args is List<object> objs)
                                {
                                    IsAddNewTab = (bool)objs[0] == true;
                                    AddType = (int)objs[1];
                                }

                                var symbolInfo = this.viewModel.GetSelected();
                                // With no selection this leaves the switch and nothing is sent.
                                if (symbolInfo == null)
                                    break;
                                // Merge is false on this path.
                                FireSymbolSelectedEvent(symbolInfo, EventPlatformChannelEnum.AddNewTab, false);
                            }

                        }
                        break;
                    case EventPlatformChannelEnum.RefreshClassInfo:
                        // A refresh re-requests only while no class info has arrived.
                        if (SymbolInfoPickerBaseViewModel.ClassInfo == null)
                        {
                            EventPlatformArgs requestArgs = new EventPlatformArgs(this, this.channel);
                            requestArgs.SetChannel(EventPlatformChannelEnum.RequestClassInfo);
                            this.eventPlatform.Publish(requestArgs);
                        }
                        break;
                    case EventPlatformChannelEnum.ClassInfoResponse:
                        if (eventPlatformArgs.Args is ClassTypeInfo classTypeInfo)
                        {
                            // The response replaces the stored class info; arguments of other
                            // types are ignored.
                            SymbolInfoPickerBaseViewModel.ClassInfo = classTypeInfo;
                        }
                        break;
                }
            }
        }
    }
}
