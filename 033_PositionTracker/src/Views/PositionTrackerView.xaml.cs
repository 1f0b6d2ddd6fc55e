/*
 * Code-behind for a WPF position tracker control with four grids: DetailGrid for position rows,
 * RTotalGrid and TotalGrid for totals, and MonthGrid for per-month Greeks. The constructor takes
 * the view model from the DataContext and restores each grid's column visibility, order, widths,
 * row height and font size from app common properties. Header drags, reorders and the
 * column-setting window write those properties back. When the control loads, it subscribes to
 * event-platform channels that route new-tab requests, Greeks summaries and account filters to the
 * view model. In calculator mode, clicking numeric detail cells collects signed entries in the
 * shared Common.CalList for a ComputeTool window, and Dispose undoes the message registrations,
 * subscriptions and grid handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Predefine.Utilities;

namespace PositionTracker.Views
{
	public partial class PositionTrackerView : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, Puzzle.Predefine.Interfaces.IMasterWidget, System.IDisposable, Puzzle.Predefine.Interfaces.IChannelObject, Puzzle.Predefine.Interfaces.IWidget, Puzzle.Predefine.Interfaces.IAddNewTabWidget, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for bindings on this control; the null check skips the raise when
		/// nothing has subscribed yet.
		/// </summary>
		protected void Notify(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
			}
		}

		/// <summary>
		/// 啟用計算機功能
		/// </summary>
		public bool UseCal
		{
			get
			{
				return _UseCal;
			}
			// Setting the same value returns early, so the images, sorting flag and RestartCalTool
			// message below change only on a real switch. Turning calculator mode off runs
			// clearcal, which restores every picked cell's style and empties Common.CalList before
			// sorting is allowed again.
			set
			{
				if (_UseCal == value) return;

				_UseCal = value;
				// Off state: sorting is re-enabled, the toolbar strip turns grey and both icons
				// switch to their disabled images.
				if (_UseCal == false)
				{
					clearcal();

					DetailGrid.CanUserSortColumns = true;

					CalStack.Background = new System.Windows.Media.BrushConverter().ConvertFrom("#898989") as System.Windows.Media.SolidColorBrush;
					CalImg.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/unmenu.png", System.Drawing.Imaging.ImageFormat.Png);
					ReSetImg.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/unf5.png", System.Drawing.Imaging.ImageFormat.Png);
				}
				else
				{

					// On state: column sorting is turned off while cells are being picked, the
					// strip turns blue and the menu icon gets the click handler that opens the
					// calculator window.
					DetailGrid.CanUserSortColumns = false;

					CalStack.Background = new System.Windows.Media.BrushConverter().ConvertFrom("#4485EF") as System.Windows.Media.SolidColorBrush;
					CalImg.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/menu.png", System.Drawing.Imaging.ImageFormat.Png);
					CalImg.MouseLeftButtonDown += CalImg_MouseLeftButtonDown;
					ReSetImg.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/f5.png", System.Drawing.Imaging.ImageFormat.Png);

				}

				// Sent on every real change, so any listener of PositionTracker_RestartCalTool can
				// refresh against the current pick list.
				I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Action, null, "PositionTracker_RestartCalTool");

				Notify("UseCal");
			}
		}

		/// <summary>
		/// Show-all switch: assigning it writes the same flag into every position's _IsShow and
		/// IsShow, so all rows follow one check box.
		/// </summary>
		public bool Check
		{
			get
			{
				return _Check;
			}
			set
			{
				if (_Check == value) return;

				_Check = value;
				
				// The lock is taken on the PositionLists object itself, so it only excludes other
				// code that locks the same list while it is walked.
				lock(viewModel.PositionLists)
				{
					foreach (PositionData p in viewModel.PositionLists)
					{
						// Both the backing field and the property are set; the property setter is
						// what a binding would notice, while _IsShow is assigned first directly.
						p._IsShow = _Check;
						p.IsShow = _Check;
					}
				}
				

				Notify("Check");
			}
		}

		/// <summary>
		/// Font size for the three grids. A new value is stored under PositionTracker_Fontsize and
		/// all column widths are re-measured so text at the new size is not clipped or padded.
		/// </summary>
		public int FrontSize
		{
			get
			{
				return _FrontSize;
			}
			set
			{
				if (_FrontSize == value) return;

				_FrontSize = value;

				Notify("FrontSize");

				// Stored as its decimal string, which RestoreRTColumnSetting reads back with
				// int.TryParse at startup.
				I4Framework.Func.SetAppCommonProperty("PositionTracker_Fontsize", this._FrontSize.ToString());

				// Width is set to 0 and then to Auto so the Auto assignment is a real change and
				// each column sizes again to its content at the new font size; UpdateLayout then
				// forces the measure right away.
				foreach (System.Windows.Controls.DataGridColumn col in RTotalGrid.Columns)
				{
					col.Width = new System.Windows.Controls.DataGridLength(0);
					col.Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Auto);
				}
				RTotalGrid.UpdateLayout();

				foreach (System.Windows.Controls.DataGridColumn col in TotalGrid.Columns)
				{
					col.Width = new System.Windows.Controls.DataGridLength(0);
					col.Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Auto);
				}
				TotalGrid.UpdateLayout();

				foreach (System.Windows.Controls.DataGridColumn col in DetailGrid.Columns)
				{
					col.Width = new System.Windows.Controls.DataGridLength(0);
					col.Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Auto);
				}
				DetailGrid.UpdateLayout();
			}
		}

		/// <summary>
		/// Row height for the grids; a change is raised for bindings and stored as text under
		/// PositionTracker_RowHeight.
		/// </summary>
		public int RowHeight
		{
			get
			{
				return _RowHeight;
			}
			set
			{
				if (_RowHeight == value) return;

				_RowHeight = value;

				Notify("RowHeight");

				I4Framework.Func.SetAppCommonProperty("PositionTracker_RowHeight", this._RowHeight.ToString());
			}
		}

		/// <summary>
		/// Event-platform channel of this control. Empty until the first Loaded event obtains one,
		/// which is also the test that makes Loaded subscribe only once.
		/// </summary>
		System.Guid channel = System.Guid.Empty;
		/// <summary>
		/// Name of the last symbol taken from a new-tab list; it becomes the control's Tag when
		/// exactly one symbol was given.
		/// </summary>
		string _sMonitorSymbol = "";
		/// <summary>
		/// Symbol of the row last selected in DetailGrid, kept after the selection is cleared.
		/// </summary>
		public string SymbolName = "";
        public bool _Check = true;
		/// <summary>
		/// Display index of the column last right-clicked in each grid, -1 when none; the freeze
		/// menu action reads RTfrozenColumnIndex to decide how many columns to freeze.
		/// </summary>
		private int frozenColumnIndex = -1;
		private int RTfrozenColumnIndex = -1;
		private int TfrozenColumnIndex = -1;
		private int _FrontSize = 14;
		private int _RowHeight = 30;
		/// <summary>
		/// State shared by the header press and release handlers of all three resizable grids:
		/// dindex is the pressed header's display index, dminwitch its column width at press time
		/// and dch the header itself.
		/// </summary>
		private int dindex = -1;
		private double dminwitch = -1.0;
		private System.Windows.Controls.Primitives.DataGridColumnHeader dch;
		private PositionTracker.ViewModels.PositionTrackerViewModel viewModel;
		/// <summary>
		/// Brushes for par, up and down values are read once from application resources when the
		/// type is first used; White and Black are plain brushes built here.
		/// </summary>
		public static System.Windows.Media.SolidColorBrush FG_Par = I4Framework.Func.GetResource("PT_FG_Par") as System.Windows.Media.SolidColorBrush;
		public static System.Windows.Media.SolidColorBrush BG_Par = I4Framework.Func.GetResource("PT_BG_Par") as System.Windows.Media.SolidColorBrush;
		public static System.Windows.Media.SolidColorBrush FG_Up = I4Framework.Func.GetResource("PT_FG_Up") as System.Windows.Media.SolidColorBrush;
		public static System.Windows.Media.SolidColorBrush FG_Down = I4Framework.Func.GetResource("PT_FG_Down") as System.Windows.Media.SolidColorBrush;
		public static System.Windows.Media.SolidColorBrush White = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
		public static System.Windows.Media.SolidColorBrush Black = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));

        /// <summary>
        /// Accounts to filter by, replaced as a whole each time a FilterAccount message arrives;
        /// the view model applies the filter.
        /// </summary>
        public System.Collections.Generic.List<string> list_filter_account = new System.Collections.Generic.List<string>();

		/// <summary>
		/// Builds the control and restores its saved layout. Any exception is logged and leaves the
		/// control partly initialised, so later steps such as the context menus may be missing.
		/// </summary>
		public PositionTrackerView()
		{
			try
			{
				InitializeComponent();
                
                // The view model comes from the DataContext that ViewModelLocator sets in XAML (the
                // container builds it with the position service), so
                // InitializeComponent must run first. Any failure here is logged and leaves the
                // view partly set up.
                this.viewModel = this.DataContext as PositionTracker.ViewModels.PositionTrackerViewModel;
				// The view model gets a back-reference to this view before SetService runs, so
				// service setup can already reach the control.
				this.viewModel.view = this;
				this.viewModel.SetService();
				// RTotalGrid is restored first because that routine also loads row height and font
				// size, whose setters re-measure all grid columns. Each restore attaches its
				// grid's reorder handler at its end.
				RestoreRTColumnSetting();
				RestoreTColumnSetting();
				RestoreColumnSetting();
                RestoreMColumnSetting();

                // Reset requests arrive through OnFrameworkMessageEx under these group names;
                // Dispose unregisters the same three names.
                I4Framework.Func.RegisterMessage(this, "PositionTracker_ResetToTotalDefault", false);
				I4Framework.Func.RegisterMessage(this, "PositionTracker_ResetToDefault", false);
                I4Framework.Func.RegisterMessage(this, "PositionTracker_ResetToMonthDefault", false);

                // DetailGrid is bound in code to the view model's position list, the same list
                // Check and the group expander walk.
                DetailGrid.ItemsSource = viewModel.PositionLists;
				// Context menus come from the control's resources. DetailGrid also gets an opening
				// handler that trims its menu when no row is selected.
				DataGridRightButtonMenu = this.Resources["DataGridRightButtonMenu"] as System.Windows.Controls.ContextMenu;
				DetailGrid.ContextMenu = DataGridRightButtonMenu;
				DetailGrid.ContextMenuOpening += DetailGrid_ContextMenuOpening1;

				TotalGridRightButtonMenu = this.Resources["TotalGridRightButtonMenu"] as System.Windows.Controls.ContextMenu;
				TotalGrid.ContextMenu = TotalGridRightButtonMenu;

                MonthGridRightButtonMenu = this.Resources["MonthGridRightButtonMenu"] as System.Windows.Controls.ContextMenu;
                MonthGrid.ContextMenu = MonthGridRightButtonMenu;
            }
            catch (System.Exception ex)
			{
				// Logged with message and stack trace through the framework logger instead of
				// being thrown.
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Adjusts DetailGrid's menu each time it opens. With no row selected, only the items whose
		/// header text equals the localized column-setting or export-Excel strings stay visible and
		/// every separator is collapsed. With a row selected, every item and separator is shown
		/// again.
		/// </summary>
		private void DetailGrid_ContextMenuOpening1(object sender, System.Windows.Controls.ContextMenuEventArgs e)
		{
			// Only column setting and export when no row is selected
			if(DetailGrid.SelectedItem == null)
			{
				foreach (var Item in DataGridRightButtonMenu.Items)
				{
					System.Windows.Controls.MenuItem menuItem;
					if ((menuItem = Item as System.Windows.Controls.MenuItem) != null)
					{
						// Items are matched by their localized header text, so a menu item whose
						// header differs from these resource strings is hidden in the no-selection
						// state.
						if (menuItem.Header.ToString() != ((string)I4Framework.Func.GetResource("PositionTracker.ColumnSetting", "")).ToString()
							&& menuItem.Header.ToString() != ((string)I4Framework.Func.GetResource("PositionTracker.ExportExcel", "")).ToString())
						{
							menuItem.Visibility = System.Windows.Visibility.Collapsed;
						}
					}
					else
					{
						System.Windows.Controls.Separator sep;
						if((sep = Item as System.Windows.Controls.Separator) != null)
						{
							sep.Visibility = System.Windows.Visibility.Collapsed;
						}
					}
				}
			}
			// Show everything when a row is selected
			else
			{
				foreach (var Item in DataGridRightButtonMenu.Items)
				{
					System.Windows.Controls.MenuItem menuItem;
					if ((menuItem = Item as System.Windows.Controls.MenuItem) != null)
					{
						
						menuItem.Visibility = System.Windows.Visibility.Visible;
					}
					else
					{
						System.Windows.Controls.Separator sep;
						if ((sep = Item as System.Windows.Controls.Separator) != null)
						{
							sep.Visibility = System.Windows.Visibility.Visible;
						}
					}
				}
			}
		}
		/// <summary>
		/// Replaces one entry in a comma-separated width list and writes the list back. A list too
		/// short for index, such as an empty setting, is first lengthened with empty entries. Any
		/// other grid is ignored.
		/// </summary>
		private void SaveWidth(System.Windows.Controls.DataGrid DG, double Width, int index)
		{
			if (DG == DetailGrid)
			{
				// An empty setting splits into one empty entry. For index 3 the array is resized
				// to four slots, the new value goes in the last one and the other slots join as
				// empty text, e.g. ",,,85".
				string[] width = ((System.String)I4Framework.Func.GetAppCommonProperty("PositionTracker_PositionColumnWidth", "")).ToString().Split(',');
				if (width.Length <= index) System.Array.Resize(ref width, index + 1);
				width[index] = Width.ToString();
				I4Framework.Func.SetAppCommonProperty("PositionTracker_PositionColumnWidth", string.Join(",", width.ToArray()));
			}
			else if (DG == RTotalGrid)
			{
				string[] width = ((System.String)I4Framework.Func.GetAppCommonProperty("PositionTracker_PositionRTColumnWidth", "")).ToString().Split(',');
				if (width.Length <= index) System.Array.Resize(ref width, index + 1);
				width[index] = Width.ToString();
				I4Framework.Func.SetAppCommonProperty("PositionTracker_PositionRTColumnWidth", string.Join(",", width.ToArray()));
			}
			else if ( DG == TotalGrid)
            {
                string[] width = ((System.String)I4Framework.Func.GetAppCommonProperty("PositionTracker_PositionTColumnWidth", "")).ToString().Split(',');
                if (width.Length <= index) System.Array.Resize(ref width, index + 1);
                width[index] = Width.ToString();
                I4Framework.Func.SetAppCommonProperty("PositionTracker_PositionTColumnWidth", string.Join(",", width.ToArray()));
            }
            return;
		}
		/// <summary>
		/// Release half of the TotalGrid header-resize pair. It walks up the visual tree from the
		/// clicked element to a column header; a release outside any header clears the shared press
		/// state. A width is saved only when the release is on the same header that was pressed and
		/// the width differs from the press-time width.
		/// </summary>
		private void TotalGrid_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			System.Windows.DependencyObject dep = (System.Windows.DependencyObject)e.OriginalSource;
			while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
			{
				dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
			}

			if (dep == null)
			{
				dch = null;
				dindex = -1;
				return;
			}

			if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
			{
				System.Windows.Controls.Primitives.DataGridColumnHeader currentHeader = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
				// Both the display index and the header's string form must match the press, so a
				// press on one header and release on another saves nothing.
				if ((dindex == currentHeader.DisplayIndex) && (currentHeader.ToString() == dch.ToString()))
				{
					//Width none do nothing
					if (TotalGrid.Columns[dindex].Width.DisplayValue == dminwitch)
					{
						return;
					}

					// The column's current rendered width is written at the pressed display index
					// into the TotalGrid width list.
					SaveWidth(TotalGrid, TotalGrid.Columns[dindex].Width.DisplayValue, dindex);
				}
			}
		}
		/// <summary>
		/// Press half of the TotalGrid resize pair. On a header it stores the header, its display
		/// index and the column's current width for the release handler to compare against.
		/// </summary>
		private void TotalGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			System.Windows.DependencyObject dep = (System.Windows.DependencyObject)e.OriginalSource;
			while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
			{
				dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
			}

			if (dep == null)
			{
				dch = null;
				dindex = -1;
				return;
			}
			if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
			{
				dch = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
				dindex = dch.DisplayIndex;
				// Width before any drag; if the release sees the same value, nothing has been
				// resized and no write occurs.
				dminwitch = TotalGrid.Columns[dindex].Width.DisplayValue;
				// MinWidth is lowered to 1 so the user can drag the column narrower than a
				// MinWidth restored from saved widths.
				TotalGrid.Columns[dindex].MinWidth = 1;
			}
		}
		/// <summary>
		/// RTotalGrid version of the release handler, with the same same-header and changed-width
		/// checks, saving into the RTotalGrid width list.
		/// </summary>
		private void RTotalGrid_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			System.Windows.DependencyObject dep = (System.Windows.DependencyObject)e.OriginalSource;
			while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
			{
				dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
			}

			if (dep == null)
			{
				dch = null;
				dindex = -1;
				return;
			}

			if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
			{
				System.Windows.Controls.Primitives.DataGridColumnHeader currentHeader = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
				if ((dindex == currentHeader.DisplayIndex) && (currentHeader.ToString() == dch.ToString()))
				{
					//Width none do nothing
					if (RTotalGrid.Columns[dindex].Width.DisplayValue == dminwitch)
					{
						return;
					}

					SaveWidth(RTotalGrid, RTotalGrid.Columns[dindex].Width.DisplayValue, dindex);
				}
			}
		}
		/// <summary>
		/// RTotalGrid version of the press handler, recording header, display index and width and
		/// lowering MinWidth to 1.
		/// </summary>
		private void RTotalGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			System.Windows.DependencyObject dep = (System.Windows.DependencyObject)e.OriginalSource;
			while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
			{
				dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
			}

			if (dep == null)
			{
				dch = null;
				dindex = -1;
				return;
			}
			if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
			{
				dch = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
				dindex = dch.DisplayIndex;
				dminwitch = RTotalGrid.Columns[dindex].Width.DisplayValue;
				RTotalGrid.Columns[dindex].MinWidth = 1;
			}
		}

		/// <summary>
		/// DetailGrid version of the release handler, saving a changed width into the detail width
		/// list.
		/// </summary>
		private void DetailGrid_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			System.Windows.DependencyObject dep = (System.Windows.DependencyObject)e.OriginalSource;
			while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
			{
				dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
			}

			if (dep == null)
			{
				dch = null;
				dindex = -1;
				return;
			}

			if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
			{
				System.Windows.Controls.Primitives.DataGridColumnHeader currentHeader = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
				if ((dindex == currentHeader.DisplayIndex) && (currentHeader.ToString() == dch.ToString()))
				{
					//Width none do nothing
					if (DetailGrid.Columns[dindex].Width.DisplayValue == dminwitch)
					{
						return;
					}

					SaveWidth(DetailGrid, DetailGrid.Columns[dindex].Width.DisplayValue, dindex);
				}
			}
		}

		/// <summary>
		/// DetailGrid version of the press handler; it shares dch, dindex and dminwitch with the
		/// other two grids, so only the latest press is remembered.
		/// </summary>
		private void DetailGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			System.Windows.DependencyObject dep = (System.Windows.DependencyObject)e.OriginalSource;
			while ((dep != null) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
			{
				dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
			}

			if (dep == null)
			{
				dch = null;
				dindex = -1;
				return;
			}
			if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
			{
				dch = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
				dindex = dch.DisplayIndex;
				dminwitch = DetailGrid.Columns[dindex].Width.DisplayValue;
				DetailGrid.Columns[dindex].MinWidth = 1;
			}
		}

		/// <summary>
		/// Clears every calculator pick: each cell gets back the style it had before it was picked,
		/// the shared list is emptied and the calculator is told to restart.
		/// </summary>
		private void clearcal()
		{
			foreach (var item in Common.CalList)
			{
				// Oristyle was captured when the cell was first added, so this undoes both the add
				// and the reduce styling.
				item.Cell.Style = item.Oristyle;
			}
			Common.CalList.Clear();

			I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Action, null, "PositionTracker_RestartCalTool");
		}
		/// <summary>
		/// Reset icon: it clears the pick list only while calculator mode is on and does nothing
		/// otherwise.
		/// </summary>
		private void ReSetImg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{

			if (UseCal == false) return;

			clearcal();	
		}

		/// <summary>
		/// Calculator icon. The click is marked handled so it goes no further, and nothing happens
		/// unless calculator mode is on.
		/// </summary>
		private void CalImg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			e.Handled = true;

			if (UseCal == false) return;

			if (sender is System.Windows.Controls.Image)
			{
				// The first open with at least one pick creates the calculator window owned by the
				// main window and shows it non-modally. With no picks a modal notice is shown
				// instead, even if the window already exists.
				if (Cwin == null && Common.CalList.Count != 0)
				{
					Cwin = new ComputeTool();
					Cwin.Owner = System.Windows.Application.Current.MainWindow;
					Cwin.Show();
				}
				else if (Common.CalList.Count == 0)
				{
					// Small fixed-size dialog whose text is the localized CalToolTip.k03 resource.
					var dw = new TCoreAPI.DialogWindow();
					dw.Owner = System.Windows.Application.Current.MainWindow;
					dw.Width = 320;
					dw.Height = 180;
					dw.txtBlock1.Text = ((string)I4Framework.Func.GetResource("CalToolTip.k03", "")).ToString();
					dw.ShowDialog();
				}
				else
				{
					// An existing window is made visible again rather than recreated, then told to
					// restart so it reads the current picks.
					Cwin.Visibility = System.Windows.Visibility.Visible;
					I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Action, null, "PositionTracker_RestartCalTool");
				}
			}


		}

		/// <summary>
		/// Static, so one calculator window is shared by every instance of this control.
		/// </summary>
		static ComputeTool Cwin = null;
		//監控Greeks設定
		private MonitorGreeksSetting Mwin;
		/// <summary>
		/// Opens the Greeks monitor setting window. The first click creates it, gives it this view
		/// model, initialises its parameters and shows it modally; later clicks reuse the same
		/// instance by making it visible.
		/// </summary>
		private void GreeksImg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (Mwin == null)
			{
				Mwin = new MonitorGreeksSetting();
				Mwin.Owner = System.Windows.Application.Current.MainWindow;
				Mwin.viewModel = this.viewModel;
				Mwin.ParamsInit();
				Mwin.ShowDialog();
			}
			else
			{
				Mwin.Visibility = System.Windows.Visibility.Visible;
			}
		}
		/// <summary>
		/// The private platforms hold the subscriptions made in SetChannelId so they can be
		/// unsubscribed on a channel change or in Dispose.
		/// </summary>
		public Puzzle.Interfaces.Infrastructure.IEventPlatform PositionTrackerEventPlatform;
		private Puzzle.Interfaces.Infrastructure.IEventPlatform eventPlatform;
		private Puzzle.Interfaces.Infrastructure.IEventPlatform eventPlatformPositionService;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform eventPlatformFilterAccount;
        /// <summary>
        /// Clicking a position cell asks the platform to open a widget for that row's symbol, using
        /// the module's configured order-box type, one lot and symbol sync, in the existing window.
        /// Failures go to the module log at level 1.
        /// </summary>
        private void DataGridCell_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				System.Windows.Controls.DataGridCell cell;
				if ((cell = (sender as System.Windows.Controls.DataGridCell)) != null)
				{
					PositionData pData;
					if ((pData = (cell.DataContext as PositionData)) != null)
					{
						var args = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this)
						{
							Symbol = pData.Symbol,
							Lots = 1,
							Args = PositionTrackerModule.GobalSetting.OrderBoxType,
							SyncSymbol = true,
						};
						args.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget);
						args.AddNewWindow = false;
						// Published on the channel the args were set to, OpenWidget, fetched from
						// the module's event platform.
						PositionTrackerModule.EventPlatform.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
					}
				}
			}
			catch(System.Exception ex)
			{
				PositionTrackerModule.WriteLog(ex.Message + System.Environment.NewLine + ex.StackTrace, 1);
			}
			
		}

		/// <summary>
		/// Picks cells for the calculator. It does nothing unless calculator mode is on and the
		/// click landed inside a cell. Only bound columns whose value parses as a decimal can be
		/// picked; template columns and non-numeric text are ignored.
		/// </summary>
		private void DetailGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (UseCal == false) return;
			try
			{
				System.Windows.DependencyObject dep = (System.Windows.DependencyObject)e.OriginalSource;
				// Walks from the clicked element up the visual tree until a DataGridCell is found
				// or the root is passed.
				while ((dep != null) && !(dep is System.Windows.Controls.DataGridCell))
				{
					dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
				}

				if (dep == null)
				{
					return;
				}

				// The value is read from the grid's current cell, which the click has already
				// moved to the clicked cell.
				var selecteditem = DetailGrid.SelectedIndex;
				var cellinfo = DetailGrid.CurrentCell;

				var header = "";
                // Rows that are not PositionData get an empty key, so all such cells with the same
                // header share one pick entry.
                var symbolname = (cellinfo.Item as PositionData) != null ? ((PositionData)cellinfo.Item).PositionKey : "";

				System.Windows.Controls.DataGridBoundColumn column = cellinfo.Column as System.Windows.Controls.DataGridBoundColumn;

					if (column != null)
					{
						// A throwaway element with the row as DataContext and the column's binding
						// on Tag evaluates the binding exactly as the column would, giving the
						// cell's text without walking its template.
						System.Windows.FrameworkElement element = new System.Windows.FrameworkElement()
						{
							DataContext = cellinfo.Item
						};
						System.Windows.Data.BindingOperations.SetBinding(element, System.Windows.FrameworkElement.TagProperty, column.Binding);

						var vstr = element.Tag.ToString();


						decimal dec = 0;
						// Only values like "12.5" or "-300" pass; a failed parse leaves the pick
						// list and cell style unchanged.
						if (decimal.TryParse(vstr, out dec) == false)
						{
							return;
						}

						header = column.Header.ToString();
						var obj = DetailGrid.SelectedItem;

						var cell = dep as System.Windows.Controls.DataGridCell;

						// An entry is identified by column header plus position key, so the same
						// header on another row is a separate pick.
						var data = Common.CalList.FirstOrDefault(x => x.ColumHeader == header && x.SymbolName == symbolname);

						if (data != null)
						{
							// The click cycle for an existing entry: Addition becomes Subtraction
							// with the reduce style, and Subtraction is removed with the cell's
							// original style put back. An entry in any other state is left as it
							// is.
							if (data.Operation == OperationCal.Addition)
							{
								cell.Style = I4Framework.Func.GetResource("ReduceCellStyle") as System.Windows.Style;
								data.Operation = OperationCal.Subtraction;
								data.Symbol = "-";
							}
							else if (data.Operation == OperationCal.Subtraction)
							{
								cell.Style = data.Oristyle;
								Common.CalList.Remove(data);
							}
						}
						else
						{
							// A new pick starts as +, quantity 1, with the value read at click
							// time. The cell's current style is kept for later restoration before
							// the add style is applied.
							var dat = new CalMember() { ColumHeader = header, Dec = dec, SymbolName = symbolname, Qty = 1m, Operation = OperationCal.Addition, Oristyle = cell.Style, Symbol = "+" };

							cell.Style = I4Framework.Func.GetResource("AddCellStyle") as System.Windows.Style;

							dat.Cell = cell;
							Common.CalList.Add(dat);
						}

						// Sent after every add, sign flip or removal so the calculator reflects
						// the change.
						I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Action, null, "PositionTracker_RestartCalTool");
					}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Before RTotalGrid's menu opens, its first item is relabelled to match the grid's state:
		/// release with an unlock icon when columns are frozen, freeze with a lock icon otherwise.
		/// </summary>
		private void RTotalGrid_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
		{
			try
			{
				if (sender is System.Windows.Controls.DataGrid)
				{
					// The decision reads the grid's FrozenColumnCount directly, so the label is
					// correct however the columns were frozen.
					if (RTotalGrid.FrozenColumnCount > 0)
					{
						System.Windows.Controls.MenuItem fc = (System.Windows.Controls.MenuItem)RTotalGrid.ContextMenu.Items[0];
						fc.Header = ((string)I4Framework.Func.GetResource("TradeReport.k61", "Release Column")).ToString();
						System.Windows.Controls.Image freezecolumn = new System.Windows.Controls.Image();
						freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png);
						freezecolumn.Height = 18;
						freezecolumn.Width = 18;
						fc.Icon = freezecolumn;
					}
					else
					{
						System.Windows.Controls.MenuItem fc = (System.Windows.Controls.MenuItem)RTotalGrid.ContextMenu.Items[0];
						fc.Header = ((string)I4Framework.Func.GetResource("TradeReport.k60", "Freeze Column")).ToString();
						System.Windows.Controls.Image freezecolumn = new System.Windows.Controls.Image();
						freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
						freezecolumn.Height = 18;
						freezecolumn.Width = 18;
						fc.Icon = freezecolumn;
					}
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// TotalGrid version: the first menu item likewise toggles between release and freeze text
		/// and icon according to FrozenColumnCount.
		/// </summary>
		private void TotalGrid_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
		{
			try
			{
				if (sender is System.Windows.Controls.DataGrid)
				{
					if (TotalGrid.FrozenColumnCount > 0)
					{
						System.Windows.Controls.MenuItem fc = (System.Windows.Controls.MenuItem)TotalGrid.ContextMenu.Items[0];
						fc.Header = ((string)I4Framework.Func.GetResource("TradeReport.k61", "Release Column")).ToString();
						System.Windows.Controls.Image freezecolumn = new System.Windows.Controls.Image();
						freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png);
						freezecolumn.Height = 18;
						freezecolumn.Width = 18;
						fc.Icon = freezecolumn;
					}
					else
					{
						System.Windows.Controls.MenuItem fc = (System.Windows.Controls.MenuItem)TotalGrid.ContextMenu.Items[0];
						fc.Header = ((string)I4Framework.Func.GetResource("TradeReport.k60", "Freeze Column")).ToString();
						System.Windows.Controls.Image freezecolumn = new System.Windows.Controls.Image();
						freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
						freezecolumn.Height = 18;
						freezecolumn.Width = 18;
						fc.Icon = freezecolumn;
					}
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Remembers which RTotalGrid column was right-clicked, from either its header or one of
		/// its cells. The freeze menu action uses this index; a click outside both leaves the
		/// previous index.
		/// </summary>
		private void RTotalGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				System.Windows.DependencyObject dep = (System.Windows.DependencyObject)e.OriginalSource;
				while ((dep != null) 
					&& (!(dep is System.Windows.Controls.DataGridCell)) 
					&& !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
				{
					dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
				}

				if (dep == null)
				{
					return;
				}
				if ((dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
				{
					System.Windows.Controls.Primitives.DataGridColumnHeader header = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
					// A header gives its display index directly; for a cell the owning column's
					// display index is used, so both map to the same position.
					RTfrozenColumnIndex = header.DisplayIndex;
				}
				else if ((dep is System.Windows.Controls.DataGridCell))
				{
					System.Windows.Controls.DataGridCell Cell = dep as System.Windows.Controls.DataGridCell;
					RTfrozenColumnIndex = Cell.Column.DisplayIndex;
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// TotalGrid version, storing the right-clicked column's display index in
		/// TfrozenColumnIndex.
		/// </summary>
		private void TotalGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				System.Windows.DependencyObject dep = (System.Windows.DependencyObject)e.OriginalSource;
				while ((dep != null)
					&& (!(dep is System.Windows.Controls.DataGridCell))
					&& !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
				{
					dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
				}

				if (dep == null)
				{
					return;
				}
				if ((dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
				{
					System.Windows.Controls.Primitives.DataGridColumnHeader header = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
					TfrozenColumnIndex = header.DisplayIndex;
				}
				else if ((dep is System.Windows.Controls.DataGridCell))
				{
					System.Windows.Controls.DataGridCell Cell = dep as System.Windows.Controls.DataGridCell;
					TfrozenColumnIndex = Cell.Column.DisplayIndex;
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Any drag-reorder of RTotalGrid columns immediately rewrites its saved visibility and
		/// order lists.
		/// </summary>
		private void RTotalGrid_ColumnDisplayIndexChanged(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
		{
			SaveRTColumnSetting();
		}
		private void TotalGrid_ColumnDisplayIndexChanged(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
		{
			SaveTColumnSetting();
		}
		/// <summary>
		/// Before DetailGrid's menu opens, the item at position 2 is relabelled between release and
		/// freeze. Position 2 is the freeze item in the order CreateContentMenu builds: Open,
		/// separator, then freeze.
		/// </summary>
		private void DetailGrid_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
		{
			try
			{
				if (sender is System.Windows.Controls.DataGrid)
				{
					if (DetailGrid.FrozenColumnCount > 0)
					{
						// Items[2] is cast straight to MenuItem; any other element there throws
						// and the exception is logged.
						var fc = (System.Windows.Controls.MenuItem)DetailGrid.ContextMenu.Items[2];
						fc.Header = ((string)I4Framework.Func.GetResource("TradeReport.k61", "Release Column")).ToString();
						System.Windows.Controls.Image freezecolumn = new System.Windows.Controls.Image();
						freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png);
						freezecolumn.Height = 18;
						freezecolumn.Width = 18;
						fc.Icon = freezecolumn;
					}
					else
					{
						var fc = (System.Windows.Controls.MenuItem)DetailGrid.ContextMenu.Items[2];
						fc.Header = ((string)I4Framework.Func.GetResource("TradeReport.k60", "Freeze Column")).ToString();
						System.Windows.Controls.Image freezecolumn = new System.Windows.Controls.Image();
						freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
						freezecolumn.Height = 18;
						freezecolumn.Width = 18;
						fc.Icon = freezecolumn;
					}
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// DetailGrid version, storing the right-clicked column's display index in
		/// frozenColumnIndex.
		/// </summary>
		private void DetailGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				System.Windows.DependencyObject dep = (System.Windows.DependencyObject)e.OriginalSource;
				while ((dep != null)
					&& (!(dep is System.Windows.Controls.DataGridCell))
					&& !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
				{
					dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
				}

				if (dep == null)
				{
					return;
				}
				if ((dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
				{
					System.Windows.Controls.Primitives.DataGridColumnHeader header = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
					frozenColumnIndex = header.DisplayIndex;
				}
				else if ((dep is System.Windows.Controls.DataGridCell))
				{
					System.Windows.Controls.DataGridCell Cell = dep as System.Windows.Controls.DataGridCell;
					frozenColumnIndex = Cell.Column.DisplayIndex;
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Reordering DetailGrid columns immediately saves its visibility and order lists.
		/// </summary>
		private void DetailGrid_ColumnDisplayIndexChanged(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
		{
			SaveColumnSetting();
		}

		private PositionData SelectPd;
		/// <summary>
		/// Tracks the selected position. A non-PositionData selection or a cleared selection leaves
		/// SymbolName and SelectPd at their last values.
		/// </summary>
		private void DetailGrid_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
		{
			try
			{

				PositionData pData;
				if ((pData = (DetailGrid.SelectedItem as PositionData)) != null)
				{

					SymbolName = pData.Symbol;
                    SelectPd = pData;

					return;
				}
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
        /// <summary>
        /// Reordering MonthGrid columns immediately saves its visibility and order lists.
        /// </summary>
        private void MonthGrid_ColumnDisplayIndexChanged(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
        {
            SaveMColumnSetting();
        }
        
        /// <summary>
        /// Becomes true once the control has received its symbol list from a new-tab parameter or
        /// the first AddNewTab message. It selects the path AddNewTab messages take and whether
        /// Loaded sets the subtitle.
        /// </summary>
        public bool _FirstLoaded = false;
		/// <summary>
		/// Loaded can fire many times; subscription happens only while the channel is still empty.
		/// If TryGetChannel returns an empty Guid, a later Loaded tries again.
		/// </summary>
		private void Mainpage_usercontrol_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (channel == System.Guid.Empty)
			{
				SetChannelId(this.TryGetChannel());

				// If symbols were given before the control loaded, the subtitle is set here once
				// the channel exists.
				if (_FirstLoaded)
				{
                    this.viewModel.setSubTitle();
				}
			}

		}

		/// <summary>
		/// Button whose Tag holds a symbol. When the utility reports the symbol as not empty, an
		/// OpenWidget request is published like a cell click; errors are logged at level 3.
		/// </summary>
		private void Btn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				var mine = sender as System.Windows.Controls.Button;
				var symbol = mine.Tag as string;
				if (!Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(symbol))
				{
					var args = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this)
					{
						Symbol = symbol,
						Lots = 1,
						Args = PositionTrackerModule.GobalSetting.OrderBoxType,
						SyncSymbol = true,
					};
					args.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget);
					args.AddNewWindow = false;
					PositionTrackerModule.EventPlatform.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
				}
			}
			catch (System.Exception ex)
			{
				PositionTrackerModule.WriteLog(ex.Message + System.Environment.NewLine + ex.StackTrace, 3);
			}
		}


		/// <summary>
		/// Toggles the module-wide debug flag only when both left Shift and left Ctrl are held
		/// during the click.
		/// </summary>
		private void Debug_MouseRightClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			//Shift+Ctrl+滑鼠左鍵
			if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) && System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
			{
				PositionTrackerModule.IsDebugMode = !PositionTrackerModule.IsDebugMode;

			}
		}

		private void border_Variety_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			
			// Group Expander
			try
			{
				// The border's Tag holds the group name. Only the first row that is a group header
				// with that name is toggled, then the loop stops.
				var border = sender as System.Windows.Controls.Border;
				var GroupName = border.Tag.ToString();
				foreach (var pp in viewModel.PositionLists)
				{
					if (pp is PositionData p)
					{
						if (p.GroupName == GroupName && p.IsGroup == true)
						{
							// The arrow shapes are looked up by name from the border's name scope.
							// Up is shown when expanded and down when collapsed.
							var imgUp = border.FindName("img_ArrowUp") as System.Windows.Shapes.Path;
							var ImgDown = border.FindName("img_ArrowDown") as System.Windows.Shapes.Path;
							p.IsExpanded = !p.IsExpanded;

							if (p.IsExpanded)
							{
								imgUp.Visibility = System.Windows.Visibility.Visible;
								ImgDown.Visibility = System.Windows.Visibility.Collapsed;
							}
							else
							{
								imgUp.Visibility = System.Windows.Visibility.Collapsed;
								ImgDown.Visibility = System.Windows.Visibility.Visible;
							}
							break;
						}
					}
				}
			}

			catch (System.Exception ex)
			{
				PositionTrackerModule.WriteLog(ex.ToString(), 1);
			}

		}

	

		private void CancelPosition(PositionData pdata, string userKey3, int price_type = 0, int tick = 0)
		{
		}

		private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick, string userKey3 = "PositionTracker")
		{
		}

		private void CloseFuturePosition(PositionData pdata, int qty, int side, int price_type, int tick, string userKey3 = "PositionTracker")
		{
		}

		private void CloseOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick, string userKey3 = "PositionTracker")
		{
		}
        public Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow;
        /// <summary>
        /// The three context menus are taken from resources in the constructor;
        /// DetailGrid_ContextMenuOpening1 changes item visibility in DataGridRightButtonMenu.
        /// </summary>
        private System.Windows.Controls.ContextMenu DataGridRightButtonMenu;
		private System.Windows.Controls.ContextMenu TotalGridRightButtonMenu;
        private System.Windows.Controls.ContextMenu MonthGridRightButtonMenu;
        /// <summary>
        /// 右鍵選單：凍結欄位、匯出、欄位設定、監控設定
        /// </summary>
        /// <returns></returns>
        public System.Windows.Controls.ContextMenu CreateTContentMenu()
		{
            // Create a ContextMenu to attach to the DataGrid.
            System.Windows.Controls.ContextMenu TcontentMenu = new System.Windows.Controls.ContextMenu();

            try
            {
				// Each item's Tag is the number subitem_Click parses and switches on. If an item
				// throws while being built, the menu returned holds only the items added before
				// the failure.
				System.Windows.Controls.MenuItem column = new System.Windows.Controls.MenuItem();
				column.Header = ((string)I4Framework.Func.GetResource("TradeReport.k60", "")).ToString();
				column.Tag = 9;
				column.FontSize = 14;
				column.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				System.Windows.Controls.Image freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 18;
				freezecolumn.Width = 18;
				column.Icon = freezecolumn;
				TcontentMenu.Items.Add(column);

				System.Windows.Controls.MenuItem pnlcolumn = new System.Windows.Controls.MenuItem();
				pnlcolumn.Header = ((string)I4Framework.Func.GetResource("TradeReport.k62", "Column Setting")).ToString();
				pnlcolumn.Tag = 10;
				pnlcolumn.FontSize = 14;
				pnlcolumn.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				System.Windows.Controls.Image excel = new System.Windows.Controls.Image();
				excel.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png);
				excel.Height = 18;
				excel.Width = 18;
				pnlcolumn.Icon = excel;
				TcontentMenu.Items.Add(pnlcolumn);

				column = new System.Windows.Controls.MenuItem();
				column.Header = ((string)I4Framework.Func.GetResource("ColumnSettingWindow.k01", "Column Setting")).ToString();
				column.Tag = 21;
				column.FontSize = 14;
				column.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 16;
				freezecolumn.Width = 16;
				column.Icon = freezecolumn;
				TcontentMenu.Items.Add(column);

				System.Windows.Controls.MenuItem columnSetting = new System.Windows.Controls.MenuItem();
				columnSetting.Header = ((string)I4Framework.Func.GetResource("SettingWindow.k02", "Monitor Setting Window")).ToString();
				columnSetting.Tag = 11;
				columnSetting.FontSize = 14;
				columnSetting.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/Set.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 18;
				freezecolumn.Width = 18;
				columnSetting.Icon = freezecolumn;
				TcontentMenu.Items.Add(columnSetting);

			}
			catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
			return TcontentMenu;
		}

        /// <summary>
        /// 右鍵選單：凍結欄位、匯出、欄位設定、監控設定
        /// </summary>
        /// <returns></returns>
        public System.Windows.Controls.ContextMenu CreateRTContentMenu()
        {
			// Create a ContextMenu to attach to the DataGrid.
			System.Windows.Controls.ContextMenu TcontentMenu = new System.Windows.Controls.ContextMenu();

			try
			{
				// Same layout as CreateTContentMenu with different Tag numbers: freeze item first,
				// which RTotalGrid_ContextMenuOpening relabels, then the CSV, column-setting and
				// monitor-setting items.
				System.Windows.Controls.MenuItem column = new System.Windows.Controls.MenuItem();
				column.Header = ((string)I4Framework.Func.GetResource("TradeReport.k60", "")).ToString();
				column.Tag = 7;
				column.FontSize = 14;
				column.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				System.Windows.Controls.Image freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 18;
				freezecolumn.Width = 18;
				column.Icon = freezecolumn;
				TcontentMenu.Items.Add(column);

				System.Windows.Controls.MenuItem pnlcolumn = new System.Windows.Controls.MenuItem();
				pnlcolumn.Header = ((string)I4Framework.Func.GetResource("TradeReport.k62", "Column Setting")).ToString();
				pnlcolumn.Tag = 8;
				pnlcolumn.FontSize = 14;
				pnlcolumn.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				System.Windows.Controls.Image excel = new System.Windows.Controls.Image();
				excel.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png);
				excel.Height = 18;
				excel.Width = 18;
				pnlcolumn.Icon = excel;
				TcontentMenu.Items.Add(pnlcolumn);

				column = new System.Windows.Controls.MenuItem();
				column.Header = ((string)I4Framework.Func.GetResource("ColumnSettingWindow.k01", "Column Setting")).ToString();
				column.Tag = 22;
				column.FontSize = 14;
				column.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 16;
				freezecolumn.Width = 16;
				column.Icon = freezecolumn;
				TcontentMenu.Items.Add(column);

				System.Windows.Controls.MenuItem columnSetting = new System.Windows.Controls.MenuItem();
				columnSetting.Header = ((string)I4Framework.Func.GetResource("SettingWindow.k02", "Monitor Setting Window")).ToString();
				columnSetting.Tag = 11;
				columnSetting.FontSize = 14;
				columnSetting.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/Set.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 18;
				freezecolumn.Width = 18;
				columnSetting.Icon = freezecolumn;
				TcontentMenu.Items.Add(columnSetting);

			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
			return TcontentMenu;
		}

        /// <summary>
        /// 右鍵選單：開啟、凍結欄位、匯出、欄位設定、監控設定
        /// </summary>
        /// <returns></returns>
        public System.Windows.Controls.ContextMenu CreateContentMenu()
		{
			// Create a ContextMenu to attach to the DataGrid.
			System.Windows.Controls.ContextMenu contentMenu = new System.Windows.Controls.ContextMenu();

			try
			{

                // The Open item has no click handler or Tag; it only hosts the Flash, OrderBox and
                // TechChart submenu items added near the end.
                System.Windows.Controls.MenuItem openItem = new System.Windows.Controls.MenuItem();
                openItem.FontSize = 14;
                openItem.Header = ((string)I4Framework.Func.GetResource("Open.k01", "Open")).ToString();
                contentMenu.Items.Add(openItem);
                // Open and this separator come first, which puts the freeze item at index 2, the
                // position DetailGrid_ContextMenuOpening relabels.
                contentMenu.Items.Add(new System.Windows.Controls.Separator());

                System.Windows.Controls.MenuItem column = new System.Windows.Controls.MenuItem();
				column.Header = ((string)I4Framework.Func.GetResource("TradeReport.k60", "")).ToString();
				column.Tag = 1;
				column.FontSize = 14;
				column.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				System.Windows.Controls.Image freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 18;
				freezecolumn.Width = 18;
				column.Icon = freezecolumn;
				contentMenu.Items.Add(column);

				System.Windows.Controls.MenuItem pnlcolumn = new System.Windows.Controls.MenuItem();
				pnlcolumn.Header = ((string)I4Framework.Func.GetResource("TradeReport.k62", "Column Setting")).ToString();
				pnlcolumn.Tag = 3;
				pnlcolumn.FontSize = 14;
				pnlcolumn.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				System.Windows.Controls.Image excel = new System.Windows.Controls.Image();
				excel.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png);
				excel.Height = 18;
				excel.Width = 18;
				pnlcolumn.Icon = excel;
				contentMenu.Items.Add(pnlcolumn);
				contentMenu.Items.Add(new System.Windows.Controls.Separator());

				System.Windows.Controls.MenuItem columnSetting = new System.Windows.Controls.MenuItem();
				columnSetting.Header = ((string)I4Framework.Func.GetResource("ColumnSettingWindow.k01", "Column Setting")).ToString();
				columnSetting.Tag = 2;
				columnSetting.FontSize = 14;
				columnSetting.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 16;
				freezecolumn.Width = 16;
				columnSetting.Icon = freezecolumn;
				contentMenu.Items.Add(columnSetting);

				System.Windows.Controls.MenuItem flashItem = new System.Windows.Controls.MenuItem();
				flashItem.Header = ((string)I4Framework.Func.GetResource("Open.k02", "Flash")).ToString();
				// Submenu tags are strings, which still work because subitem_Click parses
				// Tag.ToString().
				flashItem.Tag = "4";
                flashItem.FontSize = 14;
				//
				freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 16;
				freezecolumn.Width = 16;
				flashItem.Icon = freezecolumn;
				flashItem.Click += new System.Windows.RoutedEventHandler(subitem_Click);


				System.Windows.Controls.MenuItem OrderBoxItem = new System.Windows.Controls.MenuItem();
				OrderBoxItem.Header = ((string)I4Framework.Func.GetResource("Open.k03", "OrderBox")).ToString();
				OrderBoxItem.Tag = "5";
				OrderBoxItem.FontSize = 14;
				//
				freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/order_box.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 16;
				freezecolumn.Width = 16;
				OrderBoxItem.Icon = freezecolumn;
				OrderBoxItem.Click += new System.Windows.RoutedEventHandler(subitem_Click);

				System.Windows.Controls.MenuItem TechChartItem = new System.Windows.Controls.MenuItem();
				TechChartItem.Header = ((string)I4Framework.Func.GetResource("Open.k04", "Tech Chart")).ToString();
				TechChartItem.Tag = "6";
				TechChartItem.FontSize = 14;
				//
				freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/techchart.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 16;
				freezecolumn.Width = 16;
				TechChartItem.Icon = freezecolumn;
				TechChartItem.Click += new System.Windows.RoutedEventHandler(subitem_Click);

				System.Windows.Controls.MenuItem columnSetting1 = new System.Windows.Controls.MenuItem();
				columnSetting1.Header = ((string)I4Framework.Func.GetResource("SettingWindow.k02", "Monitor Setting Window")).ToString();
				columnSetting1.Tag = 11;
				columnSetting1.FontSize = 14;
				columnSetting1.Click += new System.Windows.RoutedEventHandler(subitem_Click);
				//
				freezecolumn = new System.Windows.Controls.Image();
				freezecolumn.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/Set.png", System.Drawing.Imaging.ImageFormat.Png);
				freezecolumn.Height = 18;
				freezecolumn.Width = 18;
				columnSetting1.Icon = freezecolumn;
				//

				openItem.Items.Add(flashItem);
				openItem.Items.Add(OrderBoxItem);
				openItem.Items.Add(TechChartItem);
				// The monitor setting item is appended last, after the column-setting item and
				// below the second separator.
				contentMenu.Items.Add(columnSetting1);
			}
			catch (System.Exception ex)
			{
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
			return contentMenu;
		}

		/// <summary>
		/// Common click handler for the menu items built above; it parses the item's Tag and runs
		/// the matching action. Row actions read DetailGrid's selected row and do nothing when none
		/// is selected.
		/// </summary>
		void subitem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			PositionData pdata = DetailGrid.SelectedItem as PositionData;
            try
			{
				System.Windows.Controls.MenuItem mn = sender as System.Windows.Controls.MenuItem;
				// Works for both int and string tags; a tag that is not an integer throws and is
				// logged below.
				int idx = int.Parse(mn.Tag.ToString());
				switch (idx)
				{
					// Cases 1 to 3 publish an OpenWidget request for the selected row's symbol,
					// each naming a different widget through its MenuGroupItems value.
					case 1:
						{
							var pData = pdata;
							if (pData == null)
								break;

							var args = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this)
							{
								Symbol = pData.Symbol,
								Lots = 1,
								Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.ItemAnalysis_CandlestickChart,
								SyncSymbol = true,
							};
							args.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget);
							args.AddNewWindow = false;
							PositionTrackerModule.EventPlatform.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
						}
						break;
					case 2:
						{
							var pData = pdata;
							if (pData == null)
								break;

							var args = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this)
							{
								Symbol = pData.Symbol,
								Lots = 1,
								Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.Quote_Menu_Multi_Kbar,
								SyncSymbol = true,
							};
							args.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget);
							args.AddNewWindow = false;
							PositionTrackerModule.EventPlatform.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
						}
						break;
                    case 3:
                        {
                            var pData = pdata;
                            if (pData == null)
                                break;

                            var args = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this)
                            {
                                Symbol = pData.Symbol,
                                Lots = 1,
                                Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.Quote_Menu_WindowListenerSetting,
                                SyncSymbol = true,
                            };
                            args.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget);
                            args.AddNewWindow = false;
                            PositionTrackerModule.EventPlatform.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
                        }
                        break;
                    // Exports all of DetailGrid to CSV through Common.ExportCsv under the given
                    // title.
                    case 4://Excel
					{
						Common.ExportCsv(DetailGrid, "Exercise Status");
					}
					break;
                    // Copies the selected row's RTD key to the clipboard, formatted as symbol,
                    // "#:@", then account, e.g. symbol "ABC" and account "77" give "ABC#:@77".
                    case 5:
                        {
                            if (pdata != null)
                            {
                                string symbol = string.Format("{0}#:@{1}", pdata.Symbol, pdata.AccountID);
                                PositionTrackerModule.RTDService.SetRTDToClipboard(symbol, 2);
                            }
                        }
                        break;
                    // Builds the same key for every row in the position list and copies all of
                    // them at once; an empty list copies nothing.
                    case 6:
                        {
                            var symbols = new System.Collections.Generic.List<string>();
                            foreach (PositionData pData in viewModel.PositionLists)
                            {
                                string symbol = string.Format("{0}#:@{1}", pData.Symbol, pData.AccountID);
                                symbols.Add(symbol);
                            }
                            if (symbols.Count > 0)
                            {
                                string[] arySymbol = symbols.ToArray();
                                PositionTrackerModule.RTDService.SetRTDToClipboard(arySymbol, 2);
                            }
                        }
                        break;
                    // Opens the column-setting window for DetailGrid at the mouse position
                    // converted to screen coordinates.
                    case 7:
                        {
							var position = System.Windows.Input.Mouse.GetPosition(mn);
							var point = mn.PointToScreen(position);
							ShowSettingWindow(point, DetailGrid);
						}
						break;
					case 8:
						{
							var position = System.Windows.Input.Mouse.GetPosition(mn);
							var point = mn.PointToScreen(position);
							ShowSettingWindow(point, TotalGrid);
						}
						break;
					// Toggles freezing on RTotalGrid. If columns are frozen, the index is reset to
					// -1 so the count becomes 0 and all are released. Otherwise every column up to
					// the right-clicked one is frozen, e.g. display index 2 gives 3 frozen
					// columns.
					case 9:
						if (RTotalGrid.FrozenColumnCount > 0)
						{
							RTfrozenColumnIndex = -1;
						}
						RTotalGrid.FrozenColumnCount = RTfrozenColumnIndex + 1;
						break;
					// Greeks monitor setting, shared by all three menus.
					case 11:
						// Case 11 opens the Greeks window with the view model and ParamsInit,
						// as the toolbar image does.
						if (Mwin == null)
						{
							Mwin = new MonitorGreeksSetting();
							Mwin.Owner = System.Windows.Application.Current.MainWindow;
							Mwin.viewModel = this.viewModel;
							Mwin.ParamsInit();
							Mwin.ShowDialog();
						}
						else
						{
							Mwin.Visibility = System.Windows.Visibility.Visible;
						}
						break;
                    // Column-setting window for MonthGrid, placed like the other cases.
                    case 12:
                        {
                            var position = System.Windows.Input.Mouse.GetPosition(mn);
                            var point = mn.PointToScreen(position);
                            ShowSettingWindow(point, MonthGrid);
                        }
                        break;
                }
			}
			catch (System.Exception ex)
			{
				// The message is logged with the file line number of the exception's first frame,
				// which is 0 when no symbol file is present.
				var trace = new System.Diagnostics.StackTrace(ex, true);
				int row = trace.GetFrame(0).GetFileLineNumber();

				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message+ "  "+ row+ System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// ColumnSetting
		/// </summary>
		/// <param name="point"></param>
		private void ShowSettingWindow(System.Windows.Point point, System.Windows.Controls.DataGrid datagrid)
		{
			try
			{
				// The setting window gets this view and the target grid, and blocks with
				// ShowDialog until closed. It opens 100 pixels above and 70 left of the given
				// screen point.
				var col = new ColumnSettingWindow(this, datagrid);
				col.Top = point.Y - 100;
				col.Left = point.X - 70;
				col.ShowDialog();
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// ChangeFrontSize
		/// </summary>
		/// <param name="frontsize"></param>
		public void ChangeFrontSize(int frontsize)
		{
			// Goes through the FrontSize setter, so an unchanged value does nothing and a new one
			// is saved and re-measures the columns.
			FrontSize = frontsize;
		}
		/// <summary>
		/// ChangeRowHeight
		/// </summary>
		/// <param name="rowhight"></param>
		public void ChangeRowHeight(int rowhight)
		{
			// Goes through the RowHeight setter, which saves only on a real change.
			RowHeight = rowhight;
		}
		/// <summary>
		/// Applies the checked state from ColumnSettingWindow.colDatas to each text or template
		/// column of the given grid, then saves that grid's settings. Columns are matched by header
		/// text, and a column with an empty header is matched to the localized K-Bar entry.
		/// </summary>
		public void ModifyColumnSetting(System.Windows.Controls.DataGrid datagrid)
		{
			try
			{
				foreach (var obj in datagrid.Columns)
				{
					if (obj is System.Windows.Controls.DataGridTextColumn)
					{
						System.Windows.Controls.DataGridTextColumn datagrid1 = obj as System.Windows.Controls.DataGridTextColumn;
						// For each column, the first matching setting wins; columns with no
						// matching entry keep their current visibility.
						foreach (ColumnData data in ColumnSettingWindow.colDatas)
						{
							if (datagrid1.Header.ToString() == data.Name)
							{
								datagrid1.Visibility = (data.Check == true) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
								break;
							}
							else if(datagrid1.Header.ToString() == "" && data.Name == ((string)I4Framework.Func.GetResource("Quote.k19", "K-Bar")).ToString())
							{
								datagrid1.Visibility = (data.Check == true) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
								break;
							}
						}
					}
					else if (obj is System.Windows.Controls.DataGridTemplateColumn)
					{
						System.Windows.Controls.DataGridTemplateColumn datagrid1 = obj as System.Windows.Controls.DataGridTemplateColumn;
						foreach (ColumnData data in ColumnSettingWindow.colDatas)
						{
							if (datagrid1.Header.ToString() == data.Name)
							{
								datagrid1.Visibility = (data.Check == true) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
								break;
							}
							else if (datagrid1.Header.ToString() == "" && data.Name == ((string)I4Framework.Func.GetResource("Quote.k19", "K-Bar")).ToString())
							{
								datagrid1.Visibility = (data.Check == true) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
								break;
							}
						}
					}
				}
				// Any grid other than Detail, Total and Month is saved as RTotalGrid.
				if (datagrid == DetailGrid)
				{
					SaveColumnSetting();
				}
				else if (datagrid == TotalGrid)
				{
					SaveTColumnSetting();
                }
                else if (datagrid == MonthGrid)
                {
                    SaveMColumnSetting();
                }
                else
                {
					SaveRTColumnSetting();
				}

			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Stores the integer-display flag per grid as "1" or "0". Any grid other than DetailGrid
		/// and TotalGrid uses the RT key.
		/// </summary>
		public void SaveGreeksShowInt(System.Windows.Controls.DataGrid datagrid, bool IsShow)
		{
			if (datagrid == DetailGrid)
			{
				I4Framework.Func.SetAppCommonProperty("GreeksShowInt", IsShow == true ? "1" : "0");
			}
			else if (datagrid == TotalGrid)
			{
				I4Framework.Func.SetAppCommonProperty("TGreeksShowInt", IsShow == true ? "1" : "0");
			}
			else
			{
				I4Framework.Func.SetAppCommonProperty("RTGreeksShowInt", IsShow == true ? "1" : "0");
			}
		}
		/// <summary>
		/// Writes DetailGrid's text and template columns in collection order as two comma lists:
		/// visibility flags and current display indexes. E.g. three columns shown, hidden, shown at
		/// display positions 0, 2, 1 give "1,0,1" and "0,2,1".
		/// </summary>
		private void SaveColumnSetting()
		{
			try
			{
				var v_visible = new System.Collections.Generic.List<int>();
			var v_index = new System.Collections.Generic.List<int>();
			foreach (var obj in DetailGrid.Columns)
				{
					if (obj is System.Windows.Controls.DataGridTextColumn)
					{
						System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
						v_visible.Add(datagrid.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
						v_index.Add(datagrid.DisplayIndex);
					}
					else if (obj is System.Windows.Controls.DataGridTemplateColumn)
					{
						System.Windows.Controls.DataGridTemplateColumn datagrid = obj as System.Windows.Controls.DataGridTemplateColumn;
						v_visible.Add(datagrid.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
						v_index.Add(datagrid.DisplayIndex);
					}
				}
				// Both lists share the column order, which is what RestoreColumnSetting relies on
				// when it reads them back.
				I4Framework.Func.SetAppCommonProperty("PositionTracker_DetailColumnVisible", string.Join(",", v_visible.ToArray()));
				I4Framework.Func.SetAppCommonProperty("PositionTracker_DetailColumnIndex", string.Join(",", v_index.ToArray()));
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Same format for RTotalGrid under the ...RTColumnVisibleNew and ...RTColumnIndexNew keys,
		/// which RestoreRTColumnSetting reads.
		/// </summary>
		private void SaveRTColumnSetting()
		{
			try
			{
				var v_visible = new System.Collections.Generic.List<int>();
				var v_index = new System.Collections.Generic.List<int>();
				foreach (var obj in RTotalGrid.Columns)
				{
					if (obj is System.Windows.Controls.DataGridTextColumn)
					{
						System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
						v_visible.Add(datagrid.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
						v_index.Add(datagrid.DisplayIndex);
					}
					else if (obj is System.Windows.Controls.DataGridTemplateColumn)
					{
						System.Windows.Controls.DataGridTemplateColumn datagrid = obj as System.Windows.Controls.DataGridTemplateColumn;
						v_visible.Add(datagrid.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
						v_index.Add(datagrid.DisplayIndex);
					}
				}
				I4Framework.Func.SetAppCommonProperty("PositionTracker_PositionRTColumnVisibleNew", string.Join(",", v_visible.ToArray()));
				I4Framework.Func.SetAppCommonProperty("PositionTracker_PositionRTColumnIndexNew", string.Join(",", v_index.ToArray()));
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Same format for TotalGrid under the Total keys.
		/// </summary>
		private void SaveTColumnSetting()
		{
			try
			{
				var v_visible = new System.Collections.Generic.List<int>();
				var v_index = new System.Collections.Generic.List<int>();
				foreach (var obj in TotalGrid.Columns)
				{
					if (obj is System.Windows.Controls.DataGridTextColumn)
					{
						System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
						v_visible.Add(datagrid.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
						v_index.Add(datagrid.DisplayIndex);
					}
					else if (obj is System.Windows.Controls.DataGridTemplateColumn)
					{
						System.Windows.Controls.DataGridTemplateColumn datagrid = obj as System.Windows.Controls.DataGridTemplateColumn;
						v_visible.Add(datagrid.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
						v_index.Add(datagrid.DisplayIndex);
					}
				}
				I4Framework.Func.SetAppCommonProperty("PositionTracker_TotalColumnVisible", string.Join(",", v_visible.ToArray()));
				I4Framework.Func.SetAppCommonProperty("PositionTracker_TotalColumnIndex", string.Join(",", v_index.ToArray()));
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

        /// <summary>
        /// Same format for MonthGrid under the Month keys.
        /// </summary>
        private void SaveMColumnSetting()
        {
            try
            {
                var v_visible = new System.Collections.Generic.List<int>();
                var v_index = new System.Collections.Generic.List<int>();
                foreach (var obj in MonthGrid.Columns)
                {
                    if (obj is System.Windows.Controls.DataGridTextColumn)
                    {
                        System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
                        v_visible.Add(datagrid.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
                        v_index.Add(datagrid.DisplayIndex);
                    }
                    else if (obj is System.Windows.Controls.DataGridTemplateColumn)
                    {
                        System.Windows.Controls.DataGridTemplateColumn datagrid = obj as System.Windows.Controls.DataGridTemplateColumn;
                        v_visible.Add(datagrid.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
                        v_index.Add(datagrid.DisplayIndex);
                    }
                }
                I4Framework.Func.SetAppCommonProperty("PositionTracker_MonthColumnVisible", string.Join(",", v_visible.ToArray()));
                I4Framework.Func.SetAppCommonProperty("PositionTracker_MonthColumnIndex", string.Join(",", v_index.ToArray()));
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores MonthGrid visibility and order from the saved lists, then attaches the reorder
        /// handler. The steps match RestoreColumnSetting, where the padding and index inversion are
        /// worked through.
        /// </summary>
        private void RestoreMColumnSetting()
        {
            try
            {
                string visibleColumn = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_MonthColumnVisible", "")).ToString();
                string indexColumn = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_MonthColumnIndex", "")).ToString();
                if (visibleColumn != "")
                {
                    string[] v_visible = visibleColumn.Split(',');
                    System.Collections.Generic.List<string> pv_visible = new System.Collections.Generic.List<string>(v_visible);
                    // Columns beyond the saved list are hidden and appended to the order list at
                    // their own positions.
                    if (pv_visible.Count < MonthGrid.Columns.Count)
                    {
                        for (int i = 1; i <= MonthGrid.Columns.Count - v_visible.Length; i++)
                        {
                            pv_visible.Add("0");
                            indexColumn = indexColumn + "," + (v_visible.Length - 1 + i);
                        }
                    }
                    foreach (var obj in MonthGrid.Columns)
                    {
                        if (obj is System.Windows.Controls.DataGridTextColumn)
                        {
                            System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
                            int indexs = MonthGrid.Columns.IndexOf(datagrid);
                            if (pv_visible.Count > indexs)
                            {
                                if (pv_visible[indexs] == "0")
                                {
                                    datagrid.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    datagrid.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                // The saved list gives each column's display index; it is inverted to find which
                // column sits at each display position before assigning.
                if (indexColumn != "")
                {
                    string[] v_visible = indexColumn.Split(',');
                    int[] v_index = new int[v_visible.Length];
                    for (int i = 0; i < v_visible.Length; i++)
                    {
                        v_index[int.Parse(v_visible[i])] = i;
                    }
                    for (int i = 0; i < v_index.Length; i++)
                    {
                        if (MonthGrid.Columns.Count > v_index[i])
                        {
                            MonthGrid.Columns[v_index[i]].DisplayIndex = i;
                        }
                    }
                }
                // Attached only after the restore, so the DisplayIndex assignments above do not
                // trigger saves of a half-restored order.
                MonthGrid.ColumnDisplayIndexChanged += new System.EventHandler<System.Windows.Controls.DataGridColumnEventArgs>(this.MonthGrid_ColumnDisplayIndexChanged);
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets MonthGrid visibility to the default property. If the current setting already
        /// equals the default, it returns without saving. Display order is not changed.
        /// </summary>
        private void RestoreMonthDefault()
        {
            string v_DefaultSetting = ((string)I4Framework.Func.GetAppCommonDefaultProperty("PositionTracker_MonthColumnVisible", "")).ToString();
            // Compares raw strings, so an equal default text is treated as nothing to do.
            if (((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_MonthColumnVisible", "")).ToString() == v_DefaultSetting) return;
            if (v_DefaultSetting != "")
            {
                string[] v_visible = v_DefaultSetting.Split(',');
                System.Collections.Generic.List<string> pv_visible = new System.Collections.Generic.List<string>(v_visible);
                if (pv_visible.Count < MonthGrid.Columns.Count)
                {
                    for (int i = 1; i <= (MonthGrid.Columns.Count - v_visible.Length); i++)
                    {
                        pv_visible.Add("0");
                    }
                }
                foreach (var obj in MonthGrid.Columns)
                {
                    if (obj is System.Windows.Controls.DataGridTextColumn)
                    {
                        System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
                        int indexs = MonthGrid.Columns.IndexOf(datagrid);
                        if (pv_visible.Count > indexs)
                        {
                            if (pv_visible[indexs] == "0")
                            {
                                datagrid.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                datagrid.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
            }
            else
            {
                // With no default list, every text column is shown; template columns keep their
                // current state.
                foreach (var obj in MonthGrid.Columns)
                {
                    if (obj is System.Windows.Controls.DataGridTextColumn)
                    {
                        System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
                        datagrid.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            // The result is saved, so the stored setting then matches what is shown.
            SaveMColumnSetting();
        }

        private void RestoreShowInt(string strisint)
		{
			var isint = strisint;

			if (string.IsNullOrWhiteSpace(isint) == false)
			{
				Common.Detail_int = isint == "0" ? false : true;
                Common.SetDigit(1);
			}

			isint = strisint;
			if (string.IsNullOrWhiteSpace(isint) == false)
			{
				Common.RTotal_int = isint == "0" ? false : true;
                Common.SetDigit(3);
            }

			isint = strisint;
			if (string.IsNullOrWhiteSpace(isint) == false)
			{
				Common.Total_int = isint == "0" ? false : true;
                Common.SetDigit(2);
            }
		}
		/// <summary>
		/// Restores DetailGrid from PositionTracker_DetailColumnVisible and
		/// PositionTracker_DetailColumnIndex. Visibility applies only to text columns, while order
		/// applies to every column the index list reaches. The reorder handler is attached last.
		/// </summary>
		private void RestoreColumnSetting()
		{
			try
			{
				string visibleColumn = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_DetailColumnVisible", "")).ToString();
				string indexColumn = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_DetailColumnIndex", "")).ToString();
				if (visibleColumn != "")
				{
					string[] v_visible = visibleColumn.Split(',');
					System.Collections.Generic.List<string> pv_visible = new System.Collections.Generic.List<string>(v_visible);
					// Pads a list shorter than the grid. With 3 saved flags and 5 columns, "0","0"
					// are added and ",3,4" is appended to the order, so the two new columns start
					// hidden at the end.
					if (pv_visible.Count < DetailGrid.Columns.Count)
					{
						for (int i = 1; i <= DetailGrid.Columns.Count - v_visible.Length; i++)
						{
							pv_visible.Add("0");
							indexColumn = indexColumn + "," + (v_visible.Length - 1 + i);
						}
					}
					foreach (var obj in DetailGrid.Columns)
					{
						if (obj is System.Windows.Controls.DataGridTextColumn)
						{
							System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
							int indexs = DetailGrid.Columns.IndexOf(datagrid);
							if (pv_visible.Count > indexs)
							{
								if (pv_visible[indexs] == "0")
								{
									datagrid.Visibility = System.Windows.Visibility.Collapsed;
								}
								else
								{
									datagrid.Visibility = System.Windows.Visibility.Visible;
								}
							}
						}
					}
				}
				if (indexColumn != "")
				{
					string[] v_visible = indexColumn.Split(',');
					int[] v_index = new int[v_visible.Length];
					for (int i = 0; i < v_visible.Length; i++)
					{
						// Saved "2,0,1" means column 0 shows at 2, column 1 at 0 and column 2 at
						// 1. Inverting gives v_index = [1,2,0], so column 1 gets display 0, column
						// 2 display 1 and column 0 display 2.
						v_index[int.Parse(v_visible[i])] = i;
					}
					for (int i = 0; i < v_index.Length; i++)
					{
						if (DetailGrid.Columns.Count > v_index[i])
						{
							DetailGrid.Columns[v_index[i]].DisplayIndex = i;
						}
					}
				}
				// Attached after the order is applied, so the assignments above do not write back
				// a partly restored order.
				DetailGrid.ColumnDisplayIndexChanged += DetailGrid_ColumnDisplayIndexChanged;
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Resets DetailGrid visibility to the default property, with the same early return,
		/// padding and show-all fallback as RestoreMonthDefault. Afterwards it saves both lists.
		/// </summary>
		private void RestoreDetailDefault()
		{
			string v_DefaultSetting = ((string)I4Framework.Func.GetAppCommonDefaultProperty("PositionTracker_DetailColumnVisible", "")).ToString();
			if (((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_DetailColumnVisible", "")).ToString() == v_DefaultSetting) return;
			if (v_DefaultSetting != "")
			{
				string[] v_visible = v_DefaultSetting.Split(',');
				System.Collections.Generic.List<string> pv_visible = new System.Collections.Generic.List<string>(v_visible);
				if (pv_visible.Count < DetailGrid.Columns.Count)
				{
					for (int i = 1; i <= (DetailGrid.Columns.Count - v_visible.Length); i++)
					{
						pv_visible.Add("0");
					}
				}
				foreach (var obj in DetailGrid.Columns)
				{
					if (obj is System.Windows.Controls.DataGridTextColumn)
					{
						System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
						int indexs = DetailGrid.Columns.IndexOf(datagrid);
						if (pv_visible.Count > indexs)
						{
							if (pv_visible[indexs] == "0")
							{
								datagrid.Visibility = System.Windows.Visibility.Collapsed;
							}
							else
							{
								datagrid.Visibility = System.Windows.Visibility.Visible;
							}
						}
					}
				}
			}
			else
			{
				foreach (var obj in DetailGrid.Columns)
				{
					if (obj is System.Windows.Controls.DataGridTextColumn)
					{
						System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
						datagrid.Visibility = System.Windows.Visibility.Visible;
					}
				}
			}

			SaveColumnSetting();

		}
		/// <summary>
		/// Restores RTotalGrid and, before it, row height and font size. Both sizes go through
		/// their setters, which save again and re-measure all three grids. Saved widths are applied
		/// as MinWidth and the order as in RestoreColumnSetting.
		/// </summary>
		private void RestoreRTColumnSetting()
		{
			try
			{

				string rowheight = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_RowHeight", "30")).ToString();
				string fontsize = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_Fontsize", "14")).ToString();
				int defvalue = 30;
				int.TryParse(rowheight, out defvalue);
				// The stored text is read back with int.TryParse; the setter saves it again under
				// the same key.
				RowHeight = defvalue;

				defvalue = 14;
				int.TryParse(fontsize, out defvalue);
				FrontSize = defvalue;

				string visibleColumn = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_PositionRTColumnVisibleNew", "")).ToString();
				string indexColumn = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_PositionRTColumnIndexNew", "")).ToString();
				string width = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_PositionRTColumnWidth", "")).ToString();

                if (visibleColumn != "")
                {
                    string[] v_visible = visibleColumn.Split(',');
                    System.Collections.Generic.List<string> pv_visible = new System.Collections.Generic.List<string>(v_visible);
                    if (pv_visible.Count < RTotalGrid.Columns.Count)
                    {
                        for (int i = 1; i <= RTotalGrid.Columns.Count - v_visible.Length; i++)
                        {
                            pv_visible.Add("0");

                            indexColumn = indexColumn + "," + (v_visible.Length - 1 + i);
                        }
                    }
                    foreach (var obj in RTotalGrid.Columns)
                    {
                        if (obj is System.Windows.Controls.DataGridTextColumn)
                        {
                            System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
                            int indexs = RTotalGrid.Columns.IndexOf(datagrid);
                            if (pv_visible.Count > indexs)
                            {
                                if (pv_visible[indexs] == "0")
                                {
                                    datagrid.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    datagrid.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                // Widths are matched by column position; template columns still advance the
                // counter, so the list lines up with the indexes SaveWidth writes.
                if (width != "")
                {
                    System.Collections.Generic.List<string> pv_width = new System.Collections.Generic.List<string>(width.Split(','));
                    int i = 0;
                    foreach (var obj in RTotalGrid.Columns)
                    {
                        if(obj is System.Windows.Controls.DataGridTextColumn)
                        {
                            System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
                            if(pv_width.Count > i)
                            {
                                double w = 0.0;
                                // The saved width becomes MinWidth, a floor; the press handler
                                // lowers it to 1 when the user starts a resize.
                                double.TryParse(pv_width[i], out w);
                                datagrid.MinWidth = w;
                            }

                        }
                        i++;
                    }
                }
                if (indexColumn != "")
                {
                    string[] v_visible = indexColumn.Split(',');
                    int[] v_index = new int[v_visible.Length];
                    for (int i = 0; i < v_visible.Length; i++)
                    {
                        v_index[int.Parse(v_visible[i])] = i;
                    }
                    for (int i = 0; i < v_index.Length; i++)
                    {
                        if (RTotalGrid.Columns.Count > v_index[i])
                        {
                            RTotalGrid.Columns[v_index[i]].DisplayIndex = i;
                        }
                    }
                }
                // Attached after the restore, as for the other grids.
                RTotalGrid.ColumnDisplayIndexChanged += RTotalGrid_ColumnDisplayIndexChanged;
            }
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Restores TotalGrid visibility and order from the Total keys with the same padding and
		/// inversion as DetailGrid, then attaches its reorder handler.
		/// </summary>
		private void RestoreTColumnSetting()
		{
			try
			{
				string visibleColumn = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_TotalColumnVisible", "")).ToString();
				string indexColumn = ((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_TotalColumnIndex", "")).ToString();
				if (visibleColumn != "")
				{
					string[] v_visible = visibleColumn.Split(',');
					System.Collections.Generic.List<string> pv_visible = new System.Collections.Generic.List<string>(v_visible);
					if (pv_visible.Count < TotalGrid.Columns.Count)
					{
						for (int i = 1; i <= TotalGrid.Columns.Count - v_visible.Length; i++)
						{
							pv_visible.Add("0");
							indexColumn = indexColumn + "," + (v_visible.Length - 1 + i);
						}
					}
					foreach (var obj in TotalGrid.Columns)
					{
						if (obj is System.Windows.Controls.DataGridTextColumn)
						{
							System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
							int indexs = TotalGrid.Columns.IndexOf(datagrid);
							if (pv_visible.Count > indexs)
							{
								if (pv_visible[indexs] == "0")
								{
									datagrid.Visibility = System.Windows.Visibility.Collapsed;
								}
								else
								{
									datagrid.Visibility = System.Windows.Visibility.Visible;
								}
							}
						}
					}
				}
				if (indexColumn != "")
				{
					string[] v_visible = indexColumn.Split(',');
					int[] v_index = new int[v_visible.Length];
					for (int i = 0; i < v_visible.Length; i++)
					{
						v_index[int.Parse(v_visible[i])] = i;
					}
					for (int i = 0; i < v_index.Length; i++)
					{
						if (TotalGrid.Columns.Count > v_index[i])
						{
							TotalGrid.Columns[v_index[i]].DisplayIndex = i;
						}
					}
				}
				TotalGrid.ColumnDisplayIndexChanged += new System.EventHandler<System.Windows.Controls.DataGridColumnEventArgs>(TotalGrid_ColumnDisplayIndexChanged);
			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
		/// <summary>
		/// Resets TotalGrid visibility to its default property with the same steps as
		/// RestoreDetailDefault, then saves.
		/// </summary>
		private void RestoreTotalDefault()
		{
			string v_DefaultSetting = ((string)I4Framework.Func.GetAppCommonDefaultProperty("PositionTracker_TotalColumnVisible", "")).ToString();
			if (((string)I4Framework.Func.GetAppCommonProperty("PositionTracker_TotalColumnVisible", "")).ToString() == v_DefaultSetting) return;
			if (v_DefaultSetting != "")
			{
				string[] v_visible = v_DefaultSetting.Split(',');
				System.Collections.Generic.List<string> pv_visible = new System.Collections.Generic.List<string>(v_visible);
				if (pv_visible.Count < TotalGrid.Columns.Count)
				{
					for (int i = 1; i <= (TotalGrid.Columns.Count - v_visible.Length); i++)
					{
						pv_visible.Add("0");
					}
				}
				foreach (var obj in TotalGrid.Columns)
				{
					if (obj is System.Windows.Controls.DataGridTextColumn)
					{
						System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
						int indexs = TotalGrid.Columns.IndexOf(datagrid);
						if (pv_visible.Count > indexs)
						{
							if (pv_visible[indexs] == "0")
							{
								datagrid.Visibility = System.Windows.Visibility.Collapsed;
							}
							else
							{
								datagrid.Visibility = System.Windows.Visibility.Visible;
							}
						}
					}
				}
			}
			else
			{
				foreach (var obj in TotalGrid.Columns)
				{
					if (obj is System.Windows.Controls.DataGridTextColumn)
					{
						System.Windows.Controls.DataGridTextColumn datagrid = obj as System.Windows.Controls.DataGridTextColumn;
						datagrid.Visibility = System.Windows.Visibility.Visible;
					}
				}
			}
			SaveTColumnSetting();
		}
		private void ResetToDefaultSize()
		{
			string rowheight = ((string)I4Framework.Func.GetAppCommonDefaultProperty("PositionTracker_RowHeight", "30")).ToString();
			string fontsize = ((string)I4Framework.Func.GetAppCommonDefaultProperty("PositionTracker_Fontsize", "14")).ToString();
			int defvalue = 30;
			int.TryParse(rowheight, out defvalue);
			RowHeight = defvalue;

			defvalue = 14;
			int.TryParse(fontsize, out defvalue);
			FrontSize = defvalue;
		}
		private void RestoreDigit(string strDigit)
		{
			try
			{
				Common.ShowDigitLength = System.Convert.ToInt32(strDigit.ToString());

				lock (Common.positionDataList)
				{
					foreach (var v in Common.positionDataList)
					{
						v.SetAvgDigit();
					}
				}

			}
			catch (System.Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// The MDI host set through SetMdiWindow; AddNewTab handling opens tabs through it.
		/// </summary>
		public Puzzle.Predefine.Interfaces.IMdiWindow MdiWindow { get { return mdiWindow; } }

		/// <summary>
		/// Receives framework messages registered in the constructor and dispatches by group name
		/// to the matching default-reset routine; other groups are ignored. Errors are logged with
		/// the line number of the first stack frame.
		/// </summary>
		public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
		{
			try
			{
				var part = Group as string;
				if (part == "PositionTracker_ResetToDefault")
				{
					RestoreDetailDefault();
				}
				else if (part == "PositionTracker_ResetToTotalDefault")
				{
					RestoreTotalDefault();
                }
                else if (part == "PositionTracker_ResetToMonthDefault")
                {
                    RestoreMonthDefault();
                }
            }
			catch (System.Exception ex)
			{
				var trace = new System.Diagnostics.StackTrace(ex, true);
				int row = trace.GetFrame(0).GetFileLineNumber();
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message+"  "+ row+ System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Tears down in order: framework message registrations, the three event-platform
		/// subscriptions (each only if made), the view model, then the grid and image handlers.
		/// </summary>
		public void Dispose()
		{
			I4Framework.Func.UnRegisterMessage(this, "PositionTracker_ResetToTotalDefault");
			I4Framework.Func.UnRegisterMessage(this, "PositionTracker_ResetToDefault");
            I4Framework.Func.UnRegisterMessage(this, "PositionTracker_ResetToMonthDefault");

            PositionTrackerEventPlatform = null;
			if (eventPlatform != null)
			{
				// These fields are null when Loaded never ran SetChannelId, hence each check.
				eventPlatform.Unsubscribe(OnEventPlatformMessage);
			}
			if (eventPlatformPositionService != null)
			{
				eventPlatformPositionService.Unsubscribe(SummaryPositionGreeksUpdate);
			}
            if (eventPlatformFilterAccount != null)
            {
                eventPlatformFilterAccount.Unsubscribe(FilterAccount);
            }
            // The view model is disposed while the grids still hold their handlers; the detaching
            // follows.
            viewModel.Dispose();

			// Removes the handlers this view attached or that share these names; removing one that
			// was never attached does nothing.
			TotalGrid.ColumnDisplayIndexChanged -= TotalGrid_ColumnDisplayIndexChanged;
			TotalGrid.MouseRightButtonUp -= TotalGrid_MouseRightButtonUp;
			TotalGrid.ContextMenuOpening -= TotalGrid_ContextMenuOpening;
			TotalGrid.PreviewMouseLeftButtonDown -= TotalGrid_PreviewMouseLeftButtonDown;
			TotalGrid.PreviewMouseLeftButtonUp -= TotalGrid_PreviewMouseLeftButtonUp;

            DetailGrid.SelectedCellsChanged -= DetailGrid_SelectedCellsChanged;
            DetailGrid.ColumnDisplayIndexChanged -= DetailGrid_ColumnDisplayIndexChanged;
            DetailGrid.MouseRightButtonUp -= DetailGrid_MouseRightButtonUp;
			DetailGrid.ContextMenuOpening -= DetailGrid_ContextMenuOpening;
			DetailGrid.MouseLeftButtonUp -= DetailGrid_MouseLeftButtonUp;
			DetailGrid.PreviewMouseLeftButtonDown -= DetailGrid_PreviewMouseLeftButtonDown;
			DetailGrid.PreviewMouseLeftButtonUp -= DetailGrid_PreviewMouseLeftButtonUp;

			RTotalGrid.ColumnDisplayIndexChanged -= RTotalGrid_ColumnDisplayIndexChanged;
			RTotalGrid.MouseRightButtonUp -= RTotalGrid_MouseRightButtonUp;
			RTotalGrid.ContextMenuOpening -= RTotalGrid_ContextMenuOpening;
			RTotalGrid.PreviewMouseLeftButtonDown -= RTotalGrid_PreviewMouseLeftButtonDown;
			RTotalGrid.PreviewMouseLeftButtonUp -= RTotalGrid_PreviewMouseLeftButtonUp;

			GreeksImg.MouseLeftButtonDown -= GreeksImg_MouseLeftButtonDown;
			CalImg.MouseLeftButtonDown -= CalImg_MouseLeftButtonDown;
			ReSetImg.MouseLeftButtonDown -= ReSetImg_MouseLeftButtonDown;
		}
        /// <summary>
        /// Returns the Guid that OnEventPlatformMessage compares against incoming args to accept
        /// only messages for this control.
        /// </summary>
        public System.Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>
        /// Stores the channel and, for each of the three platforms, drops the old subscription
        /// before subscribing anew, so calling it again does not leave duplicate handlers. The
        /// platforms are this control's own channel, keyed by the Guid string, and the shared
        /// Greeks-summary and account-filter channels.
        /// </summary>
        public void SetChannelId(System.Guid channel)
        {
            this.channel = channel;
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            // The control's own channel receives AddNewTab and FilterAccount messages addressed by
            // Guid.
            eventPlatform = PositionTrackerModule.EventPlatform.FetchEventPlatform(this.channel.ToString());
            eventPlatform.Subscribe(OnEventPlatformMessage);

            if (eventPlatformPositionService != null)
            {
                eventPlatformPositionService.Unsubscribe(SummaryPositionGreeksUpdate);
            }
            eventPlatformPositionService = PositionTrackerModule.EventPlatform.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SummaryPositionGreeksUpdate);
            eventPlatformPositionService.Subscribe(SummaryPositionGreeksUpdate);

            if (eventPlatformFilterAccount != null)
            {
                eventPlatformFilterAccount.Unsubscribe(FilterAccount);
            }

            eventPlatformFilterAccount = PositionTrackerModule.EventPlatform.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.FilterAccount);
            eventPlatformFilterAccount.Subscribe(FilterAccount);
        }

		/// <summary>
		/// Handles messages on this control's channel and accepts only those whose Guid matches its
		/// channel. AddNewTab either opens extra tabs or loads the symbols into this control;
		/// FilterAccount is forwarded to the account filter.
		/// </summary>
		private void OnEventPlatformMessage(object obj)
		{
			Puzzle.Predefine.Domains.EventPlatformArgs eventPlatformArgs;
			if((eventPlatformArgs = (obj as Puzzle.Predefine.Domains.EventPlatformArgs)) != null && 
				eventPlatformArgs.Guid == GetChannelId())
			{
				switch(eventPlatformArgs.EventPlatformChannel)
                {
					case Puzzle.Predefine.Enum.EventPlatformChannelEnum.AddNewTab:
                        {
							Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs addNeweventPlatformArgs = (obj as Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs);
							bool newTab = (addNeweventPlatformArgs != null) && addNeweventPlatformArgs.IsAddNewTab;
							Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs mergeAddNeweventPlatformArgs = (obj as Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs);
							bool mergeTab = (mergeAddNeweventPlatformArgs != null) && mergeAddNeweventPlatformArgs.IsMergeTab;
							// An add-new-tab request after the first load sends the symbols to new
							// tabs. A merge request or a single symbol becomes one tab holding all
							// of them; otherwise each symbol gets its own tab.
							if (newTab && _FirstLoaded)
							{
								System.Collections.Generic.IList<Puzzle.Predefine.Domains.ClassTypeInfo> lists;
								if((lists = (eventPlatformArgs.Args as System.Collections.Generic.IList<Puzzle.Predefine.Domains.ClassTypeInfo>)) != null)
								{
									if (mergeTab || lists.Count == 1)
									{
										mdiWindow.AddTab(lists, "PositionTracker", true);
									}
									else
									{
										for (int i = 0; i < lists.Count; i++)
										{
											System.Collections.Generic.List<Puzzle.Predefine.Domains.ClassTypeInfo> inputStrings = new System.Collections.Generic.List<Puzzle.Predefine.Domains.ClassTypeInfo>();
											inputStrings.Add(lists[i]);
											mdiWindow.AddTab(inputStrings, "PositionTracker", true);
										}
									}
								}
							}
							else
							{
								// First load, or a message not asking for a new tab: Args must be
								// a List, not just an IList, or nothing happens. The control is
								// then marked loaded.
								System.Collections.Generic.List<Puzzle.Predefine.Domains.ClassTypeInfo> lists;
								if((lists = (eventPlatformArgs.Args as System.Collections.Generic.List<Puzzle.Predefine.Domains.ClassTypeInfo>)) != null)
                                {
									_FirstLoaded = true;
									// Merge loads every symbol into this control after one InitUI
									// and sets the subtitle once. The tag is set only when there
									// was a single symbol.
									if (mergeTab)
									{
										viewModel.InitUI();
										for (int i = 0; i < lists.Count; i++)
										{
											PositionTrackerModule.WriteLog("[OnEventPlatformMessage]" + lists[i].Name
												+ ", " + lists[i].Code
												+ ", " + lists[i].ClissifyName
												+ ", " + lists[i].ExchangeInfo.Code, 1);
											_sMonitorSymbol = lists[i].Name;
												// Symbols are keyed as exchange code, a dot, then
												// code, e.g. exchange "E" and code "C1" give "E.C1".
												var optionSymbol = lists[i].ExchangeInfo.Code + "." + lists[i].Code;
        												viewModel.setSymbolCollect(optionSymbol, lists[i]);
										}
										viewModel.setSubTitle();
										if (lists.Count == 1)
										{
											SetTag(_sMonitorSymbol);
										}
									}
									else
									{
										for (int i = 0; i < lists.Count; i++)
										{
											PositionTrackerModule.WriteLog("[OnEventPlatformMessage]" + lists[i].Name
												+ ", " + lists[i].Code
												+ ", " + lists[i].ClissifyName
												+ ", " + lists[i].ExchangeInfo.Code, 1);
											// Without merge, only the first symbol is loaded here
											// and tags the control; each later symbol opens in its
											// own tab.
											if (i == 0)
											{
												viewModel.InitUI();
												var optionSymbol = lists[i].ExchangeInfo.Code + "." + lists[i].Code;
        												viewModel.setSymbolCollect(optionSymbol, lists[i]);
												viewModel.setSubTitle();
												SetTag(lists[i].Name);
											}
											else
											{
												System.Collections.Generic.List<Puzzle.Predefine.Domains.ClassTypeInfo> inputStrings = new System.Collections.Generic.List<Puzzle.Predefine.Domains.ClassTypeInfo>();
												inputStrings.Add(lists[i]);
												mdiWindow.AddTab(inputStrings, "PositionTracker", true);
											}
										}
									}
									
								}
							}
						}
						break;
					// An account filter addressed to this channel takes the same path as the
					// shared FilterAccount subscription.
					case Puzzle.Predefine.Enum.EventPlatformChannelEnum.FilterAccount:
						FilterAccount(obj);
						break;
				}
			}
		}

        /// <summary>
        /// Stores the MDI host used for AddNewTab; it has to be set before such a message arrives.
        /// </summary>
        public void SetMdiWindow(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

		/// <summary>
		/// Loads the symbols given when a tab is created: InitUI once, then each symbol under its
		/// exchange-dot-code key, with the tag set only for a single symbol. The subtitle is left
		/// to Loaded, which sets it because _FirstLoaded is now true.
		/// </summary>
		public void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
		{
			System.Collections.Generic.List<Puzzle.Predefine.Domains.ClassTypeInfo> lists;
			if ((lists = (parameter as System.Collections.Generic.List<Puzzle.Predefine.Domains.ClassTypeInfo>)) != null)
			{
				_FirstLoaded = true;
				viewModel.InitUI();
				for (int i = 0; i < lists.Count; i++)
				{
					PositionTrackerModule.WriteLog("[SetNewTabParameter]" + lists[i].Name
						+ ", " + lists[i].Code
						+ ", " + lists[i].ClissifyName
						+ ", " + lists[i].ExchangeInfo.Code, 1);
					_sMonitorSymbol = lists[i].Name;
						var optionSymbol = lists[i].ExchangeInfo.Code + "." + lists[i].Code;
						viewModel.setSymbolCollect(optionSymbol, lists[i]);
				}
				if (lists.Count == 1)
				{
					SetTag(_sMonitorSymbol);
				}
			}
		}

		/// <summary>
		/// Persisted settings are owned entirely by the view model; both methods forward to it.
		/// </summary>
		public string GetSettingString()
		{
			return viewModel.GetSettingString();
		}

		public void SetSettingString(string setting)
		{
			viewModel.SetSettingString(setting);
			
		}
		/// <summary>
		/// Sets the control's Tag through the dispatcher queue, so it can be called from any
		/// thread. The assignment happens later, not before this returns.
		/// </summary>
		public void SetTag(string sName)
		{
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(
				delegate ()
				{
					this.Tag = sName;
				}));
		}

		/// <summary>
		/// Makes the month panel visible through the view model's MonthVisibility.
		/// </summary>
		private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
		{
			viewModel.MonthVisibility = System.Windows.Visibility.Visible;
		}

		/// <summary>
		/// Takes a Greeks summary from the shared channel. A three-part tuple is month, underlying
		/// key and summary; a two-part tuple is key and summary with month "All". Any other payload
		/// leaves the key empty and is ignored.
		/// </summary>
		private void SummaryPositionGreeksUpdate(object obj)
		{
			string key = "";
			string mmyy = "All";
			Puzzle.Predefine.Domains.Services.Order.UnderlyingSumPosGreeks unSum = null;
			var timup = obj as Tuple<string, string, Puzzle.Predefine.Domains.Services.Order.UnderlyingSumPosGreeks>;
			if (timup != null)
			{
				mmyy = timup.Item1;
				key = timup.Item2;
				unSum = timup.Item3;
			}
			else
			{
				var titp = obj as Tuple<string, Puzzle.Predefine.Domains.Services.Order.UnderlyingSumPosGreeks>;
				if (titp != null)
				{
					key = titp.Item1;
					unSum = titp.Item2;

				}
			}
			// Summaries without entries are dropped, and the view model is not called.
			if (key.Length > 0 && unSum != null)
			{
				if (unSum.dctSummmary.Count() == 0)
				{
					return;
				}
				bool showsub = false;
				// The month rows are shown only when the month tab is selected and the selected
				// subtitle's section maps in _mapUnderlying to this same underlying key.
				if (viewModel.MonthTabSelected && viewModel.SubTitleSelectedSummary != null)
				{
					if (PositionTrackerModule._mapUnderlying.ContainsKey(viewModel.SubTitleSelectedSummary.Section))
					{
						var _curredUnderlying = PositionTrackerModule._mapUnderlying[viewModel.SubTitleSelectedSummary.Section];
						if (key == _curredUnderlying)
						{
							showsub = true;
						}
					}
				}

				var data = new Dictionary<string, Puzzle.Predefine.Domains.Services.Order.SumPosGreeks>();
				if (mmyy.Length > 0)
				{
					foreach (var k in unSum.dctSummmary.Keys)
					{
						// Each summary entry is re-keyed with the underlying in front, e.g. key
						// "X" and entry "S1" give "X-S1". An empty month string skips this step,
						// so nothing is sent.
						string mmkey = string.Format("{0}-{1}", key, k);
						data.Add(mmkey, unSum.dctSummmary[k]);
					}
				}
				if (data.Count() > 0)
				{
					viewModel.updateMonthGreeks(mmyy, data, showsub);
				}
			}
		}

        /// <summary>
        /// Backing field for UseCal; false until calculator mode is first switched on.
        /// </summary>
        private bool _UseCal;

        /// <summary>
        /// Accepts only args whose payload is a List of strings; any other payload is ignored and
        /// the previous filter stays. The list is copied before the view model reapplies the
        /// filter.
        /// </summary>
        private void FilterAccount(object obj)
        {
            Puzzle.Predefine.Domains.EventPlatformArgs eventPlatformArgs;
            if ((eventPlatformArgs = (obj as Puzzle.Predefine.Domains.EventPlatformArgs)) != null)
            {
                System.Collections.Generic.List<string> strlist = eventPlatformArgs.Args as System.Collections.Generic.List<string> ;
                if (strlist != null)
                {
                    list_filter_account = strlist.ToList();
                    DoFilterAccount();
                }
            }
        }
        /// <summary>
        /// The filtering itself is done by the view model.
        /// </summary>
        private void DoFilterAccount()
        {
            viewModel.DoFilterAccount();
        }
    }
}
