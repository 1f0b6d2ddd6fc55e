/*
 * Edits per-month implied volatility and volume alert thresholds for a sheet reached through
 * IAlertSheet. ResetData turns the sheet's list_month and three alert dictionaries into a call row
 * and a put row per month, and ChangeSetting writes the checked rows back by clearing and
 * refilling those dictionaries, then has the sheet re-evaluate and save alerts on a new thread.
 * Three spinners hold whole-percent defaults persisted as common app properties, and "set all"
 * copies them into every row. Rows are rebuilt on first load and whenever the framework sends
 * OptionSheets_ChangeProduct.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using I4Framework;
using Xceed.Wpf.Toolkit;

namespace OptionSheets
{
    public partial class AlertSetting
    {
        /// <summary>
        /// Bound once as the grid's ItemsSource in the constructor, so later Clear and Add calls
        /// update the grid in place.
        /// </summary>
        public ObservableCollection<AlertData> alertDatas = new ObservableCollection<AlertData>();
        /// <summary>
        /// Loaded can fire more than once for the same control, so this limits ResetData to the
        /// first time.
        /// </summary>
        private bool firstLoaded = true;
        /// <summary>
        /// The sheet whose alert thresholds the rows edit: 001's or 044's MainControl (this class
        /// builds in 044, which declares IAlertSheet in AlertSetting.Sheet.cs).
        /// </summary>
        private readonly IAlertSheet mainControl;

        public AlertSetting(IAlertSheet mainControl)
        {
            this.mainControl = mainControl;
            InitializeComponent();
            dataGrid.ItemsSource = alertDatas;
            Loaded += AlertSetting_Loaded;
            // Subscribes to the product-change group that OnFrameworkMessageEx handles.
            Func.RegisterMessage(this, "OptionSheets_ChangeProduct", false);
        }

        /// <summary>
        /// Rebuilds all rows from the sheet. Two months in list_month give four rows, in order
        /// month1 C, month1 P, month2 C, month2 P. A row is checked only when its "month.C" or
        /// "month.P" key is in dict_alert_iv_up; the down and volume dictionaries only replace
        /// default values, so a key found there alone leaves the row unchecked.
        /// </summary>
        public void ResetData()
        {
            try
            {
                alertDatas.Clear();
                // Missing properties fall back to 2, 2 and 100; a value that fails to parse leaves
                // 0 in its spinner.
                string ivMax_str = Func.GetAppCommonProperty("AlertIVMax", "2").ToString();
                string ivMin_str = Func.GetAppCommonProperty("AlertIVMin", "2").ToString();
                string volume_str = Func.GetAppCommonProperty("AlertVolume", "100").ToString();

                int ivMax = 0;
                int ivMin = 0;
                int volume = 0;

                int.TryParse(ivMax_str, out ivMax);
                int.TryParse(ivMin_str, out ivMin);
                int.TryParse(volume_str, out volume);

                // Spinners show whole percents (2 means two percent), while rows store fractions.
                intUpDown_ivUp.Value = ivMax;
                intUpDown_ivDown.Value = ivMin;
                intUpDown_volume.Value = volume;

                foreach (String month in mainControl.list_month)
                {
                    AlertData dataC = new AlertData(month, "C");
                    AlertData dataP = new AlertData(month, "P");

                    if (mainControl.dict_alert_iv_up.ContainsKey(month + ".C"))
                    {
                        dataC.IsChecked = true;
                        dataC.IVUp = mainControl.dict_alert_iv_up[month + ".C"];
                    }

                    if (mainControl.dict_alert_iv_up.ContainsKey(month + ".P"))
                    {
                        dataP.IsChecked = true;
                        dataP.IVUp = mainControl.dict_alert_iv_up[month + ".P"];
                    }

                    if (mainControl.dict_alert_iv_down.ContainsKey(month + ".C"))
                    {
                        dataC.IVDown = mainControl.dict_alert_iv_down[month + ".C"];
                    }

                    if (mainControl.dict_alert_iv_down.ContainsKey(month + ".P"))
                    {
                        dataP.IVDown = mainControl.dict_alert_iv_down[month + ".P"];
                    }

                    if (mainControl.dict_alert_volume.ContainsKey(month + ".C"))
                    {
                        dataC.Volume = mainControl.dict_alert_volume[month + ".C"];
                    }

                    if (mainControl.dict_alert_volume.ContainsKey(month + ".P"))
                    {
                        dataP.Volume = mainControl.dict_alert_volume[month + ".P"];
                    }

                    alertDatas.Add(dataC);
                    alertDatas.Add(dataP);
                }

                // Syncs the header box with the fresh rows; nothing is written to the sheet here.
                UpdateSelectAllStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AlertSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (firstLoaded)
                {
                    firstLoaded = false;
                    ResetData();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void dataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing the selection at once keeps rows from ever staying selected.
            dataGrid.SelectedIndex = -1;
        }

        private void IntegerUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text that Common.IsTextAllowed_PosInt rejects is dropped before it reaches the
            // spinner.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void IntegerUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Blocking copy, cut and paste keeps pasted text from skipping the typed-text check
            // above.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
                e.Handled = true;
        }

        private void decimalUpDown_ivUP_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
                e.Handled = true;
        }

        /// <summary>
        /// Copies the three spinner values into every row, checked or not, stores them as defaults
        /// and applies the result. Spinners at 3 and 5 give IVUp 0.03 and IVDown -0.05 on each row;
        /// the minus sign is added here, so the down spinner holds a positive number. All three
        /// spinners are read before the loop, so if any is empty Value.Value throws, the catch only
        /// traces it, and no row changes.
        /// </summary>
        private void btn_setAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                decimal ivMax = (decimal)intUpDown_ivUp.Value.Value / 100;
                decimal ivMin = (decimal)intUpDown_ivDown.Value.Value / 100;
                int volume = intUpDown_volume.Value.Value;

                foreach (AlertData item in alertDatas)
                {
                    item.IVUp = ivMax;
                    item.IVDown = -ivMin;
                    item.Volume = volume;
                }

                int vvMax = intUpDown_ivUp.Value.Value;
                int vvMin = intUpDown_ivDown.Value.Value;
                int vvVolume = intUpDown_volume.Value.Value;
                // Stored again although each spinner's ValueChanged handler already saves its
                // value.
                Func.SetAppCommonProperty("AlertIVMax", vvMax.ToString(), false);
                Func.SetAppCommonProperty("AlertIVMin", vvMin.ToString(), false);
                Func.SetAppCommonProperty("AlertVolume", vvVolume.ToString(), false);
                ChangeSetting();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_ivUp_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter is consumed here so it goes no further than the spinner; the same holds for
            // the two handlers below.
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
            }

        }

        private void intUpDown_ivDown_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
            }
        }

        private void intUpDown_volume_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the header box state to every row, then rewrites the sheet; with all rows
        /// cleared, every dictionary ends up empty.
        /// </summary>
        private void checkBox_selectAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (AlertData item in alertDatas)
                {
                    item.IsChecked = checkBox_selectAll.IsChecked.Value;
                }
                ChangeSetting();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_isChecked_Click(object sender, RoutedEventArgs e)
        {
            UpdateSelectAllStatus();
            ChangeSetting();
        }

        /// <summary>
        /// An empty grid counts as all checked, since no row clears the flag.
        /// </summary>
        private void UpdateSelectAllStatus()
        {
            try
            {
                bool allChecked = true;
                foreach (AlertData item in alertDatas)
                {
                    if (!item.IsChecked)
                    {
                        allChecked = false;
                        break;
                    }
                }
                checkBox_selectAll.IsChecked = allChecked;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The dictionaries are rebuilt from scratch from the checked rows, so unchecking a row
        /// removes its key. Without a sheet nothing is applied.
        /// </summary>
        private void ChangeSetting()
        {
            try
            {
                if (mainControl != null)
                {
                    mainControl.dict_alert_iv_up.Clear();
                    mainControl.dict_alert_iv_down.Clear();
                    mainControl.dict_alert_volume.Clear();
                    foreach (AlertData item in alertDatas)
                    {
                        if (item.IsChecked)
                        {
                            // Keys join Month and CP with a dot, the same "month.C" and "month.P"
                            // keys ResetData reads back.
                            mainControl.dict_alert_iv_up[item.Month + "." + item.CP] = item.IVUp;
                            mainControl.dict_alert_iv_down[item.Month + "." + item.CP] = item.IVDown;
                            mainControl.dict_alert_volume[item.Month + "." + item.CP] = item.Volume;
                        }
                    }

                    // The sheet's calls run on a separate thread, in order IV reset, volume reset,
                    // save, after the dictionaries were refilled on the calling thread; failures
                    // there go to SystemLogger rather than Trace.
                    System.Threading.Thread thread = new System.Threading.Thread(() =>
                    {
                        try
                        {
                            mainControl.ResetIVAlert("");
                            mainControl.ResetVolumeAlert("");
                            mainControl.SaveAlertSetting();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores each new spinner value as the default at once; if the spinner is emptied,
        /// Value.Value throws and the catch only traces it, so the last saved default stays.
        /// </summary>
        private void intUpDown_ivUp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                int vvMax = intUpDown_ivUp.Value.Value;
                Func.SetAppCommonProperty("AlertIVMax", vvMax.ToString(), false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_ivDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                int vvMin = intUpDown_ivDown.Value.Value;
                Func.SetAppCommonProperty("AlertIVMin", vvMin.ToString(), false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                int vvVolume = intUpDown_volume.Value.Value;
                Func.SetAppCommonProperty("AlertVolume", vvVolume.ToString(), false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A null new value, such as a cleared box, is ignored; any other change rebuilds all three
        /// dictionaries from every row, not just one.
        /// </summary>
        private void decimalUpDown_ivUP_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null) return;
            ChangeSetting();
        }

        private void decimalUpDown_ivDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null) return;
            ChangeSetting();
        }

        private void intUpDown_volume_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null) return;
            ChangeSetting();
        }

        /// <summary>
        /// Only the product-change group is acted on, rebuilding the rows from the sheet's current
        /// months; other groups are ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionSheets_ChangeProduct")
                {
                    ResetData();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
