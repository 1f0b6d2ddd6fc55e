/*
 * Drives a settings panel for detail monitoring with three groups of controls. Seven Rank check
 * boxes choose which DetailMonitorClassification entries sit in the view model's
 * DetailRankingList. Seven No check boxes set how many top places, the static Rankend, are
 * highlighted. Seven color pickers hold one color string per place in the static DetailColorList.
 * User clicks and color edits write into those shared lists under locks and then call
 * ChangeDetailMonitorSetting on the view model, while RestoreSetting rebuilds every control from
 * the lists when the framework message registered in the constructor arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using I4Framework;
using PositionTracker.ViewModels;

namespace PositionTracker
{
    /// <summary>
    /// MonitorDetail.xaml 的互動邏輯
    /// </summary>
    public partial class MonitorDetail : System.Windows.Controls.UserControl
    {
        #region 成員

        /// <summary>
        /// True while the constructor or RestoreSetting is setting controls from code.
        /// ColorPicker_SelectedColorChanged returns at once while it is set, so colors loaded from
        /// DetailColorList are not written back into it and the view model is not notified halfway
        /// through a restore.
        /// </summary>
        private Boolean isreset = true;
        /// <summary>
        /// Supplies DetailRankingList, RemoveDetailColor and ChangeDetailMonitorSetting. Nothing in
        /// this class assigns it, so it must be set from outside before RestoreSetting runs or a
        /// check box is clicked, since both dereference it without a null check.
        /// </summary>
        public PositionTrackerViewModel viewModel;

        #endregion

        #region Constructor
        public MonitorDetail()
        {
            // Raised before InitializeComponent so that SelectedColorChanged events fired while
            // the XAML loads and the palettes below are filled return early instead of reaching
            // viewModel, which is still null at this point.
            isreset = true;
            InitializeComponent();


            // All pickers start hidden; a picker is shown only once its No check box, or
            // RestoreSetting through Rankend, turns its place on.
            colorPicker1.Visibility = System.Windows.Visibility.Collapsed;
            colorPicker2.Visibility = System.Windows.Visibility.Collapsed;
            colorPicker3.Visibility = System.Windows.Visibility.Collapsed;
            colorPicker4.Visibility = System.Windows.Visibility.Collapsed;
            colorPicker5.Visibility = System.Windows.Visibility.Collapsed;
            colorPicker6.Visibility = System.Windows.Visibility.Collapsed;
            colorPicker7.Visibility = System.Windows.Visibility.Collapsed;

            // Each picker gets its own palette lists from ColorTemplate; the same two calls are
            // repeated for all seven pickers.
            colorPicker1.AvailableColors = ColorTemplate.GetAvailableColorList();
		    colorPicker1.StandardColors = ColorTemplate.GetStandardColorList();

            colorPicker2.AvailableColors = ColorTemplate.GetAvailableColorList();
		    colorPicker2.StandardColors = ColorTemplate.GetStandardColorList();

            colorPicker3.AvailableColors = ColorTemplate.GetAvailableColorList();
		    colorPicker3.StandardColors = ColorTemplate.GetStandardColorList();

            colorPicker4.AvailableColors = ColorTemplate.GetAvailableColorList();
		    colorPicker4.StandardColors = ColorTemplate.GetStandardColorList();

            colorPicker5.AvailableColors = ColorTemplate.GetAvailableColorList();
		    colorPicker5.StandardColors = ColorTemplate.GetStandardColorList();

            colorPicker6.AvailableColors = ColorTemplate.GetAvailableColorList();
		    colorPicker6.StandardColors = ColorTemplate.GetStandardColorList();

            colorPicker7.AvailableColors = ColorTemplate.GetAvailableColorList();
		    colorPicker7.StandardColors = ColorTemplate.GetStandardColorList();

            // Subscribes this control to the PositionTracker_ChangeDetailMonitor group;
            // OnFrameworkMessageEx at the end of the class answers that group by calling
            // RestoreSetting.
            Func.RegisterMessage(this, "PositionTracker_ChangeDetailMonitor", false);
            // From here on, color changes are treated as user edits and stored.
            isreset = false;
        }
        #endregion

        #region 復原設定
        /// <summary>
        /// Rebuilds the panel from shared state in three passes: Rank boxes from
        /// viewModel.DetailRankingList, No boxes and picker visibility from Rankend, then picker
        /// colors from DetailColorList. viewModel must already be set when this runs.
        /// </summary>
        public void RestoreSetting()
        {
            // Held true until the end so that assigning SelectedColor below does not run the color
            // handler, which would otherwise write each color back into DetailColorList and call
            // ChangeDetailMonitorSetting once per picker.
            isreset = true;
            // Everything is cleared first so that boxes for classifications no longer in the list
            // end up unchecked; the loops below only ever check boxes, never uncheck them.
            Rank1.IsChecked = false;
            Rank2.IsChecked = false;
            Rank3.IsChecked = false;
            Rank4.IsChecked = false;
            Rank5.IsChecked = false;
            Rank6.IsChecked = false;
            Rank7.IsChecked = false;
            No1.IsChecked = false;
            No2.IsChecked = false;
            No3.IsChecked = false;
            No4.IsChecked = false;
            No5.IsChecked = false;
            No6.IsChecked = false;
            No7.IsChecked = false;

            // Each classification in the list checks its matching box. A classification with no
            // case here is skipped, and a duplicate entry just checks the same box again.
            foreach(DetailMonitor model in viewModel.DetailRankingList)
            {
					switch(model.Classification)
					{
						case DetailMonitorClassification.PositionDataRank:
							Rank1.IsChecked = true;
							break;
						case DetailMonitorClassification.DDetlaRank:
							Rank2.IsChecked = true;
							break;
						case DetailMonitorClassification.DGammaRank:
							Rank3.IsChecked = true;
							break;
						case DetailMonitorClassification.DThetaRank:
							Rank4.IsChecked = true;
							break;
						case DetailMonitorClassification.DVegaRank:
							Rank5.IsChecked = true;
							break;
						case DetailMonitorClassification.DTimeValueRank:
							Rank6.IsChecked = true;
							break;
						case DetailMonitorClassification.TheoryPLRank:
							Rank7.IsChecked = true;
							break;
					}
            }
            // colorPicker
            for (int i = 0; i < PositionTrackerViewModel.Rankend; i++)
            {
                // Places 1 to Rankend are turned on in order. For example, Rankend 3 shows pickers
                // 1 to 3 and checks No1 to No3. A Rankend above 7 acts like 7 because indices past
                // 6 match no case, and 0 or less turns nothing on.
                switch (i)
                {
                    case 0:
                        colorPicker1.Visibility = System.Windows.Visibility.Visible;
                        No1.IsChecked = true;
                        break;
                    case 1:
                        colorPicker2.Visibility = System.Windows.Visibility.Visible;
                        No2.IsChecked = true;
                        break;
                    case 2:
                        colorPicker3.Visibility = System.Windows.Visibility.Visible;
                        No3.IsChecked = true;
                        break;
                    case 3:
                        colorPicker4.Visibility = System.Windows.Visibility.Visible;
                        No4.IsChecked = true;
                        break;
                    case 4:
                        colorPicker5.Visibility = System.Windows.Visibility.Visible;
                        No5.IsChecked = true;
                        break;
                    case 5:
                        colorPicker6.Visibility = System.Windows.Visibility.Visible;
                        No6.IsChecked = true;
                        break;
                    case 6:
                        colorPicker7.Visibility = System.Windows.Visibility.Visible;
                        No7.IsChecked = true;
                        break;
                }
            }
            // Locks the same static list that the color handler locks, so a write from there
            // cannot interleave with this read.
            lock(PositionTrackerViewModel.DetailColorList){
                // Slot i of DetailColorList is the color for place i+1. Each entry must be a
                // string BrushConverter can turn into a SolidColorBrush, such as the #AARRGGBB
                // form that Color.ToString produces in the handler below. Entries past the seventh
                // are converted but match no picker.
                for (int i = 0; i < PositionTrackerViewModel.DetailColorList.Count(); i++)
                {
                    System.Windows.Media.SolidColorBrush SCB = (System.Windows.Media.SolidColorBrush)new BrushConverter().ConvertFrom(PositionTrackerViewModel.DetailColorList[i]);
                    
                    switch (i)
                    {
                        case 0:
                            colorPicker1.SelectedColor = SCB.Color;
                            break;
                        case 1:
                            colorPicker2.SelectedColor = SCB.Color;
                            break;
                        case 2:
                            colorPicker3.SelectedColor = SCB.Color;
                            break;
                        case 3:
                            colorPicker4.SelectedColor = SCB.Color;
                            break;
                        case 4:
                            colorPicker5.SelectedColor = SCB.Color;
                            break;
                        case 5:
                            colorPicker6.SelectedColor = SCB.Color;
                            break;
                        case 6:
                            colorPicker7.SelectedColor = SCB.Color;
                            break;
                    }
                }
            }
            // Only after every color is set does the color handler act on changes again.
            isreset = false;
        }
        #endregion

        #region 滑鼠選取時間
        /// <summary>
        /// Click handler for the Rank and No check boxes, told apart by control Name. Rank1 to
        /// Rank7 map to a classification that is added to or removed from DetailRankingList. No1 to
        /// No7 form a ladder in which place K can be on only if places 1 to K−1 are on. Every click
        /// ends with ChangeDetailMonitorSetting.
        /// </summary>
        private void checkBox_Click(object sender, EventArgs e)
        {
            // Any other sender type skips everything, including the view model notification.
            if (sender is CheckBox)
            {
                CheckBox clickedCB = sender as CheckBox;
                // Stays Non for the No boxes and for any unmatched name, which skips the ranking
                // list update further down.
                DetailMonitorClassification MonitorClass = DetailMonitorClassification.Non;
                // Matched on the control's Name, so renaming a check box in the XAML turns its
                // clicks into nothing here apart from the final ChangeDetailMonitorSetting call
                // with Non.
                switch (clickedCB.Name)
                {
                    case "Rank1":
                        MonitorClass = DetailMonitorClassification.PositionDataRank;
                        break;
                    case "Rank2":
                        MonitorClass = DetailMonitorClassification.DDetlaRank;
                        break;
                    case "Rank3":
                        MonitorClass = DetailMonitorClassification.DGammaRank;
                        break;
                    case "Rank4":
                        MonitorClass = DetailMonitorClassification.DThetaRank;
                        break;
                    case "Rank5":
                        MonitorClass = DetailMonitorClassification.DVegaRank;
                        break;
                    case "Rank6":
                        MonitorClass = DetailMonitorClassification.DTimeValueRank;
                        break;
                    case "Rank7":
                        MonitorClass = DetailMonitorClassification.TheoryPLRank;
                        break;
                    case "No1":
                        // IsChecked already holds the new state when Click fires. Checking a place
                        // raises Rankend to at least that place and never lowers it. Unchecking
                        // sets Rankend to one below the place and clears every higher place, so
                        // the checked No boxes always form a run starting at No1.
                        if (clickedCB.IsChecked == true)
                        {
                            if (PositionTrackerViewModel.Rankend < 1)
                            {
                                PositionTrackerViewModel.Rankend = 1;
                            }
                            colorPicker1.Visibility = System.Windows.Visibility.Visible;
                        }
                        else //[滑掉] 起步為"僅第1名"
                        {
                            // Unchecking No1 turns every place off; with Rankend 0, RestoreSetting
                            // shows no pickers.
                            PositionTrackerViewModel.Rankend = 0;
                            colorPicker1.Visibility = System.Windows.Visibility.Collapsed;
                            No2.IsChecked = false;
                            colorPicker2.Visibility = System.Windows.Visibility.Collapsed;
                            No3.IsChecked = false;
                            colorPicker3.Visibility = System.Windows.Visibility.Collapsed;
                            No4.IsChecked = false;
                            colorPicker4.Visibility = System.Windows.Visibility.Collapsed;
                            No5.IsChecked = false;
                            colorPicker5.Visibility = System.Windows.Visibility.Collapsed;
                            No6.IsChecked = false;
                            colorPicker6.Visibility = System.Windows.Visibility.Collapsed;
                            No7.IsChecked = false;
                            colorPicker7.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "No2":
                        if (clickedCB.IsChecked == true)
                        {
                            if (PositionTrackerViewModel.Rankend < 2)
                            {
                                PositionTrackerViewModel.Rankend = 2;
                            }
                            // Checking a higher place also checks and shows every place below it,
                            // keeping the ladder unbroken.
                            No1.IsChecked = true;
                            colorPicker1.Visibility = System.Windows.Visibility.Visible;
                            colorPicker2.Visibility = System.Windows.Visibility.Visible;
                        }
                        else //[滑掉] 起步為"前兩名"
                        {
                            // For example, with Rankend 5, unchecking No2 sets Rankend to 1,
                            // unchecks No3 to No7 and hides their pickers, leaving only place 1
                            // on.
                            PositionTrackerViewModel.Rankend = 1;
                            colorPicker2.Visibility = System.Windows.Visibility.Collapsed;
                            No3.IsChecked = false;
                            colorPicker3.Visibility = System.Windows.Visibility.Collapsed;
                            No4.IsChecked = false;
                            colorPicker4.Visibility = System.Windows.Visibility.Collapsed;
                            No5.IsChecked = false;
                            colorPicker5.Visibility = System.Windows.Visibility.Collapsed;
                            No6.IsChecked = false;
                            colorPicker6.Visibility = System.Windows.Visibility.Collapsed;
                            No7.IsChecked = false;
                            colorPicker7.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "No3":
                        if (clickedCB.IsChecked == true)
                        {
                            if (PositionTrackerViewModel.Rankend < 3)
                            {
                                PositionTrackerViewModel.Rankend = 3;
                            }
                            No1.IsChecked = true;
                            colorPicker1.Visibility = System.Windows.Visibility.Visible;
                            No2.IsChecked = true;
                            colorPicker2.Visibility = System.Windows.Visibility.Visible;
                            colorPicker3.Visibility = System.Windows.Visibility.Visible;
                        }
                        else //[滑掉] 起步為"前三名"
                        {
                            PositionTrackerViewModel.Rankend = 2;
                            colorPicker3.Visibility = System.Windows.Visibility.Collapsed;
                            No4.IsChecked = false;
                            colorPicker4.Visibility = System.Windows.Visibility.Collapsed;
                            No5.IsChecked = false;
                            colorPicker5.Visibility = System.Windows.Visibility.Collapsed;
                            No6.IsChecked = false;
                            colorPicker6.Visibility = System.Windows.Visibility.Collapsed;
                            No7.IsChecked = false;
                            colorPicker7.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "No4":
                        if (clickedCB.IsChecked == true)
                        {
                            if (PositionTrackerViewModel.Rankend < 4)
                            {
                                PositionTrackerViewModel.Rankend = 4;
                            }
                            No1.IsChecked = true;
                            colorPicker1.Visibility = System.Windows.Visibility.Visible;
                            No2.IsChecked = true;
                            colorPicker2.Visibility = System.Windows.Visibility.Visible;
                            No3.IsChecked = true;
                            colorPicker3.Visibility = System.Windows.Visibility.Visible;
                            colorPicker4.Visibility = System.Windows.Visibility.Visible;
                        }
                        else //[滑掉] 起步為"前四名"
                        {
                            PositionTrackerViewModel.Rankend = 3;
                            colorPicker4.Visibility = System.Windows.Visibility.Collapsed;
                            No5.IsChecked = false;
                            colorPicker5.Visibility = System.Windows.Visibility.Collapsed;
                            No6.IsChecked = false;
                            colorPicker6.Visibility = System.Windows.Visibility.Collapsed;
                            No7.IsChecked = false;
                            colorPicker7.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "No5":
                        if (clickedCB.IsChecked == true)
                        {
                            if (PositionTrackerViewModel.Rankend < 5)
                            {
                                PositionTrackerViewModel.Rankend = 5;
                            }
                            No1.IsChecked = true;
                            colorPicker1.Visibility = System.Windows.Visibility.Visible;
                            No2.IsChecked = true;
                            colorPicker2.Visibility = System.Windows.Visibility.Visible;
                            No3.IsChecked = true;
                            colorPicker3.Visibility = System.Windows.Visibility.Visible;
                            No4.IsChecked = true;
                            colorPicker4.Visibility = System.Windows.Visibility.Visible;
                            colorPicker5.Visibility = System.Windows.Visibility.Visible;
                        }
                        else //[滑掉] 起步為"前五名"
                        {
                            PositionTrackerViewModel.Rankend = 4;
                            colorPicker5.Visibility = System.Windows.Visibility.Collapsed;
                            No6.IsChecked = false;
                            colorPicker6.Visibility = System.Windows.Visibility.Collapsed;
                            No7.IsChecked = false;
                            colorPicker7.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "No6":
                        if (clickedCB.IsChecked == true)
                        {
                            if (PositionTrackerViewModel.Rankend < 6)
                            {
                                PositionTrackerViewModel.Rankend = 6;
                            }
                            No1.IsChecked = true;
                            colorPicker1.Visibility = System.Windows.Visibility.Visible;
                            No2.IsChecked = true;
                            colorPicker2.Visibility = System.Windows.Visibility.Visible;
                            No3.IsChecked = true;
                            colorPicker3.Visibility = System.Windows.Visibility.Visible;
                            No4.IsChecked = true;
                            colorPicker4.Visibility = System.Windows.Visibility.Visible;
                            No5.IsChecked = true;
                            colorPicker5.Visibility = System.Windows.Visibility.Visible;
                            colorPicker6.Visibility = System.Windows.Visibility.Visible;
                        }
                        else //[滑掉] 起步為"前六名"
                        {
                            PositionTrackerViewModel.Rankend = 5;
                            colorPicker6.Visibility = System.Windows.Visibility.Collapsed;
                            No7.IsChecked = false;
                            colorPicker7.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case "No7":
                        if (clickedCB.IsChecked == true)
                        {
                            if (PositionTrackerViewModel.Rankend < 7)
                            {
                                PositionTrackerViewModel.Rankend = 7;
                            }
                            No1.IsChecked = true;
                            colorPicker1.Visibility = System.Windows.Visibility.Visible;
                            No2.IsChecked = true;
                            colorPicker2.Visibility = System.Windows.Visibility.Visible;
                            No3.IsChecked = true;
                            colorPicker3.Visibility = System.Windows.Visibility.Visible;
                            No4.IsChecked = true;
                            colorPicker4.Visibility = System.Windows.Visibility.Visible;
                            No5.IsChecked = true;
                            colorPicker5.Visibility = System.Windows.Visibility.Visible;
                            No6.IsChecked = true;
                            colorPicker6.Visibility = System.Windows.Visibility.Visible;
                            colorPicker7.Visibility = System.Windows.Visibility.Visible;
                        }
                        else //[滑掉] 
                        {
                            // No7 has no higher places to clear, so only its own picker is hidden
                            // and Rankend drops to 6.
                            colorPicker7.Visibility = System.Windows.Visibility.Collapsed;
                            PositionTrackerViewModel.Rankend = 6;
                        }
                        break;
                }
                // Only the Rank boxes reach this block; the ranking list is locked because it
                // belongs to the view model and is shared.
                if (MonitorClass != DetailMonitorClassification.Non)
		         {
                    if (clickedCB.IsChecked==true)
                    {
                        lock (viewModel.DetailRankingList)
                        {
                            // Adds at most one entry per classification, so checking a box whose
                            // classification is already listed creates no duplicate.
                            if (!viewModel.DetailRankingList.Any(x => x.Classification == MonitorClass))
                            {
                                viewModel.DetailRankingList.Add(new DetailMonitor() { Classification = MonitorClass });
                            }
                        }
                    }
                    else
                    {
                        // When a Rank box is unchecked, its classification's color is dropped
                        // through RemoveDetailColor before the entry leaves the list, with both
                        // steps under the same lock.
                        DetailMonitor model = viewModel.DetailRankingList.FirstOrDefault(x => x.Classification == MonitorClass);
                        if (model != null)
                        {
                            lock (viewModel.DetailRankingList)
                            {
                                viewModel.RemoveDetailColor(model);
                                viewModel.DetailRankingList.Remove(model);
                            }
                        }
                    }
		         }
		         // Runs for every click, including the No boxes with Non, so the view model is
		         // told about changes to Rankend as well as about changes to the ranking list.
		         viewModel.ChangeDetailMonitorSetting(MonitorClass);
            }
        }

        /// <summary>
        /// Writes a picker's new color into its slot of the static DetailColorList, picker K to
        /// index K−1, then notifies the view model with Non.
        /// </summary>
        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // Changes made by the constructor or RestoreSetting also arrive here. Returning keeps
            // them from being stored a second time and keeps viewModel untouched while it may
            // still be null.
            if ( isreset)
            {
                return;
            }

            if (sender is ColorPicker)
            {
                lock (PositionTrackerViewModel.DetailColorList)
                {
                    ColorPicker changePicker = sender as ColorPicker;
                    // Matched on Name; a picker with any other name stores nothing but still
                    // triggers the notification at the end.
                    switch (changePicker.Name)
                    {
                        case "colorPicker1":
                            if (PositionTrackerViewModel.DetailColorList.Count >= 1)
                            {
                                // Stored as the nullable Color's string form, which RestoreSetting
                                // later parses with BrushConverter.
                                PositionTrackerViewModel.DetailColorList[0] = changePicker.SelectedColor.ToString();
                            }
                            else
                            {
                                // With an empty list, picker 1 appends exactly one entry, which
                                // lands at index 0.
                                PositionTrackerViewModel.DetailColorList.Add(changePicker.SelectedColor.ToString());
                            }
                            break;
                        case "colorPicker2":
                            if (PositionTrackerViewModel.DetailColorList.Count >= 2)
                            {
                                PositionTrackerViewModel.DetailColorList[1] = changePicker.SelectedColor.ToString();
                            }
                            else
                            {
                                // If the list is too short, copies of the new color are appended
                                // from the current Count up to and including K. For example, with
                                // an empty list and colorPicker2, ckeck runs 0, 1, 2, so three
                                // copies are added, Count becomes 3 and index 1 holds the new
                                // color. The padded slots keep this color until their own pickers
                                // change.
                                for (int ckeck = PositionTrackerViewModel.DetailColorList.Count; ckeck <= 2; ckeck++)
                                {
                                    PositionTrackerViewModel.DetailColorList.Add(changePicker.SelectedColor.ToString());
                                }
                            }
                            break;
                        case "colorPicker3":
                            if (PositionTrackerViewModel.DetailColorList.Count >= 3)
                            {
                                PositionTrackerViewModel.DetailColorList[2] = changePicker.SelectedColor.ToString();
                            }
                            else
                            {
                                for (int ckeck = PositionTrackerViewModel.DetailColorList.Count; ckeck <= 3; ckeck++)
                                {
                                    PositionTrackerViewModel.DetailColorList.Add(changePicker.SelectedColor.ToString());
                                }
                            }
                            break;
                        case "colorPicker4":
                            if (PositionTrackerViewModel.DetailColorList.Count >= 4)
                            {
                                PositionTrackerViewModel.DetailColorList[3] = changePicker.SelectedColor.ToString();
                            }
                            else
                            {
                                for (int ckeck = PositionTrackerViewModel.DetailColorList.Count; ckeck <= 4; ckeck++)
                                {
                                    PositionTrackerViewModel.DetailColorList.Add(changePicker.SelectedColor.ToString());
                                }
                            }
                            break;
                        case "colorPicker5":
                            if (PositionTrackerViewModel.DetailColorList.Count >= 5)
                            {
                                PositionTrackerViewModel.DetailColorList[4] = changePicker.SelectedColor.ToString();
                            }
                            else
                            {
                                for (int ckeck = PositionTrackerViewModel.DetailColorList.Count; ckeck <= 5; ckeck++)
                                {
                                    PositionTrackerViewModel.DetailColorList.Add(changePicker.SelectedColor.ToString());
                                }
                            }
                            break;
                        case "colorPicker6":
                            if (PositionTrackerViewModel.DetailColorList.Count >= 6)
                            {
                                PositionTrackerViewModel.DetailColorList[5] = changePicker.SelectedColor.ToString();
                            }
                            else
                            {
                                for (int ckeck = PositionTrackerViewModel.DetailColorList.Count; ckeck <= 6; ckeck++)
                                {
                                    PositionTrackerViewModel.DetailColorList.Add(changePicker.SelectedColor.ToString());
                                }
                            }
                            break;
                        case "colorPicker7":
                            if (PositionTrackerViewModel.DetailColorList.Count >= 7)
                            {
                                PositionTrackerViewModel.DetailColorList[6] = changePicker.SelectedColor.ToString();
                            }
                            else
                            {
                                for (int ckeck = PositionTrackerViewModel.DetailColorList.Count; ckeck <= 7; ckeck++)
                                {
                                    PositionTrackerViewModel.DetailColorList.Add(changePicker.SelectedColor.ToString());
                                }
                            }
                            break;
                    }
                }
            }
            // Called even when the sender is not a ColorPicker; Non is passed here, as for the No
            // boxes, because no classification changed.
            viewModel.ChangeDetailMonitorSetting(DetailMonitorClassification.Non);
        }
        #endregion

        /// <summary>
        /// Framework callback for registered messages. Only the PositionTracker_ChangeDetailMonitor
        /// group, subscribed in the constructor, is handled; any other group, or a Group that is
        /// not a string, is ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group as string == "PositionTracker_ChangeDetailMonitor")
                {
                    // RestoreSetting touches WPF controls, so it succeeds only on this control's
                    // UI thread. A cross-thread call throws and ends up in the catch below, as
                    // does a null viewModel.
                    this.RestoreSetting();
                }
            }
            catch (Exception ex)
            {
                // Takes the line number of the frame where the exception was thrown. It is 0 when
                // no debug symbols are available, which is why the full stack trace is logged as
                // well.
                int wLine = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + "  " + wLine + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
