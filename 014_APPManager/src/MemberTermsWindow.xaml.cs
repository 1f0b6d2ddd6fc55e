/*
 * Shows a terms text in its own window. The constructor wires the close border and loads the text
 * file chosen by edition and culture into text_terms. It then recolors the window for the Dark
 * theme and rewrites the title with an application name. ReadFile runs before the theme and title
 * changes, so the text is in place whichever branch applies; a missing file leaves the text box as
 * the XAML set it.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// MemberTermsWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MemberTermsWindow : Window
    {
        public MemberTermsWindow()
        {
            InitializeComponent();
            border_close.MouseLeftButtonUp += Border_close_MouseLeftButtonUp;
            // Read failures are logged inside ReadFile, so construction goes on even when the file
            // cannot be read.
            ReadFile();

            if(MainContent.AppExtendedResources == "Dark")
            {
                this.Background = new BrushConverter().ConvertFromString("#2d2d30") as SolidColorBrush;
                border_title.Background = new BrushConverter().ConvertFromString("#333337") as SolidColorBrush;
                text_title.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as SolidColorBrush;

                text_terms.Background = new BrushConverter().ConvertFromString("#2d2d30") as SolidColorBrush;
                text_terms.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as SolidColorBrush;

                img_close.Style = Func.GetResource("TCoreLoginCloseImage", null) as Style;
                border_close.Background = Brushes.Transparent;
            }

            if (MainContent.EnableEdu == "1")
            {
                // Strips a fixed substring from App.Name and trims it, then puts the result in
                // place of the [OEM] placeholder in the title resource.
                string appname = Func.GetResource("App.Name", null).ToString().Replace("咏春", "").Trim();
                text_title.Text = Func.GetResource("TCoreLogin.k0341", "").ToString().Replace("[OEM]", appname).Trim();
            }
            else
            {
                // Outside the education edition the title is rewritten only for system names with
                // this prefix, using a fixed name; otherwise the XAML title stays.
                if(Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("MCTrader"))
                {
                    text_title.Text = Func.GetResource("TCoreLogin.k0341", "").ToString().Replace("[OEM]", "MultiCharts").Trim();
                }
            }
        }

        private void Border_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 讀檔
        /// </summary>
        private void ReadFile()
        {
            try
            {
                // The later checks overwrite the earlier name, so the education flag beats the
                // prefix rule; e.g. culture zh-TW with EnableEdu "1" reads MemberTerms2_zh-TW.txt
                // even for a prefixed system name.
                string filename = Prop.AppRootPath + "MemberTerms_" + Prop.AppCulture + ".txt";
                if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("MCTrader"))
                {
                    filename = Prop.AppRootPath + "MemberTerms_MC_" + Prop.AppCulture + ".txt";
                }

                if (MainContent.EnableEdu == "1")
                {
                    filename = Prop.AppRootPath + "MemberTerms2_" + Prop.AppCulture + ".txt";
                }
                
                if (System.IO.File.Exists(filename))
                {
                    System.IO.StreamReader sr = new System.IO.StreamReader(filename);
                    // The whole file goes into the text box in one read, with StreamReader's
                    // default encoding detection.
                    text_terms.Text = sr.ReadToEnd();
                    sr.Close();
                }
            }catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
