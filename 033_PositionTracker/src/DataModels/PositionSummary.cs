/*
 * Holds one row of a two-level position grid as a bindable model: a level-0 row mirrors one
 * PositionData, while a level-1 row keeps running totals over many positions. updateSummary copies
 * a PositionData into the row. AddPositions and RemovePositions adjust level-1 totals by the
 * difference against a per-key level-0 snapshot kept in a private dictionary. NotifyUpdate raises
 * change events and queues alert checks on the UI dispatcher. SetMonitor and RestoreStatus load
 * per-measure thresholds into a private TotalMonitor, and CheckMonitor compares absolute values
 * against them to recolour cells and call Common.PlaySound.
 */
using Prism.Mvvm;

namespace PositionTracker.DataModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;
    using CommonServiceLocator;
    using Puzzle.Predefine;
    using Puzzle.Predefine.Domains.Services.Order;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Interfaces.Services;
    using Views;

    /// <summary>
    /// DataModel
    /// </summary>
    public class PositionSummary : BindableBase, IHierarchyData<PositionSummary>
    {
        /// <summary>
        /// Private alert settings for this row, one group of enable flag, threshold, alert brush
        /// and sound flag per measure. SetMonitor copies one measure's fields into this object and
        /// RestoreStatus replaces it wholesale. CheckMonitor reads only this object, never the
        /// caller's instance.
        /// </summary>
        private TotalMonitor _Monitor = new TotalMonitor();

        /// <summary>
        /// Paired brushes per column: the plain name is the cell background and the F-prefixed one
        /// its text colour. Each pair starts at the view's BG_Par/FG_Par, and for the measure
        /// columns CheckMonitor and SetGridColor put these defaults back whenever no alert applies.
        /// </summary>
        private SolidColorBrush _Row_BG = PositionTrackerView.BG_Par;
        private SolidColorBrush _Row_FG = PositionTrackerView.FG_Par;
        private SolidColorBrush _DDeltaColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FDDeltaColor = PositionTrackerView.FG_Par;
        private SolidColorBrush _DGammaColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FDGammaColor = PositionTrackerView.FG_Par;
        private SolidColorBrush _DThetaColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FDThetaColor = PositionTrackerView.FG_Par;
        private SolidColorBrush _DRhoColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FDRhoColor = PositionTrackerView.FG_Par;

        private SolidColorBrush _DVegaColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FDVegaColor = PositionTrackerView.FG_Par;

        private SolidColorBrush _TimeValueColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FTimeValueColor = PositionTrackerView.FG_Par;

        private SolidColorBrush _LongTimeValueColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FLongTimeValueColor = PositionTrackerView.FG_Par;

        private SolidColorBrush _ShortTimeValueColor = PositionTrackerView.BG_Par;
        private SolidColorBrush _FShortTimeValueColor = PositionTrackerView.FG_Par;

        private string _loginID;
        private string _userName;
        private string _brokerID;
        private string _brokerName;
        private string _accountID;
        private string _accountName;
        private DateTime _transactionTimeUTC;
        private SymbolType _symbolType;
        private bool _isMultiLegs;
        private string _symbol;
        private string _symbolA;
        private string _symbolB;
        private string _spreadType;
        private string _exchange;
        private string _security;
        private string _security2;
        private string _month;
        private string _month2;
        private string _callPut;
        private string _callPut2;
        private long _strike;
        private long _strike2;
        private BSType _bSType;
        private BSType _bSType1;
        private BSType _bSType2;
        private int _openDateUTC;
        private int _quantity;
        private decimal _openPrice;
        private decimal _averagePrice;
        private string _currency;
        private int _covered;
        /// <summary>
        /// Backs SumLongQty despite its spelling.
        /// </summary>
        private int _sumLognQty;
        private int _sumShortQty;
        private int _todayLongQty;
        private int _todayShortQty;
        private int _ydLongQty;
        private int _ydShortQty;
        private decimal _longAvgPrice;
        private decimal _shortAvgPrice;
        private int _workingLong;
        private int _workingShort;
        private int _todayBuyQty;
        private int _todaySellQty;
        private int _todayTotalQty;
        private int _digit;
        private bool _isBlock;
        /// <summary>
        /// Child rows read by the level-aware getters (SumYQty, ColorFloatProfitByDate,
        /// CloseProfitByDateString, PosSymbolList) when iLevel is not 0. The constructor sets it to
        /// an empty list, and AddPositions and RemovePositions do not add to or remove from it.
        /// </summary>
        private List<PositionSummary> _positions;
        private decimal _floatProfitByDate;
        private string _productShowName;
        private int _sumYdLongQty;
        private int _sumYdShortQty;
        private decimal _qtyDelta;
        private string _underlying;
        private decimal _qtyGamma;
        private decimal _qtyTheta;
        private decimal _longTheta;
        private decimal _shortTheta;
        private decimal _qtyVega;
        private decimal _qtyRho;
        private decimal _qtyCharm;
        private decimal _qtyVanna;
        private decimal _qtyVomma;
        private decimal _qtySpeed;
        private decimal _qtyZomma;
        private decimal _qtyTimeValue;
        private decimal _longTimeValue;
        private decimal _shortTimeValue;
        private string _section;
        private string _pnl;
        private string _theoPnl;
        private string _callOI;
        private string _putOI;
        private string _netOI;
        private string _groupname;
        private string _ydOrgNetQty;
        private string _posFillRatio;
        private decimal _floatProfitByTrade;
        private int _todayNetQty;
        private int _todayFillQty;
        private decimal _todayProfit;
        private decimal _closeProfitByDate;
        private decimal _closeProfitByTrade;

        /// <summary>
        /// Fixed empty title: the getter returns string.Empty and the setter discards its value, so
        /// a binding can write to it without effect.
        /// </summary>
        public string RowTitle { get { return string.Empty; } set { } }

        public string Section { get { return this._section; } set { SetProperty(ref this._section, value); } }

        public string GroupName { get { return this._groupname; } set { SetProperty(ref this._groupname, value); } }

        public int Digit { get { return this._digit; } set { SetProperty(ref this._digit, value); } }

        public bool isBlock { get { return this._isBlock; } set { SetProperty(ref this._isBlock, value); } }

        public bool isNeedUpdate { get { return this._isNeedUpdate; } set { SetProperty(ref this._isNeedUpdate, value); } }

        /// <summary>
        /// Each brush setter returns early when handed the instance it already holds, so
        /// reassigning the same brush raises no PropertyChanged.
        /// </summary>
        public SolidColorBrush Row_BG { get { return _Row_BG; } set { if (_Row_BG == value) { return; } SetProperty(ref this._Row_BG, value); } }

        public SolidColorBrush Row_FG { get { return _Row_FG; } set { if (_Row_FG == value) { return; } SetProperty(ref this._Row_FG, value); } }

        public SolidColorBrush DDeltaColor { get { return _DDeltaColor; } set { if (_DDeltaColor == value) { return; } SetProperty(ref this._DDeltaColor, value); } }

        public SolidColorBrush FDDeltaColor { get { return _FDDeltaColor; } set { if (_FDDeltaColor == value) { return; } SetProperty(ref this._FDDeltaColor, value); } }

        public SolidColorBrush DGammaColor { get { return _DGammaColor; } set { if (_DGammaColor == value) { return; } SetProperty(ref this._DGammaColor, value); } }

        public SolidColorBrush FDGammaColor { get { return _FDGammaColor; } set { if (_FDGammaColor == value) { return; } SetProperty(ref this._FDGammaColor, value); } }

        public SolidColorBrush DThetaColor { get { return _DThetaColor; } set { if (_DThetaColor == value) { return; } SetProperty(ref this._DThetaColor, value); } }

        public SolidColorBrush FDThetaColor { get { return _FDThetaColor; } set { if (_FDThetaColor == value) { return; } SetProperty(ref this._FDThetaColor, value); } }

        public SolidColorBrush DRhoColor { get { return _DRhoColor; } set { if (_DRhoColor == value) { return; } SetProperty(ref this._DRhoColor, value); } }

        public SolidColorBrush FDRhoColor { get { return _FDRhoColor; } set { if (_FDRhoColor == value) { return; } SetProperty(ref this._FDRhoColor, value); } }

        public SolidColorBrush DVegaColor { get { return _DVegaColor; } set { if (_DVegaColor == value) { return; } SetProperty(ref this._DVegaColor, value); } }

        public SolidColorBrush FDVegaColor { get { return _FDVegaColor; } set { if (_FDVegaColor == value) { return; } SetProperty(ref this._FDVegaColor, value); } }

        public SolidColorBrush TimeValueColor { get { return _TimeValueColor; } set { if (_TimeValueColor == value) { return; } SetProperty(ref this._TimeValueColor, value); } }

        public SolidColorBrush FTimeValueColor { get { return _FTimeValueColor; } set { if (_FTimeValueColor == value) { return; } SetProperty(ref this._FTimeValueColor, value); } }

        public SolidColorBrush LongTimeValueColor { get { return _LongTimeValueColor; } set { if (_LongTimeValueColor == value) { return; } SetProperty(ref this._LongTimeValueColor, value); } }

        public SolidColorBrush FLongTimeValueColor { get { return _FLongTimeValueColor; } set { if (_FLongTimeValueColor == value) { return; } SetProperty(ref this._FLongTimeValueColor, value); } }

        public SolidColorBrush ShortTimeValueColor { get { return _ShortTimeValueColor; } set { if (_ShortTimeValueColor == value) { return; } SetProperty(ref this._ShortTimeValueColor, value); } }

        public SolidColorBrush FShortTimeValueColor { get { return _FShortTimeValueColor; } set { if (_FShortTimeValueColor == value) { return; } SetProperty(ref this._FShortTimeValueColor, value); } }

        /// <summary>
        /// Chooses black or white text for a background from the weighted luminance 0.299R + 0.587G
        /// + 0.114B on 0–255 channels, ignoring alpha. Pure yellow (255,255,0) gives 76.245 +
        /// 149.685 = 225.93, which is at least 178, so Black. Pure red (255,0,0) gives 76.245, so
        /// White.
        /// </summary>
        private SolidColorBrush GetFontColor(Color bg)
        {
            double luminance = (double)bg.R * 0.299 + (double)bg.G * 0.587 + (double)bg.B * 0.114;
            if (luminance >= 178)
            {
                return PositionTrackerView.Black;
            }
            else
            {
                return PositionTrackerView.White;
            }
        }

        /// <summary>
        /// Loads the settings for one measure from CTMonitor into the private monitor. Only the
        /// enable flag, the threshold and the alert brush decide whether CheckMonitor reruns at
        /// once. A change to the sound flag alone is stored but waits for the next check, such as
        /// the round NotifyUpdate queues. Other measures in CTMonitor are ignored, and a
        /// classification with no case copies nothing.
        /// </summary>
        public void SetMonitor(TotalMonitorClassification TC, TotalMonitor CTMonitor)
        {
            bool Flag = false;
            switch (TC)
            {
                case TotalMonitorClassification.DDelta:
                    // The brushes are compared as references, so passing a new brush of the same
                    // colour still counts as a change and triggers a check.
                    if (CTMonitor.CDDelta != _Monitor.CDDelta ||
                        CTMonitor.DDelta != _Monitor.DDelta ||
                        CTMonitor.DDeltaC != _Monitor.DDeltaC)
                    {
                        Flag = true;
                    }
                    // The copy happens whether or not anything changed, so after this case the
                    // stored values match CTMonitor for this measure.
                    this._Monitor.CDDelta = CTMonitor.CDDelta;
                    this._Monitor.DDeltaC = CTMonitor.DDeltaC;
                    this._Monitor.SDDelta = CTMonitor.SDDelta;
                    this._Monitor.DDelta = CTMonitor.DDelta;
                    break;

                case TotalMonitorClassification.DGamma:
                    if (CTMonitor.CDGamma != _Monitor.CDGamma ||
                        CTMonitor.DGamma != _Monitor.DGamma ||
                        CTMonitor.DGammaC != _Monitor.DGammaC)
                    {
                        Flag = true;
                    }
                    this._Monitor.CDGamma = CTMonitor.CDGamma;
                    this._Monitor.DGammaC = CTMonitor.DGammaC;
                    this._Monitor.SDGamma = CTMonitor.SDGamma;
                    this._Monitor.DGamma = CTMonitor.DGamma;

                    break;

                case TotalMonitorClassification.DTheta:
                    if (CTMonitor.CDTheta != _Monitor.CDTheta ||
                        CTMonitor.DTheta != _Monitor.DTheta ||
                        CTMonitor.DThetaC != _Monitor.DThetaC)
                    {
                        Flag = true;
                    }
                    this._Monitor.CDTheta = CTMonitor.CDTheta;
                    this._Monitor.DThetaC = CTMonitor.DThetaC;
                    this._Monitor.SDTheta = CTMonitor.SDTheta;
                    this._Monitor.DTheta = CTMonitor.DTheta;
                    break;

                case TotalMonitorClassification.DVega:
                    if (CTMonitor.CDVega != _Monitor.CDVega ||
                        CTMonitor.DVega != _Monitor.DVega ||
                        CTMonitor.DVegaC != _Monitor.DVegaC)
                    {
                        Flag = true;
                    }

                    this._Monitor.CDVega = CTMonitor.CDVega;
                    this._Monitor.DVegaC = CTMonitor.DVegaC;
                    this._Monitor.SDVega = CTMonitor.SDVega;
                    this._Monitor.DVega = CTMonitor.DVega;
                    break;

                case TotalMonitorClassification.DRho:
                    if (CTMonitor.CDRho != _Monitor.CDRho ||
                        CTMonitor.DRho != _Monitor.DRho ||
                        CTMonitor.DRhoC != _Monitor.DRhoC)
                    {
                        Flag = true;
                    }
                    this._Monitor.CDRho = CTMonitor.CDRho;
                    this._Monitor.DRhoC = CTMonitor.DRhoC;
                    this._Monitor.SDRho = CTMonitor.SDRho;
                    this._Monitor.DRho = CTMonitor.DRho;
                    break;

                case TotalMonitorClassification.TimeValue:
                    if (CTMonitor.CTimeValue != _Monitor.CTimeValue ||
                        CTMonitor.TimeValue != _Monitor.TimeValue ||
                        CTMonitor.TimeValueC != _Monitor.TimeValueC)
                    {
                        Flag = true;
                    }
                    this._Monitor.CTimeValue = CTMonitor.CTimeValue;
                    this._Monitor.TimeValueC = CTMonitor.TimeValueC;
                    this._Monitor.STimeValue = CTMonitor.STimeValue;
                    this._Monitor.TimeValue = CTMonitor.TimeValue;
                    break;

                case TotalMonitorClassification.LongTimeValue:
                    if (CTMonitor.CLongTimeValue != _Monitor.CLongTimeValue ||
                        CTMonitor.LongTimeValue != _Monitor.LongTimeValue ||
                        CTMonitor.LongTimeValueC != _Monitor.LongTimeValueC)
                    {
                        Flag = true;
                    }
                    this._Monitor.CLongTimeValue = CTMonitor.CLongTimeValue;
                    this._Monitor.LongTimeValueC = CTMonitor.LongTimeValueC;
                    this._Monitor.SLongTimeValue = CTMonitor.SLongTimeValue;
                    this._Monitor.LongTimeValue = CTMonitor.LongTimeValue;
                    break;

                case TotalMonitorClassification.ShortTimeValue:
                    if (CTMonitor.CShortTimeValue != _Monitor.CShortTimeValue ||
                        CTMonitor.ShortTimeValue != _Monitor.ShortTimeValue ||
                        CTMonitor.ShortTimeValueC != _Monitor.ShortTimeValueC)
                    {
                        Flag = true;
                    }
                    this._Monitor.CShortTimeValue = CTMonitor.CShortTimeValue;
                    this._Monitor.ShortTimeValueC = CTMonitor.ShortTimeValueC;
                    this._Monitor.SShortTimeValue = CTMonitor.SShortTimeValue;
                    this._Monitor.ShortTimeValue = CTMonitor.ShortTimeValue;
                    break;
            }
            // Without a detected change, no recolouring and no PlaySound call happen here.
            if (Flag)
            {
                this.CheckMonitor(TC);
            }
        }

        /// <summary>
        /// Compares the row's current value for one measure with its threshold and sets that
        /// column's brushes. The alert applies only when the enable flag is true and the absolute
        /// value is strictly greater than the threshold. With a threshold of 100, a QtyDelta of
        /// -150 (abs 150) alerts, while exactly 100 or -100 does not. When alerting, the background
        /// is the configured brush and the text colour comes from GetFontColor. Otherwise both
        /// return to the defaults and the named sound is called with false.
        /// </summary>
        private void CheckMonitor(TotalMonitorClassification TC)
        {
            bool Flag = false;

            switch (TC)
            {
                case TotalMonitorClassification.DDelta:
                    // Math.Abs makes the test symmetric, so a large negative value alerts the same
                    // as an equally large positive one.
                    if (_Monitor.CDDelta == true &&
                        Math.Abs(this.QtyDelta) > _Monitor.DDelta)
                    {
                        Flag = true;
                    }

                    if (Flag == true)
                    {
                        this.DDeltaColor = _Monitor.DDeltaC;
                        // Text colour follows the alert brush's colour through GetFontColor, so a
                        // light alert colour gets black text and a dark one white.
                        this.FDDeltaColor = this.GetFontColor(_Monitor.DDeltaC.Color);
                        // The sound flag only gates the play call; the column is recoloured either
                        // way.
                        if (_Monitor.SDDelta == true)
                        {
                            Common.PlaySound("DDelta", true); // 聲音
                        }
                    }
                    else
                    {
                        this.DDeltaColor = PositionTrackerView.BG_Par;
                        this.FDDeltaColor = PositionTrackerView.FG_Par;
                        // Called with false on every non-alert pass, even if the row was not
                        // alerting before, so each queued check that finds the value in range
                        // issues this call.
                        Common.PlaySound("DDelta", false);
                    }
                    break;

                case TotalMonitorClassification.DGamma:
                    if (_Monitor.CDGamma == true &&
                        Math.Abs(this.QtyGamma) > _Monitor.DGamma)
                    {
                        Flag = true;
                    }

                    if (Flag == true)
                    {
                        this.DGammaColor = _Monitor.DGammaC;
                        this.FDGammaColor = this.GetFontColor(_Monitor.DGammaC.Color);
                        if (_Monitor.SDGamma == true)
                        {
                            Common.PlaySound("DGamma", true); // 聲音
                        }
                    }
                    else
                    {
                        this.DGammaColor = PositionTrackerView.BG_Par;
                        this.FDGammaColor = PositionTrackerView.FG_Par;
                        Common.PlaySound("DGamma", false);
                    }
                    break;

                case TotalMonitorClassification.DTheta:
                    if (_Monitor.CDTheta == true &&
                        Math.Abs(this.QtyTheta) > _Monitor.DTheta)
                    {
                        Flag = true;
                    }

                    if (Flag == true)
                    {
                        this.DThetaColor = _Monitor.DThetaC;
                        this.FDThetaColor = this.GetFontColor(_Monitor.DThetaC.Color);
                        if (_Monitor.SDTheta == true)
                        {
                            Common.PlaySound("DTheta", true); // 聲音
                        }
                    }
                    else
                    {
                        this.DThetaColor = PositionTrackerView.BG_Par;
                        this.FDThetaColor = PositionTrackerView.FG_Par;
                        Common.PlaySound("DTheta", false);
                    }
                    break;

                case TotalMonitorClassification.DVega:
                    if (_Monitor.CDVega == true &&
                        Math.Abs(this.QtyVega) > _Monitor.DVega)
                    {
                        Flag = true;
                    }

                    if (Flag == true)
                    {
                        this.DVegaColor = _Monitor.DVegaC;
                        this.FDVegaColor = this.GetFontColor(_Monitor.DVegaC.Color);
                        if (_Monitor.SDVega == true)
                        {
                            Common.PlaySound("DVega", true); // 聲音
                        }
                    }
                    else
                    {
                        this.DVegaColor = PositionTrackerView.BG_Par;
                        this.FDVegaColor = PositionTrackerView.FG_Par;
                        Common.PlaySound("DVega", false);
                    }
                    break;

                case TotalMonitorClassification.DRho:
                    if (_Monitor.CDRho == true &&
                        Math.Abs(this.QtyRho) > _Monitor.DRho)
                    {
                        Flag = true;
                    }

                    if (Flag == true)
                    {
                        this.DRhoColor = _Monitor.DRhoC;
                        this.FDRhoColor = this.GetFontColor(_Monitor.DRhoC.Color);
                        if (_Monitor.SDRho == true)
                        {
                            Common.PlaySound("DRho", true); // 聲音
                        }
                    }
                    else
                    {
                        this.DRhoColor = PositionTrackerView.BG_Par;
                        this.FDRhoColor = PositionTrackerView.FG_Par;
                        Common.PlaySound("DRho", false);
                    }
                    break;

                case TotalMonitorClassification.TimeValue:
                    if (_Monitor.CTimeValue == true &&
                        Math.Abs(this.QtyTimeValue) > _Monitor.TimeValue)
                    {
                        Flag = true;
                    }

                    if (Flag == true)
                    {
                        this.TimeValueColor = _Monitor.TimeValueC;
                        this.FTimeValueColor = this.GetFontColor(_Monitor.TimeValueC.Color);
                        if (_Monitor.STimeValue == true)
                        {
                            Common.PlaySound("TimeValue", true); // 聲音
                        }
                    }
                    else
                    {
                        this.TimeValueColor = PositionTrackerView.BG_Par;
                        this.FTimeValueColor = PositionTrackerView.FG_Par;
                        Common.PlaySound("TimeValue", false);
                    }
                    break;

                // Unlike the Qty-prefixed cases above, the long and short time-value cases test
                // LongTimeValue and ShortTimeValue themselves.
                case TotalMonitorClassification.LongTimeValue:
                    if (_Monitor.CLongTimeValue == true &&
                        Math.Abs(this.LongTimeValue) > _Monitor.LongTimeValue)
                    {
                        Flag = true;
                    }

                    if (Flag == true)
                    {
                        this.LongTimeValueColor = _Monitor.LongTimeValueC;
                        this.FLongTimeValueColor = this.GetFontColor(_Monitor.LongTimeValueC.Color);
                        if (_Monitor.SLongTimeValue == true)
                        {
                            Common.PlaySound("LongTimeValue", true); // 聲音
                        }
                    }
                    else
                    {
                        this.LongTimeValueColor = PositionTrackerView.BG_Par;
                        this.FLongTimeValueColor = PositionTrackerView.FG_Par;
                        Common.PlaySound("LongTimeValue", false);
                    }
                    break;

                case TotalMonitorClassification.ShortTimeValue:
                    if (_Monitor.CShortTimeValue == true &&
                        Math.Abs(this.ShortTimeValue) > _Monitor.ShortTimeValue)
                    {
                        Flag = true;
                    }

                    if (Flag == true)
                    {
                        this.ShortTimeValueColor = _Monitor.ShortTimeValueC;
                        this.FShortTimeValueColor = this.GetFontColor(_Monitor.ShortTimeValueC.Color);
                        if (_Monitor.SShortTimeValue == true)
                        {
                            Common.PlaySound("ShortTimeValue", true); // 聲音
                        }
                    }
                    else
                    {
                        this.ShortTimeValueColor = PositionTrackerView.BG_Par;
                        this.FShortTimeValueColor = PositionTrackerView.FG_Par;
                        Common.PlaySound("ShortTimeValue", false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets one measure's cell brushes from a caller-chosen colour, bypassing the stored
        /// monitor and the threshold test. IsMonitor true paints Col with a matching text colour,
        /// and false restores the defaults. The private monitor is left untouched, so the next
        /// CheckMonitor for that measure, which every NotifyUpdate queues, can overwrite what this
        /// sets.
        /// </summary>
        public void SetGridColor(TotalMonitorClassification TC, decimal price, bool IsMonitor, Color Col, bool IsPlaySound)
        {
            switch (TC)
            {
                case TotalMonitorClassification.DDelta:
                    if (IsMonitor == true)
                    {
                        // A new brush is built on each call, so the brush setter's same-instance
                        // check never skips this assignment.
                        this.DDeltaColor = new SolidColorBrush(Col);
                        this.FDDeltaColor = this.GetFontColor(Col);
                    }
                    else
                    {
                        this.DDeltaColor = PositionTrackerView.BG_Par;
                        this.FDDeltaColor = PositionTrackerView.FG_Par;
                    }
                    break;

                case TotalMonitorClassification.DGamma:
                    if (IsMonitor == true)
                    {
                        this.DGammaColor = new SolidColorBrush(Col);
                        this.FDGammaColor = this.GetFontColor(Col);
                    }
                    else
                    {
                        this.DGammaColor = PositionTrackerView.BG_Par;
                        this.FDGammaColor = PositionTrackerView.FG_Par;
                    }
                    break;

                case TotalMonitorClassification.DTheta:
                    if (IsMonitor == true)
                    {
                        this.DThetaColor = new SolidColorBrush(Col);
                        this.FDThetaColor = this.GetFontColor(Col);
                    }
                    else
                    {
                        this.DThetaColor = PositionTrackerView.BG_Par;
                        this.FDThetaColor = PositionTrackerView.FG_Par;
                    }
                    break;

                case TotalMonitorClassification.DVega:
                    if (IsMonitor == true)
                    {
                        this.DVegaColor = new SolidColorBrush(Col);
                        this.FDVegaColor = this.GetFontColor(Col);
                    }
                    else
                    {
                        this.DVegaColor = PositionTrackerView.BG_Par;
                        this.FDVegaColor = PositionTrackerView.FG_Par;
                    }
                    break;

                case TotalMonitorClassification.DRho:
                    if (IsMonitor == true)
                    {
                        this.DRhoColor = new SolidColorBrush(Col);
                        this.FDRhoColor = this.GetFontColor(Col);
                    }
                    else
                    {
                        this.DRhoColor = PositionTrackerView.BG_Par;
                        this.FDRhoColor = PositionTrackerView.FG_Par;
                    }
                    break;

                case TotalMonitorClassification.TimeValue:
                    if (IsMonitor == true)
                    {
                        this.TimeValueColor = new SolidColorBrush(Col);
                        this.FTimeValueColor = this.GetFontColor(Col);
                    }
                    else
                    {
                        this.TimeValueColor = PositionTrackerView.BG_Par;
                        this.FTimeValueColor = PositionTrackerView.FG_Par;
                    }
                    break;

                case TotalMonitorClassification.LongTimeValue:
                    if (IsMonitor == true)
                    {
                        this.LongTimeValueColor = new SolidColorBrush(Col);
                        this.FLongTimeValueColor = this.GetFontColor(Col);
                    }
                    else
                    {
                        this.LongTimeValueColor = PositionTrackerView.BG_Par;
                        this.FLongTimeValueColor = PositionTrackerView.FG_Par;
                    }
                    break;

                case TotalMonitorClassification.ShortTimeValue:
                    if (IsMonitor == true)
                    {
                        this.ShortTimeValueColor = new SolidColorBrush(Col);
                        this.FShortTimeValueColor = this.GetFontColor(Col);
                    }
                    else
                    {
                        this.ShortTimeValueColor = PositionTrackerView.BG_Par;
                        this.FShortTimeValueColor = PositionTrackerView.FG_Par;
                    }
                    break;
            }
        }

        /// <summary>
        /// Replaces the private monitor with the result of Monitor.Clone() and then re-evaluates
        /// all eight measures synchronously, recolouring every monitored column at once. A null
        /// Monitor leaves the current settings and colours as they are. Unlike SetMonitor, every
        /// measure is checked whether or not its settings changed, so an enabled sound is requested
        /// for each measure already over its threshold.
        /// </summary>
        public void RestoreStatus(TotalMonitor Monitor)
        {
            if (Monitor != null)
            {
                this._Monitor = (TotalMonitor)Monitor.Clone();
                this.CheckMonitor(TotalMonitorClassification.DDelta);
                this.CheckMonitor(TotalMonitorClassification.DGamma);
                this.CheckMonitor(TotalMonitorClassification.DTheta);
                this.CheckMonitor(TotalMonitorClassification.DVega);
                this.CheckMonitor(TotalMonitorClassification.DRho);
                this.CheckMonitor(TotalMonitorClassification.TimeValue);
                this.CheckMonitor(TotalMonitorClassification.LongTimeValue);
                this.CheckMonitor(TotalMonitorClassification.ShortTimeValue);
            }
        }

        /// <summary>
        /// Key patterns with four and five placeholders. This class only exposes them; Key itself
        /// is taken as given from PositionData.PositionKey.
        /// </summary>
        public static string KeyFormat { get { return "{0}-{1}-{2}-{3}"; } }
        public static string KeyFormat2 { get { return "{0}-{1}-{2}-{3}-{4}"; } }

        /// <summary>
        /// Plain auto-property set by the constructor; assigning it raises no notification.
        /// </summary>
        public string Key { get; set; }

        public int YdLongQtyByFilledReport { get; set; }

        public int YdShortQtyByFilledReport { get; set; }

        /// <summary>
        /// Net of the two filled-report counts, e.g. 5 long and 3 short give 2. Both inputs are
        /// plain auto-properties, so this value raises no PropertyChanged when they change.
        /// </summary>
        public int YdNetQtyByFilledReport => YdLongQtyByFilledReport - YdShortQtyByFilledReport;

        public bool IsMultiLegs { get { return this._isMultiLegs; } set { SetProperty(ref this._isMultiLegs, value); } }

        public string ProductShowName { get { return this._productShowName; } set { SetProperty(ref this._productShowName, value); } }

        /// <summary>
        /// Shared settings resolved once in the static constructor; AveragePriceString reads
        /// AvgPriceShowDigitLength from it to add decimal places.
        /// </summary>
        private static IGobalSetting _gobalSetting;

        private bool _isNeedUpdate;

        public string LoginID { get { return this._loginID; } set { SetProperty(ref this._loginID, value); } }
        public string UserName { get { return this._userName; } set { SetProperty(ref this._userName, value); } }

        public string BrokerID { get { return this._brokerID; } set { SetProperty(ref this._brokerID, value); } }

        public string BrokerName { get { return this._brokerName; } set { SetProperty(ref this._brokerName, value); } }

        public string AccountID { get { return this._accountID; } set { SetProperty(ref this._accountID, value); } }

        public string AccountName { get { return this._accountName; } set { SetProperty(ref this._accountName, value); } }

        public DateTime TransactionTimeUTC { get { return this._transactionTimeUTC; } set { SetProperty(ref this._transactionTimeUTC, value); } }

        public SymbolType SymbolType { get { return this._symbolType; } set { SetProperty(ref this._symbolType, value); } }

        public string Symbol { get { return this._symbol; } set { SetProperty(ref this._symbol, value); } }

        public string SymbolA { get { return this._symbolA; } set { SetProperty(ref this._symbolA, value); } }

        public string SymbolB { get { return this._symbolB; } set { SetProperty(ref this._symbolB, value); } }

        public string SpreadType { get { return this._spreadType; } set { SetProperty(ref this._spreadType, value); } }

        public string Exchange { get { return this._exchange; } set { SetProperty(ref this._exchange, value); } }

        public string Security { get { return this._security; } set { SetProperty(ref this._security, value); } }

        public string Security2 { get { return this._security2; } set { SetProperty(ref this._security2, value); } }

        public string Month { get { return this._month; } set { SetProperty(ref this._month, value); } }

        public string Month2 { get { return this._month2; } set { SetProperty(ref this._month2, value); } }

        public string CallPut { get { return this._callPut; } set { SetProperty(ref this._callPut, value); } }

        public string CallPut2 { get { return this._callPut2; } set { SetProperty(ref this._callPut2, value); } }

        public long Strike { get { return this._strike; } set { SetProperty(ref this._strike, value); } }

        public long Strike2 { get { return this._strike2; } set { SetProperty(ref this._strike2, value); } }

        public BSType BSType { get { return this._bSType; } set { SetProperty(ref this._bSType, value); } }

        public BSType BSType1 { get { return this._bSType1; } set { SetProperty(ref this._bSType1, value); } }

        public BSType BSType2 { get { return this._bSType2; } set { SetProperty(ref this._bSType2, value); } }

        public int OpenDateUTC { get { return this._openDateUTC; } set { SetProperty(ref this._openDateUTC, value); } }

        /// <summary>
        /// QtyString is derived from Quantity, so its change is raised here as well.
        /// </summary>
        public int Quantity { get => this._quantity; set { this.SetProperty(ref this._quantity, value); this.RaisePropertyChanged("QtyString"); } }

        public decimal OpenPrice { get { return this._openPrice; } set { SetProperty(ref this._openPrice, value); this.RaisePropertyChanged("OpenPriceString"); } }

        /// <summary>
        /// Shown only on level-0 rows; a zero price or any aggregate row shows "-". The format is
        /// "N" followed by Digit, so Digit 2 renders 1234.5 as 1,234.50 under a culture that groups
        /// thousands with a comma.
        /// </summary>
        public string OpenPriceString { get { if (iLevel == 0) { if (OpenPrice != 0) { return OpenPrice.ToString("N" + this.Digit); } return "-"; } return "-"; } }

        public decimal AveragePrice { get { return this._averagePrice; } set { SetProperty(ref this._averagePrice, value); this.RaisePropertyChanged("AveragePriceString"); } }

        /// <summary>
        /// Same rule as OpenPriceString, but with Digit plus the global AvgPriceShowDigitLength
        /// decimals: Digit 2 and a setting of 2 give format N4.
        /// </summary>
        public string AveragePriceString { get { if (iLevel == 0) { if (AveragePrice != 0) { return AveragePrice.ToString("N" + (this.Digit + _gobalSetting.AvgPriceShowDigitLength)); } return "-"; } return "-"; } }

        public string Currency { get { return this._currency; } set { SetProperty(ref this._currency, value); } }

        public int Covered { get { return this._covered; } set { SetProperty(ref this._covered, value); } }

        public int SumYdLongQty { get { return this._sumYdLongQty; } set { SetProperty(ref this._sumYdLongQty, value); } }

        public int SumYdShortQty { get { return this._sumYdShortQty; } set { SetProperty(ref this._sumYdShortQty, value); } }

        public int SumLongQty { get { return this._sumLognQty; } set { SetProperty(ref this._sumLognQty, value); } }

        public int SumShortQty { get { return this._sumShortQty; } set { SetProperty(ref this._sumShortQty, value); } }

        /// <summary>
        /// TodayQty is computed from both today quantities, so each of their setters raises it.
        /// </summary>
        public int TodayLongQty { get { return this._todayLongQty; } set { SetProperty(ref this._todayLongQty, value); this.RaisePropertyChanged("TodayQty"); } }

        public int TodayShortQty { get { return this._todayShortQty; } set { SetProperty(ref this._todayShortQty, value); this.RaisePropertyChanged("TodayQty"); } }

        /// <summary>
        /// YQty and YQtyString derive from the yesterday pair, so both are raised from each of the
        /// two setters.
        /// </summary>
        public int YdLongQty { get => this._ydLongQty; set { this.SetProperty(ref this._ydLongQty, value); this.RaisePropertyChanged("YQty"); this.RaisePropertyChanged("YQtyString"); } }

        public int YdShortQty { get => this._ydShortQty; set { this.SetProperty(ref this._ydShortQty, value); this.RaisePropertyChanged("YQty"); this.RaisePropertyChanged("YQtyString"); } }

        public decimal LongAvgPrice { get { return this._longAvgPrice; } set { SetProperty(ref this._longAvgPrice, value); } }

        public string LongAvgPriceString { get { if (iLevel == 0) { if (LongAvgPrice != 0) { return LongAvgPrice.ToString("N" + this.Digit); } return "-"; } return "-"; } }

        public decimal ShortAvgPrice { get { return this._shortAvgPrice; } set { SetProperty(ref this._shortAvgPrice, value); } }

        public string ShortAvgPriceString { get { if (iLevel == 0) { if (ShortAvgPrice != 0) { return ShortAvgPrice.ToString("N" + this.Digit); } return "-"; } return "-"; } }

        public int WorkingLong { get { return this._workingLong; } set { SetProperty(ref this._workingLong, value); } }

        public int WorkingShort { get { return this._workingShort; } set { SetProperty(ref this._workingShort, value); } }

        public int TodayBuyQty { get { return this._todayBuyQty; } set { SetProperty(ref this._todayBuyQty, value); } }

        public int TodaySellQty { get { return this._todaySellQty; } set { SetProperty(ref this._todaySellQty, value); } }

        public int TodayTotalQty { get { return this._todayTotalQty; } set { SetProperty(ref this._todayTotalQty, value); } }

        public int TodayNetQty { get { return this._todayNetQty; } set { SetProperty(ref this._todayNetQty, value); } }

        public int TodayFillQty { get { return this._todayFillQty; } set { SetProperty(ref this._todayFillQty, value); } }

        /// <summary>
        /// A zero Quantity short-circuits to "0". Otherwise the text is the net of SumLongQty and
        /// SumShortQty, not Quantity itself: Quantity 4 with 7 long and 3 short shows 4, but 9 long
        /// and 3 short would show 6.
        /// </summary>
        public string QtyString { get { if (Quantity == 0) { return "0"; } return (SumLongQty - SumShortQty).ToString(); } }

        public int TodayQty { get { return TodayLongQty - TodayShortQty; } }

        /// <summary>
        /// Aggregate rows (iLevel not 0) net the yesterday quantities over Positions: children with
        /// 5/2 and 1/3 give 6 - 5 = 1, and an empty list gives 0. A level-0 row returns its own
        /// YQty.
        /// </summary>
        public int SumYQty { get { if (iLevel != 0) { return Positions.Sum((p) => p.YdLongQty) - Positions.Sum((p) => p.YdShortQty); } return YQty; } }

        public int YQty { get { return YdLongQty - YdShortQty; } }

        public string YQtyString { get { return YQty.ToString(); } }

        public decimal QtyDelta { get { return _qtyDelta; } set { SetProperty(ref this._qtyDelta, value); } }

        public decimal QtyGamma { get { return _qtyGamma; } set { SetProperty(ref this._qtyGamma, value); } }

        public decimal QtyTheta { get { return _qtyTheta; } set { SetProperty(ref this._qtyTheta, value); } }

        public decimal QtyVega { get { return _qtyVega; } set { SetProperty(ref this._qtyVega, value); } }

        public decimal QtyRho { get { return _qtyRho; } set { SetProperty(ref this._qtyRho, value); } }

        public decimal QtyCharm { get { return _qtyCharm; } set { SetProperty(ref this._qtyCharm, value); } }

        public decimal QtyVanna { get { return _qtyVanna; } set { SetProperty(ref this._qtyVanna, value); } }

        public decimal QtyVomma { get { return _qtyVomma; } set { SetProperty(ref this._qtyVomma, value); } }

        public decimal QtySpeed { get { return _qtySpeed; } set { SetProperty(ref this._qtySpeed, value); } }

        public decimal QtyZomma { get { return _qtyZomma; } set { SetProperty(ref this._qtyZomma, value); } }

        public decimal QtyTimeValue { get { return _qtyTimeValue; } set { SetProperty(ref this._qtyTimeValue, value); } }

        public decimal LongTimeValue { get { return this._longTimeValue; } set { SetProperty(ref this._longTimeValue, value); } }

        public decimal ShortTimeValue { get { return this._shortTimeValue; } set { SetProperty(ref this._shortTimeValue, value); } }

        /// <summary>
        /// Ratio of the private theta total to the matching time-value total. It is forced to 0
        /// when either is zero, so no division by zero occurs: a long theta of -50 over a long time
        /// value of 200 gives -0.25. The theta fields have no properties of their own, so these
        /// ratios refresh only when NotifyUpdate raises them on level-1 rows.
        /// </summary>
        public decimal Theta_LongTimeValue => _longTimeValue == 0 || _longTheta == 0 ? 0 : _longTheta / _longTimeValue;
        public decimal Theta_ShortTimeValue => _shortTimeValue == 0 || _shortTheta == 0 ? 0 : _shortTheta / _shortTimeValue;

        /// <summary>
        /// Replacing the list calls NotifyUpdate, so even the constructor's initial assignment
        /// raises the summary notifications and queues a round of alert checks on the dispatcher.
        /// </summary>
        public List<PositionSummary> Positions
        {
            get { return _positions; }
            set
            {
                SetProperty(ref _positions, value);
                NotifyUpdate();
            }
        }

        public string Underlying
        {
            get { return this._underlying; }
            set { SetProperty(ref this._underlying, value); }
        }

        /// <summary>
        /// Plain auto-properties: assigning them raises nothing. NotifyUpdate raises TdBSPnL and
        /// TheoyPNLString for level-1 rows, and TheoyPNLString reads the two theoretical values.
        /// </summary>
        public decimal TdBSPnL { get; set; }
        public decimal TdBSTheoPnL { get; set; }
        public decimal YdOrgTheoPnL { get; set; }

        /// <summary>
        /// Text columns filled from outside this class; NotifyUpdate re-raises them for level-0
        /// rows and ClearAll blanks them there.
        /// </summary>
        public string PNL { get { return this._pnl; } set { SetProperty(ref this._pnl, value); } }
        public string TheoPNL { get { return this._theoPnl; } set { SetProperty(ref this._theoPnl, value); } }

        public string CallOI { get { return this._callOI; } set { SetProperty(ref this._callOI, value); } }

        public string PutOI { get { return this._putOI; } set { SetProperty(ref this._putOI, value); } }

        public string NetOI { get { return this._netOI; } set { SetProperty(ref this._netOI, value); } }

        public string YdOrgNetQty
        {
            get => _ydOrgNetQty;
            set { SetProperty(ref this._ydOrgNetQty, value); }
        }
        public string PosFillRatio { get => _posFillRatio; set { SetProperty(ref this._posFillRatio, value); } }
        /// <summary>
        /// RightQty, TotalQty and OpenQty are auto-properties without notification. NotifyUpdate
        /// raises TotalQty and OpenQty by name at every level and RightQty only at level 0.
        /// </summary>
        public int RightQty { get; set; }
        public int TotalQty { get; set; }
        public int OpenQty { get; set; }

        /// <summary>
        /// Raises the formatted string and the sign code too, so the grid recolours as soon as the
        /// value changes.
        /// </summary>
        public decimal FloatProfitByDate { get { return this._floatProfitByDate; } set { SetProperty(ref this._floatProfitByDate, value); this.RaisePropertyChanged("FloatProfitByDateString"); this.RaisePropertyChanged("ColorFloatProfitByDate"); } }

        /// <summary>
        /// Two decimals, with "-" for exactly zero, at every level; unlike OpenPriceString it does
        /// not depend on iLevel.
        /// </summary>
        public string FloatProfitByDateString { get { if (FloatProfitByDate != 0) { return FloatProfitByDate.ToString("N" + 2); } return "-"; } }

        /// <summary>
        /// Sign code used for colouring: 0 for zero, 1 for positive, 2 for negative. Level-0 rows
        /// use their own FloatProfitByDate. Other rows sum Positions, so children of 30 and -50
        /// give -20 and code 2, and an empty list gives 0.
        /// </summary>
        public int ColorFloatProfitByDate { get { if (this.iLevel == 0) { if (this.FloatProfitByDate == 0) { return 0; } else if (this.FloatProfitByDate > 0) { return 1; } else if (this.FloatProfitByDate < 0) { return 2; } return 0; } else { if (Positions.Count > 0) { var FPL = this.Positions.Sum(p => p.FloatProfitByDate); if (FPL == 0) { return 0; } else if (FPL > 0) { return 1; } else if (FPL < 0) { return 2; } return 0; } return 0; } } }    // 轉成顏色(紅礄白)

        public decimal FloatProfitByTrade { get { return this._floatProfitByTrade; } set { SetProperty(ref this._floatProfitByTrade, value); this.RaisePropertyChanged("FloatProfitByTradeString"); this.RaisePropertyChanged("ColorFloatProfitByDate"); } }

        public string FloatProfitByTradeString { get { if (FloatProfitByTrade != 0) { return FloatProfitByTrade.ToString("N" + 2); } return "-"; } }

        public decimal TodayProfit { get { return this._todayProfit; } set { SetProperty(ref this._todayProfit, value); this.RaisePropertyChanged("TodayProfitString"); } }

        public string TodayProfitString { get { if (TodayProfit != 0) { return TodayProfit.ToString("N" + 2); } return "-"; } }

        public decimal CloseProfitByDate { get { return this._closeProfitByDate; } set { SetProperty(ref this._closeProfitByDate, value); this.RaisePropertyChanged("CloseProfitByDateString"); } }

        /// <summary>
        /// Level-0 rows format their own value and show "-" for zero. Other rows sum Positions with
        /// N2 and show "-" only when the list is empty, so children summing to zero display 0.00.
        /// </summary>
        public string CloseProfitByDateString { get { if (iLevel == 0) { if (CloseProfitByDate != 0) { return CloseProfitByDate.ToString("N" + 2); } return "-"; } else { if (Positions.Count > 0) { return Positions.Sum(p => p.CloseProfitByDate).ToString("N2"); } return "-"; } } }

        public decimal CloseProfitByTrade { get { return this._closeProfitByTrade; } set { SetProperty(ref this._closeProfitByTrade, value); this.RaisePropertyChanged("CloseProfitByTradeString"); } }

        public string CloseProfitByTradeString { get { if (CloseProfitByTrade != 0) { return CloseProfitByTrade.ToString("N" + 2); } return "-"; } }

        /// <summary>
        /// Theoretical P&amp;L shown as TdBSTheoPnL plus YdOrgTheoPnL, e.g. 120.5 + -20.5 gives
        /// 100.00; a zero total shows "-".
        /// </summary>
        public string TheoyPNLString { get { var TheoPnL = TdBSTheoPnL + YdOrgTheoPnL; if (TheoPnL != 0) { return TheoPnL.ToString("N" + 2); } return "-"; } }

        /// <summary>
        /// Returns null rather than an empty sequence when Positions is empty. The Select is lazy,
        /// so it reflects the list at the time it is enumerated.
        /// </summary>
        public IEnumerable<string> PosSymbolList { get { if (Positions.Count > 0) { return Positions.Select(p => p.Symbol); } return null; } }

        /// <summary>
        /// These members compute nothing from the row: each returns a constant zero, and HedgeFlag
        /// returns an empty string.
        /// </summary>
        public decimal FloatProfitByDatePercent => 0;

        public decimal FloatProfitByTradePercent => 0;

        public decimal TradingPrice => 0;

        public decimal Change => 0;

        public decimal ChangePercent => 0;

        public decimal Bid => 0;

        public decimal Ask => 0;

        public decimal BidVolume => 0;

        public decimal AskVolume => 0;

        public decimal MidPrice => 0;
        public decimal CanCloseVolume => 0;
        public decimal CanCloseTdVolume => 0;
        public decimal OpenVolume => 0;

        public decimal CloseVolume => 0;

        public decimal OpenAmount => 0;

        public decimal CloseAmount => 0;

        public decimal PositionLeverageRatio => 0;

        public decimal TdBuyAvgPrice => 0;

        public decimal TdSellAvgPrice => 0;

        public string HedgeFlag => string.Empty;

        private PositionSummary _parent;

        public PositionSummary Parent { get { return _parent; } set { SetProperty(ref this._parent, value); } }

        /// <summary>
        /// True only when this row is the first element of Parent.Children, compared by reference.
        /// A row with no Parent, or whose parent's list starts with another row, gives false.
        /// </summary>
        public bool bIsLastChild
        {
            get
            {
                if (this.Parent != null)
                {
                    if (this.Parent.Children.FirstOrDefault() != this)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private bool _isExpanded;
        /// <summary>
        /// Expand or Collapse runs on every assignment, even when the value is unchanged, because
        /// the setter does not check the result of SetProperty.
        /// </summary>
        public bool bIsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetProperty(ref this._isExpanded, value); if (_isExpanded)
                {
                    Expand();
                }
                else
                {
                    Collapse();
                }
            }
        } // Expander 第0行是否展開

        private bool _isVisible = true;
        /// <summary>
        /// Becoming visible shows direct children only if this row is expanded. Becoming hidden
        /// hides descendants only if this row is collapsed, so an expanded row that is hidden
        /// leaves its children's flags unchanged.
        /// </summary>
        public bool bIsVisible { get { return _isVisible; } set { SetProperty(ref this._isVisible, value); if (_isVisible) { ShowChildren(); } else { HideChildren(); } } }

        private int _level;
        /// <summary>
        /// Read by the string getters to choose between a row's own value and a sum over Positions.
        /// AddPositions, RemovePositions, NotifyUpdate and ClearAll read the backing _level
        /// instead.
        /// </summary>
        public int iLevel { get { return _level; } set { SetProperty(ref this._level, value); } } //是 0 還是 1

        private string _title;
        public string Title { get { return _title; } set { SetProperty(ref this._title, value); } }

        /// <summary>
        /// Separate from bIsVisible, which drives the tree: the position monitor (004) marks its
        /// Sum row with it. This auto-property raises no notification when assigned.
        /// </summary>
        public bool IsVisibility { get; set; }

        public bool bHasChildren
        {
            get
            {
                if (Children.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Tree children, separate from Positions. The list starts empty, so bHasChildren is false
        /// and Expand and Collapse do nothing until a list with rows is assigned.
        /// </summary>
        private List<PositionSummary> _children = new List<PositionSummary>();
        public List<PositionSummary> Children { get { return _children; } set { SetProperty(ref this._children, value); } }

        /// <summary>
        /// Depth-first walk, parent before its children, that descends only through visible
        /// children. If B and C are children, B visible and C hidden, and D is a visible child of
        /// B, the result is B then D. Descendants of C are skipped even if their own flag is true.
        /// The query is lazy and re-evaluated on each enumeration.
        /// </summary>
        public IEnumerable<PositionSummary> VisibleDescendants
        {
            get
            {
                return from x in Children where x.bIsVisible from y in new[] { x }.Concat(x.VisibleDescendants) select y;
            }
        } // VisibleDescendants.Count() 表示總共有幾個

        /// <summary>
        /// Hides every descendant, not just direct children. Each child is hidden, which also runs
        /// its HideChildren, and then Collapse recurses into it, so grandchildren under an expanded
        /// child are hidden too. The children's own bIsExpanded flags are kept.
        /// </summary>
        private void Collapse() // bIsExpanded
        {
            foreach (PositionSummary P in Children)
            {
                P.bIsVisible = false;
                P.Collapse();
            }
        }

        /// <summary>
        /// Makes direct children visible. Each child's bIsVisible setter then calls its
        /// ShowChildren, so deeper rows reappear only under children that are themselves expanded.
        /// </summary>
        private void Expand()// bIsExpanded
        {
            foreach (PositionSummary P in Children)
            {
                P.bIsVisible = true;
            }
        }

        /// <summary>
        /// Runs only for a collapsed row. Each child hides its own subtree first and then itself;
        /// setting its flag runs HideChildren on it again.
        /// </summary>
        private void HideChildren()
        {
            if (!this.bIsExpanded)
            {
                foreach (PositionSummary child in this.Children)
                {
                    child.HideChildren();
                    child.bIsVisible = false;
                }
            }
        }

        /// <summary>
        /// Shows direct children only under an expanded row; each child's setter continues the walk
        /// downward through its own ShowChildren.
        /// </summary>
        private void ShowChildren()
        {
            if (this.bIsExpanded)
            {
                foreach (PositionSummary child in this.Children)
                {
                    child.bIsVisible = true;
                }
            }
        }

        /// <summary>
        /// Overwrites this row's figures from one PositionData through the property setters, so
        /// each setter raises its own notifications. It does not call NotifyUpdate or run alert
        /// checks. Identity fields such as Symbol and Key keep the values the constructor set.
        /// AddPositions calls this on the stored snapshot after adjusting the totals, so the
        /// snapshot holds the values the aggregate counted last.
        /// </summary>
        public void updateSummary(PositionData pos)
        {
            Quantity = pos.Quantity;
            FloatProfitByDate = pos.FloatProfitByDate;
            FloatProfitByTrade = pos.FloatProfitByTrade;
            CloseProfitByDate = pos.DCloseProfitByDate;
            // Derived value: today's profit minus the floating profit by date, e.g. 500 - 300 =
            // 200. AddPositions computes the same difference, so its comparisons against the
            // snapshot line up.
            CloseProfitByTrade = pos.TodayProfit - pos.FloatProfitByDate;
            TodayProfit = pos.TodayProfit;
            YdLongQty = pos.YdLongQty;
            YdShortQty = pos.YdShortQty;
            SumLongQty = pos.SumLongQty;
            SumShortQty = pos.SumShortQty;
            TodayBuyQty = pos.TodayBuyQty;
            TodaySellQty = pos.TodaySellQty;
            // Computed from the buy and sell counts, e.g. 3 bought and 2 sold give 5.
            TodayTotalQty = pos.TodayBuyQty + pos.TodaySellQty;
            TodayNetQty = pos.TodayNetQty;
            WorkingLong = pos.WorkingLong;
            WorkingShort = pos.WorkingShort;
            LongAvgPrice = pos.LongAvgPrice;
            ShortAvgPrice = pos.ShortAvgPrice;
            OpenPrice = pos.OpenPrice;
            TodayLongQty = pos.TodayLongQty;
            TodayShortQty = pos.TodayShortQty;
            OpenQty = pos.TdOpenQty;
            QtyDelta = pos.DDelta;
            QtyGamma = pos.DGamma;
            QtyRho = pos.DRho;
            QtyVega = pos.DVega;
            QtyTheta = pos.DTheta;
            QtyCharm = pos.DCharm;
            QtyVanna = pos.DVanna;
            QtyVomma = pos.DVomma;
            QtySpeed = pos.DSpeed;
            QtyZomma = pos.DZomma;
            // The theta totals are written to fields, not properties, so no notification fires.
            // Theta_LongTimeValue and Theta_ShortTimeValue pick them up only when NotifyUpdate
            // raises those names.
            _longTheta = pos.LongTheta;
            _shortTheta = pos.ShortTheta;
            QtyTimeValue = pos.DTimeValue;
            LongTimeValue = pos.LongTimeValue;
            ShortTimeValue = pos.ShortTimeValue;
            // These three are auto-properties, so assigning them raises nothing.
            TdBSPnL = pos.TdBSPnL;
            TdBSTheoPnL = pos.TdBSTheoPnL;
            YdOrgTheoPnL = pos.YdOrgTheoPnL;
        }

        /// <summary>
        /// Re-raises PropertyChanged for values that are set without notification or derived from
        /// several fields, then queues all eight alert checks. The names raised depend on the
        /// level: level-0 rows refresh the externally filled text columns, and level-1 rows refresh
        /// the profit strings, theta ratios and aggregate quantities. Rows at any other level get
        /// only the common set.
        /// </summary>
        public void NotifyUpdate()
        {
            this.RaisePropertyChanged("QtyDelta");
            this.RaisePropertyChanged("QtyGamma");
            this.RaisePropertyChanged("QtyVega");
            this.RaisePropertyChanged("QtyTheta");
            this.RaisePropertyChanged("QtyRho");
            this.RaisePropertyChanged("QtyCharm");
            this.RaisePropertyChanged("QtyVanna");
            this.RaisePropertyChanged("QtyVomma");
            this.RaisePropertyChanged("QtySpeed");
            this.RaisePropertyChanged("QtyZomma");
            this.RaisePropertyChanged("QtyTimeValue");
            this.RaisePropertyChanged("LongTimeValue");
            this.RaisePropertyChanged("ShortTimeValue");
            this.RaisePropertyChanged("TodayNetQty");
            this.RaisePropertyChanged("TotalQty");
            this.RaisePropertyChanged("OpenQty");
            this.RaisePropertyChanged("YdOrgNetQty");
            this.RaisePropertyChanged("PosFillRatio");

            if (_level == 0)
            {
                this.RaisePropertyChanged("PNL");
                this.RaisePropertyChanged("TheoPNL");
                this.RaisePropertyChanged("CallOI");
                this.RaisePropertyChanged("PutOI");
                this.RaisePropertyChanged("NetOI");
                this.RaisePropertyChanged("RightQty");
                this.RaisePropertyChanged("TodayFillQty");
            }
            else if (_level == 1)
            {
                this.RaisePropertyChanged("FloatProfitByDateString");
                this.RaisePropertyChanged("FloatProfitByTradeString");
                this.RaisePropertyChanged("CloseProfitByTradeString");
                this.RaisePropertyChanged("ColorFloatProfitByDate");
                this.RaisePropertyChanged("TodayProfitString");
                this.RaisePropertyChanged("TdBSPnL");
                this.RaisePropertyChanged("Theta_LongTimeValue");
                this.RaisePropertyChanged("Theta_ShortTimeValue");
                this.RaisePropertyChanged("TheoyPNLString");
                this.RaisePropertyChanged("TodayTotalQty");
                this.RaisePropertyChanged("SumLongQty");
            }

            // The checks are posted at Background priority instead of run inline. They execute
            // later on the UI thread and read the values current at that time. This needs a
            // running WPF Application.Current, and each call queues its own round of checks.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                           new System.Threading.ThreadStart(() =>
                           {
                               this.CheckMonitor(TotalMonitorClassification.DDelta);
                               this.CheckMonitor(TotalMonitorClassification.DGamma);
                               this.CheckMonitor(TotalMonitorClassification.DTheta);
                               this.CheckMonitor(TotalMonitorClassification.DVega);
                               this.CheckMonitor(TotalMonitorClassification.DRho);
                               this.CheckMonitor(TotalMonitorClassification.TimeValue);
                               this.CheckMonitor(TotalMonitorClassification.LongTimeValue);
                               this.CheckMonitor(TotalMonitorClassification.ShortTimeValue);
                           }));
        }

        /// <summary>
        /// Per-key snapshots of the figures a level-1 row has added into its totals, keyed by
        /// PositionKey. Only the constructor creates it, and only for level 1. AddPositions and
        /// RemovePositions use it to apply differences instead of recomputing totals from scratch.
        /// </summary>
        Dictionary<string, PositionSummary> _mspPositions;
        /// <summary>
        /// Resolves the global settings once, when the type is first used. The service locator must
        /// therefore be configured before any PositionSummary is created or any static member is
        /// touched.
        /// </summary>
        static PositionSummary()
        {
            _gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();
        }

        /// <summary>
        /// Copies identity fields from poss, sets the level and expands the row. It starts with an
        /// empty Positions list, which triggers NotifyUpdate, and for level 1 an empty snapshot
        /// map; updateSummary then copies the figures. A level-1 row therefore starts with poss's
        /// values in its totals while its map holds no entry for poss.
        /// </summary>
        public PositionSummary(PositionData poss, int level)
        {
            Key = poss.PositionKey;
            BrokerID = poss.BrokerID;
            AccountID = poss.AccountID;
            AccountName = poss.AccountName;
            SymbolType = poss.SymbolType;
            Symbol = poss.Symbol;
            SymbolA = poss.SymbolA;
            SymbolB = poss.SymbolB;
            ProductShowName = poss.ProductShowName;
            Exchange = poss.Exchange;
            Security = poss.Security;
            Month = poss.Month;
            CallPut = poss.CallPut;
            Covered = poss.Covered;
            iLevel = level;
            // Children is still empty here, so this only records the flag.
            bIsExpanded = true;
            TdBSPnL = 0;
            TdBSTheoPnL = 0;
            YdOrgTheoPnL = 0;
            Positions = new List<PositionSummary>();
            if (level == 1)
            {
                _mspPositions = new Dictionary<string, PositionSummary>();
            }
            Underlying = poss.Underlying;
            this.updateSummary(poss);
        }

        public PositionSummary(PositionData poss, int level, string title)
            : this(poss, level)
        {
            this.Title = title;
        }

        /// <summary>
        /// Adds or refreshes one position inside a level-1 total; calls on any other level do
        /// nothing. For a known key, each figure moves by the change since the stored snapshot: an
        /// aggregate Quantity of 20, a snapshot of 5 and a new value of 8 give 20 - 5 + 8 = 23. For
        /// a new key, the values are added and a level-0 snapshot is stored. The fill ratio is
        /// recomputed at the end either way.
        /// </summary>
        public void AddPositions(PositionData pos)
        {
            if (_level == 1)
            {
                var key = pos.PositionKey;
                if (_mspPositions.ContainsKey(key))
                {
                    var p = _mspPositions[key];
                    if (p.Quantity != pos.Quantity)
                    {
                        this.Quantity = this._quantity - p.Quantity + pos.Quantity;
                    }

                    if (p.WorkingLong != pos.WorkingLong)
                    {
                        this.WorkingLong = this._workingLong - p.WorkingLong + pos.WorkingLong;
                    }

                    if (p.WorkingShort != pos.WorkingShort)
                    {
                        this.WorkingShort = this._workingShort - p.WorkingShort + pos.WorkingShort;
                    }

                    // Greek totals compare the snapshot's Qty-prefixed value with the D-prefixed
                    // field of pos, the same mapping updateSummary uses.
                    if (p.QtyDelta != pos.DDelta)
                    {
                        this.QtyDelta = this._qtyDelta - p.QtyDelta + pos.DDelta;
                    }

                    if (p.QtyGamma != pos.DGamma)
                    {
                        this.QtyGamma = this._qtyGamma - p.QtyGamma + pos.DGamma;
                    }

                    if (p.QtyVega != pos.DVega)
                    {
                        this.QtyVega = this._qtyVega - p.QtyVega + pos.DVega;
                    }

                    if (p.QtyTheta != pos.DTheta)
                    {
                        this.QtyTheta = this._qtyTheta - p.QtyTheta + pos.DTheta;
                    }

                    if (p.QtyRho != pos.DRho)
                    {
                        this.QtyRho = this._qtyRho - p.QtyRho + pos.DRho;
                    }

                    if (p.QtyCharm != pos.DCharm)
                    {
                        this.QtyCharm = this._qtyCharm - p.QtyCharm + pos.DCharm;
                    }

                    if (p.QtyVanna != pos.DVanna)
                    {
                        this.QtyVanna = this._qtyVanna - p.QtyVanna + pos.DVanna;
                    }

                    if (p.QtyVomma != pos.DVomma)
                    {
                        this.QtyVomma = this._qtyVomma - p.QtyVomma + pos.DVomma;
                    }

                    if (p.QtySpeed != pos.DSpeed)
                    {
                        this.QtySpeed = this._qtySpeed - p.QtySpeed + pos.DSpeed;
                    }

                    if (p.QtyZomma != pos.DZomma)
                    {
                        this.QtyZomma = this._qtyZomma - p.QtyZomma + pos.DZomma;
                    }

                    // The theta totals go straight to their fields, so no notification fires until
                    // NotifyUpdate raises the theta ratios.
                    if (p._longTheta != pos.LongTheta)
                    {
                        this._longTheta = this._longTheta - p._longTheta + pos.LongTheta;
                    }

                    if (p._shortTheta != pos.ShortTheta)
                    {
                        this._shortTheta = this._shortTheta - p._shortTheta + pos.ShortTheta;
                    }

                    if (p.FloatProfitByDate != pos.FloatProfitByDate)
                    {
                        this.FloatProfitByDate = this._floatProfitByDate - p.FloatProfitByDate + pos.FloatProfitByDate;
                    }

                    if (p.FloatProfitByTrade != pos.FloatProfitByTrade)
                    {
                        this.FloatProfitByTrade = this._floatProfitByTrade - p.FloatProfitByTrade + pos.FloatProfitByTrade;
                    }

                    if (p.CloseProfitByDate != pos.DCloseProfitByDate)
                    {
                        this.CloseProfitByDate = this._closeProfitByDate - p.CloseProfitByDate + pos.DCloseProfitByDate;
                    }

                    // Computed the same way updateSummary stores it in the snapshot, so the
                    // comparison below is like for like.
                    var CPLT = pos.TodayProfit - pos.FloatProfitByDate;

                    if (p.CloseProfitByTrade != CPLT)
                    {
                        this.CloseProfitByTrade = this._closeProfitByTrade - p.CloseProfitByTrade + CPLT;
                    }

                    if (p.QtyTimeValue != pos.DTimeValue)
                    {
                        this.QtyTimeValue = this._qtyTimeValue - p.QtyTimeValue + pos.DTimeValue;
                    }

                    if (p.LongTimeValue != pos.LongTimeValue)
                    {
                        this.LongTimeValue = this._longTimeValue - p.LongTimeValue + pos.LongTimeValue;
                    }

                    if (p.ShortTimeValue != pos.ShortTimeValue)
                    {
                        this.ShortTimeValue = this._shortTimeValue - p.ShortTimeValue + pos.ShortTimeValue;
                    }

                    if (p.TodayProfit != pos.TodayProfit)
                    {
                        this.TodayProfit = this._todayProfit - p.TodayProfit + pos.TodayProfit;
                    }

                    if (p.TdBSPnL != pos.TdBSPnL)
                    {
                        this.TdBSPnL = this.TdBSPnL - p.TdBSPnL + pos.TdBSPnL;
                    }

                    if (p.TdBSTheoPnL != pos.TdBSTheoPnL)
                    {
                        this.TdBSTheoPnL = this.TdBSTheoPnL - p.TdBSTheoPnL + pos.TdBSTheoPnL;
                    }

                    if (p.YdOrgTheoPnL != pos.YdOrgTheoPnL)
                    {
                        this.YdOrgTheoPnL = this.YdOrgTheoPnL - p.YdOrgTheoPnL + pos.YdOrgTheoPnL;
                    }

                    // Quantity breakdowns are aggregated only for FutureCombination positions.
                    // Other symbol types leave TodayNetQty, TodayTotalQty, SumLongQty,
                    // SumShortQty, OpenQty and the yesterday counts untouched.
                    if (pos.SymbolType == SymbolType.FutureCombination)
                    {
                        if (p.TodayNetQty != pos.TodayNetQty)
                        {
                            this.TodayNetQty = this.TodayNetQty - p.TodayNetQty + pos.TodayNetQty;
                        }

                        if (p.TodayTotalQty != pos.TodayTotalQty)
                        {
                            this.TodayTotalQty = this.TodayTotalQty - p.TodayTotalQty + pos.TodayTotalQty;
                        }

                        if (p.SumLongQty != pos.SumLongQty)
                        {
                            this.SumLongQty = this.SumLongQty - p.SumLongQty + pos.SumLongQty;
                        }

                        if (p.SumShortQty != pos.SumShortQty)
                        {
                            this.SumShortQty = this.SumShortQty - p.SumShortQty + pos.SumShortQty;
                        }

                        // TotalQty counts both sides, e.g. 7 long and 3 short give 10, and it is
                        // recomputed from the sums rather than adjusted by a difference.
                        this.TotalQty = this.SumLongQty + this.SumShortQty;

                        if (p.OpenQty != pos.TdOpenQty)
                        {
                            this.OpenQty = this.OpenQty - p.OpenQty + pos.TdOpenQty;
                        }

                        if (p.YdLongQty != pos.YdLongQty)
                        {
                            this.YdLongQty = this.YdLongQty - p.YdLongQty + pos.YdLongQty;
                        }

                        if (p.YdShortQty != pos.YdShortQty)
                        {
                            this.YdShortQty = this.YdShortQty - p.YdShortQty + pos.YdShortQty;
                        }

                        // Stored as text: yesterday's long minus short, e.g. 4 - 6 gives "-2".
                        YdOrgNetQty = (this._ydLongQty - this._ydShortQty).ToString();
                    }

                    // Refreshing the snapshot after the adjustments matters. The next call
                    // measures its differences from these values, and without the refresh the same
                    // change would be added again.
                    _mspPositions[key].updateSummary(pos);
                }
                else
                {
                    this.Quantity = this._quantity + pos.Quantity;
                    this.WorkingLong = this._workingLong + pos.WorkingLong;
                    this.WorkingShort = this._workingShort + pos.WorkingShort;
                    this.QtyDelta = this._qtyDelta + pos.DDelta;
                    this.QtyGamma = this._qtyGamma + pos.DGamma;
                    this.QtyVega = this._qtyVega + pos.DVega;
                    this.QtyTheta = this._qtyTheta + pos.DTheta;
                    this.QtyRho = this._qtyRho + pos.DRho;
                    this.QtyCharm = this._qtyCharm + pos.DCharm;
                    this.QtyVanna = this._qtyVanna + pos.DVanna;
                    this.QtyVomma = this._qtyVomma + pos.DVomma;
                    this.QtySpeed = this._qtySpeed + pos.DSpeed;
                    this.QtyZomma = this._qtyZomma + pos.DZomma;
                    this._longTheta = this._longTheta + pos.LongTheta;
                    this._shortTheta = this._shortTheta + pos.ShortTheta;
                    this.FloatProfitByDate = this._floatProfitByDate + pos.FloatProfitByDate;
                    this.FloatProfitByTrade = this._floatProfitByTrade + pos.FloatProfitByTrade;
                    this.CloseProfitByDate = this._closeProfitByDate + pos.DCloseProfitByDate;
                    decimal CPLT = pos.TodayProfit - pos.FloatProfitByDate;
                    this.CloseProfitByTrade = this._closeProfitByTrade + CPLT;

                    this.QtyTimeValue = this._qtyTimeValue + pos.DTimeValue;
                    this.LongTimeValue = this._longTimeValue + pos.LongTimeValue;
                    this.ShortTimeValue = this._shortTimeValue + pos.ShortTimeValue;
                    this.TodayProfit = this._todayProfit + pos.TodayProfit;
                    this.TdBSPnL += pos.TdBSPnL;
                    this.TdBSTheoPnL += pos.TdBSTheoPnL;
                    this.YdOrgTheoPnL += pos.YdOrgTheoPnL;

                    if (pos.SymbolType == SymbolType.FutureCombination)
                    {
                        this.TodayNetQty = this.TodayNetQty + pos.TodayNetQty;
                        this.TodayTotalQty = this.TodayTotalQty + pos.TodayTotalQty;
                        this.SumLongQty = this.SumLongQty + pos.SumLongQty;
                        this.SumShortQty = this.SumShortQty + pos.SumShortQty;
                        this.TotalQty = this.SumLongQty + this.SumShortQty;
                        this.OpenQty = this.OpenQty + pos.TdOpenQty;
                        this.YdLongQty = this.YdLongQty + pos.YdLongQty;
                        this.YdShortQty = this.YdShortQty + pos.YdShortQty;
                        YdOrgNetQty = (this._ydLongQty - this._ydShortQty).ToString();
                    }

                    // The snapshot is a separate level-0 row; constructing it runs its own
                    // NotifyUpdate and queues alert checks for it on the dispatcher.
                    _mspPositions.Add(key, new PositionSummary(pos, 0));
                }

                // filledSum is the larger absolute net of the current and yesterday quantities.
                // For example, 10 long and 4 short give 6, and 3 and 5 yesterday give 2, so
                // filledSum is 6. With a TodayTotalQty of 9 the ratio is 9 / 6 * 100 = 150.00%. A
                // zero filledSum shows "-" instead of dividing by zero.
                int filledSum = Math.Max(Math.Abs(SumLongQty - SumShortQty), Math.Abs(_ydLongQty - _ydShortQty));
                if (filledSum != 0)
                    PosFillRatio = $"{(decimal)TodayTotalQty / filledSum * 100:0.00}%";
                else
                    PosFillRatio = "-";
            }
        }

        /// <summary>
        /// Takes one position out of a level-1 total by subtracting the stored snapshot, not the
        /// incoming values, so the total loses exactly what it had counted for that key. An unknown
        /// key, or a row at another level, leaves everything unchanged. pos supplies only the key
        /// and the symbol type, which decides whether the quantity breakdown is reduced too.
        /// </summary>
        public void RemovePositions(PositionData pos)
        {
            if (_level == 1)
            {
                var key = pos.PositionKey;

                if (this._mspPositions.ContainsKey(key))
                {
                    var p = this._mspPositions[key];
                    this.Quantity = this._quantity - p.Quantity;
                    this.WorkingLong = this._workingLong - p.WorkingLong;
                    this.WorkingShort = this._workingShort - p.WorkingShort;
                    this.QtyDelta = this._qtyDelta - p.QtyDelta;
                    this.QtyGamma = this._qtyGamma - p.QtyGamma;
                    this.QtyVega = this._qtyVega - p.QtyVega;
                    this.QtyTheta = this._qtyTheta - p.QtyTheta;
                    this.QtyRho = this._qtyRho - p.QtyRho;
                    this.QtyCharm = this._qtyCharm - p.QtyCharm;
                    this.QtyVanna = this._qtyVanna - p.QtyVanna;
                    this.QtyVomma = this._qtyVomma - p.QtyVomma;
                    this.QtySpeed = this._qtySpeed - p.QtySpeed;
                    this.QtyZomma = this._qtyZomma - p.QtyZomma;
                    this._longTheta = this._longTheta - p._longTheta;
                    this._shortTheta = this._shortTheta - p._shortTheta;
                    this.FloatProfitByDate = this._floatProfitByDate - p.FloatProfitByDate;
                    this.FloatProfitByTrade = this._floatProfitByTrade - p.FloatProfitByTrade;
                    this.CloseProfitByDate = this._closeProfitByDate - p.CloseProfitByDate;
                    this.CloseProfitByTrade = this._closeProfitByTrade - p.CloseProfitByTrade;
                    this.QtyTimeValue = this._qtyTimeValue - p.QtyTimeValue;
                    this.LongTimeValue = this._longTimeValue - p.LongTimeValue;
                    this.ShortTimeValue = this._shortTimeValue - p.ShortTimeValue;
                    this.TodayProfit = this._todayProfit - p.TodayProfit;
                    this.TdBSPnL -= p.TdBSPnL;
                    this.TdBSTheoPnL -= p.TdBSTheoPnL;
                    this.YdOrgTheoPnL -= p.YdOrgTheoPnL;
                    // The fill ratio is refreshed only in this branch; for other symbol types
                    // PosFillRatio keeps its previous text.
                    if (pos.SymbolType == SymbolType.FutureCombination)
                    {
                        this.TodayNetQty = TodayNetQty - p.TodayNetQty;
                        this.TodayTotalQty -= p.TodayTotalQty;
                        this.SumLongQty = this.SumLongQty - p.SumLongQty;
                        this.SumShortQty = this.SumShortQty - p.SumShortQty;
                        this.TotalQty = this.SumLongQty + this.SumShortQty;
                        this.OpenQty = this.OpenQty - p.OpenQty;
                        this.YdLongQty = this.YdLongQty - p.YdLongQty;
                        this.YdShortQty = this.YdShortQty - p.YdShortQty;
                        YdOrgNetQty = (this._ydLongQty - this._ydShortQty).ToString();

                        int filledSum = Math.Max(Math.Abs(SumLongQty - SumShortQty), Math.Abs(this._ydLongQty - this._ydShortQty));
                        if (filledSum > 0)
                            PosFillRatio = $"{(decimal)TodayTotalQty / filledSum * 100:0.00}%";
                        else
                            PosFillRatio = "-";
                    }
                    // Dropping the key makes a later AddPositions for it count as new and add its
                    // full values.
                    this._mspPositions.Remove(key);
                }
            }
        }

        /// <summary>
        /// Resets the row to empty totals, then calls NotifyUpdate so bound cells refresh and alert
        /// checks are queued. Greek and time-value totals are cleared at every level. Level-0 rows
        /// blank their externally filled text columns. Other rows zero the profit and quantity
        /// totals and clear the snapshot map, so the next AddPositions for each key counts as new.
        /// </summary>
        public void ClearAll()
        {
            this.QtyDelta = 0.0m;
            this.QtyGamma = 0.0m;
            this.QtyVega = 0.0m;
            this.QtyTheta = 0.0m;
            this.QtyRho = 0.0m;
            this.QtyCharm = 0.0m;
            this.QtyVanna = 0.0m;
            this.QtyVomma = 0.0m;
            this.QtySpeed = 0.0m;
            this.QtyZomma = 0.0m;
            this.QtyTimeValue = 0.0m;
            this.LongTimeValue = 0.0m;
            this.ShortTimeValue = 0.0m;
            this.OpenQty = 0;
            if (_level == 0)
            {
                this.PNL = "";
                this.TheoPNL = "";
                this.CallOI = "";
                this.PutOI = "";
                this.NetOI = "";
                this.TodayNetQty = 0;
                this.RightQty = 0;
                this.TotalQty = 0;
            }
            else
            {
                // The profit values are written to their fields, skipping their setters.
                // NotifyUpdate at level 1 then raises FloatProfitByDateString,
                // FloatProfitByTradeString, CloseProfitByTradeString and TodayProfitString, but
                // not the raw profit properties.
                this._longTheta = 0.0m;
                this._shortTheta = 0.0m;
                this._floatProfitByDate = 0.0m;
                this._floatProfitByTrade = 0.0m;
                this._closeProfitByDate = 0.0m;
                this._closeProfitByTrade = 0.0m;
                this._todayProfit = 0;
                this.TdBSPnL = 0;
                this.TdBSTheoPnL = 0;
                this.YdOrgTheoPnL = 0;
                this.Quantity = 0;
                this.WorkingLong = 0;
                this.WorkingShort = 0;
                this.TodayNetQty = 0;
                this.TodayTotalQty = 0;
                this.SumLongQty = 0;
                this.SumShortQty = 0;
                this.YdLongQty = 0;
                this.YdShortQty = 0;
                this.YdOrgNetQty = "";
                this.PosFillRatio = "-";
                // This branch needs the snapshot map, which only a level-1 constructor creates.
                this._mspPositions.Clear();
            }
            this.NotifyUpdate();
        }
    }
}
