/*
 * Keeps a running total for the calculator entries in Common.CalList and shows it in a small
 * window centred on its owner. GetTotal folds every entry into a signed sum and publishes it
 * through Total, which the XAML can read because DataContext is the window itself. ReGetAll first
 * refreshes each entry's Dec from the grid cell that entry points at, then calls GetTotal. The
 * recalculate button and a framework message with group "PositionTracker_RestartCalTool" both lead
 * back to these two methods. Closing only hides the window, so the same instance and its
 * subscriptions live on and can be shown again.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace PositionTracker
{
    public partial class ComputeTool : Window, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Backing field for Total; it stays null until the constructor's GetTotal call fills it.
        /// </summary>
        private string _Total;

        public string Total
        {
            get { return _Total; }
            set
            {
                // Equal strings raise no PropertyChanged, so recalculating to the same total does
                // not refresh bindings.
                if (_Total == value)
                    return;

                _Total = value;
                this.Notify("Total");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            // Handlers are read from the event at raise time; with no subscriber nothing is
            // raised.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        private void OrderBoxWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ComputeTool_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                double h, w;
                h = 0;
                w = 0;

                // Before layout both sizes are 0, and centring on them would place the window's
                // corner at the owner's centre, so the handler does nothing then.
                if (this.ActualHeight <= 0 || this.ActualWidth <= 0)
                    return;

                h = this.ActualHeight;
                w = this.ActualWidth;

                if (this.Owner != null)
                {
                    Window w1 = Owner;
                    if (w1 != null)
                    {
                        // For a maximised owner, the owner's Top and Left are not used. The offset
                        // starts at the working area of the screen holding the owner, and the
                        // window is centred against the main window's size; the constructor makes
                        // the main window the owner.
                        if (w1.WindowState == WindowState.Maximized)
                        {
                            System.Windows.Forms.Screen s = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(w1).Handle);
                            this.Top = s.WorkingArea.Top + (Application.Current.MainWindow.ActualHeight - this.ActualHeight) / 2;
                            this.Left = s.WorkingArea.Left + (Application.Current.MainWindow.ActualWidth - this.ActualWidth) / 2;
                        }
                        else
                        {
                            // Example: owner Top 100 and height 800 with this window 200 high
                            // gives Top = 100 + (800 - 200) / 2 = 400; Left follows the same rule
                            // with widths.
                            this.Top = w1.Top + (w1.ActualHeight - h) / 2;
                            this.Left = w1.Left + (w1.ActualWidth - w) / 2;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while placing the window is logged at DEBUG with its stack trace,
                // and the window keeps its previous position.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on both hide and show, repeating the Loaded centring so a window shown again lands
        /// over the owner's current place. Unlike the Loaded handler, it also places a window that
        /// has no owner.
        /// </summary>
        private void ComputeTool_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                double h, w;
                h = 0;
                w = 0;

                if (this.ActualHeight <= 0 || this.ActualWidth <= 0)
                    return;

                h = this.ActualHeight;
                w = this.ActualWidth;

                if (this.Owner != null)
                {
                    Window w1 = Owner;
                    if (w1 != null)
                    {
                        if (w1.WindowState == WindowState.Maximized)
                        {
                            System.Windows.Forms.Screen s = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(w1).Handle);
                            this.Top = s.WorkingArea.Top + (Application.Current.MainWindow.ActualHeight - this.ActualHeight) / 2;
                            this.Left = s.WorkingArea.Left + (Application.Current.MainWindow.ActualWidth - this.ActualWidth) / 2;
                        }
                        else
                        {
                            this.Top = w1.Top + (w1.ActualHeight - h) / 2;
                            this.Left = w1.Left + (w1.ActualWidth - w) / 2;
                        }
                    }
                }
                else
                {
                    // Without an owner the window is centred on the primary screen, using the full
                    // screen width and the work-area height. With a work area 1040 high and a
                    // window 200 high, Top = 520 - 100 = 420.
                    var ScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                    var ScreenHeight = System.Windows.SystemParameters.WorkArea.Height;

                    this.Top = ScreenHeight / 2 - h / 2;
                    this.Left = ScreenWidth / 2 - w / 2;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public ComputeTool()
        {
            // Must come before any access to Listbox, which InitializeComponent creates.
            InitializeComponent();

            this.DataContext = this;

            this.Loaded += ComputeTool_Loaded;
            // Setting Owner keeps this window above the main window and gives the placement
            // handlers a window to centre on.
            this.Owner = Application.Current.MainWindow;
            this.Icon = Application.Current.MainWindow.Icon;

            // The title comes from Func.GetResource, given a key and the text "ComputeTool".
            this.Title = Func.GetResource("CalWindow.k01", "ComputeTool").ToString();

            // The list box shows the same shared CalMember objects that ReGetAll and GetTotal
            // walk.
            this.Listbox.ItemsSource = Common.CalList;        // 計算機列表

            this.IsVisibleChanged += ComputeTool_IsVisibleChanged;

            // OnFrameworkMessageEx handles this group name by recalculating.
            Func.RegisterMessage(this, "PositionTracker_RestartCalTool", false);

            // Calculated here so Total already holds a value the first time the window is shown.
            this.GetTotal();
        }

        /// <summary>
        /// Reads the value each entry's grid cell currently shows and stores it in Dec, top to
        /// bottom, then recalculates. An entry whose column is not a bound column, or whose text
        /// does not parse as a decimal, gets 0.
        /// </summary>
        public void ReGetAll()
        {

            decimal dec = 0;

            // 由上到下，重新取得每個欄位目前的值
            foreach (CalMember member in Common.CalList)
            {
                dec = 0;
                // member.Cell names a cell by row item and column, so the value is computed from
                // the item's data through the column binding rather than from a cell element,
                // which need not exist.
                DataGridCellInfo c = new DataGridCellInfo(member.Cell);
                DataGridBoundColumn br1 = c.Column as DataGridBoundColumn;
                if (br1 != null)
                {
                    // Create a dummy element
                    FrameworkElement e = new FrameworkElement() { DataContext = c.Item };
                    // Bind the dummy element's Tag property to the binding of your column that belongs to the cell
                    System.Windows.Data.BindingOperations.SetBinding(e, FrameworkElement.TagProperty, br1.Binding);

                    decimal.TryParse(Convert.ToString(e.Tag), out dec); // This is your current displayed value in the cell
                }

                // Written even when nothing parsed, so an old value never survives a refresh.
                member.Dec = dec;
            }

            this.GetTotal();
        }

        /// <summary>
        /// Adds or subtracts Dec × Qty for every entry in list order; any other operation
        /// contributes nothing, and an empty list yields "0". Example: Addition with Dec 10.5 and
        /// Qty 2, then Subtraction with Dec 3 and Qty 4, gives 21.0 - 12 = 9.0.
        /// </summary>
        public void GetTotal()
        {
            decimal Value = 0;

            foreach (CalMember member in Common.CalList)
            {

                switch (member.Operation)
                {
                    case OperationCal.Addition:
                        Value = Value + (member.Dec * member.Qty);
                        break;
                    case OperationCal.Subtraction:
                        Value = Value - (member.Dec * member.Qty);
                        break;
                }
            }

            // decimal.ToString keeps the scale and uses the current culture, so the example above
            // shows as 9.0 in that culture's format.
            this.Total = Value.ToString();

        }


        /// <summary>
        /// Hooks the close button and title bar found in the window template; a template lacking
        /// either part simply loses that behaviour.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
                btnClose.Click += new RoutedEventHandler(btn_close_Click);

            Border bdrTitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdrTitleBar != null)
                bdrTitleBar.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);

        }

        private void Img_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove lets the custom title bar move the window; WPF allows it only while the
            // left button is down, which this handler's event ensures.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the instance, its bindings and its message registration, so the window
            // can be shown again.
            this.Hide();
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // Tag "1" hides the window; any other tag re-reads the grid values and recalculates.
            if ((sender as Button).Tag.ToString() == "1")
            {
                this.Hide();
                return;
            }
            else
            {
                this.ReGetAll();
            }

        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A Group that is not a string becomes null and matches no case, so such messages
                // are ignored.
                switch (Group as String)
                {
                    case "PositionTracker_RestartCalTool":
                        // Recomputes from the stored Dec values without re-reading the grid,
                        // unlike ReGetAll.
                        this.GetTotal();
                        break;
                }

            }
            catch (Exception e)
            {
                StackTrace t = new StackTrace(e, true);
                // The line number is 0 when the stack frame has no symbol information.
                int x = t.GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + "  " + x + Environment.NewLine + e.StackTrace);
            }
        }


        /// <summary>
        /// Removes the handlers attached by the constructor and OnApplyTemplate. A new delegate for
        /// the same method and target compares equal, so these removals match the earlier
        /// additions. It neither closes nor hides the window.
        /// </summary>
        public void Dispose()
        {
            this.Loaded -= new RoutedEventHandler(ComputeTool_Loaded);

            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(ComputeTool_IsVisibleChanged);

            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
                btnClose.Click -= new RoutedEventHandler(btn_close_Click);

            Border bdrTitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdrTitleBar != null)
                bdrTitleBar.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);

        }
    }



}
