/*
 * Lets the user pick one of two adjusted-price modes, stored as AdjustedPriceType "1" or "2" in
 * the MCSetting section of MCSetting.ini under the application root. LoadSetting reads the stored
 * value once at construction and checks the matching radio button, or creates the entry with "1"
 * when the file is missing. Each click writes the new value only if it differs from the stored
 * one. ShowDialogMessage then opens a dialog and restarts the app manager on confirmation. Every
 * method logs exceptions with message and stack trace rather than letting them propagate.
 */
using I4Framework;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// AdjustedPriceSetting.xaml 的互動邏輯
    /// </summary>
    public partial class AdjustedPriceSetting : UserControl
    {
        public AdjustedPriceSetting()
        {
            InitializeComponent();

            // LoadSetting must follow InitializeComponent because it sets IsChecked on the radio
            // buttons. Setting IsChecked in code raises no Click event, so loading neither
            // rewrites the file nor opens the dialog.
            LoadSetting();
            radioBtn1.Click += RadioBtn1_Click;
            radioBtn2.Click += RadioBtn2_Click;
        }

        private void RadioBtn2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filePath = Prop.AppRootPath + "MCSetting.ini";
                // Returns early when "2" is already stored, so clicking the selected option again
                // neither rewrites the file nor shows the restart dialog. An empty or missing
                // value counts as different.
                if (Common.ReadValue("MCSetting", "AdjustedPriceType", filePath, "") == "2")
                {
                    return;
                }

                // The value is saved before the dialog opens, so it stays stored even if the user
                // declines the restart.
                Common.WriteString("MCSetting", "AdjustedPriceType", "2", filePath, "utf-8");

                ShowDialogMessage();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void RadioBtn1_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string filePath = Prop.AppRootPath + "MCSetting.ini";

                // Same early return as for option 2: with "1" stored, clicking this button does
                // nothing.
                if (Common.ReadValue("MCSetting", "AdjustedPriceType", filePath, "") == "1")
                {
                    return;
                }

                Common.WriteString("MCSetting", "AdjustedPriceType", "1", filePath, "utf-8");

                ShowDialogMessage();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void LoadSetting()
        {
            try
            {
                string filePath = Prop.AppRootPath + "MCSetting.ini";
                if (File.Exists(filePath))
                {

                    string[] sections = Common.ReadSections(filePath);
                    // A null section list means nothing could be read, so the buttons are left as
                    // they are.
                    if (sections == null) return;

                    foreach (string section in sections)
                    {
                        if (section == "MCSetting")
                        {
                            string[] keys = Common.ReadKeys(section, filePath);
                            foreach (string key in keys)
                            {
                                if (key == "AdjustedPriceType")
                                {
                                    string value = Common.ReadValue(section, key, filePath, "");

                                    // Values other than "1" and "2" leave both buttons unchanged.
                                    switch (value)
                                    {
                                        case "1":
                                            radioBtn1.IsChecked = true;
                                            break;
                                        case "2":
                                            radioBtn2.IsChecked = true;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }

                } else
                {
                    // With no file present, type 1 is written as the default. The radio buttons
                    // are not changed on this path.
                    Common.WriteString("MCSetting", "AdjustedPriceType", "1", filePath, "utf-8");
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unlike RadioBtn1_Click, this writes "1" without comparing it against the stored value,
        /// so every call shows the dialog.
        /// </summary>
        private void RadioBtn1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                string filePath = Prop.AppRootPath + "MCSetting.ini";
                Common.WriteString("MCSetting", "AdjustedPriceType", "1", filePath, "utf-8");

                ShowDialogMessage();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes "2" unconditionally and shows the dialog, with no check against the stored value.
        /// </summary>
        private void RadioBtn2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                string filePath = Prop.AppRootPath + "MCSetting.ini";
                Common.WriteString("MCSetting", "AdjustedPriceType", "2", filePath, "utf-8");

                ShowDialogMessage();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ShowDialogMessage()
        {
            try
            {
                DialogWindow dialog = new DialogWindow(66, true, "", "", true);
                try
                {
                    // The dialog is owned by the main window only when that window is allowed to
                    // show and has loaded. If MainWindow is null, reading IsLoaded throws and the
                    // catch below takes over.
                    if (MainContent.DoNotShowMainWindow != "1" && (Application.Current.MainWindow.IsLoaded))
                    {
                        dialog.Owner = Application.Current.MainWindow;
                    }

                    if (MainContent.MainWindowPostfix == "4")
                    {
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception)
                {
                    // This is the fallback when the main window cannot be used: the dialog stands
                    // alone, centred, appears in the taskbar and takes the resource title plus the
                    // culture-specific postfix.
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dialog.ShowInTaskbar = true;
                    dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }

                dialog.ShowDialog();
                // Only a true DialogResult restarts the app manager. Any other outcome keeps
                // running, with the new value already saved.
                if (dialog.DialogResult == true)
                {
                    MainContent.ReStartAppManager();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
