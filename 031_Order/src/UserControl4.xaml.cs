/*
 * A WPF user control that shows the shared position rows in a data grid and keeps their option
 * Greeks up to date. The constructor runs setup only for the first instance, which it stores in
 * the static self. That setup hides buttons and columns according to settings, sets frozen columns
 * and sizes, binds the grid to Common.positionDatas and registers the message names this control
 * receives. It also starts ConnectQuoteAPI on a new thread while QuoteAPI is null. Quote callbacks
 * route Greeks packets to OnQuoteGreeks, which turns the packet's fixed-point values into display
 * strings and writes them onto every row with the same symbol.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using static I4Framework.Define;
using NewOrderBox;
using Newtonsoft.Json.Linq;
using Order.Converter;
using FastOrderBox;
using TCoreAPI;
using System.Windows.Media.Animation;

namespace Order
{
    public partial class UserControl4 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the first constructed instance. Later instances return from the constructor right
        /// after InitializeComponent, so they get no data context, handlers or message
        /// registrations.
        /// </summary>
        public static UserControl4 self;

        bool isFirstLoad = true;

        private bool isConnected = false;
        /// <summary>
        /// Shared by all instances. The constructor starts the connection thread only while this is
        /// still null.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;

        public List<string> group_list = new List<string>();

        // Use for current data A
        private SOData sodata = new SOData();

        // Important ConcurrentDictionary<string, object>, not Dictionary<string, object>
        // cause a multiple threads collection modified issue.
        // In the case of adding a dictionary item after a full dictionary copy.
        private ConcurrentDictionary<string, object> dict_quoteData = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Keyed by symbol, it keeps the first Greeks object received for each symbol;
        /// OnQuoteGreeks never replaces an entry once it exists.
        /// </summary>
        private ConcurrentDictionary<string, object> dict_quoteDataGreeks = new ConcurrentDictionary<string, object>();
        public static List<string> m_subSymbolList = new List<string>();//訂閱商品清單列表

		//1.23 Log
		private List<string> list_log_quote_symbol = new List<string>();
        /// <summary>
        /// Used as the grid's DataContext, so grid-level bindings such as header tooltips resolve
        /// against it instead of sodata.
        /// </summary>
        ColumnHeaderToolTipData dolumnHeaderToolTipData;

        /// <summary>
        /// Read from the common property in the constructor; "1" hides the self-close button and
        /// the sum panel.
        /// </summary>
        private string OrderManager_Touchance = "0";

		//for 1.24 choose account
		public string m_broker_acc = "";

		private List<string> RTDHeader = new List<string>();
		private List<string> RTDList = new List<string>();

		private int frozenColumnIndex = -1;

		/// <summary>
		/// Each filter kind has a working list and a _temp list. The clear-filter button empties
		/// all six and then reapplies the filter through the OK handler.
		/// </summary>
		List<string> list_filter_symbol = new List<string>();
		List<string> list_filter_symbol_temp = new List<string>();

		List<string> list_filter_brokerAcc = new List<string>();
		List<string> list_filter_brokerAcc_temp = new List<string>();

		List<string> list_filter_currency = new List<string>();
		List<string> list_filter_currency_temp = new List<string>();

		private string filter_type = "";

        System.Threading.Timer reloadTimer;
        System.Threading.Timer refreshTimer;

        private Order.Converter.GroupPLConverter groupPLConverter;
        private PositionData temp_position_data;
        /// <summary>
        /// Runs full setup only when no instance exists yet. The fixed order matters: settings and
        /// "NULLCOL" checks first, then the Touchance and STK overrides, and header styles last.
        /// </summary>
        public UserControl4()
        {
            // Runs before the singleton check so every instance at least builds its XAML tree,
            // even one that then returns early.
            InitializeComponent();
            if (self == null)
            {
                self = this;
            }
            else
            {
                return;
            }

            // The control binds to sodata while the grid binds to the tooltip data. Analysis-all
            // starts off until a message changes it.
            this.DataContext = this.sodata;
            this.sodata.EnableAnalysisAll = false;
            this.dolumnHeaderToolTipData = new ColumnHeaderToolTipData();
            this.myDataGrid.DataContext = this.dolumnHeaderToolTipData;

            // Runs before ColumnDisplayIndexChanged is hooked at 157, so column moves made while
            // restoring the saved layout don't reach that handler.
            Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_PositionColumnIndex", this);

            this.btn_allclose.Click += btn_allclose_Click;
            this.btn_allNetQtyclose.Click += btn_allNetQtyclose_Click;
            this.btn_selfclose.Click += Btn_selfclose_Click;
            this.btn_reload.Click += btn_reload_Click;
            this.btn_clearFilter.Click += btn_clearFilter_Click;

            //self close
            string isEnableSelfClose = Func.GetAppGlobalPermanentData("EnablePositionSelfClose", "1");
            // The default "1" means self-close is shown when the setting was never stored.
            if (isEnableSelfClose == "1")
            {
                btn_selfclose.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btn_selfclose.Visibility = System.Windows.Visibility.Collapsed;
            }
            //combin
            string isEnableCombin = Func.GetAppGlobalPermanentData("EnablePositionAssemble", "1");
            if (isEnableCombin == "1")
            {
                btn_assemble.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btn_assemble.Visibility = System.Windows.Visibility.Collapsed;
            }

            //AllCloseButtonVisibility
            if (btn_allclose.Content.ToString() == "NULLCOL")
            {
                // A button whose content resolves to the literal "NULLCOL" is collapsed. The
                // checks below run after the settings checks, so "NULLCOL" hides a button even
                // when its setting enables it.
                btn_allclose.Visibility = System.Windows.Visibility.Collapsed;
            }
            //AllNetQtyCloseButtonVisibility
            if(btn_allNetQtyclose.Content.ToString() == "NULLCOL")
            {
                btn_allNetQtyclose.Visibility = System.Windows.Visibility.Collapsed;
            }

            //SelfCloseButtonVisibility
            if (btn_selfclose.Content.ToString() == "NULLCOL")
            {
                btn_selfclose.Visibility = System.Windows.Visibility.Collapsed;
            }
            //ReloadButtonVisibility
            if (btn_reload.Content.ToString() == "NULLCOL")
            {
                btn_reload.Visibility = System.Windows.Visibility.Collapsed;
            }
            //ClearFilterButtonVisibility
            if (btn_clearFilter.Content.ToString() == "NULLCOL")
            {
                btn_clearFilter.Visibility = System.Windows.Visibility.Collapsed;
            }
            //CombinButtonVisibility
            if (btn_assemble.Content.ToString() == "NULLCOL")
            {
                btn_assemble.Visibility = System.Windows.Visibility.Collapsed;
            }

            this.myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(myDataGrid_MouseLeftButtonUp);
			this.myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);

			//增加DataGrid的Column移動後的事件
			this.myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
			this.myDataGrid.SelectionChanged += MyDataGrid_SelectionChanged;

			//決定DataGrid的凍結欄位
			int index = int.Parse(Func.GetAppCommonProperty("OrderManager_PositionFrozenColumn", "0").ToString());
			// A negative value leaves the XAML frozen count alone, and 0 means the default of 4.
			// For example, "0" gives 4, "2" gives 2 and "-1" changes nothing. int.Parse throws on
			// non-numeric text, and nothing in the constructor catches it.
			if (index >= 0)
			{
				if (index == 0)
				{
					myDataGrid.FrozenColumnCount = 4;
				}
				else
				{
					myDataGrid.FrozenColumnCount = index;
				}
			}

			//取得FontSize與Row Height並套用
			int columnFontSize = 14;
			int columnRowHeight = 30;
			// TryParse writes 0 when parsing fails, so text such as "abc" becomes 0 and the checks
			// below restore 14 and 30.
			int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out columnFontSize);
			int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out columnRowHeight);
			if (columnFontSize <= 0)
			{
				columnFontSize = 14;
			}
			if (columnRowHeight <= 0)
			{
				columnRowHeight = 30;
			}
			this.myDataGrid.FontSize = columnFontSize;
			this.myDataGrid.RowHeight = columnRowHeight;

            // Both sum text blocks and the grid bind to shared static collections in Common, so
            // every view bound to them shows the same data.
            this.tb_SumFloatProfitByDay.DataContext = Common.SumPositionData;
            this.tb_SumFloatProfitByTrade.DataContext = Common.SumPositionData;
            this.myDataGrid.ItemsSource = Common.positionDatas;

			// Registers the message names this control handles through the Func message system.
			// This first one is registered with an extra false argument.
			Func.RegisterMessage(this, "OrderManager_EnableAnalysisAll", false);
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData");
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData_Now");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
			Func.RegisterMessage(this, "OrderManager_SetFilter");
			Func.RegisterMessage(this, "OrderManager_PositionFreezeColumn");
			Func.RegisterMessage(this, "OrderManager_PositionColumnIndex");
			Func.RegisterMessage(this, "OrderManager_AddAllPosition");
			Func.RegisterMessage(this, "OrderManager_PositionReloadOK");
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
            Func.RegisterMessage(this, "OrderManager_ShowLoadingPosition");
            Func.RegisterMessage(this, "OrderManager_ShowQueryPositionFailMsgWindow");
            Func.RegisterMessage(this, "OrderManager_ShowPositionCOMErrorMsg");
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons");
			Func.RegisterMessage(this, "OrderManager_SizeChange");
			Func.RegisterMessage(this, "OrderManager_MarginDataSumChange");
			Func.RegisterMessage(this, "OrderManager_PositionDataSumChange");
			Func.RegisterMessage(this, "OrderManager_ExecEtfOptExercise_Error");
			Func.RegisterMessage(this, "OrderManager_ChangeAccount");

            // Only one instance ever reaches this line, and it starts the connection only when no
            // shared API exists yet.
            if (QuoteAPI == null)
			{
				Thread thread_runQuoteDataServer = new Thread(this.ConnectQuoteAPI);
				thread_runQuoteDataServer.Start();
			}
            floatingFilter.Placement = PlacementMode.Center;

            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = Func.GetResource("MainPageBG") as SolidColorBrush;
                border_error.Background = Func.GetResource("MainPageBG") as SolidColorBrush;
            }
            // Rows are grouped with a container style chosen by the resource selector. The group
            // P/L converter is kept in a field for later use.
            GroupStyle groupStyle = new GroupStyle();
            groupStyle.ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector2;
            myDataGrid.GroupStyle.Add(groupStyle);
            groupPLConverter = this.FindResource("groupPLConverter") as Converter.GroupPLConverter;

            // Collapses any text or template column whose header is null, empty or "NULLCOL".
            // Spaces are trimmed only for the "NULLCOL" comparison, so a header of only spaces
            // stays visible.
            foreach (var item in self.myDataGrid.Columns)
            {
                DataGridTextColumn column = item as DataGridTextColumn;
                if (column != null)
                {
                    if(column.Header == null || column.Header.ToString() == "" || column.Header.ToString().Trim(' ') == "NULLCOL")
                    {
                        column.Visibility = Visibility.Collapsed;
                    }
                }

                DataGridTemplateColumn column2 = item as DataGridTemplateColumn;
                if (column2 != null)
                {
                    if (column2.Header == null || column2.Header.ToString() == "" || column2.Header.ToString().Trim(' ') == "NULLCOL")
                    {
                        column2.Visibility = Visibility.Collapsed;
                    }
                }
            }
			
			OrderManager_Touchance = Func.GetAppCommonProperty("OrderManager_Touchance", "0").ToString();
			// Runs after the earlier visibility settings, so it hides self-close even when
			// EnablePositionSelfClose is "1".
			if (OrderManager_Touchance == "1")
			{
				btn_selfclose.Visibility = System.Windows.Visibility.Collapsed;
				SumPositionGrid.Visibility = System.Windows.Visibility.Collapsed;
			}
			string OnlySTK = Func.GetAppCommonProperty("OrderManager_STK", "0").ToString();
			if (OnlySTK == "1")
			{
				btn_selfclose.Visibility = System.Windows.Visibility.Collapsed;
			}

			// Sets the unfiltered header styles now that the Dark theme check can pick the _white
			// variants.
			ResetFilterStyle();
			
            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                boder_filter.Background = Func.GetResource("DataGridBG") as SolidColorBrush;
                border_filter2.Background = Func.GetResource("DataGridDetailBG1") as SolidColorBrush;
            }
            // Applied in both themes. The two backgrounds above change only under Dark.
            border_filter2.BorderBrush = Func.GetResource("DataGridBorder") as SolidColorBrush;

            SetRTDToList();
            SetRTDMap();
        }

        /// <summary>
        /// Enables self-close only when the selected row's symbol starts with "TC.O.SHFE" or
        /// "TC.O.DCE". No selection disables it, and a selected item that is not a PositionData
        /// leaves the button as it was.
        /// </summary>
        private void MyDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (myDataGrid.SelectedItem != null)
                {
                    object obj = myDataGrid.SelectedItem;
                    PositionData pData = obj as PositionData;
                    if (pData != null)
                    {
                        //期權可平倉
                        if (pData.Symbol.StartsWith("TC.O.SHFE")|| pData.Symbol.StartsWith("TC.O.DCE"))//"SHFE","DCE",
                        {
                            btn_selfclose.IsEnabled = true;
                        }
                        else
                        {
                            btn_selfclose.IsEnabled = false;
                        }
                    }

                }
                else
                {
                    btn_selfclose.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
      Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
    }
        }
        /// <summary>
        /// Opens a modal SelfCloseWindow for the selected row, owned by the main window. With no
        /// PositionData selected, nothing opens.
        /// </summary>
        private void Btn_selfclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object obj = myDataGrid.SelectedItem;
                PositionData pData = obj as PositionData;
                if (pData != null)
                {
                    SelfCloseWindow selfCloseWindow = new SelfCloseWindow(pData, 0);
                    selfCloseWindow.Owner = Application.Current.MainWindow;
                    selfCloseWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
          
  }
        }
       
        /// <summary>
        /// Restores the default header styles by fixed column index: 4 is the product header and 3
        /// is the account header. It then finds the currency column by comparing its header text
        /// with the PositionReport.k42 resource. Reordering columns in XAML shifts which headers
        /// get these styles. A grid with fewer than five columns throws, and the exception is
        /// logged.
        /// </summary>
        private void ResetFilterStyle()
        {
            try
            {
                Style style = this.Resources["ProductColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                { style = this.Resources["ProductColumnHeaderStyle_white"] as Style; }
                this.myDataGrid.Columns[4].HeaderStyle = style;

                style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                { style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style; }
                this.myDataGrid.Columns[3].HeaderStyle = style;

                foreach (var item in this.myDataGrid.Columns)
                {
                    DataGridTextColumn column = item as DataGridTextColumn;
                    if (column != null && column.Header != null && column.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                    {
                        style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        { style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style; }
                        column.HeaderStyle = style;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
      Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
    }
        }

        /// <summary>
        /// 要先判斷是否有點擊到RowControl, 才改變Marker.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Walks up the visual tree from the clicked element until it reaches a cell or a
                // column header. The walk stops at null when the click was outside both.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                // A click on empty grid space or on a header clears the selection. Only a cell
                // click toggles a row's filter mark.
                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridCell)
                {
                    PositionData pData = myDataGrid.SelectedItem as PositionData;
                    if (pData != null)
                    {
                        // Flips IsFilter on whichever row is selected when the button is released.
                        pData.IsFilter = !pData.IsFilter;
                    }
                }
            }
            catch (Exception ex)
            {
      Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
    }
        }

        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				list_filter_symbol.Clear();
				list_filter_symbol_temp.Clear();

				list_filter_brokerAcc.Clear();
				list_filter_brokerAcc_temp.Clear();

				list_filter_currency.Clear();
				list_filter_currency_temp.Clear();

				ResetFilterStyle();

				// Passes nulls to the OK handler so the now-empty lists are applied as the active
				// filter.
				btn_filter_ok_Click(null, null);
			}
			catch (Exception ex)
			{
      Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
    }
        }
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// Only Greeks and quote data types are handled; other types are ignored. Both handlers get
        /// a null position, so they look up rows by symbol themselves.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {

                if (DataType == (int)TCQuoteWrapperAPILib.OnQuoteDataType.LAPI_QUOTE_DATA_TYPE_GREEKS)
                {
                    OnQuoteGreeks(QuoteData, SecurityType, null);
                }
                else if (DataType == (int)TCQuoteWrapperAPILib.OnQuoteDataType.LAPI_QUOTE_DATA_TYPE_QUOTE)
                {
                    OnQuote(QuoteData, SecurityType, null);
                }
            }
            catch (Exception ex)
            {
      Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
    }
        }


        /// <summary>
        /// Converts one Greeks packet into strings and decimals, then writes them onto every grid
        /// row whose symbol matches. All values arrive as 64-bit integers scaled by 10^10.
        /// </summary>
        private void OnQuoteGreeks(object QuoteData, int SecurityType,PositionData positionData = null)
        {
            try
            {

                string hV20 = "";
                string iV = "";
                string bIV = "";
                string sIV = "";
                string pIV = "";
                string rho = "";
                string theory = "";
                string margin = "";
                

                // A QuoteData that is not OptionGreeks throws here, and the outer catch logs it
                // without touching any row.
                TCQuoteWrapperAPILib.OptionGreeks greekData = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;

                // A packet with an empty symbol is not cached, but the loop below still updates
                // any rows whose symbol is also empty.
                if (greekData.Symbol != "")
                {
                    if (!this.dict_quoteDataGreeks.ContainsKey(greekData.Symbol))
                    {
                        this.dict_quoteDataGreeks[greekData.Symbol] = QuoteData;
                    }
				}

				// Int64.MinValue marks a missing value. Volatility fields then show "0", while
				// rho, theory and margin show "-". For example, ImpVol 2500000000 / 10^10 = 0.25,
				// which prints as "0.25" when frac_IV is 2.
				hV20 = (greekData.HV_W4 == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greekData.HV_W4 / 10000000000, Common.frac_IV)));
				iV = (greekData.ImpVol == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greekData.ImpVol / 10000000000, Common.frac_IV)));
				bIV = (greekData.BIV == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greekData.BIV / 10000000000, Common.frac_IV)));
				sIV = (greekData.SIV == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greekData.SIV / 10000000000, Common.frac_IV)));
				pIV = (greekData.PreImpVol == Int64.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)greekData.PreImpVol / 10000000000, Common.frac_IV)));
				rho = (greekData.Rho == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_Rho + "}", Math.Round((decimal)greekData.Rho / 10000000000, Common.frac_Rho)));
				theory = (greekData.TheoVal == Int64.MinValue ? "-" : ((decimal)greekData.TheoVal / 10000000000 ).ToString());
				margin = (greekData.Margin == Int64.MinValue ? "-" : ((decimal)greekData.Margin / 10000000000).ToString());

				// Delta is divided by a further 100 after the 10^10 scale. For example,
				// 500000000000 / 10^10 = 50, and 50 / 100 = 0.5 before rounding to frac_Delta
				// places.
				decimal delta = (greekData.Delta == Int64.MinValue ? 0 : Math.Round((decimal)greekData.Delta / (decimal)10000000000 / (decimal)100, Common.frac_Delta));
				decimal gamma = (greekData.Gamma == Int64.MinValue ? 0 : Math.Round((decimal)greekData.Gamma / (decimal)10000000000, Common.frac_Gamma));
				decimal theta = (greekData.Theta == Int64.MinValue ? 0 : Math.Round((decimal)greekData.Theta / (decimal)10000000000, Common.frac_Theta));
				decimal vega = (greekData.Vega == Int64.MinValue ? 0 : Math.Round((decimal)greekData.Vega / (decimal)10000000000, Common.frac_Vega));

				// theory is either "-" or a number here, so this block always runs. "-" fails
				// decimal.TryParse, leaving predec at 0, so the output is zero at tick precision.
				if (theory != "")
				{
					TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(greekData.Symbol);
					double d = 0;
					int frac = -1;
					// Decimal places come from the tick size's text form. "0.05" gives 2, "1"
					// gives 0, and an unparseable tick size also gives 0.
					if (double.TryParse(instrumentInfo.TickSize, out d))
					{
						string s = d.ToString();
						if (s.IndexOf('.') > 0)
						{
							frac = s.Length - s.IndexOf('.') - 1;
						}
						else
						{
							frac = 0;
						}
					}
					else
					{
						frac = 0;
					}
					decimal predec;
					decimal.TryParse(theory, out predec);
					// Rounds halves away from zero. For example, 12.345 with frac 2 gives "12.35".
					theory = string.Format("{0:F" + frac + "}", Math.Round(predec, frac, MidpointRounding.AwayFromZero));
				}


				// Scans every row rather than stopping at the first match, so several rows with
				// the same symbol all get the update.
				for (int i = 0; i < Common.positionDatas.Count; i++)
				{
					try
					{
						PositionData targetData = Common.positionDatas[i];

						// The cached Greeks object on a row is set only once. Later packets update
						// the displayed fields but not QuoteDataGreeks.
						if (targetData.Symbol == greekData.Symbol)
						{
							if (targetData.QuoteDataGreeks == null)
							{
								targetData.QuoteDataGreeks = QuoteData;
							}

							string delta_str = string.Format("{0:F" + Common.frac_Delta + "}", delta);

							//訂閱期貨的Delta先作調整為1
							if (greekData.Symbol.StartsWith("TC.F."))
							{
								// Futures get a delta of exactly 1. DeltaLong is set to 10^10,
								// which is 1 in the same fixed-point scale as the option deltas
								// stored below.
								delta_str = string.Format("{0:F" + Common.frac_Delta + "}", 1);
								targetData.DeltaLong = 10000000000;
							}
							else
							{
								
								targetData.DeltaLong = greekData.Delta;
							}
							string gamma_str = string.Format("{0:F" + Common.frac_Gamma + "}", gamma);
							string theta_str = string.Format("{0:F" + Common.frac_Theta + "}", theta);
							string vega_str = string.Format("{0:F" + Common.frac_Vega + "}", vega);
							int Qty = targetData.Qty;
							if (targetData.SumShortQty > targetData.SumLongQty)
							{
								Qty = -Qty;
							}
                        
							targetData.HV20 = hV20;
							targetData.IV = iV;
							targetData.BIV = bIV;
							targetData.SIV = sIV;
							targetData.PIV = pIV;
							targetData.GammaLong = greekData.Gamma;
							targetData.ThetaLong = greekData.Theta;
							targetData.VegaLong = greekData.Vega;
							targetData.Delta = delta_str;
							targetData.Gamma = gamma_str;
							targetData.Theta = theta_str;
							targetData.Vega = vega_str;
							targetData.Rho = rho;
							targetData.Theory = theory;
                            
						}
					}
					catch (Exception ex)
					{
		  Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

	  }
				}
            }
            catch (Exception ex)
            {
      Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
    }

        }

        //合併報價
        private void SendTotalPLToMargin(string broker_acc)
        {
        }
    }
}
