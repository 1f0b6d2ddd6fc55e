/*
 * Edits the Greeks calculation settings for one option category. The page's key string is matched
 * against three localized labels to get a type code of 1, 2 or 3, and any other key gives 0, which
 * makes loading and saving do nothing. The constructor loads current values through
 * GetGreeksSetting into greeksParam and the controls. The selection and text handlers write edits
 * back into greeksParam, and SetGreeksSetting sends greeksParam to the quote API. Exceptions in
 * these methods are logged rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCQuoteAdvAPILib;

namespace APPManager.SystemManager
{
    /// <summary>
    /// GreeksSettingPage1.xaml 的互動邏輯
    /// </summary>
    public partial class GreeksSettingPage1 : UserControl
    {
        /// <summary>
        /// GetGreeksSetting reads into this object, the control handlers edit it and
        /// SetGreeksSetting sends it, so it holds this page's unsaved edits until they are applied
        /// or reloaded.
        /// </summary>
        GreeksParameters greeksParam = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
        /// <summary>
        /// Category label; it must equal the localized SM.k149, SM.k150 or SM.k151 text exactly to
        /// be recognized.
        /// </summary>
        public string key = "";
        public GreeksSettingPage1(string param)
        {
            this.InitializeComponent();
            key = param;
            // Loaded fires each time the page enters the visual tree, so the status text is
            // refreshed whenever the window shows this page again.
            this.Loaded += GreeksSettingPage1_Loaded;
            // Runs before the category restrictions below, so for futures the underlying type has
            // already been forced to index 1 when the combo box gets disabled.
            this.GetGreeksSetting();

            // Same key-to-type mapping as in SetGreeksSetting and GetGreeksSetting: 1 futures, 2
            // stock, 3 index, 0 unrecognized.
            int type = 0;
            //"Future Options"
            if (key == I4Framework.Func.GetResource("SM.k149", "Future").ToString())
            {
                type = 1;
            }
            //"Stock Options"
            else if (key == I4Framework.Func.GetResource("SM.k150", "Stock").ToString())
            {
                type = 2;
            }
            //"Index Options"
            else if (key == I4Framework.Func.GetResource("SM.k151", "Index").ToString())
            {
                type = 3;
            }

            // Futures lock the underlying-type choice at the value GetGreeksSetting set; stock
            // options hide only the third underlying choice (index 2); index options keep every
            // choice.
            if (type == 1)
            {
                this.comboBox_UnderlyingType.IsEnabled = false;
            }
            else if (type == 2)
            {
                (this.comboBox_UnderlyingType.Items[2] as ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        void GreeksSettingPage1_Loaded(object sender, RoutedEventArgs e)
        {
            // Only status 0 shows Disabled; any other value shows Enabled.
            if (QuoteInfoPageEX.GreekEngineStatus == 0)
            {
                //"Disabled"
                this.text_status.Text = I4Framework.Func.GetResource("APPM.k30012", "Disabled").ToString();
            }
            else
            {
                //"Enabled"
                this.text_status.Text = I4Framework.Func.GetResource("APPM.k30011", "Enabled").ToString();
            }
        }

        /// <summary>
        /// Sends this page's greeksParam to the quote API under the default Greeks ID and this
        /// page's type code, and an unrecognized key sends nothing. Exceptions are logged, not
        /// rethrown, so the window's apply goes on to the next page.
        /// </summary>
        public void SetGreeksSetting()
        {
            try
            {
                int type = 0;
                //"Future Options"
                if (key == I4Framework.Func.GetResource("SM.k149", "Future").ToString())
                {
                    type = 1;
                }
                //"Stock Options"
                else if (key == I4Framework.Func.GetResource("SM.k150", "Stock").ToString())
                {
                    type = 2;
                }
                //"Index Options"
                else if (key == I4Framework.Func.GetResource("SM.k151", "Index").ToString())
                {
                    type = 3;
                }
                if (type > 0)
                {
                    MainContent.QuoteAdvAPI.SetGreeksOptions(QuoteAccountEX.default_greeksID, type, greeksParam);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads stored settings for this page's type, logs them and copies them into the controls.
        /// The window's restore button calls it again to discard unsaved edits on the visible page.
        /// </summary>
        public void GetGreeksSetting()
        {
            try
            {
                int type = 0;
                //"Future Options"
                if (key == I4Framework.Func.GetResource("SM.k149", "Future").ToString())
                {
                    type = 1;
                }
                //"Stock Options"
                else if (key == I4Framework.Func.GetResource("SM.k150", "Stock").ToString())
                {
                    type = 2;
                }
                //"Index Options"
                else if (key == I4Framework.Func.GetResource("SM.k151", "Index").ToString())
                {
                    type = 3;
                }

                if (type > 0)
                {
                    MainContent.QuoteAdvAPI.GetGreeksOptions(QuoteAccountEX.default_greeksID, type, greeksParam);
                    #region
                    // A null or empty name falls back to the default Greeks ID.
                    if (string.IsNullOrEmpty(greeksParam.GreeksName))
                    {
                        greeksParam.GreeksName = QuoteAccountEX.default_greeksID;
                    }
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_FUNC, this,
                        "===========GetGreeksOptions " + QuoteAccountEX.default_greeksID);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_FUNC, this,
                        "Model=" + greeksParam.Model);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_FUNC, this,
                        "UnderlyingType=" + greeksParam.UnderlyingType);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_FUNC, this,
                        "AveragedVolatility=" + greeksParam.AveragedVolatility);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_FUNC, this,
                        "VolatilityForCalculation=" + greeksParam.VolatilityForCalculation);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_FUNC, this,
                        "InterestRate=" + greeksParam.InterestRate);
                    
                    #endregion
                    // Model, averaged volatility and volatility-for-calculation are stored as
                    // integers that are used directly as combo box indices.
                    this.comboBox_Model.SelectedIndex = greeksParam.Model;

                    if (type == 1)//期權
                    {
                        // Futures always show underlying index 1. A stored value other than 1 is
                        // corrected and saved back at once, so this load can write to the API.
                        this.comboBox_UnderlyingType.SelectedIndex = 1;
                        if (greeksParam.UnderlyingType != 1)
                        {
                            greeksParam.UnderlyingType = 1;
                            MainContent.QuoteAdvAPI.SetGreeksOptions(QuoteAccountEX.default_greeksID, type, greeksParam);
                        }
                    }
                    else
                    {
                        this.comboBox_UnderlyingType.SelectedIndex = greeksParam.UnderlyingType;
                    }

                   this.comboBox_AveragedVolatility.SelectedIndex = greeksParam.AveragedVolatility;
                   this.comboBox_VolatilityForCalculation.SelectedIndex = greeksParam.VolatilityForCalculation;
                   // InterestRate is a long scaled by 10^10; for example, 150000000 displays as
                   // 0.015.
                   this.textBox_InterestRate.Text = ((decimal)(greeksParam.InterestRate) / 10000000000).ToString();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Each selection handler copies its combo box index straight into greeksParam; nothing
        /// reaches the API until SetGreeksSetting runs.
        /// </summary>
        private void comboBox_Model_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                greeksParam.Model = this.comboBox_Model.SelectedIndex;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void comboBox_UnderlyingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                greeksParam.UnderlyingType = this.comboBox_UnderlyingType.SelectedIndex;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void comboBox_AveragedVolatility_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                greeksParam.AveragedVolatility = this.comboBox_AveragedVolatility.SelectedIndex;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void comboBox_VolatilityForCalculation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                greeksParam.VolatilityForCalculation = this.comboBox_VolatilityForCalculation.SelectedIndex;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Parses the rate in the current culture and stores it scaled by 10^10, truncated toward
        /// zero. For example, 0.015 becomes 150000000, and digits past the tenth decimal place are
        /// dropped.
        /// </summary>
        private void textBox_InterestRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string val = this.textBox_InterestRate.Text;
                decimal valnum = 0;
                if (Decimal.TryParse(val, out valnum))
                {
                    // If the scaled value exceeds the long range, the cast throws
                    // OverflowException; the catch logs it and greeksParam keeps its old rate.
                    greeksParam.InterestRate = (long)(valnum * 10000000000);
                }
                else
                {
                    // Unparsable text, including an empty box, is replaced by the last stored
                    // rate. That assignment raises TextChanged again, and this time the text
                    // parses.
                    this.textBox_InterestRate.Text = ((decimal)(greeksParam.InterestRate) / 10000000000).ToString();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
