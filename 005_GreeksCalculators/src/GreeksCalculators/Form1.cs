/*
 * Holds the inputs and results of an option Greeks calculation as strings so that WinForms
 * controls can bind to them and refresh when they change. Each setter ignores a value equal to the
 * current one and otherwise stores it and raises PropertyChanged. The Greek and theory setters
 * raise the event under the matching strShow name. Those read-only strShow properties build a
 * caption from GetResource plus the stored value, so labels bound to them redraw with the new
 * number. ErrorCode lists numbered error categories next to the data class.
 */
using GreeksCalculators;
using Newtonsoft.Json;
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Windows.Forms;
using TCoreAPI;
using TCQuoteWrapperAPILib;

namespace GreeksCalculators
{
    /// <summary>
    /// A binding source learns of changes only through PropertyChanged. Every setter below funnels
    /// through Notify, so an assignment that skips its setter by writing a field directly refreshes
    /// nothing.
    /// </summary>
    public class RequestData : INotifyPropertyChanged
    {
        //通知widgets更新畫面
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with this instance as sender and the given name. When nothing has
        /// subscribed the event is null and the call does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                // The name passed in must match a public property name exactly, or bound controls
                // will not re-read any value.
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Inputs start as empty strings rather than null, so bound text boxes show blank and the
        /// equality checks in the setters compare real strings.
        /// </summary>
        private string _strSymbol = "";
        private string _strEndDate = "";//交割日期
        private string _strTradingPrice = "";
        private string _strTradingPriceTickSize = "";
        private string _strTargetPrice = "";
        private string _strTargetPriceTickSize = "";
        private string _strIV = "";
        private string _strRate = "";
        private string _strLeftDate = "";
        private string _strCP = "";
        private string _strTargetSymbol = "";
        private string _strStrikePrice = "";
        /// <summary>
        /// Outputs start as "--", so before any result is set the composed display reads, for
        /// example, the caption, two spaces, then "--".
        /// </summary>
        private string _strDelta = "--";
        private string _strGamma = "--";
        private string _strTheta = "--";
        private string _strVega = "--";
        private string _strRho = "--";
        private string _strTheory = "--";

        public RequestData() { }
        public string strSymbol
        {
            get { return _strSymbol; }
            set
            {
                // String equality is by value. Assigning the same text again returns early and
                // raises no event, which avoids redundant control refreshes.
                if (_strSymbol == value) { return; }
                _strSymbol = value;
                Notify("strSymbol");
            }
        }

        public string strCP
        {
            get { return _strCP; }
            set
            {
                if (_strCP == value) { return; }
                _strCP = value;
                Notify("strCP");
            }
        }
        //交割日期
        public string strEndDate
        {
            get { return _strEndDate; }
            set
            {
                if (_strEndDate == value) { return; }
                _strEndDate = value;
                Notify("strEndDate");
            }
        }
        public string strLeftDate
        {
            get { return _strLeftDate; }
            set
            {
                if (_strLeftDate == value) { return; }
                _strLeftDate = value;
                Notify("strLeftDate");
            }
        }
        public string strTradingPrice
        {
            get { return _strTradingPrice; }
            set
            {
                if (_strTradingPrice == value) { return; }
                _strTradingPrice = value;
                Notify("strTradingPrice");
            }
        }
        public string strStrikePrice
        {
            get { return _strStrikePrice; }
            set
            {
                if (_strStrikePrice == value) { return; }
                _strStrikePrice = value;
                Notify("strStrikePrice");
            }
        }
        public string strIV
        {
            get { return _strIV; }
            set
            {
                if (_strIV == value) { return; }
                _strIV = value;
                Notify("strIV");
            }
        }
        public string strRate
        {
            get { return _strRate; }
            set
            {
                if (_strRate == value) { return; }
                _strRate = value;
                Notify("strRate");
            }
        }
        public string strTradingPriceTickSize
        {
            get { return _strTradingPriceTickSize; }
            set
            {
                if (_strTradingPriceTickSize == value) { return; }
                _strTradingPriceTickSize = value;
                Notify("strTradingPriceTickSize");
            }
        }
        public string strTargetSymbol
        {
            get { return _strTargetSymbol; }
            set
            {
                if (_strTargetSymbol == value) { return; }
                _strTargetSymbol = value;
                Notify("strTargetSymbol");
            }
        }
        public string strTargetPriceTickSize
        {
            get { return _strTargetPriceTickSize; }
            set
            {
                if (_strTargetPriceTickSize == value) { return; }
                _strTargetPriceTickSize = value;
                Notify("strTargetPriceTickSize");
            }
        }
        public string strTargetPrice
        {
            get { return _strTargetPrice; }
            set
            {
                if (_strTargetPrice == value) { return; }
                _strTargetPrice = value;
                Notify("strTargetPrice");
            }
        }
        public string strDelta
        {
            get { return _strDelta; }
            set
            {
                if (_strDelta == value) { return; }
                _strDelta = value;
                // The event carries "strShowDelta", not "strDelta". A control bound to
                // strShowDelta re-reads that getter, which reads _strDelta. A control bound to
                // strDelta itself gets no notification from this setter. The other Greek and
                // theory setters follow the same pattern.
                Notify("strShowDelta");
            }
        }
        public string strGamma
        {
            get { return _strGamma; }
            set
            {
                if (_strGamma == value) { return; }
                _strGamma = value;
                Notify("strShowGamma");
            }
        }
        public string strTheta
        {
            get { return _strTheta; }
            set
            {
                if (_strTheta == value) { return; }
                _strTheta = value;
                Notify("strShowTheta");
            }
        }
        public string strVega
        {
            get { return _strVega; }
            set
            {
                if (_strVega == value) { return; }
                _strVega = value;
                Notify("strShowVega");
            }
        }
        public string strRho
        {
            get { return _strRho; }
            set
            {
                if (_strRho == value) { return; }
                _strRho = value;
                Notify("strShowRho");
            }
        }
        public string strTheory
        {
            get { return _strTheory; }
            set
            {
                if (_strTheory == value) { return; }
                _strTheory = value;
                // Setting strTheory refreshes bindings on strShowTheory only, in the same way as
                // the Greek setters above.
                Notify("strShowTheory");
            }
        }
        /// <summary>
        /// Builds display text fresh on every read: the string returned by GetResource for the key,
        /// two spaces, then the raw value. For example, if the call returns "Delta:" and _strDelta
        /// is "0.52", the result is "Delta:  0.52". The property has no setter, so it changes only
        /// through strDelta.
        /// </summary>
        public string strShowDelta { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k06", "Delta:").ToString() + "  " + _strDelta; } }
        public string strShowGamma { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k07", "Gamma:").ToString() + "  " + _strGamma; } }
        public string strShowTheta { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k08", "Theta:").ToString() + "  " + _strTheta; } }
        public string strShowVega { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k09", "Vega:").ToString() + "  " + _strVega; } }
        public string strShowRho { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k10", "Rho:").ToString() + "  " + _strRho; } }
        /// <summary>
        /// Same composition as the Greek captions, using the theory value with its own resource
        /// key.
        /// </summary>
        public string strShowTheory { get { return I4Framework.Func.GetResource("GreeksCalculator.Title.k11", "理論價格:").ToString() + "  " + _strTheory; } }
    }

    /// <summary>
    /// Members are numbered from 1, so default(ErrorCode), which is 0, matches no named member and
    /// can be told apart from every listed category.
    /// </summary>
    public enum ErrorCode
    {
        TradingPriceError = 1,
        TargetPriceError = 2,
        IVError = 3,
        RateError = 4,
        EndDateError = 5,
        OtherError = 6,
    }
}
