/*
 * Code-behind for the QuikVol widget, which gets its QuikVolViewModel from the DataContext set in
 * XAML and hands work on to it. Setup reaches the view model along three paths. Saved settings go
 * through SetSettingString to InitializeFromTheSetting. Open parameters go through either
 * SetOpenParameter to InitializeFromTheOutside. Event-platform AddNewTab messages go through
 * ApplyClass, which either initializes this widget or opens MDI tabs whose widgets receive the
 * same tuple in SetNewTabParameter. GetSettingString writes the JSON dictionary that
 * SetSettingString reads back by the same keys. The rest are UI handlers for scrolling, the info
 * card, popups, the rollover toggle and disposal.
 */
using QuikVol.DataStructures;
using QuikVol.Enums;
using QuikVol.Tools;
using QuikVol.ViewModels;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace QuikVol.Views
{
    /// <summary>
    /// QuikVolView.xaml 的互動邏輯
    /// </summary>
    public partial class QuikVolView : SimpleSymbolWidget, IMasterOpenWidget
    {
        private const double LOAD_DATA_GROW = 0.1;
        /// <summary>
        /// Set on left-button press over the chart surface and compared with _NewMousePosition on
        /// release.
        /// </summary>
        private Point _OldMousePosition;
        private Point _NewMousePosition;
        /// <summary>
        /// Read once when the view is built, so QuikVolModule.OnInitialized must have run first.
        /// Otherwise this stays null and SetSettingString fails inside its task.
        /// </summary>
        private ISymbolInfoService _SymbolInfoService = QuikVolModule.SymbolInfoService;
        private QuikVolViewModel _QuikVolViewModel;
        public QuikVolView()
        {
            InitializeComponent();
            // The `as` cast yields null if the XAML DataContext is not a QuikVolViewModel, and the
            // next line then throws.
            _QuikVolViewModel = (DataContext) as QuikVolViewModel;
            _QuikVolViewModel.View = this;

            //擷取關閉視窗，反初始化
            Application.Current.MainWindow.Closing += MainWindow_Closing;

        }
        /// <summary>
        /// Lists are comma-terminated, so series "A" and "B" give "A,B,". In the two chart modes
        /// tested below, names are saved as they are. In every other mode they are first shortened
        /// by FullSpreadToSimpleSymbol.
        /// </summary>
        public override string GetSettingString()
        {
            WriteLog("GetSettingString(): Started");
            Dictionary<string, string> dicForSetting = new Dictionary<string, string>();

            string strAllSymbols = string.Empty;
            foreach (var SeriesInfoBase in _QuikVolViewModel.Chart.SeriesInfos.Values)
            {
                string strSymbol = "";
                if (_QuikVolViewModel.Mode == ModeEnum.平值隱含波動率走勢圖 || _QuikVolViewModel.Mode == ModeEnum.期權參考標的走勢圖)
                {
                    strSymbol = SeriesInfoBase.Name;
                }
                else
                {
                    // For all series only SPREAD_HEADER is used as the header. The shown-symbols
                    // loop below adds each series' ExtraWords.
                    strSymbol = GlobalFunction.FullSpreadToSimpleSymbol(_QuikVolViewModel.SPREAD_HEADER, SeriesInfoBase.Name);
                }
                strAllSymbols += $"{strSymbol},";
            }
            dicForSetting.Add("AllSymbols", strAllSymbols);

            //將有顯示的Symbols設定寫入
            strAllSymbols = string.Empty;
            foreach (string symbol in _QuikVolViewModel.SymbolsNeedToBeShowed)
            {
                string strSymbol = "";
                if (_QuikVolViewModel.Mode == ModeEnum.平值隱含波動率走勢圖 || _QuikVolViewModel.Mode == ModeEnum.期權參考標的走勢圖)
                {
                    strSymbol = symbol;
                }
                else
                {
                    // In these modes each shown symbol must be a key of Chart.SeriesInfos, or the
                    // indexer throws KeyNotFoundException.
                    strSymbol = GlobalFunction.FullSpreadToSimpleSymbol(_QuikVolViewModel.SPREAD_HEADER + _QuikVolViewModel.Chart.SeriesInfos[symbol].ExtraWords, symbol);
                }
                strAllSymbols += $"{strSymbol},";
            }
            dicForSetting.Add("SymbolNeedToBeShowed", strAllSymbols);

            dicForSetting.Add("Mode", _QuikVolViewModel.Mode.ToString());
            dicForSetting.Add("ValueMode", _QuikVolViewModel.ValueMode.ToString());
            dicForSetting.Add("DayMode", _QuikVolViewModel.DayMode.ToString());
            dicForSetting.Add("ExchangeCode", _QuikVolViewModel.ExchangeCode);
            dicForSetting.Add("ClassTypeInfoCode", _QuikVolViewModel.ClassTypeInfoCode);
            // Tag is a dependency property and must be read on the UI thread, so this is
            // marshalled through the dispatcher. That lets GetSettingString be called from any
            // thread. Both keys get the same value, but SetSettingString reads only "WidgetTag".
            Application.Current.Dispatcher.Invoke(() =>
            {
                dicForSetting.Add("WidgetTag", Tag.ToString());
                dicForSetting.Add("Tag", Tag.ToString());
            });
            return Puzzle.Predefine.Utilities.Utility.SerializableToJson(dicForSetting);
        }

        /// <summary>
        /// Returns at once. The work runs on a background task, and a null or empty setting is
        /// ignored there. Every key written by GetSettingString except "Tag" must be present. A
        /// missing key throws KeyNotFoundException, which is caught and logged, and then nothing is
        /// applied.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if(string.IsNullOrEmpty(setting) == true)
                    {
                        return;
                    }
                    WriteLog("SetSettingString()");

                    // Spins with no timeout, so the task waits as long as the symbol service is
                    // not ready.
                    SpinWait.SpinUntil(() => { return _SymbolInfoService.IsSymbolInfoServiceReady; });

                    WriteLog("SetSettingString() SymbolInfoServiceReady Okay");
                    Dictionary<string, string> dicSetting = Utility.DeserializableFromJson<Dictionary<string, string>>(setting);
                    if (dicSetting != null)
                    {
                        // The DataObject serves as a string-keyed bag that
                        // InitializeFromTheSetting reads.
                        System.Windows.DataObject objSetting = new System.Windows.DataObject();
                        objSetting.SetData("AllSymbols", dicSetting["AllSymbols"]);
                        objSetting.SetData("SymbolNeedToBeShowed", dicSetting["SymbolNeedToBeShowed"]);
                        objSetting.SetData("WidgetTag", dicSetting["WidgetTag"]);
                        objSetting.SetData("Mode", dicSetting["Mode"]);
                        objSetting.SetData("ValueMode", dicSetting["ValueMode"]);
                        objSetting.SetData("DayMode", dicSetting["DayMode"]);
                        objSetting.SetData("ExchangeCode", dicSetting["ExchangeCode"]);
                        objSetting.SetData("ClassTypeInfoCode", dicSetting["ClassTypeInfoCode"]);
                        // Invoke is synchronous, so the tag and view-model setup run on the UI
                        // thread before the task ends.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Tag = objSetting.GetData("WidgetTag").ToString();
                            _QuikVolViewModel.InitializeFromTheSetting(objSetting);
                        });
                    }
                }
                catch(Exception ex)
                {
                    WriteLog($"SetSettingString(): Exception: {ex}", true);
                }
            });
            
        }
        /// <summary>
        /// 上層傳到插件的事件訊息
        /// EX:策略台要求QUIKVOL插件將策略傳進來的商品進行報價
        /// </summary>
        /// <param name="obj">訊息</param>
        protected override void OnEventPlatformMessage(object obj)
        {
            // Only messages addressed to this widget's channel id are handled, and of those only
            // AddNewTab; others are ignored.
            if (obj is EventPlatformArgs tempArgs && tempArgs.Guid == GetChannelId())
            {
                switch (tempArgs.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.AddNewTab:
                        #region ApplyClass區
                        AddNewTabEventPlatformArgs addNewTabEventPlatformArgs = obj as AddNewTabEventPlatformArgs;
                        string modeString = addNewTabEventPlatformArgs.StartUpParam;
                        // Only an exactly empty StartUpParam stops here; a null one passes this
                        // check.
                        if (modeString == string.Empty)
                        {
                            return;
                        }
                        else if (tempArgs.Args is List<ClassTypeInfo> arrVariety)
                        {
                            ApplyClass(arrVariety, addNewTabEventPlatformArgs.IsAddNewTab, modeString);
                        }
                        #endregion
                        break;
                }
            }
        }

        /// <summary>
        /// With bIsAddNewTab false, the first class initializes this widget and the rest open as
        /// tabs. With true, every class opens as a tab. For three classes and false, class 0 goes
        /// here and classes 1 and 2 become tabs. For true, all three become tabs, and only the
        /// first gets true as AddTab's last argument. Tabs are skipped while MdiWindow is null.
        /// </summary>
        private void ApplyClass(List<ClassTypeInfo> arrVariety, bool bIsAddNewTab ,string modeString)
        {
            bool bIsFirstApplied = false;
            for (int i = 0; i < arrVariety.Count; i++)
            {
                WriteLog($"ApplyClass() AddTab. VarietyName:{arrVariety[i].Name}, IsLast:{i == arrVariety.Count - 1}, IsAddNewTab:{bIsAddNewTab}");
                Tuple<ClassTypeInfo, string> tuple = new Tuple<ClassTypeInfo, string>(arrVariety[i], modeString);
                if (bIsAddNewTab == false && bIsFirstApplied == false)
                {
                    Initialize(tuple);
                    bIsFirstApplied = true;
                }
                else if (MdiWindow != null)
                {
                    MdiWindow.AddTab(
                          tuple
                        , tuple.Item1.Name
                        , i == 0);
                }
            }
        }
        /// <summary>
        /// 設定參數
        /// </summary>
        /// <param name="mdiWindow"></param>
        /// <param name="parameter"></param>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Receives the tuple that ApplyClass passed to AddTab; parameters of any other type
            // are ignored.
            if (parameter is Tuple<ClassTypeInfo, string> mdiInfo)
            {
                Initialize(mdiInfo);
            }
        }

        /// <summary>
        /// The symbol is the first entry of SymbolInfoHashSet plus "." plus the mode string: "X"
        /// with mode "2" gives "X.2". The month is left empty. Tag is set through the dispatcher so
        /// this can run off the UI thread.
        /// </summary>
        private void Initialize(Tuple<ClassTypeInfo, string> info)
        {
            ClassTypeInfo info1 = info.Item1;
            string modeString = info.Item2;
            string strExchangeCode = info1.ExchangeInfo.Code;
            string strClassTypeInfoCode = info1.Code;
            string tagName = info1.Name;
            Application.Current.Dispatcher.Invoke(() =>
            {
                Tag = tagName;
            });

            _QuikVolViewModel.InitializeFromTheOutside(strExchangeCode, strClassTypeInfoCode, string.Empty, info1.SymbolInfoHashSet.FirstOrDefault().ToString() + $".{modeString}");
        }

        /// <summary>
        /// 設定開啟參數
        /// </summary>
        /// <param name="openWidgetEventPlatformArgs"></param>
        void IMasterOpenWidget.SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            try
            {
                // Acts only for this widget's channel and only when StartUpParam is null or empty.
                // Otherwise it does the same as the public SetOpenParameter.
                if (openWidgetEventPlatformArgs != null && openWidgetEventPlatformArgs.Guid == GetChannelId())
                {
                    //不開新分頁
                   
                    if(string.IsNullOrEmpty(openWidgetEventPlatformArgs.StartUpParam))
                    {
                        string strExchangeCode = openWidgetEventPlatformArgs.ClassTypeInfo.ExchangeInfo.Code;
                        string strClassTypeInfoCode = openWidgetEventPlatformArgs.ClassTypeInfo.Code;
                        string strMonth = openWidgetEventPlatformArgs.Month;
                        WriteLog($"IMasterOpenWidget.SetOpenParameter(): Month: [{strMonth}]");
                        string strSymbol = openWidgetEventPlatformArgs.Symbol;
                        WriteLog($"IMasterOpenWidget.SetOpenParameter(): Symbol: [{strSymbol}]");
                        string classTypeInfo = openWidgetEventPlatformArgs.ClassTypeInfo.Name;
                        WriteLog($"IMasterOpenWidget.SetOpenParameter(): classTypeInfo: [{classTypeInfo}]");

                        // The mode is the text after the last '.', or the whole symbol if it has
                        // no '.'. "1" gives the tag "Name Month", "2" gives just the class name,
                        // and any other suffix leaves Tag unchanged. Tag is set directly here, so
                        // this needs the UI thread; a null symbol throws and is logged.
                        string[] strSplitSymbol = strSymbol.Split('.');
                        string strModeText = strSplitSymbol[strSplitSymbol.Length - 1];
                        if (strModeText == "1")
                        {
                            Tag = $"{classTypeInfo} {strMonth}";
                        }
                        else if (strModeText == "2")
                        {
                            Tag = $"{classTypeInfo}"; ;
                        }
                        WriteLog($"IMasterOpenWidget.SetOpenParameter(): Start to InitializeFromTheOutside");
                        _QuikVolViewModel.InitializeFromTheOutside(strExchangeCode, strClassTypeInfoCode, strMonth, strSymbol);
                    }                    
                }
            }
            catch(Exception ex)
            {
                WriteLog($"IMasterOpenWidget.SetOpenParameter(): Exception: {ex}", true);
            }
        }

        /// <summary>
        /// Exceptions from the view model's Dispose are logged and not rethrown.
        /// </summary>
        public override void Dispose()
        {

            try
            {
                _QuikVolViewModel.Dispose();
                WriteLog("Dispose(): Completed ");
            }
            catch (Exception ex)
            {
                WriteLog($"Dispose(): Exception: {ex}", true);
            }

        }
        /// <summary>
        /// Unlike the IMasterOpenWidget version, this has no channel or StartUpParam check. It
        /// applies any non-null argument.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            try
            {
                if (openWidgetEventPlatformArgs != null)
                {
                    string strExchangeCode = openWidgetEventPlatformArgs.ClassTypeInfo.ExchangeInfo.Code;
                    string strClassTypeInfoCode = openWidgetEventPlatformArgs.ClassTypeInfo.Code;
                    string strMonth = openWidgetEventPlatformArgs.Month;
                    WriteLog($"SetOpenParameter(): Month: [{strMonth}]");
                    string strSymbol = openWidgetEventPlatformArgs.Symbol;
                    WriteLog($"SetOpenParameter(): Symbol: [{strSymbol}]");
                    string classTypeInfo = openWidgetEventPlatformArgs.ClassTypeInfo.Name;
                    WriteLog($"SetOpenParameter(): classTypeInfo: [{classTypeInfo}]");

                    string[] strSplitSymbol = strSymbol.Split('.');
                    string strModeText = strSplitSymbol[strSplitSymbol.Length - 1];
                    if (strModeText == "1")
                    {
                        Tag = $"{classTypeInfo} {strMonth}";
                    }
                    else if (strModeText == "2")
                    {
                        Tag = $"{classTypeInfo}"; ;
                    }
                    WriteLog($"SetOpenParameter(): Start to InitializeFromTheOutside");
                    _QuikVolViewModel.InitializeFromTheOutside(strExchangeCode, strClassTypeInfoCode, strMonth, strSymbol);
                }
                else
                {
                    WriteLog($"SetOpenParameter(): Input is null");
                }
            }
            catch(Exception ex)
            {
                WriteLog($"SetOpenParameter(): Exception: {ex}", true);
            }
        }
        /// <summary>
        /// Adds the "[QuikVolView]" prefix inside the module's "[QuikVol]" prefix.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            QuikVolModule.WriteLog($"[QuikVolView]{strMsg}", bIsException);
        }
        /// <summary>
        /// Positions are taken relative to the sender, so press and release share one coordinate
        /// space for the horizontal distance worked out on release.
        /// </summary>
        private void MainSciChartSurface_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is System.Windows.IInputElement src)
            {
                _OldMousePosition = e.GetPosition(src);
            }
        }

        private void MainSciChartSurface_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is System.Windows.IInputElement src)
            {
                _NewMousePosition = e.GetPosition(src);
                double ds = _NewMousePosition.X - _OldMousePosition.X;
               

            }

        }

        /// <summary>
        /// Scrolls by the Width of the ToggleButton that GetChildOfType finds in TopScrollViewer.
        /// UpdateLayout applies the scroll at once, so the next click reads an updated
        /// HorizontalOffset.
        /// </summary>
        private void TopScrollBarMoveRightbtn_Click(object sender, RoutedEventArgs e)
        {

            ToggleButton tg = GlobalFunction.GetChildOfType<ToggleButton>(TopScrollViewer);

            TopScrollViewer.ScrollToHorizontalOffset(tg.Width + TopScrollViewer.HorizontalOffset);

            TopScrollViewer.UpdateLayout();
        }

        private void TopScrollBarMoveLeftbtn_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton tg = GlobalFunction.GetChildOfType<ToggleButton>(TopScrollViewer);

            // Moves back by one button width. An offset below zero is clamped to zero by the
            // ScrollViewer.
            TopScrollViewer.ScrollToHorizontalOffset(-1.0 * tg.Width + TopScrollViewer.HorizontalOffset);

            TopScrollViewer.UpdateLayout();
        }
        /// <summary>
        /// 為了避免越做越大，設定只有一個資訊顯示框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            btnInfo.IsEnabled = false;
        }

        private void btnInfoCardClose_Click(object sender, RoutedEventArgs e)
        {
            btnInfo.IsEnabled = true;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // This disposes the view model when the application's main window closes, on top of
            // any call to Dispose.
            _QuikVolViewModel.Dispose();
        }

        private void btnToTheRightMosto_Click(object sender, RoutedEventArgs e)
        {

            _QuikVolViewModel.MoveToTheMostRight();
           
        }

        /// <summary>
        /// Clears the menu contents of the ToggleButtonInfo held in the popup's Tag. Popups with
        /// any other Tag are left alone.
        /// </summary>
        private void popupMenu_Closed(object sender, EventArgs e)
        {     
            if(sender is System.Windows.Controls.Primitives.Popup pp)
            {
                if(pp.Tag is ToggleButtonInfo toggleButtonInfo)
                {
                    toggleButtonInfo.SelectionMenuInfo.MenuContents = null;    
                }
            }
        }


        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Alt按住時，切換RolloverModifier的啟用狀態
            if (Keyboard.IsKeyDown(Key.LeftAlt))
            {
                _QuikVolViewModel.IsEnabledRolloverModifier = !_QuikVolViewModel.IsEnabledRolloverModifier;
            }
        }
    }
}
