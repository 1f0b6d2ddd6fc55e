/*
 * Runs the toolbar for one variety: it holds a list of month check boxes and a split-display flag,
 * and sends user actions out as events on channels named after the variety code. InitialMonth must
 * run first, because it fetches every event platform, starts the split check and the underlying
 * lookup, rebuilds MonthList on the UI thread and publishes the first selection. A month click is
 * held back by a one-second DispatcherTimer, and then MonthChanged collects the checked months and
 * publishes them. GetSetting and SetSetting save and restore the selection as a semicolon-joined
 * string in which an empty value means all months.
 */
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using VolCurveManager.Models;
using VolCurveManager.Utility;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// 工具列
    /// </summary>
    internal class VCMToolbarViewModel : BindableBase
    {

        /// <summary>
        /// Backing store for IsDisplayStockSplit and IsVisibleStockSplitControl; the properties
        /// below read and write it directly.
        /// </summary>
        private VCMToolbar m_objModel = new VCMToolbar();       // 工具列Model
        /// <summary>
        /// These five platforms stay null until InitialMonth fetches them, and each name ends with
        /// the variety code, so each variety's toolbar publishes on its own channels.
        /// </summary>
        private IEventPlatform m_objMonthChangedEventPlatform;  // 月份變更事件觸發工具
        private IEventPlatform m_objIsDisplayStockSplitChangedEventPlatform;        // 拆分顯示勾選事件觸發工具
        private IEventPlatform m_objCollapseListEventPlatform;  // 全部收合事件觸發工具
        private IEventPlatform m_objExpandListEventPlatform;    // 全部展開事件觸發工具
        private IEventPlatform m_objReloadEventPlatform;        // 重整事件觸發工具

        private readonly RelayCommand m_objCollapseListCommand; // 全部收合事件
        private readonly RelayCommand m_objExpandListCommand;   // 全部展開事件

        /// <summary>
        /// Debounce timer: each click restarts it, so MonthChanged runs once, 1000 ms after the
        /// last click of a burst.
        /// </summary>
        private DispatcherTimer m_objMonthChangedTimer = new DispatcherTimer(); // 月份勾選Timer
        /// <summary>
        /// Filled by InitialMonth and used both in the event channel names and as the log prefix.
        /// </summary>
        private string m_strVarietyNameCode = "";   // 品種代號
        /// <summary>
        /// Underlying of the first symbol seen in InitialMonth; OnSubSecurityClear matches cleared
        /// symbols against it.
        /// </summary>
        private string m_strUnderlying = "";        // 現貨
        private string m_strHotMonth = "";          // 近月

        // 月份清單
        public ObservableCollection<object> MonthList { get; set; } = new ObservableCollection<object>();

        // 是否拆分顯示
        public bool IsDisplayStockSplit {
            get { return m_objModel.IsDisplayStockSplit; }
            set {
                if (m_objModel.IsDisplayStockSplit.Equals(value)) return;
                // The equality guard above means a change is published and notified only when the
                // value really differs; the null-conditional publish means a toggle before
                // InitialMonth only updates the model.
                m_objModel.IsDisplayStockSplit = value;

                // 發布事件
                m_objIsDisplayStockSplitChangedEventPlatform?.Publish(m_objModel.IsDisplayStockSplit);

                RaisePropertyChanged("IsDisplayStockSplit");
            }
        }

        // 是否顯示拆分功能
        public bool IsVisibleStockSplitControl {
            get { return m_objModel.IsVisibleStockSplitControl; }
            set {
                // Only reports the change to the binding; no event is published for visibility.
                if (m_objModel.IsVisibleStockSplitControl.Equals(value)) return;
                m_objModel.IsVisibleStockSplitControl = value;
                RaisePropertyChanged("IsVisibleStockSplitControl");
            }
        }

        // 全部收合
        public ICommand CollapseListCommand {
            get { return m_objCollapseListCommand; }
        }

        // 全部展開
        public ICommand ExpandListCommand {
            get { return m_objExpandListCommand; }
        }

        /// <summary>
        /// 建構式
        /// </summary>
        public VCMToolbarViewModel()
        {
            // 訂閱解除訂閱商品
            VolCurveManagerModule.m_objQuoteService.OnSubSecurityClear += OnSubSecurityClear;

            // 月份勾選計時器
            m_objMonthChangedTimer.Interval = TimeSpan.FromMilliseconds(1000);
            // The tick handler stops the timer before publishing, so one burst of clicks gives one
            // publish.
            m_objMonthChangedTimer.Tick += MonthChangedTimerTick;

            // 全部收合
            m_objCollapseListCommand = new RelayCommand(OnCollapseList);

            // 全部展開
            m_objExpandListCommand = new RelayCommand(OnExpandList);
        }

        /// <summary>
        /// 初始化月份
        /// </summary>
        /// <param name="objInfo">類別物件</param>
        public void InitialMonth(ClassTypeInfo objInfo)
        {
            // Any exception, including one rethrown from the Dispatcher.Invoke below, is logged
            // with the exception flag and swallowed.
            try
            {
                // 月份
                List<string> arrMonth = objInfo.MonthList;

                // 品種代號
                m_strVarietyNameCode = objInfo.Code;

                // 訂閱發布工具
                m_objMonthChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarMonthChanged-{m_strVarietyNameCode}");
                m_objIsDisplayStockSplitChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarIsDisplayStockSplitChanged-{m_strVarietyNameCode}");
                m_objCollapseListEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarCollapseList-{m_strVarietyNameCode}");
                m_objExpandListEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarExpandList-{m_strVarietyNameCode}");
                m_objReloadEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarReload-{m_strVarietyNameCode}");

                // The hot month is logged as raw input here; only its display form is stored
                // below.
                WriteLog($"InitialMonth(), count:{arrMonth.Count}, Hot month:{objInfo.HOT}");

                // 檢查是否拆單的商品
                CheckStockSplit(objInfo.SymbolInfoHashSet);

                // 現貨
                ProcessUnderlying(objInfo);

                // 近月
                m_strHotMonth = GlobalFunction.ConvertMonthToDisplay(objInfo.HOT);

                // 在UI執行緒上執行
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Clearing first keeps repeated calls from duplicating entries; index 0 is
                    // always the collapsed ComboBoxItem, which is why every later loop over
                    // MonthList starts at 1 and casts the rest to CheckBox.
                    MonthList.Clear();

                    // 第一項空白選項
                    MonthList.Add(new System.Windows.Controls.ComboBoxItem()
                    {
                        Content = VolCurveManagerModule.m_objLanguageSupport.GetString("VolCurveManager.OptionMonth"),
                        Visibility = System.Windows.Visibility.Collapsed,
                        FontSize = 13d
                    });

                    for (int intIndex = 0; intIndex < arrMonth.Count; intIndex++)
                    {
                        // 產生月份選項
                        System.Windows.Controls.CheckBox objCheckBox = new System.Windows.Controls.CheckBox();
                        // The check box holds the display form of the month, and MonthChanged,
                        // GetSetting and SetSetting all match months by this text, not by the raw
                        // value.
                        string strMonth = GlobalFunction.ConvertMonthToDisplay(arrMonth[intIndex]);
                        objCheckBox.Content = strMonth;
                        // Click fires on user interaction but not when SetSetting assigns
                        // IsChecked in code, so a restore never starts the debounce timer.
                        objCheckBox.Click += ObjCheckBox_Click;
                        objCheckBox.Foreground = GlobalFunction.GetResource("ForegroundColor") as Brush;
                        objCheckBox.IsChecked = true;
                        objCheckBox.FontSize = 13d;
                        MonthList.Add(objCheckBox);

                        WriteLog($"add month:{strMonth}");
                    }

                    // Publishes the starting selection (every month checked) at once, without
                    // waiting for the timer, and with IsRestoreSetting false.
                    MonthChanged();                    
                }));                
            }
            catch (Exception ex)
            {
                WriteLog($"InitialMonth() {ex}", true);
            }
        }

        /// <summary>
        /// 處理現貨
        /// </summary>
        /// <param name="objInfo"></param>
        private void ProcessUnderlying(ClassTypeInfo objInfo)
        {
            // Reads only the first symbol the set enumerates and then stops; an empty set leaves
            // m_strUnderlying unchanged.
            foreach (var objInfoBase in objInfo.SymbolInfoHashSet)
            {
                m_strUnderlying = Util.GetUnderlying(objInfoBase.Symbol);
                WriteLog($"Underlying -> {m_strUnderlying}");
                break;
            }
        }

        /// <summary>
        /// 檢查拆單或合單
        /// </summary>
        /// <param name="arrSymbols">商品集合</param>
        private void CheckStockSplit(HashSet<SymbolInfoBase> arrSymbols)
        {
            // Runs on a thread-pool task so InitialMonth does not wait for it; the control starts
            // hidden and turns visible at the first symbol GlobalFunction.IsStockSplit accepts, so
            // an empty set keeps it hidden.
            System.Threading.Tasks.Task.Run(() =>
            {
                IsVisibleStockSplitControl = false;

                foreach (var objInfoBase in arrSymbols)
                {
                    if (GlobalFunction.IsStockSplit(objInfoBase.Symbol))
                    {
                        IsVisibleStockSplitControl = true;
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// 月份勾選事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ObjCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Stop followed by Start resets the interval: clicks at 0 ms and 700 ms give a single
            // MonthChanged near 1700 ms.
            if (m_objMonthChangedTimer.IsEnabled)
            {
                m_objMonthChangedTimer.Stop();
            }

            m_objMonthChangedTimer.Start();
        }

        /// <summary>
        /// 月份改變
        /// </summary>
        /// <param name="bIsRestoreSetting">是否還原設定</param>
        private void MonthChanged(bool bIsRestoreSetting = false)
        {
            try
            {
                List<string> arrChecked = new List<string>();   // 已勾選的月份
                MonthChangedArgs objArgs = new MonthChangedArgs();

                WriteLog($"MonthChanged() IsRestoreSetting:{bIsRestoreSetting}");

                // Starts at 1 to skip the placeholder at index 0.
                for (int i = 1; i < MonthList.Count; i++)
                {
                    System.Windows.Controls.CheckBox objCheckBox = MonthList[i] as System.Windows.Controls.CheckBox;
                    string strMonth = (objCheckBox.Content) as string;

                    WriteLog($"ObjCheckBox_Click(), Month:{strMonth}, IsChecked:{objCheckBox.IsChecked}");

                    // IsChecked is a bool?, so comparing with true counts a null state as
                    // unchecked.
                    if (objCheckBox.IsChecked == true)
                    {
                        arrChecked.Add(strMonth);
                    }
                }

                objArgs.Month = arrChecked;
                // True only when SetSetting calls this method, so subscribers can tell a restore
                // apart from a user change or the initial publish.
                objArgs.IsRestoreSetting = bIsRestoreSetting;

                // 發布月份改變事件
                m_objMonthChangedEventPlatform.Publish(objArgs);
            }
            catch (Exception ex)
            {
                WriteLog($"MonthChanged() {ex}", true);
            }
        }

        /// <summary>
        /// 月份勾選Timer觸發事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MonthChangedTimerTick(object sender, EventArgs e)
        {
            // Stopping first means the timer does not fire again until the next click restarts it.
            m_objMonthChangedTimer.Stop();
            MonthChanged();
        }

        /// <summary>
        /// 全部收合
        /// </summary>
        private void OnCollapseList()
        {
            // Publishes with no payload; subscribers on this variety's collapse channel do the
            // work.
            m_objCollapseListEventPlatform.Publish();
        }

        /// <summary>
        /// 全部展開
        /// </summary>
        private void OnExpandList()
        {
            m_objExpandListEventPlatform.Publish();
        }

        /// <summary>
        /// 解除訂閱商品
        /// </summary>
        /// <param name="symbol"></param>
        private void OnSubSecurityClear(string symbol)
        {
            WriteLog($"OnSubSecurityClear({symbol})");

            // Matches by substring, so a cleared symbol equal to or contained in m_strUnderlying
            // triggers a reload event.
            if (m_strUnderlying.Contains(symbol))
            {
                m_objReloadEventPlatform.Publish();
            }
        }

        /// <summary>
        /// 取得Setting資料
        /// </summary>
        /// <returns>DataObject物件</returns>
        public DataObject GetSetting()
        {
            try
            {
                DataObject objDataObject = new DataObject();

                // 已勾選月份
                List<string> arrChecked = new List<string>();
                // Collects the display text of each checked month, skipping the placeholder at
                // index 0.
                for (int intIndex = 1; intIndex < MonthList.Count; intIndex++)
                {
                    System.Windows.Controls.CheckBox objCheckBox = MonthList[intIndex] as System.Windows.Controls.CheckBox;

                    if (objCheckBox.IsChecked == true)
                    {
                        arrChecked.Add($"{objCheckBox.Content}");
                    }
                }

                // 如果全選就代表都沒選
                if(arrChecked.Count == MonthList.Count - 1)
                {
                    // When all months are checked, an empty list is saved: with 3 months all
                    // checked, Count 3 equals 4 - 1, so MonthSelection becomes "". None checked
                    // also saves "", which SetSetting restores as all checked.
                    arrChecked.Clear();
                }

                // The bool is stored as an object, and SetSetting reads it back by comparing its
                // ToString() with "True".
                objDataObject.SetData("IsDisplayStockSplit", this.IsDisplayStockSplit);
                objDataObject.SetData("MonthSelection", string.Join(";", arrChecked));

                return objDataObject;
            }
            catch (Exception ex)
            {
                WriteLog($"GetSetting() {ex}", true);
            }

            // Reached only after a logged exception, so callers get null in that case.
            return null;
        }

        /// <summary>
        /// 設定Setting資料
        /// </summary>
        /// <param name="objSetting">DataObject物件</param>
        public void SetSetting(DataObject objSetting)
        {
            // The whole restore runs synchronously on the UI thread, because it reads and sets
            // CheckBox controls.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (objSetting != null)
                    {
                        // 已勾選月份
                        string strMonthSelection = objSetting.GetData("MonthSelection").ToString();
                        List<string> arrChecked;
                        // An empty string is handled on its own because Split would return one
                        // empty entry; the empty list then means every month gets checked.
                        if (strMonthSelection == "")
                        {
                            arrChecked = new List<string>();
                        }
                        else
                        {
                            arrChecked = strMonthSelection.Split(';').ToList<string>();
                        }                        

                        // 是否拆分顯示
                        if (objSetting.GetData("IsDisplayStockSplit").ToString() == "True")
                        {
                            // Only ever sets true; a saved False leaves the current flag as it is,
                            // and true publishes only if it was false before.
                            this.IsDisplayStockSplit = true;
                        }

                        for (int intIndex = 1; intIndex < this.MonthList.Count; intIndex++)
                        {
                            System.Windows.Controls.CheckBox objCheckBox = this.MonthList[intIndex] as System.Windows.Controls.CheckBox;
                            string strMonth = objCheckBox.Content.ToString();

                            // 確認月份
                            if (arrChecked.Contains(strMonth) || arrChecked.Count == 0)
                            {
                                // For example, a saved "A;B" checks A and B and unchecks the rest;
                                // saved months that are no longer in the list are ignored.
                                objCheckBox.IsChecked = true;
                            }
                            else
                            {
                                objCheckBox.IsChecked = false;
                            }
                        }

                        // Publishes the restored selection at once with the restore flag set, even
                        // if no check box changed.
                        this.MonthChanged(true);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"SetSetting() {ex}", true);
                }
            }));
        }

        /// <summary>
        /// 寫Log
        /// </summary>
        /// <param name="strMsg">訊息</param>
        /// <param name="bIsException">是否例外錯誤(預設:否)</param>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Prefixes every message with the variety code and class name so entries from several
            // toolbars can be told apart.
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}][VCMToolbarViewModel]{strMsg}", bIsException);
        }
    }
}
