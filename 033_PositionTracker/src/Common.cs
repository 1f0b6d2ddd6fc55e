/*
 * Shared static state and helpers for a WPF position-tracking view. The state covers PositionData
 * collections, account and symbol filters, group maps, Greek display settings and alert sound
 * state. ExportCsv reads a DataGrid's visible columns in on-screen order and writes them to a
 * user-chosen CSV file, using reflection on each column's binding path. A single MediaPlayer plays
 * or stops an alert sound, with all player calls marshalled onto the UI dispatcher, and
 * monitortotal pairs that sound with a contrast-aware colour change. Worker repeats an action on a
 * background thread, once per Resume. CalMember, DetailG and ComboData are bindable items that
 * raise PropertyChanged only when a value actually changes, and TotalMonitor holds per-metric
 * flags, thresholds and brushes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using I4Framework;
using TCoreAPI;
using static I4Framework.Define;

namespace PositionTracker
{
    /// <summary>
    /// All members are static, so every window and thread that touches Common sees the same
    /// instances. Apart from accountGroupDetail, none of these collections synchronise access on
    /// their own.
    /// </summary>
    public class Common
    {
        public static ObservableCollection<PositionData> positionDataList = new ObservableCollection<PositionData>();

        public static ObservableCollection<PositionData> mutilpositionDataList = new ObservableCollection<PositionData>();

        /// <summary>
        /// Starts null and stays null until other code assigns it; SetDigit checks for null before
        /// walking it.
        /// </summary>
        public static ObservableCollection<PositionData> DetailDataList = null;

        public static string strSelectedAccount;

        ///////////////////////////////////////////////////
        static public string alltitle;
        static public string nontitle;
        ///////////////////////////////////////////////////
        /* Data member for screen filter */
        public static List<string> Acclist = null;
        /// <summary>
        /// A null list means no symbol filter, and Getsymbols then passes every position through. A
        /// list that contains "ALL" makes Getsymbols match against AllGSymbol instead.
        /// </summary>
        public static List<string> symbols = null;
        /// <summary>
        /// Safe for concurrent reads and writes without an outer lock, unlike accountGroupDetails
        /// below, which is a plain Dictionary and needs callers to coordinate.
        /// </summary>
        public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>(); //<GroupName,List<Account>>
        /// <summary>
        /// Holds CalMember rows; setting a row's Qty to a new value also sends the
        /// "PositionTracker_RestartCalTool" plugin message.
        /// </summary>
        public static ObservableCollection<CalMember> CalList = new ObservableCollection<CalMember>();
        /* Data member for auto decimal point */
        public static Dictionary<string, string> BrokerGroup = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> accountGroupDetails = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> InvestGroupSymbols = new Dictionary<string, List<string>>();
        public static Dictionary<string, Decimal> PointValues = new Dictionary<string, Decimal>();
        public static List<string> AllGSymbol = new List<string>();
        /* Data member for subtitle combo list */
        public static List<ComboData> ComboListData = new List<ComboData>();
        /* Data member for subtitle combo list */
        public static List<ComboData> SubTitleListData = new List<ComboData>();
        /* Data member for subtitle combo list */
        static private List<PositionData> subpositiondList = new List<PositionData>();
        static CombinClassification condi = CombinClassification.Non;
        /* Data member for extend resource file variable check*/
        public static string AppExtendedResources = Func.GetAppCommonProperty(@"AppExtendedResources", "").ToString();

        ///////////////////////////////////////////////////
        // Data member for local setting
        public static int frac_Delta = 4;
        public static int frac_Gamma = 4;
        public static int frac_Theta = 4;
        public static int frac_Vega = 4;
        public static int frac_Rho = 4;
        public static int frac_IV = 2;
        /// <summary>
        /// Every Multi_ field has an OldMulti_ counterpart with the same default of 1, so comparing
        /// a pair shows no difference until one side is assigned.
        /// </summary>
        public static decimal Multi_Delta = 1;
        public static decimal Multi_Gamma = 1;
        public static decimal Multi_Theta = 1;
        public static decimal Multi_Vega = 1;
        public static decimal Multi_Rho = 1;
        public static decimal OldMulti_Delta = 1;
        public static decimal OldMulti_Gamma = 1;
        public static decimal OldMulti_Theta = 1;
        public static decimal OldMulti_Vega = 1;
        public static decimal OldMulti_Rho = 1;
        /// <summary>
        /// Empty by default rather than null, so callers can enumerate it without a null check.
        /// </summary>
        public static List<string> AccFilterList = new List<string>(); // Data member for filter  

        ///////////////////////////////////////////////////
        public static CombinClassification ClassFilter = CombinClassification.Non; // Data member for filter  
        ///////////////////////////////////////////////////
        public static string Condition = "";

        /// <summary>
        /// Only type 1 does anything; any other value returns at once. For type 1 it calls SetDigit
        /// on every item in DetailDataList, and does nothing when that list is still null.
        /// </summary>
        public static void SetDigit(int type)
        {
            if (type == 1)
            {
                if (Common.DetailDataList != null)
                {
                    foreach (var pd in Common.DetailDataList)
                    {
                        pd.SetDigit();
                    }
                }
            }
        }

        /// <summary>
        /// A public shared object, so any class can lock on this same instance.
        /// </summary>
        public static object detaillockobj = new object();
        #region 匯出明細
        /// <summary>
        /// Builds a header line and one text line per grid item, column by column, then asks for a
        /// file name and writes them out. Given text columns "Acc" (display index 0, bound to
        /// Account) and "Qty" (index 2), and a template column "Btn" at index 1, a row with Account
        /// "X1" and Qty 5 gives the header "Acc,Btn,Qty" and the line "X1,,5".
        /// </summary>
        public static void ExportCsv(DataGrid dataGrid, string name)
        {
            try
            {
                // Accumulates the header line; each column's header is appended once its cells
                // have been added to every row.
                string strCsv = "";
                // One entry per grid item, kept in the same order as dataGrid.Items, so index j is
                // always the same row while later columns are appended.
                List<string> csvlist = new List<string>();//strcsv分行
                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    string sss = "";
                    csvlist.Add(sss);
                }
                // Becomes true after the first text column is written. From then on, each later
                // text column gets a leading comma in the header and in every row.
                bool columnWritten = false;
                // The outer loop walks display positions rather than declaration order, so the
                // file follows the columns as the user arranged them on screen. The inner loop
                // searches for the column sitting at position i.
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    foreach (var column in dataGrid.Columns)
                    {
                        if (column is DataGridTextColumn)
                        {
                            var tc = (column as DataGridTextColumn);
                            // Hidden columns are skipped, and so are text columns whose header is
                            // empty, so they never reach the file. Because columnWritten only
                            // changes when a column is actually written, skipping a column at
                            // position 0 leaves no leading comma.
                            if (tc.Visibility != Visibility.Visible)
                                continue;
                            if (tc.DisplayIndex != i)
                                continue;
                            if (String.IsNullOrEmpty(tc.Header.ToString()))
                                continue;
                            var colIndex = dataGrid.Columns.IndexOf(tc);
                            for (int j = 0; j < dataGrid.Items.Count; j++)
                            {
                                string sss = csvlist[j];
                                if (columnWritten)
                                    sss = sss + ",";

                                object clrow = dataGrid.Items[j];
                                if (name == "Exercise Status")
                                    clrow = dataGrid.Items[j] as PositionData;

                                // Only the binding's property path is used. The value comes from
                                // reflection on the row object and its ToString, so converters and
                                // StringFormat on the column have no effect on the exported text.
                                var smb = tc.Binding as Binding;
                                if (smb != null && smb.Path != null)
                                {
                                    string path = smb.Path.Path;
                                    var val = clrow.GetType().GetProperty(path).GetValue(clrow, null);
                                    // Commas are removed from the value so it stays a single CSV
                                    // field; for example "1,234.5" is written as "1234.5". A null
                                    // value leaves the cell empty.
                                    if (val != null)
                                        sss += val.ToString().Replace(",", "");
                                    else
                                        sss = sss ?? "";
                                }
                                else
                                    sss = sss ?? "";

                                csvlist[j] = sss;
                            }
                            if (columnWritten)
                                strCsv = strCsv + ",";//第0列不用逗號隔開
                            else
                                columnWritten = true;
                            strCsv = strCsv + tc.Header;
                            // Once the column for display position i is handled, the inner search
                            // stops and the next position is examined.
                            break;
                        }
                        // Template columns contribute their header and a separator in each row but
                        // no cell value, so they show up as empty columns. Their separator depends
                        // on i > 0, not on columnWritten.
                        if (column is DataGridTemplateColumn)
                        {
                            var tc = (column as DataGridTemplateColumn);
                            if (tc.Visibility != Visibility.Visible)
                                continue;
                            if (tc.DisplayIndex != i)
                                continue;
                            if (i > 0)
                                strCsv = strCsv + ",";
                            strCsv = strCsv + tc.Header;
                            var colIndex = dataGrid.Columns.IndexOf(tc);
                            for (int j = 0; j < dataGrid.Items.Count; j++)
                            {
                                string sss = csvlist[j];
                                if (i > 0)
                                    sss = sss + ",";
                                csvlist[j] = sss;
                            }
                            break;
                        }
                    }
                }
                // The dialog opens only after all the text is built, so a cancelled export has
                // already walked the whole grid. The default location is the user's Personal
                // (Documents) folder, and the default file name is name plus ".csv".
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "CSV File|*.csv";
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveFileDialog.Title = @Func.GetResource("TradeReport.k62", "Export CSV").ToString();
                saveFileDialog.FileName = name + ".csv";
                bool? dialogResult = saveFileDialog.ShowDialog();
                string fileName = "";
                // ShowDialog returns a nullable bool. Anything other than true, such as a cancel
                // or a closed dialog, returns without writing anything.
                if (dialogResult != true || saveFileDialog.FileName == "")
                    return;
                else fileName = saveFileDialog.FileName;
                try
                {
                    // FileMode.Create replaces any existing file with the same name. Close on the
                    // writer flushes the text and closes the underlying stream.
                    FileStream objFileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                    StreamWriter objStreamWriter = new StreamWriter(objFileStream, System.Text.Encoding.UTF8);
                    objStreamWriter.WriteLine(strCsv);
                    for (int i = 0; i < csvlist.Count; i++)
                    {
                        objStreamWriter.WriteLine(csvlist[i]);
                    }
                    objStreamWriter.Close();
                }
                catch (Exception ex)
                {
                    // Failures while writing are shown to the user. Failures while reading the
                    // grid fall through to the outer catch, which only logs them.
                    MessageBox.Show(ex.Message);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region 窗選及選擇警示功能

        //不是TC.F. TC.O. TC.C...等 
        //用symbols clear 算
        private static void Getsymbols(List<PositionData> list, List<PositionData> result)
        {
            // Fills result with the positions in list whose Symbol starts with one of the filter
            // prefixes. When Common.symbols is null, it copies all of them unchanged.
            bool isall = false;
            List<string> symbol = Common.symbols;
            if (symbol != null)
            {
                if (Common.symbols.Contains("ALL"))
                {
                    symbol = Common.AllGSymbol;
                    isall = true;
                }
                // ForAll runs the match on several threads, so the order of result need not follow
                // list, and the lock serialises Add on the shared List.
                list.AsParallel().ForAll(
                    pd =>
                    {
                        bool matched = false;
                        foreach (string s in symbol)
                        {
                            if (isall)
                            {
                                // In "ALL" mode, TC.O. and TC.F. symbols match without a prefix
                                // comparison. These checks sit inside the loop over AllGSymbol,
                                // though, so if AllGSymbol is empty, no position matches at all.
                                if (pd.Symbol.StartsWith("TC.O."))
                                {
                                    matched = true;
                                    break;
                                }
                                if (pd.Symbol.StartsWith("TC.F."))
                                {
                                    matched = true;
                                    break;
                                }
                                else if (!pd.Symbol.StartsWith(s))
                                    continue;
                                else
                                {
                                    matched = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (pd.Symbol.StartsWith(s))
                                {
                                    matched = true;
                                    break;
                                }
                            }
                        }

                        lock (result)
                        {
                            if (matched)
                            {
                                result.Add(pd);
                            }
                        }
                    });
            }
            else
            {
                // With no filter, items are copied in their original order on the calling thread.
                result.AddRange(list);
            }
            return;
        }



        /// <summary>
        /// Scales para by the ratio oqty/qty. For example, para 10, qty 4 and oqty 2 give 10*2/4 =
        /// 5. A qty of 0 returns zero instead of dividing. Multiplying first keeps decimal
        /// precision. If the product overflows decimal, the exception is logged and para is
        /// returned unchanged.
        /// </summary>
        private static decimal getytpositionpara(decimal para, int qty, int oqty)
        {
            try
            {
                if (qty != 0)
                    return para * oqty / qty;
                else
                    return decimal.Zero;
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, e.Message + Environment.NewLine + e.StackTrace);
                return para;
            }
        }

        /// <summary>
        /// One player is shared by every alert, so only one sound plays at a time. MediaPlayer is a
        /// DispatcherObject, which is why every call on it is made inside the dispatcher callback
        /// in PlaySound.
        /// </summary>
        private static System.Windows.Media.MediaPlayer mediaPlayer = new System.Windows.Media.MediaPlayer();
        /// <summary>
        /// Set to true when playback starts, and back to false when the media ends or its owner
        /// stops it. While it is true, new play requests are ignored.
        /// </summary>
        private static bool isopen = false;
        /// <summary>
        /// Computed once, when Common is first initialised, from Prop.AppDictionariesAPath.
        /// </summary>
        public static string wavepath = Prop.AppDictionariesAPath + @"Images\2737.wav";
        public static int ShowDigitLength = 0;
        /// <summary>
        /// Holds the string of the alert that currently owns the sound, or "Non" when nothing is
        /// playing. Stop requests are checked against it.
        /// </summary>
        public static string wavestring = "Non";
        /// <summary>
        /// Runs when playback finishes. It resets the flags so the next request can play, and
        /// removes itself so handlers don't pile up across repeated plays.
        /// </summary>
        private static void Media_Ended(object sender, EventArgs e)
        {
            lock (mediaPlayer)
            {
                mediaPlayer.Stop();
                isopen = false;
                wavestring = "Non";
                mediaPlayer.MediaEnded -= new EventHandler(Media_Ended);
            }
        }

        /// <summary>
        /// With isplay true it starts the sound and records soundstring as its owner. With isplay
        /// false it stops the sound, but only if soundstring is the current owner.
        /// </summary>
        public static void PlaySound(string soundstring, bool isplay = true)
        {
            // A stop request from a different alert is dropped before anything is queued.
            if (!isplay && wavestring != soundstring)
            {
                return;
            }

            // The lock only covers queuing the callback. The work inside runs later on the UI
            // thread at Background priority, after the lock has been released.
            lock (mediaPlayer)
            {
                #region 
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
                {
                    try
                    {

                        if (isplay)
                        {
                            // HasAudio is true once the file has been opened, so later plays reuse
                            // the loaded media instead of opening the file again.
                            if (mediaPlayer.HasAudio)
                            {
                                // While a sound is playing, another play request neither restarts
                                // it nor changes its owner.
                                if (!isopen)
                                {
                                    isopen = true;
                                    mediaPlayer.Play();
                                    // The end handler is attached on every play and detached in
                                    // Media_Ended, so each playback has exactly one subscription.
                                    mediaPlayer.MediaEnded += new EventHandler(Media_Ended);
                                    wavestring = soundstring;
                                }
                            }
                            else
                            {
                                // First use: opens wavepath, then plays it and records the owner,
                                // just like the replay branch.
                                isopen = true;
                                mediaPlayer.Open(new Uri(wavepath));
                                mediaPlayer.Play();
                                mediaPlayer.MediaEnded += new EventHandler(Media_Ended);
                                wavestring = soundstring;
                            }
                        }
                        else
                        {
                            if (wavestring == soundstring)
                            {
                                mediaPlayer.Stop();
                                isopen = false;
                                wavestring = "Non";
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Errors are logged here because an exception inside a BeginInvoke
                        // callback never reaches PlaySound's caller.
                        Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, "PlaySound " + e.Message + Environment.NewLine + e.StackTrace);
                    }
                }));
            }
                #endregion

            }

            /// <summary>
            /// Sets Background to monitorcolor and picks black or white text for contrast, when
            /// colour monitoring is on. When sound monitoring is on, it also starts the alert keyed
            /// by monitorstring, so a later PlaySound(monitorstring, false) can stop that same
            /// sound.
            /// </summary>
            private static void monitortotal(string monitorstring, ref System.Windows.Media.SolidColorBrush Foreground, ref System.Windows.Media.SolidColorBrush Background, System.Windows.Media.SolidColorBrush monitorcolor, bool isplaymusic, bool iscolormonitor)
            {
                if (iscolormonitor)
                {
                    Background = monitorcolor;
                    // Uses a weighted brightness of 0.299 R + 0.587 G + 0.114 B on a 0–255 scale.
                    // Yellow (255,255,0) scores about 225.9, which is at least 192, so it gets
                    // black text. Red (255,0,0) scores about 76.2, so it gets white text.
                    if ((Background.Color.R * 0.299 + Background.Color.G * 0.587 + Background.Color.B * 0.114) >= 192)//以上为浅色
                    {
                        Foreground = new SolidColorBrush { Color = Colors.Black };
                    }
                    else
                    {
                        Foreground = new SolidColorBrush { Color = Colors.White };
                    }
                }
                if (isplaymusic)
                {
                    PlaySound(monitorstring);
                }
            }

            #region Total and detail cal thread

            #region data member
            private static List<string> changenamelist = new List<string>();
            private static List<PositionData> tempallposition = new List<PositionData>();
            private static Thread Calparathread = null;
            #endregion

        #endregion

        #endregion
        #region groupbrokerdata
        //20190926 get zeroposition //20200103 update
        public static List<PositionData> ZeroPosition = new List<PositionData>();
        //40083的symbol id map投組
        public static Dictionary<string, List<string>> UnderlyingMap = new Dictionary<string, List<string>>();
        #endregion

        #region AutorefreshData
        public static bool IsNoAdd = true;
        public static string ACC = "";
        public static bool RTIsinit = true;
        public static bool CTIsinit = true;
        public static bool Detail_int = true;
        public static bool Total_int = true;
        public static bool RTotal_int = true;
        #endregion
    }

    /// <summary>
    /// Runs an action on its own thread, once per signal, with an 800 ms pause after each run,
    /// until Stop is called.
    /// </summary>
    public class Worker
    {
        Thread _thread;
        Action _action;
        System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// An AutoResetEvent that starts signalled, so the first run happens as soon as Start is
        /// called. Each later run needs its own Resume, and several Resumes before the next wait
        /// count as one.
        /// </summary>
        System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public void Job()
        {
            do
            {
                // Blocks until Resume or Stop signals; the auto-reset event clears itself as it
                // lets this thread through.
                _pauseEvent.WaitOne(Timeout.Infinite);
                _action.Invoke();
                // After the sleep, the loop checks shutdown with a zero timeout, so it never
                // blocks there. A Stop that arrives during a run ends the loop after that run.
                Thread.Sleep(800);
            } while (!_shutdownEvent.WaitOne(0));
        }


        /// <summary>
        /// Must be called before Resume or Stop, because Stop uses _thread.
        /// </summary>
        public void Start(Action action)
        {
            _action = action;
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Shutdown is signalled first, so that when a thread waiting on the pause event is
        /// released, its loop test sees the shutdown and exits.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Abort();
        }
    }

    /// <summary>
    /// One row in CalList. Its setters skip notification when the value is unchanged. Oristyle and
    /// Cell are plain public fields that raise no notification.
    /// </summary>
    public class CalMember : INotifyPropertyChanged
    {
        private string _SymbolName;
        private string _ColumHeader;
        private string _Symbol;
        private decimal _Dec;
        private decimal _Qty;
        public Style Oristyle;
        public DataGridCell Cell;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public string SymbolName
        {
            get { return _SymbolName; }
            set
            {
                if (_SymbolName == value)
                    return;
                _SymbolName = value;
                Notify("SymbolName");
            }
        }

        public string ColumHeader
        {
            get { return _ColumHeader; }
            set
            {
                if (_ColumHeader == value)
                    return;
                _ColumHeader = value;
                Notify("ColumHeader");
            }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");
            }
        }

        public decimal Dec
        {
            get { return _Dec; }
            set
            {
                if (_Dec == value)
                    return;
                _Dec = value;
                Notify("Dec");
            }
        }

        /// <summary>
        /// Assigning the current value does nothing. A new value first sends the
        /// "PositionTracker_RestartCalTool" plugin message, then notifies bindings.
        /// </summary>
        public decimal Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value)
                    return;
                _Qty = value;
                Func.SendMessage(this, I4Framework.Define.MessageType.Plugin, null, "PositionTracker_RestartCalTool");
                Notify("Qty");
            }
        }

        /// <summary>
        /// A fixed display symbol; it never raises PropertyChanged because it never changes.
        /// </summary>
        public string Multi
        {
            get { return "×"; }
        }
        public OperationCal Operation = OperationCal.Non;
    }

    #region SQLCMD
    #endregion

    #region CollectionForGroupItemsSource
    //------------------detailmonitor---------------------
    public class DetailMonitor
    {
        /// <summary>
        /// Starts as Non, with an empty ranking list and an empty map, so the monitor has nothing
        /// to compare until both are filled.
        /// </summary>
        public DetailMonitorClassification Classification = DetailMonitorClassification.Non;
        public List<numanddata> RankList = new List<numanddata>(); // 依序排名監控資料
        public Dictionary<string, decimal> mapData = new Dictionary<string, decimal>();
    }

    public class numanddata
    {
        public PositionData PData;
        public Decimal Value = -1000000000;
    }
    //----------------------------------------------------

    //------------------totalmonitor------------------------
    public class TotalMonitor : ICloneable
    {
        //bool:iscalormonitor
        //color:Foreground and Background

        private SolidColorBrush _DDeltaC = new SolidColorBrush(Colors.Red);
        public bool isNeedSave = false;

        #region criteria bool
        /// <summary>
        /// Each C* flag has a matching S* flag, a decimal field with the same base name and a brush
        /// field named with a trailing C. Every flag defaults to false, every decimal to 100.00 and
        /// every brush to red.
        /// </summary>
        public bool CDDelta = false;
        public bool CDGamma = false;
        public bool CDTheta = false;
        public bool CDVega = false;
        public bool CDRho = false;
        public bool COpenPL = false;
        public bool COpenPLByTrade = false;
        public bool CTimeValue = false;
        public bool CLongTimeValue = false;
        public bool CShortTimeValue = false;
        public bool CTheta_LongTimeValue = false;
        public bool CTheta_ShortTimeValue = false;
        public bool CTheoryPL = false;
        public bool CTrialPL = false;
        public bool CTdProfit = false;
        public bool CProfitOpenPL = false;
        public bool CProfitOpenPLByTrade = false;
        public bool CProfitTheoryPL = false;
        public bool CProfitTrialPL = false;
        public bool CProfitTdProfit = false;
        public bool SDDelta = false;
        public bool SDGamma = false;
        public bool SDTheta = false;
        public bool SDVega = false;
        public bool SDRho = false;
        public bool SOpenPL = false;
        public bool SOpenPLByTrade = false;
        public bool STimeValue = false;
        public bool SLongTimeValue = false;
        public bool SShortTimeValue = false;
        public bool STheta_LongTimeValue = false;
        public bool STheta_ShortTimeValue = false;
        public bool STheoryPL = false;
        public bool STrialPL = false;
        public bool STdProfit = false;
        public bool SProfitOpenPL = false;
        public bool SProfitOpenPLByTrade = false;
        public bool SProfitTheoryPL = false;
        public bool SProfitTrialPL = false;
        public bool SProfitTdProfit = false;
        #endregion

        #region value
        //Value
        public decimal DDelta = 100.00m;
        public decimal DGamma = 100.00m;
        public decimal DTheta = 100.00m;
        public decimal DVega = 100.00m;
        public decimal DRho = 100.00m;
        public decimal OpenPL = 100.00m;
        public decimal OpenPLByTrade = 100.00m;
        public decimal TimeValue = 100.00m;
        public decimal LongTimeValue = 100.00m;
        public decimal ShortTimeValue = 100.00m;
        public decimal Theta_LongTimeValue = 100.00m;
        public decimal Theta_ShortTimeValue = 100.00m;
        public decimal TheoryPL = 100.00m;
        public decimal TrialPL = 100.00m;
        public decimal TdProfit = 100.00m;

        public decimal ProfitOpenPL = 100.00m;
        public decimal ProfitOpenPLByTrade = 100.00m;
        public decimal ProfitTheoryPL = 100.00m;
        public decimal ProfitTrialPL = 100.00m;
        public decimal ProfitTdProfit = 100.00m;
        #endregion

        #region TotalColor
        //Color 
        public SolidColorBrush DDeltaC { get { return _DDeltaC; } set { if (_DDeltaC == value)return; _DDeltaC = value; } }
        /// <summary>
        /// Each instance builds its own red brushes, so separately constructed monitors never share
        /// a brush object. DDeltaC is a property, but its setter only skips assigning when the same
        /// brush is passed in.
        /// </summary>
        public SolidColorBrush DGammaC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush DThetaC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush DVegaC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush DRhoC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush OpenPLC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush OpenPLByTradeC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush TimeValueC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush LongTimeValueC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush ShortTimeValueC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush Theta_LongTimeValueC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush Theta_ShortTimeValueC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush TheoryPLC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush TrialPLC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush TdProfitC = new SolidColorBrush(Colors.Red);

        public SolidColorBrush ProfitOpenPLC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush ProfitOpenPLByTradeC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush ProfitTheoryPLC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush ProfitTrialPLC = new SolidColorBrush(Colors.Red);
        public SolidColorBrush ProfitTdProfitC = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Fixed black and white brushes, kept next to the per-metric colours.
        /// </summary>
        public SolidColorBrush Black = new SolidColorBrush { Color = Colors.Black };
        public SolidColorBrush White = new SolidColorBrush { Color = Colors.White };


        #endregion

        #region clone
        /// <summary>
        /// MemberwiseClone copies fields shallowly. The clone therefore shares every
        /// SolidColorBrush with the original, so changing a brush's Color affects both, while
        /// assigning a new brush to a field affects only the object it is assigned on.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }

    //------------detail-----------

    public class DetailG : INotifyPropertyChanged
    {

        /// <summary>
        /// Every value is held as a string, so numbers arrive already formatted. Each setter
        /// notifies bindings only when the new string differs from the stored one.
        /// </summary>
        private string _Symbol;
        private string _ProductName;
        private string _PorC;
        private string _Delta;
        private string _Gamma;
        private string _Vega;
        private string _Theta;
        private string _TodayEquity; // 當日權利金
        private string _TheoryEquity; // 理論損益
        private string _TimeValue; // 權利金
        private string _CloseAmount; // 平倉權利金
        private string _OpenTradeEquity; // 未平倉權利金
        private string _Change;
        private string _DeltaS;
        private string _ChangePercent;

        private string _Last;
        private string _Bid;
        private string _Ask;
        private string _AvgBuy;
        private string _AvgSell;
        private string _AvgOpen;
        private string _BuyQty;
        private string _SellQty;

        private string _NetPos;
        private string _StartPositionOfDay;
        private string _TheoryPnL;
        private string _RealizedPnL;
        private string _OTEAndPnLForDay;
        private string _OTE;
        /// <summary>
        /// Each DetailG property raises this event with its own name, so WPF bindings refresh only
        /// the cell that changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


        public string OTE
        {

            get { return _OTE; }
            set
            {
                if (_OTE == value)
                    return;
                _OTE = value;
                Notify("OTE");

            }
        }

        public string OTEAndPnLForDay
        {

            get { return _OTEAndPnLForDay; }
            set
            {
                if (_OTEAndPnLForDay == value)
                    return;
                _OTEAndPnLForDay = value;
                Notify("OTEAndPnLForDay");

            }
        }

        public string RealizedPnL
        {

            get { return _RealizedPnL; }
            set
            {
                if (_RealizedPnL == value)
                    return;
                _RealizedPnL = value;
                Notify("RealizedPnL");

            }
        }

        public string TheoryPnL
        {

            get { return _TheoryPnL; }
            set
            {
                if (_TheoryPnL == value)
                    return;
                _TheoryPnL = value;
                Notify("TheoryPnL");

            }
        }

        public string StartPositionOfDay
        {

            get { return _StartPositionOfDay; }
            set
            {
                if (_StartPositionOfDay == value)
                    return;
                _StartPositionOfDay = value;
                Notify("StartPositionOfDay");

            }
        }

        public string NetPos
        {

            get { return _NetPos; }
            set
            {
                if (_NetPos == value)
                    return;
                _NetPos = value;
                Notify("NetPos");

            }
        }

        public string SellQty
        {

            get { return _SellQty; }
            set
            {
                if (_SellQty == value)
                    return;
                _SellQty = value;
                Notify("SellQty");

            }
        }
        public string BuyQty
        {

            get { return _BuyQty; }
            set
            {
                if (_BuyQty == value)
                    return;
                _BuyQty = value;
                Notify("BuyQty");

            }
        }
        public string AvgOpen
        {

            get { return _AvgOpen; }
            set
            {
                if (_AvgOpen == value)
                    return;
                _AvgOpen = value;
                Notify("AvgOpen");

            }
        }
        public string AvgSell
        {

            get { return _AvgSell; }
            set
            {
                if (_AvgSell == value)
                    return;
                _AvgSell = value;
                Notify("AvgSell");

            }
        }
        public string AvgBuy
        {

            get { return _AvgBuy; }
            set
            {
                if (_AvgBuy == value)
                    return;
                _AvgBuy = value;
                Notify("AvgBuy");

            }
        }

        public string Ask
        {

            get { return _Ask; }
            set
            {
                if (_Ask == value)
                    return;
                _Ask = value;
                Notify("Ask");

            }
        }

        public string Bid
        {

            get { return _Bid; }
            set
            {
                if (_Bid == value)
                    return;
                _Bid = value;
                Notify("Bid");

            }
        }

        public string Last
        {

            get { return _Last; }
            set
            {
                if (_Last == value)
                    return;
                _Last = value;
                Notify("Last");

            }
        }


        public string Symbol
        {

            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");

            }
        }

        public string ProductName
        {

            get { return _ProductName; }
            set
            {
                if (_ProductName == value)
                    return;
                _ProductName = value;
                Notify("ProductName");

            }
        }

        public string PorC
        {

            get { return _PorC; }
            set
            {
                if (_PorC == value)
                    return;
                _PorC = value;
                Notify("PorC");

            }
        }

        public string Delta
        {

            get { return _Delta; }
            set
            {
                if (_Delta == value)
                    return;
                _Delta = value;
                Notify("Delta");

            }
        }

        public string Vega
        {

            get { return _Vega; }
            set
            {
                if (_Vega == value)
                    return;
                _Vega = value;
                Notify("Vega");

            }
        }

        public string Gamma
        {
            get { return _Gamma; }
            set
            {
                if (_Gamma == value)
                    return;
                _Gamma = value;
                Notify("Gamma");

            }
        }

        public string Theta
        {
            get { return _Theta; }
            set
            {
                if (_Theta == value)
                    return;
                _Theta = value;
                Notify("Theta");

            }
        }

        public string TodayEquity
        {
            get { return _TodayEquity; }
            set
            {
                if (_TodayEquity == value)
                    return;
                _TodayEquity = value;
                Notify("TodayEquity");

            }
        }

        public string TheoryEquity
        {

            get { return _TheoryEquity; }
            set
            {
                if (_TheoryEquity == value)
                    return;
                _TheoryEquity = value;
                Notify("TheoryEquity");

            }
        }

        public string TimeValue
        {
            get { return _TimeValue; }
            set
            {
                if (_TimeValue == value)
                    return;
                _TimeValue = value;
                Notify("TimeValue");

            }
        }

        public string CloseAmount
        {
            get { return _CloseAmount; }
            set
            {
                if (_CloseAmount == value)
                    return;
                _CloseAmount = value;
                Notify("CloseAmount");

            }
        }

        public string Change
        {
            get { return _Change; }
            set
            {
                if (_Change == value)
                    return;
                _Change = value;
                Notify("Change");

            }
        }
        public string DeltaS
        {
            get { return _DeltaS; }
            set
            {
                if (_DeltaS == value)
                    return;
                _DeltaS = value;
                Notify("DeltaS");
            }
        }

        public string OpenTradeEquity
        {
            get { return _OpenTradeEquity; }
            set
            {
                if (_OpenTradeEquity == value)
                    return;
                _OpenTradeEquity = value;
                Notify("OpenTradeEquity");

            }
        }

        public string ChangePercent
        {

            get { return _ChangePercent; }
            set
            {
                if (_ChangePercent == value)
                    return;
                _ChangePercent = value;
                Notify("ChangePercent");
            }
        }

    }

    // Combobox 的 Data
    public class ComboData : INotifyPropertyChanged
    {

        /// <summary>
        /// Id and Value notify on change. The combo lists in Common hold instances of this class.
        /// </summary>
        private string _Id;
        private string _Value;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public string Id
        {

            get { return _Id; }
            set
            {
                if (_Id == value)
                    return;
                _Id = value;
                Notify("Id");
            }
        }

        public string Value
        {

            get { return _Value; }
            set
            {
                if (_Value == value)
                    return;
                _Value = value;
                Notify("Value");
            }
        }

        /// <summary>
        /// These two are auto-properties with no Notify call, so a binding will not refresh if they
        /// change after the item has been bound.
        /// </summary>
        public string BrokerID { get; set; }
        public string Account { get; set; }

    }
    #endregion
}
