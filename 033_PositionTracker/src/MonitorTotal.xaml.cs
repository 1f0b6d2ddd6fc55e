/*
 * User control with nine monitor rows for totals: $Delta, $Gamma, $Theta, Vega, Rho, open P/L and
 * three time-value figures. Each row gets a localized label and a TotalMonitorClassification tag,
 * then its threshold, colour and switches from the shared static
 * PositionTrackerViewModel.TMonitor. RestoreSetting runs once during construction. It runs again
 * whenever the framework delivers "PositionTracker_ChangeTotalMonitor" to OnFrameworkMessageEx.
 * Failures in that handler are logged instead of thrown.
 */
using I4Framework;
using PositionTracker.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PositionTracker
{
    /// <summary>
    /// MonitorTotal.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorTotal : UserControl
    {

        /// <summary>
        /// Points to the static PositionTrackerViewModel.TMonitor, so every instance of this
        /// control reads the same settings object. It must be assigned before RestoreSetting, which
        /// dereferences it for every row.
        /// </summary>
        public TotalMonitor Monitor = null;
       
        public MonitorTotal()
        {
            InitializeComponent();
            // Each row takes two settings: ParaContent is the text found under the resource key,
            // or the given fallback string, and Claaifi tags the row with its classification
            // member.
            this.DDelta.ParaContent = Func.GetResource("PositionMonitor.k11", "$Delta").ToString();
            this.DDelta.Claaifi = TotalMonitorClassification.DDelta;
            this.DGamma.ParaContent =Func.GetResource("PositionMonitor.k12", "1%$Gamma").ToString();
            this.DGamma.Claaifi = TotalMonitorClassification.DGamma;
            this.DTheta.ParaContent = Func.GetResource("PositionMonitor.k13", "$Theta").ToString();
            this.DTheta.Claaifi = TotalMonitorClassification.DTheta;
            this.DVega.ParaContent = Func.GetResource("PositionMonitor.k14", "$Theta").ToString();
            this.DVega.Claaifi = TotalMonitorClassification.DVega;
            this.DRho.ParaContent = Func.GetResource("PositionMonitor.k15", "$Delta").ToString();
            this.DRho.Claaifi = TotalMonitorClassification.DRho;
            this.OpenPL.ParaContent = Func.GetResource("PositionReport.k15", "$Delta").ToString();
            this.OpenPL.Claaifi = TotalMonitorClassification.OpenPL;
            this.TimeValue.ParaContent = Func.GetResource("PositionTracker.TGrid08", "$Delta").ToString();
            this.TimeValue.Claaifi = TotalMonitorClassification.TimeValue;
            this.LongTimeValue.ParaContent = Func.GetResource("PositionTracker.TGrid12", "$Delta").ToString();
            this.LongTimeValue.Claaifi =TotalMonitorClassification.LongTimeValue;
            this.ShortTimeValue.ParaContent = Func.GetResource("PositionTracker.TGrid13", "$Delta").ToString();
            this.ShortTimeValue.Claaifi = TotalMonitorClassification.ShortTimeValue;

            // Order matters: the shared monitor is fetched, then the rows are filled, and only
            // then does the control register for the change message.
            Monitor = PositionTrackerViewModel.TMonitor;
            RestoreSetting();
            Func.RegisterMessage(this, "PositionTracker_ChangeTotalMonitor", false);
        }
        /// <summary>
        /// Copies four values per row from Monitor by a fixed naming pattern: the C-prefixed member
        /// goes to TC, the bare member to TPrice, the Color of the member ending in C to
        /// SelectColor, and the S-prefixed member to SC. For DDelta that means CDDelta, DDelta,
        /// DDeltaC.Color and SDDelta.
        /// </summary>
        private void RestoreSetting()
        {
            // The static flag is true only while the rows are being loaded from Monitor. Code that
            // reads it can tell this restore apart from a user edit.
            PositionTrackerViewModel.RTIsinit = true;
            this.DDelta.TC = Monitor.CDDelta;
            this.DDelta.TPrice = Monitor.DDelta;
            this.DDelta.SelectColor = Monitor.DDeltaC.Color;
            this.DDelta.SC = Monitor.SDDelta;

            this.DGamma.TC = Monitor.CDGamma;
            this.DGamma.TPrice = Monitor.DGamma;
            this.DGamma.SelectColor = Monitor.DGammaC.Color;
            this.DGamma.SC = Monitor.SDGamma;

            this.DTheta.TC = Monitor.CDTheta;
            this.DTheta.TPrice = Monitor.DTheta;
            this.DTheta.SelectColor = Monitor.DThetaC.Color;
            this.DTheta.SC = Monitor.SDTheta;





            this.DVega.TC = Monitor.CDVega;
            this.DVega.TPrice = Monitor.DVega;
            this.DVega.SelectColor = Monitor.DVegaC.Color;
            this.DVega.SC = Monitor.SDVega;

            this.DRho.TC = Monitor.CDRho;
            this.DRho.TPrice = Monitor.DRho;
            this.DRho.SelectColor = Monitor.DRhoC.Color;
            this.DRho.SC = Monitor.SDRho;

            this.OpenPL.TC = Monitor.COpenPL;
            this.OpenPL.TPrice = Monitor.OpenPL;
            this.OpenPL.SelectColor = Monitor.OpenPLC.Color;
            this.OpenPL.SC = Monitor.SOpenPL;

            this.TimeValue.TC = Monitor.CTimeValue;
            this.TimeValue.TPrice = Monitor.TimeValue;
            this.TimeValue.SelectColor = Monitor.TimeValueC.Color;
            this.TimeValue.SC = Monitor.STimeValue;

            this.LongTimeValue.TC = Monitor.CLongTimeValue;
            this.LongTimeValue.TPrice = Monitor.LongTimeValue;
            this.LongTimeValue.SelectColor = Monitor.LongTimeValueC.Color;
            this.LongTimeValue.SC = Monitor.SLongTimeValue;

            this.ShortTimeValue.TC = Monitor.CShortTimeValue;
            this.ShortTimeValue.TPrice = Monitor.ShortTimeValue;
            this.ShortTimeValue.SelectColor = Monitor.ShortTimeValueC.Color;
            this.ShortTimeValue.SC = Monitor.SShortTimeValue;
            // Lowered only after all nine rows are filled.
            PositionTrackerViewModel.RTIsinit = false;
        }
        public void OnFrameworkMessageEx(Object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group is compared as a string. A non-string Group becomes null through `as` and
                // never matches.
                if (Group as string == "PositionTracker_ChangeTotalMonitor")
                {
                    RestoreSetting();
                }
            }
            catch (Exception EX)
            {
                // Takes the file line number from the exception's first stack frame. This is 0
                // when no debug line information is available. The log entry is the message, two
                // spaces, that line number, a newline and the stack trace.
                int line = new System.Diagnostics.StackTrace(EX, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] {
                          EX.Message + "  "
                        + line
                        + Environment.NewLine
                        + EX.StackTrace
                });
            }
        }
    }
}
