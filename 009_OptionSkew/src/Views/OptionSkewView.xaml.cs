/*
 * Hosts an option skew chart widget. It takes the OptionSkewViewModel from the XAML DataContext
 * and hands it, with the SciChart surface, to the line selector control. A tab is filled from a
 * ClassTypeInfo through InitialTab, which reaches it from open or new-tab parameters, platform
 * AddNewTab messages or a restored JSON settings string. Redraws go through the parameterless
 * SettingChanged, which does nothing until InitialTab has finished and the control has been
 * loaded. When the symbol service reports ready with a new contract month, the widget writes its
 * current settings out and reads them back in to rebuild the chart.
 */
using I4Framework;
using Newtonsoft.Json;
using OptionSkew.Enum;
using OptionSkew.ViewModels;
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using SciChart.Charting.Visuals.Annotations;
using System.Threading.Tasks;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals;
using SciChart.Data.Model;
using System.Threading;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;

namespace OptionSkew.Views
{
    /// <summary>
    /// Interaction logic for OptionSkewView.xaml
    /// </summary>
    public partial class OptionSkewView : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Members below use this without a null check, so the DataContext set in XAML is expected
        /// to be an OptionSkewViewModel.
        /// </summary>
        private OptionSkewViewModel m_objViewModel = null;

        /// <summary>
        /// Shared static service from the module; the ServiceReady handler is added in the
        /// constructor and removed in Dispose.
        /// </summary>
        private ISymbolInfoService m_objSymbolInfoService = OptionSkewModule.m_objSymbolInfoService;

        /// <summary>
        /// Set at the end of InitialTab and never cleared here; SettingChanged redraws only while
        /// both this and m_bIsActive are true.
        /// </summary>
        private bool m_bIsInitialFinish = false;
        private bool m_bIsActive = false;

        public OptionSkewView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because the DataContext and the named controls
            // exist only after it runs.
            m_objViewModel = DataContext as OptionSkewViewModel;
            //设置左上角选择器绑定的数据
            chartSelectorView.Initialize(m_objViewModel, sciChart);

            m_objSymbolInfoService.ServiceReady += M_objSymbolInfoService_ServiceReady;

            //reset scale
            I4Framework.Func.RegisterMessage(this, "OptionSkew.ZoomExtent", false);
            // Both message groups are dispatched by string comparison in OnFrameworkMessageEx.
            I4Framework.Func.RegisterMessage(this, "OptionSkew.UpdateChart", false);
        }

        private void M_objSymbolInfoService_ServiceReady()
        {
            // Runs as a long-running task because the body may block for five seconds before it
            // switches to the UI thread.
            Task.Factory.StartNew(() =>
            {
                WriteLog($"ServiceReady(), VarietyNameCode:{m_objViewModel.VarietyName}");
                // An empty VarietyName means no product has been loaded into this tab, so there is
                // nothing to refresh.
                if (m_objViewModel.VarietyName == "")
                {
                    return;
                }

                ClassTypeInfo objChangeInfo = m_objSymbolInfoService.GetClassTypeInfo(
                    m_objViewModel.Exchange,
                    m_objViewModel.VarietyNameCode,
                    SymbolType.Options.ToString());

                bool bChanged = false;
                if (objChangeInfo != null)
                {
                    // Only a month absent from the current list counts as a change: with a current
                    // list of [A,B] and a service list of [A,B,C], C sets bChanged; a month that
                    // was only removed does not.
                    foreach (string m in objChangeInfo.MonthList)
                    {
                        if (!m_objViewModel.MonthList.Contains(m))
                        {
                            bChanged = true;
                            break;
                        }
                    }
                }
                if (!bChanged)
                {
                    WriteLog($"same month");
                    return;
                }
                //注意：因為雲端會over write檔案，這時候如果讀請求會出問題，因此延遲5秒在更新
                System.Threading.Thread.Sleep(5000);
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Writes the current settings and reads them back in; SetSettingString
                        // starts its own Task.Run, so the reload itself runs off the UI thread.
                        SetSettingString(GetSettingString());
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"SetSettingString() {ex}", true);
                    }
                });
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 接收ISO.Filter的view訊息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "OptionSkew.ZoomExtent")
            {
                sciChart.ZoomExtents();
            }
            else if (Group.ToString() == "OptionSkew.UpdateChart")
            {
                SettingChanged();
            }
        }

        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
            this.mdiWindow = mdiWindow;

            // Any other parameter type is ignored, although mdiWindow is still stored.
            if (parameter is ClassTypeInfo objSymbol)
            {
                InitialTab(objSymbol);
                SettingChanged();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The channel is looked up only while it is still Guid.Empty, so repeated Load events
            // keep the first channel.
            if (channel == System.Guid.Empty)
            {
                SetChannelId(Predefine.Utilities.ExtensionMethods.TryGetChannel(this));
            }

            // Unload clears this flag again, so SettingChanged calls made while the control is
            // unloaded draw nothing.
            m_bIsActive = true;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            m_bIsActive = false;
        }

        /// <summary>
        /// 設定新開窗口時所輸入的參數指令
        /// </summary>
        /// <param name="pars">新開窗口時所輸入的參數指令</param>
        /// <remarks></remarks>
        public override void SetOpenParameter(Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            // The as-cast yields null for any other type, which is logged instead of initialising
            // the tab.
            var info = openWidgetEventPlatformArgs.ClassTypeInfo as ClassTypeInfo;

            WriteLog($"SetOpenParameter()");
            if (info != null)
            {
                InitialTab(info);
            }
            else
            {
                WriteLog($"SetOpenParameter() ClassTypeInfo is null");
            }
        }

        /// <summary>
        /// 若 WidgetPackageInfo.IsPlatformDataHub = true 則OnPlatformMessage事件發生
        /// 接收並顯示即時資料
        /// </summary>
        /// <param name="wpeArgs"></param>
        /// <remarks></remarks>
        protected override void OnEventPlatformMessage(Object obj)
        {
            var args = obj as EventPlatformArgs;
            EventPlatformArgs eventPlatformArgs = args;

            // Only messages for this widget's channel are handled.
            if (args != null && eventPlatformArgs.Guid == channel)
            {
                EventPlatformChannelEnum message = eventPlatformArgs.EventPlatformChannel;
                if (message == EventPlatformChannelEnum.AddNewTab)
                {
                    var newTabArgs = obj as AddNewTabEventPlatformArgs;
                    // Only a List<ClassTypeInfo> payload is handled; any other payload is ignored.
                    if (eventPlatformArgs.Args is List<ClassTypeInfo> arrVariety)
                    {
                        ApplyClass(arrVariety, newTabArgs.IsAddNewTab);
                    }
                }
            }
        }

        /// <summary>
        /// 初始化頁籤的標題，設定下拉式選單
        /// </summary>
        /// <param name="objVariety">選擇的商品</param>
        private void InitialTab(ClassTypeInfo objVariety)
        {
            // Dispatcher.Invoke runs inline on the UI thread and marshals from background callers
            // such as SetSettingString's task.
            Dispatcher.Invoke(() =>
            {
                TB_Loading.Visibility = Visibility.Visible;
            });

            // Runs on the calling thread between the two UI updates, while the loading text is
            // visible.
            m_objViewModel.Initial(objVariety);

            Dispatcher.Invoke(() =>
            {
                chartSelectorView.UpdateSelector();
                this.Tag = m_objViewModel.VarietyName;
                grid_page.Visibility = Visibility.Visible;
                TB_Loading.Visibility = Visibility.Collapsed;
            });
            // Set only after the selector and page are shown, so a SettingChanged before this
            // point cannot draw a half-initialised chart.
            m_bIsInitialFinish = true;
        }

        private void ApplyClass(List<ClassTypeInfo> arrVariety, bool bIsAddNewTab)
        {
            for (int i = 0; i < arrVariety.Count; i++)
            {
                WriteLog($"ApplyClass() AddTab. VarietyName:{arrVariety[i].Name}, IsLast:{i == arrVariety.Count - 1}, IsAddNewTab:{bIsAddNewTab}, CurrVarietyName:{m_objViewModel.VarietyName}");
                // Each item fills this tab while it has no product; otherwise it is opened as a
                // separate tab, and only the first list item is passed true as AddTab's third
                // argument.
                if (m_objViewModel.VarietyName == "")
                {
                    InitialTab(arrVariety[i]);
                    SettingChanged();
                    //商品名稱已改變，故不須重抓歷史資料
                }
                else
                {
                    if (mdiWindow != null)
                    {
                        mdiWindow.AddTab(arrVariety[i], arrVariety[i].Name, i == 0);
                    }
                }
            }
        }

        //store setting
        public override string GetSettingString()
        {
            // Enums are stored as integer strings and booleans as "True"/"False", matching the
            // int.Parse and bool.Parse calls in SetSettingString.
            Dictionary<string, string> dicInfo = new Dictionary<string, string>();

            WriteLog($"GetSettingString()");
            dicInfo.Add("Tag", m_objViewModel.VarietyName);
            dicInfo.Add("VarietyNameCode", m_objViewModel.VarietyNameCode);
            dicInfo.Add("Exchange", m_objViewModel.Exchange);
            dicInfo.Add("SkewType", ((int)m_objViewModel.SkewType).ToString());
            dicInfo.Add("SkewCount", m_objViewModel.SkewCount.ToString());
            dicInfo.Add("OptionType", ((int)m_objViewModel.OptionType).ToString());
            dicInfo.Add("DisplayDataType", ((int)m_objViewModel.DisplayDataType).ToString());
            dicInfo.Add("IsDisplayStockSplit", m_objViewModel.IsDisplayStockSplit.ToString());
            dicInfo.Add("IsDrawerVisible", m_objViewModel.IsDrawerVisible.ToString());

            // Line visibility and colours are serialized by the selector control as single
            // strings.
            dicInfo.Add("LineVisible", chartSelectorView.GetVisibleString());
            dicInfo.Add("ColorList", chartSelectorView.GetColorList());
            return Utility.SerializableToJson(dicInfo);
        }

        public override void SetSettingString(string setting)
        {
            // Runs in the background because SpinUntil below waits on the symbol service.
            Task.Run(() =>
            {
                try
                {
                    // With no saved settings, the search mask lets the user pick a product.
                    if (string.IsNullOrEmpty(setting))
                    {
                        mdiWindow.ShowSearchMask();
                        return;
                    }

                    WriteLog($"SetSettingString()");
                    // Waits with no timeout until the service is ready, since GetClassTypeInfo
                    // needs its data.
                    SpinWait.SpinUntil(() => { return m_objSymbolInfoService.IsSymbolInfoServiceReady; });
                    WriteLog($"SetSettingString() SymbolInfoServiceReady ok");

                    if (Utility.DeserializableFromJson<Dictionary<string, string>>(setting) is Dictionary<string, string> dicInfo)
                    {
                        // Missing keys fall back to the defaults given here, for example SkewCount
                        // 4 and SkewType 0.
                        ClassTypeInfo info = m_objSymbolInfoService.GetClassTypeInfo(
                        Global.GetSafeMapData(dicInfo, "Exchange", ""),
                        Global.GetSafeMapData(dicInfo, "VarietyNameCode", ""),
                        SymbolType.Options.ToString());

                        if (info != null)
                        {
                            //SkewType IndexChange 會影響 OptionType
                            CB_SkewTypeIndex.SelectionChanged -= SkewTypeIndexChanged;
                            // The handler is detached first, so restoring SkewType does not
                            // trigger UpdateSelector and SettingChanged halfway through the
                            // restore; it is reattached at the end.
                            m_objViewModel.SkewType = (SkewType)int.Parse(Global.GetSafeMapData(dicInfo, "SkewType", "0"));
                            m_objViewModel.IsDisplayStockSplit = bool.Parse(Global.GetSafeMapData(dicInfo, "IsDisplayStockSplit", "False"));

                            // Colours are applied before InitialTab, which rebuilds the selector
                            // with UpdateSelector.
                            chartSelectorView.SetColorList(Global.GetSafeMapData(dicInfo, "ColorList", ""));

                            InitialTab(info);

                            // These are assigned after InitialTab, so the saved values are the
                            // last ones written, whatever Initial assigns.
                            m_objViewModel.SkewCount = int.Parse(Global.GetSafeMapData(dicInfo, "SkewCount", "4"));
                            m_objViewModel.OptionType = (OptionType)int.Parse(Global.GetSafeMapData(dicInfo, "OptionType", "0"));
                            m_objViewModel.DisplayDataType = (DisplayDataType)int.Parse(Global.GetSafeMapData(dicInfo, "DisplayDataType", "0"));

                            // Visibility is applied after InitialTab has rebuilt the selector
                            // lines.
                            chartSelectorView.SetVisibleString(Global.GetSafeMapData(dicInfo, "LineVisible", ""));
                            m_objViewModel.IsDrawerVisible = bool.Parse(Global.GetSafeMapData(dicInfo, "IsDrawerVisible", "False"));

                            CB_SkewTypeIndex.SelectionChanged += SkewTypeIndexChanged;
                        }
                        else
                        {
                            WriteLog($"SetSettingString() ClassTypeInfo is null");
                            mdiWindow.ShowSearchMask();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"SetSettingString() {ex}", true);
                }

            }
          );
        }
    

        public override void Dispose()
        {
            WriteLog($"Dispose()");
            // Dispose detaches the service handler and the framework messages before closing the
            // selector and the view model.
            m_objSymbolInfoService.ServiceReady -= M_objSymbolInfoService_ServiceReady;
            I4Framework.Func.UnRegisterAllMessage(this);
            chartSelectorView.Close();
            m_objViewModel.Close();
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // The ?. covers only a null view model; the prefix is the current VarietyNameCode.
            OptionSkewModule.WriteLog($"[{m_objViewModel?.VarietyNameCode.ToString()}]{strMsg}", bIsException);
        }

        private void SettingChanged(object sender, SelectionChangedEventArgs e)
        {
            SettingChanged();
        }

        private void StrikeSettingChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SettingChanged();
        }

        private void Setting_Checked(object sender, RoutedEventArgs e)
        {

            // In All mode the chart is redrawn directly without rebuilding the selector.
            if (m_objViewModel.SkewType == SkewType.All)
            {
                //不需要選商品
                SettingChanged();
                return;
            }
            //SkewType Select 
            var originalOptionType = m_objViewModel.OptionType;
            // The OptionType is saved before UpdateSelector and written back after it, so the
            // user's choice survives the rebuild; this branch does not call SettingChanged.
            chartSelectorView.UpdateSelector();
            //還原原本選的OptionType
            m_objViewModel.OptionType = originalOptionType;

        }

        private void SettingChanged()
        {
            WriteLog($"SettingChanged(), IsInitialFinish:{m_bIsInitialFinish}");
            if (m_bIsInitialFinish && m_bIsActive)
            {
                // Actual values show two decimals and Delta values four; other types show up to
                // five decimals without trailing zeros, for example 0.123456 becomes "0.12346" and
                // 0.5 becomes "0.5".
                if(this.m_objViewModel.DisplayDataType == DisplayDataType.Actual)
                {
                    this.m_objViewModel.YAxisTextFormatting = "0.00";
                }else if(this.m_objViewModel.DisplayDataType == DisplayDataType.Delta)
                {
                    this.m_objViewModel.YAxisTextFormatting = "0.0000";
                }
                else
                {
                    this.m_objViewModel.YAxisTextFormatting = "0.#####";
                }

                //Delta的數值改變，YRange也要跟著改變
                if (m_objViewModel.DisplayDataType == DisplayDataType.Delta)
                {
                    // Delta values are limited to the range -1 to 1; null removes the limit for
                    // every other data type.
                    m_objViewModel.VisibleRangeLimit = new DoubleRange(-1, 1);
                }
                else
                {
                    m_objViewModel.VisibleRangeLimit = null;
                }
                // The redraw runs only after the axis format and range limit are set.
                chartSelectorView.UpdateChart();
            }
        }

        private void SkewTypeIndexChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against SelectionChanged firing before chartSelectorView has been assigned.
            if (chartSelectorView!=null)
            {
                chartSelectorView.UpdateSelector();
                SettingChanged();
            }
        }

        private void ResetScale_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            WriteLog($"ResetScale_MouseLeftButtonUp()");
            // Does the same as the OptionSkew.ZoomExtent framework message.
            sciChart.ZoomExtents();
        }
    }
}
