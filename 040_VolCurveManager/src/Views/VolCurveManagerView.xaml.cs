/*
 * A WPF widget that combines a view model with four child views: a toolbar, product expiration, an
 * IV curve graph and an ATM IV graph. It saves their state as a flat string-to-string dictionary
 * serialized to JSON. Restoring runs on a background task. The task waits for the symbol info
 * service, looks up the options class info for the saved exchange and code, pushes each child view
 * its settings, then initializes everything with that class info. Initial feeds the class info to
 * the view model and child views, and subscribes to a per-code event platform that shows the info
 * card. ServiceReady and AddNewTab messages re-enter this same path, either by a save-and-restore
 * round trip or by calling Initial directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using VolCurveManager.Utility;
using VolCurveManager.ViewModels;

namespace VolCurveManager.Views
{
    //主畫面
    public partial class VolCurveManagerView : Puzzle.Predefine.Domains.Widget, Puzzle.Predefine.Interfaces.IMasterOpenWidget
    {
        /// <summary>
        /// Taken from the DataContext set in XAML; the methods below dereference it without a
        /// check, so the XAML must supply a VolCurveManagerViewModel.
        /// </summary>
        private VolCurveManagerViewModel m_objViewModel;
        /// <summary>
        /// Replaced on every Initial call with the platform for the newly loaded class code.
        /// </summary>
        private Puzzle.Interfaces.Infrastructure.IEventPlatform m_objMouseCardInfoEventPlatform;
        /// <summary>
        /// A field initializer reads the module's static service, so the module must have set it
        /// before this view is constructed.
        /// </summary>
        private ISymbolInfoService m_objSymbolInfoService = VolCurveManagerModule.m_objSymbolInfoService;
        
        public VolCurveManagerView()
        {
            InitializeComponent();
            m_objViewModel = this.DataContext as VolCurveManagerViewModel;
            // Unsubscribed in Dispose.
            m_objSymbolInfoService.ServiceReady += M_objSymbolInfoService_ServiceReady;
        }

        private void M_objSymbolInfoService_ServiceReady()
        {
            // Runs as a long-running task because it may sleep for five seconds before touching
            // the UI.
            Task.Factory.StartNew(() =>
            {
                WriteLog(string.Format("ServiceReady(), VarietyNameCode:{0}", m_objViewModel.VarietyName));

                // No variety loaded yet, so there is nothing to refresh.
                if (m_objViewModel.VarietyName == "")
                {
                    return;
                }

                var objClassTypeInfo = m_objSymbolInfoService.GetClassTypeInfo(m_objViewModel.Exchange, m_objViewModel.VarietyNameCode, SymbolType.Options.ToString());
                bool isCheckMonthList = false;

                if (objClassTypeInfo != null)
                {
                    // Only months added by the service are detected. For example, service months
                    // [A,B,C] against view model [A,B] finds C missing and sets the flag. A month
                    // dropped by the service leaves the flag false.
                    foreach (var m in objClassTypeInfo.MonthList)
                    {
                        if (!m_objViewModel.MonthList.Contains(m))
                        {
                            isCheckMonthList = true; ;
                            break;
                        }
                    }

                    
                }
                // Also reached when the class info is null, because the flag then stays false.
                if (!isCheckMonthList)
                {
                    WriteLog("same month");
                    return;
                }

                // A fixed wait before rebuilding the widget.
                Thread.Sleep(5000);

                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // Round trip: the current settings are serialized and reapplied, which
                        // looks up the class info again and reinitializes with the new month list.
                        // SetSettingString starts its own Task.Run, so only the serialization runs
                        // on the UI thread here.
                        SetSettingString(GetSettingString());
                    }
                    catch (Exception ex)
                    {
                        WriteLog(string.Format("SetSettingString() {0}", ex), true);
                    }
                }));
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Kept empty; open parameters are ignored.
        /// </summary>
        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {

        }


        #region 繼承

        /// <summary>
        /// Keys are prefixed with the child view's name so shared names such as HideLine and
        /// ColorList do not collide. Tag holds the variety name.
        /// </summary>
        public override string GetSettingString()
        {
            Dictionary<String, String> dicWidget = new Dictionary<string, string>();

            WriteLog("GetSettingString()");

            dicWidget.Add("Tag", m_objViewModel.VarietyName);
            dicWidget.Add("VarietyNameCode", m_objViewModel.VarietyNameCode);
            dicWidget.Add("Exchange", m_objViewModel.Exchange);
            
            //VCM工具列
            DataObject dataObject = m_objVCMToolbarView.GetSetting();

            // ToString is called on each GetData result, so every child view's GetSetting must
            // supply every key read here.
            dicWidget.Add("VCMToolbar-IsDisplayStockSplit", dataObject.GetData("IsDisplayStockSplit").ToString());
            dicWidget.Add("VCMToolbar-MonthSelection", dataObject.GetData("MonthSelection").ToString());

            //產品到期日
            dataObject = m_objProductExpirationView.GetSetting();
            dicWidget.Add("ProductExpiration-SelectMonth", dataObject.GetData("SelectMonth").ToString());
            dicWidget.Add("ProductExpiration-Data", dataObject.GetData("Data").ToString());
            dicWidget.Add("ProductExpiration-ShowMonth", dataObject.GetData("ShowMonth").ToString());               

            //IV趨勢圖
            dataObject = m_objVolatilityCurveGraphView.GetSetting();
            dicWidget.Add("VolatilityCurveGraph-HideLine", dataObject.GetData("HideLine").ToString());
            dicWidget.Add("VolatilityCurveGraph-ColorList", dataObject.GetData("ColorList").ToString());
            dicWidget.Add("VolatilityCurveGraph-RecordIV", dataObject.GetData("RecordIV").ToString());

            //ATM IV 圖
            dataObject = m_objATMVolatilityGraphView.GetSetting();
            dicWidget.Add("ATMVolatilityGraph-HideLine", dataObject.GetData("HideLine").ToString());
            dicWidget.Add("ATMVolatilityGraph-ColorList", dataObject.GetData("ColorList").ToString());
            dicWidget.Add("ATMVolatilityGraph-ShowEmptyData", dataObject.GetData("ShowEmptyData").ToString());
            dicWidget.Add("ATMVolatilityGraph-ChartPeriod", dataObject.GetData("ChartPeriod").ToString());
            dicWidget.Add("ATMVolatilityGraph-IsPercentageMode", dataObject.GetData("IsPercentageMode").ToString());
            dicWidget.Add("ATMVolatilityGraph-IsOneDayMode", dataObject.GetData("IsOneDayMode").ToString());

            // SetSettingString reads the same keys back with GetSafeMapData.
            return dicWidget.SerializableToJson();
        }

        public override void SetSettingString(string setting)
        {
            // Returns at once; the whole restore, including the wait for the service, runs on a
            // thread-pool task.
            Task.Run(() =>
            {
                try
                {
                    // An empty or null setting shows the search mask so a product can be chosen
                    // instead.
                    if(string.IsNullOrEmpty(setting))
                    {
                        mdiWindow.ShowSearchMask();
                        return;
                    }    
                    
                    WriteLog("SetSettingString()");
                    // No timeout: the task blocks until the service reports ready.
                    SpinWait.SpinUntil(() =>
                    {
                        return m_objSymbolInfoService.IsSymbolInfoServiceReady;
                    });
                    WriteLog("SetSettingString() SymbolInfoServiceReady ok");
                    var dicWidget = setting != null ? setting.DeserializableFromJson<Dictionary<String, String>>() : null;
                    if (dicWidget != null)
                    {
                        // Exchange and code come from the saved string, not from the view model.
                        var objInfo = m_objSymbolInfoService.GetClassTypeInfo(dicWidget.GetSafeMapData("Exchange"), dicWidget.GetSafeMapData("VarietyNameCode"), SymbolType.Options.ToString());
                        DataObject dataObject = new DataObject();

                        if (objInfo == null)
                        {
                            WriteLog("ClassTypeInfo is null");
                            mdiWindow.ShowSearchMask();
                            return;
                        }

                        //產品到期日
                        dataObject.SetData("SelectMonth", dicWidget.GetSafeMapData("ProductExpiration-SelectMonth"));
                        // The child views receive their saved settings before Initial runs.
                        dataObject.SetData("Data", dicWidget.GetSafeMapData("ProductExpiration-Data"));
                        dataObject.SetData("ShowMonth", dicWidget.GetSafeMapData("ProductExpiration-ShowMonth"));
                        m_objProductExpirationView.SetSetting(dataObject);

                        //IV趨勢圖
                        dataObject = new DataObject();
                        dataObject.SetData("ColorList", dicWidget.GetSafeMapData("VolatilityCurveGraph-ColorList"));
                        dataObject.SetData("RecordIV", dicWidget.GetSafeMapData("VolatilityCurveGraph-RecordIV"));
                        dataObject.SetData("HideLine", dicWidget.GetSafeMapData("VolatilityCurveGraph-HideLine"));
                        m_objVolatilityCurveGraphView.SetSetting(dataObject);

                        //ATM IV 圖
                        dataObject = new DataObject();
                        dataObject.SetData("HideLine", dicWidget.GetSafeMapData("ATMVolatilityGraph-HideLine"));
                        dataObject.SetData("ColorList", dicWidget.GetSafeMapData("ATMVolatilityGraph-ColorList"));
                        // Defaults cover keys missing from a saved string: False for the flags and
                        // "1" for ChartPeriod.
                        dataObject.SetData("ShowEmptyData", dicWidget.GetSafeMapData("ATMVolatilityGraph-ShowEmptyData", "False"));
                        dataObject.SetData("ChartPeriod", dicWidget.GetSafeMapData("ATMVolatilityGraph-ChartPeriod", "1"));
                        dataObject.SetData("IsPercentageMode", dicWidget.GetSafeMapData("ATMVolatilityGraph-IsPercentageMode", "False"));
                        dataObject.SetData("IsOneDayMode", dicWidget.GetSafeMapData("ATMVolatilityGraph-IsOneDayMode", "False"));
                        m_objATMVolatilityGraphView.SetSetting(dataObject);

                        // The toolbar settings are applied only after Initial.
                        Initial(objInfo);

                        //VCM工具列
                        dataObject.SetData("IsDisplayStockSplit", dicWidget.GetSafeMapData("VCMToolbar-IsDisplayStockSplit", "False"));
                        // dataObject is not renewed here, so the toolbar receives the ATM graph
                        // keys as well as its own two.
                        dataObject.SetData("MonthSelection", dicWidget.GetSafeMapData("VCMToolbar-MonthSelection"));
                        m_objVCMToolbarView.SetSetting(dataObject);
                    }
                    else
                    {
                        // Reached when deserialization yields null.
                        WriteLog("SetSettingString() ClassTypeInfo is null");
                        mdiWindow.ShowSearchMask();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged; the widget stays in whatever state the failed
                    // step left it.
                    WriteLog(string.Format("SetSettingString() {0}", ex), true);
                }
            });
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Parameters of any type other than ClassTypeInfo are ignored.
            if (parameter is ClassTypeInfo classTypeInfo)
            {
                Initial(classTypeInfo);
            }
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            var objArgs = obj as EventPlatformArgs;

            if (objArgs != null)
            {
                // Only messages addressed to this widget's channel are handled.
                if (objArgs.Guid == base.GetChannelId())
                {
                    switch (objArgs.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.AddNewTab:
                            {
                                // This second cast supplies IsAddNewTab.
                                var objAddNewTabEventPlatformArgs = obj as AddNewTabEventPlatformArgs;

                                // The payload must be a List<ClassTypeInfo>; any other type is
                                // ignored.
                                if (objArgs.Args is List<ClassTypeInfo> arrVariety)
                                {
                                    ApplyClass(arrVariety, objAddNewTabEventPlatformArgs.IsAddNewTab);
                                }
                            }
                            break;
                    }
                }
            }
        }
        #endregion


        #region BottomMessage

        /// <summary>
        /// Each variety seen while VarietyName is empty initializes this widget itself. Once
        /// VarietyName is set, the rest go to MdiWindow.AddTab, with true as the third argument
        /// only for index 0.
        /// </summary>
        private void ApplyClass(List<ClassTypeInfo> arrVariety, bool bIsAddNewTab)
        {
            for (int i = 0; i < arrVariety.Count; i++)
            {
                WriteLog(string.Format("ApplyClass() AddTab. VarietyName:{0}, IsLast:{1}, IsAddNewTab:{2}, CurrVarietyName:{3}",
                    arrVariety[i].Name, (i == arrVariety.Count - 1), bIsAddNewTab, m_objViewModel.VarietyName));

                if (m_objViewModel.VarietyName == "")
                {
                    Initial(arrVariety[i]);
                    continue;
                }

                if (base.MdiWindow != null)
                {
                    // When MdiWindow is null, the varieties after the first loaded one are dropped
                    // silently.
                    base.MdiWindow.AddTab(arrVariety[i], arrVariety[i].Name, (i == 0));
                }
            }
        }

        #endregion

        /// <summary>
        /// Can run on the background task started by SetSettingString, which is why Tag is set
        /// through the Dispatcher.
        /// </summary>
        private void Initial(ClassTypeInfo objInfo)
        {
            try
            {
                // The view model is initialized first, then each child view in turn.
                m_objViewModel.Initial(objInfo);
                m_objProductExpirationView.Initial(objInfo);
                m_objATMVolatilityGraphView.Initial(objInfo);
                m_objVolatilityCurveGraphView.Initial(objInfo);
                m_objVCMToolbarView.Initial(objInfo);

                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.Tag = objInfo.Name;
                }));

                // The channel name embeds the class code, so card clicks for one product reach
                // only widgets loaded with that code.
                m_objMouseCardInfoEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMCardMouseInfoClick-{objInfo.Code}");
                // Subscribes on every Initial call.
                m_objMouseCardInfoEventPlatform.Subscribe(MonthUpdated);
            }
            catch (Exception ex)
            {
                // The log text names SetSettingString, but the failure happened in Initial.
                WriteLog(string.Format("SetSettingString() {0}", ex), true);
            }
                        
        }

        public override void Dispose()
        {
            WriteLog("Dispose()");

            // Detaching the handler stops later ServiceReady events from reaching this disposed
            // view.
            m_objSymbolInfoService.ServiceReady -= M_objSymbolInfoService_ServiceReady;

            m_objProductExpirationView.Dispose();
            m_objATMVolatilityGraphView.Dispose();
            m_objVolatilityCurveGraphView.Dispose();
        }

        private void btnInfoCardClose_Click(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the card's layout space.
            borderForInfor.Visibility = Visibility.Hidden;
        }

        private void MonthUpdated(object obj)
        {
            // Event platform messages can arrive off the UI thread, so the visibility change is
            // marshalled.
            this.Dispatcher.Invoke(new Action(() =>
            {
                borderForInfor.Visibility = Visibility.Visible;
            }));
        }

        #region Log

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // The ?. on the view model guards only against a null view model. Every log line is
            // prefixed with the current variety code.
            VolCurveManagerModule.WriteLog(string.Format("[{0}][VolCurveManagerView]{1}", m_objViewModel?.VarietyNameCode.ToString(), strMsg), bIsException);
        }

        #endregion
    }    
}
