/*
 * Sets up nine MonitorControl children (delta, gamma, theta, vega, rho, open P/L, time value, long
 * and short time value) with a localized caption, a classification tag and MonitorType 1.
 * MonitorType 1 sends their edits to the view model's classification-monitor setting rather than
 * the total one. The control then waits for the "PositionTracker_ChangeClassifiMonitor" framework
 * message. On the first message it hands its view model to every child. On each message it copies
 * the thresholds, enable flags, colors and SC flags of the view model's CTMonitor into the
 * children, and it does nothing until viewModel has been assigned from outside.
 */
using static I4Framework.Define;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using I4Framework;

namespace PositionTracker
{
    /// <summary>
    /// MonitorClassificationTotal.xaml 的互動邏輯
    /// </summary>
    public partial class MonitorClassificationTotal : UserControl
    {
        /// <summary>
        /// Nothing in this class assigns it, so the owner must set it before the change message
        /// arrives; otherwise RestoreSetting returns without copying anything.
        /// </summary>
        public PositionTracker.ViewModels.PositionTrackerViewModel viewModel;
        /// <summary>
        /// Holds the saved settings that RestoreSetting copies into the children. When null, it is
        /// taken once from viewModel.CTMonitor and kept from then on, so a later replacement of
        /// CTMonitor is not picked up.
        /// </summary>
        public TotalMonitor Monitor;
        /// <summary>
        /// Set by ParamsInit so that the children receive the view model only on the first message.
        /// </summary>
        bool _isInit = false;

        public MonitorClassificationTotal()
        {
            InitializeComponent();

            // Each block reads its caption from a resource key with a fallback text, tags the
            // child with its classification, and sets MonitorType 1 so the child's edits call
            // ChangeClassifiMonitorSetting.
            this.DDelta.ParaContent = Func.GetResource("PositionMonitor.k11", "$Delta").ToString();
            this.DDelta.Claaifi = TotalMonitorClassification.DDelta;
            this.DDelta.MonitorType = 1;

            this.DGamma.ParaContent = Func.GetResource("PositionMonitor.k12", "1%$Gamma").ToString();
            this.DGamma.Claaifi = TotalMonitorClassification.DGamma;
            this.DGamma.MonitorType = 1;

            this.DTheta.ParaContent = Func.GetResource("PositionMonitor.k13", "$Theta").ToString();
            this.DTheta.Claaifi = TotalMonitorClassification.DTheta;
            this.DTheta.MonitorType = 1;

            this.DVega.ParaContent = Func.GetResource("PositionMonitor.k14", "$Theta").ToString();
            this.DVega.Claaifi = TotalMonitorClassification.DVega;
            this.DVega.viewModel = this.viewModel;
            this.DVega.MonitorType = 1;

            this.DRho.ParaContent = Func.GetResource("PositionMonitor.k15", "$Delta").ToString();
            this.DRho.Claaifi = TotalMonitorClassification.DRho;
            this.DRho.MonitorType = 1;

            this.OpenPL.ParaContent = Func.GetResource("PositionReport.k15", "$Delta").ToString();
            this.OpenPL.Claaifi = TotalMonitorClassification.OpenPL;
            this.OpenPL.MonitorType = 1;

            this.TimeValue.ParaContent = Func.GetResource("PositionTracker.TGrid08", "$Delta").ToString();
            this.TimeValue.Claaifi = TotalMonitorClassification.TimeValue;
            this.TimeValue.MonitorType = 1;

            this.LongTimeValue.ParaContent = Func.GetResource("PositionTracker.TGrid12", "$Delta").ToString();
            this.LongTimeValue.Claaifi = TotalMonitorClassification.LongTimeValue;
            this.LongTimeValue.MonitorType = 1;

            this.ShortTimeValue.ParaContent = Func.GetResource("PositionTracker.TGrid13", "$Delta").ToString();
            this.ShortTimeValue.Claaifi = TotalMonitorClassification.ShortTimeValue;
            this.ShortTimeValue.MonitorType = 1;

            // Subscribes this control to the message group, which is then delivered to
            // OnFrameworkMessageEx.
            Func.RegisterMessage(this, "PositionTracker_ChangeClassifiMonitor", false);
        }

        /// <summary>
        /// Pushes the stored monitor settings into the nine child controls, returning early when
        /// neither Monitor nor viewModel can supply them.
        /// </summary>
        private void RestoreSetting()
        {
            if (this.viewModel != null && this.Monitor == null)
            {
                this.Monitor = this.viewModel.CTMonitor;
            }

            if (this.Monitor == null) { return; }

            // The static flag stays true for the whole copy and is reset at the end. Each child
            // setter below may call back into the view model while this flag is set.
            PositionTracker.ViewModels.PositionTrackerViewModel.CTIsinit = true;

            // Each child's setter acts only on a changed value and then sends all four current
            // values. If TC and TPrice both differ, two calls reach the view model, and the first
            // still carries the old TPrice, SelectColor and SC.
            this.DDelta.TC = this.Monitor.CDDelta;
            this.DDelta.TPrice = this.Monitor.DDelta;
            this.DDelta.SelectColor = this.Monitor.DDeltaC.Color;
            this.DDelta.SC = this.Monitor.SDDelta;

            this.DGamma.TC = this.Monitor.CDGamma;
            this.DGamma.TPrice = this.Monitor.DGamma;
            this.DGamma.SelectColor = this.Monitor.DGammaC.Color;
            this.DGamma.SC = this.Monitor.SDGamma;

            this.DTheta.TC = this.Monitor.CDTheta;
            this.DTheta.TPrice = this.Monitor.DTheta;
            this.DTheta.SelectColor = this.Monitor.DThetaC.Color;
            this.DTheta.SC = this.Monitor.SDTheta;

            this.DVega.TC = this.Monitor.CDVega;
            this.DVega.TPrice = this.Monitor.DVega;
            this.DVega.SelectColor = this.Monitor.DVegaC.Color;
            this.DVega.SC = this.Monitor.SDVega;

            this.DRho.TC = this.Monitor.CDRho;
            this.DRho.TPrice = this.Monitor.DRho;
            this.DRho.SelectColor = this.Monitor.DRhoC.Color;
            this.DRho.SC = this.Monitor.SDRho;

            this.OpenPL.TC = this.Monitor.COpenPL;
            this.OpenPL.TPrice = this.Monitor.OpenPL;
            this.OpenPL.SelectColor = this.Monitor.OpenPLC.Color;
            this.OpenPL.SC = this.Monitor.SOpenPL;

            this.TimeValue.TC = this.Monitor.CTimeValue;
            this.TimeValue.TPrice = this.Monitor.TimeValue;
            this.TimeValue.SelectColor = this.Monitor.TimeValueC.Color;
            this.TimeValue.SC = this.Monitor.STimeValue;

            this.LongTimeValue.TC = this.Monitor.CLongTimeValue;
            this.LongTimeValue.TPrice = this.Monitor.LongTimeValue;
            this.LongTimeValue.SelectColor = this.Monitor.LongTimeValueC.Color;
            this.LongTimeValue.SC = this.Monitor.SLongTimeValue;

            this.ShortTimeValue.TC = this.Monitor.CShortTimeValue;
            this.ShortTimeValue.TPrice = this.Monitor.ShortTimeValue;
            this.ShortTimeValue.SelectColor = this.Monitor.ShortTimeValueC.Color;
            this.ShortTimeValue.SC = this.Monitor.SShortTimeValue;

            // Cleared only after all nine children have been written.
            PositionTracker.ViewModels.PositionTrackerViewModel.CTIsinit = false;
        }

        /// <summary>
        /// Marks initialization done and shares the current view model with every child. It runs
        /// once, so the children keep whatever viewModel held at that first message, even null.
        /// </summary>
        void ParamsInit()
        {
            _isInit = true;

            this.DDelta.viewModel = this.viewModel;
            this.DGamma.viewModel = this.viewModel;
            this.DTheta.viewModel = this.viewModel;
            this.DVega.viewModel = this.viewModel;
            this.DRho.viewModel = this.viewModel;
            this.OpenPL.viewModel = this.viewModel;
            this.TimeValue.viewModel = this.viewModel;
            this.LongTimeValue.viewModel = this.viewModel;
            this.ShortTimeValue.viewModel = this.viewModel;
        }

        /// <summary>
        /// Framework callback for registered messages. MsgType and MsgData are not read here; only
        /// the group decides the action.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A group that is not a string, or any other group name, is ignored.
                if (Group as string == "PositionTracker_ChangeClassifiMonitor")
                {
                    // ParamsInit runs before RestoreSetting so that the children already have the
                    // view model when their setters fire during the copy.
                    if (!_isInit) { ParamsInit(); }
                    this.RestoreSetting();
                }
            }
            catch (System.Exception ex)
            {
                // Takes the line number from the exception's top stack frame, which is 0 when no
                // debug symbols are available, and logs it with the message and stack trace.
                int Linenumber = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.Error, this, ex.Message + "  " + Linenumber + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
