/*
 * Holds one account's margin summary figures as decimals for data binding, each paired with a
 * read-only string form that is rebuilt from the decimal on every read. Each decimal setter
 * ignores an unchanged value; otherwise it stores the new one and raises PropertyChanged for both
 * the decimal and its string name, so bound views refresh both. All string forms go through
 * DecimalConverttoString. That method prints a dash for the long.MinValue sentinel and otherwise
 * formats by the shared Common.isDecimal setting.
 */
using CommonControl;
using System;
using System.Windows.Controls;

namespace Order
{
    #region SumMarginData
    public class SumMarginData : System.ComponentModel.INotifyPropertyChanged
    {
        #region PropertyChangedEventHandler NotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is subscribed, so an instance with
        /// no bound view can still be updated without a null reference.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Raises change events for the decimal and string names of six pairs without altering any
        /// value. The string forms also depend on Common.isDecimal, which no setter watches, so
        /// calling this is how bound views pick up a changed format.
        /// </summary>
        public void NotifyAll()
        {
            Notify("GrossPLString");
            Notify("GrossPL");

            Notify("Commission");
            Notify("CommissionString");

            Notify("Dynamic");
            Notify("DynamicString");

            Notify("OTEnPL");
            Notify("OTEnPLString");

            Notify("NetLiquidityValue");
            Notify("NetLiquidityValueString");

            Notify("FloatProfitByTradeString");
            Notify("FloatProfitByTrade");
        }
        #endregion

        #region Parameters
        private decimal _GrossPL;
        private decimal _Commission;
        private decimal _Dynamic;
        private decimal _OTEnPL;
        private decimal _NetLiquidityValue;
        /// <summary>
        /// Both floating-profit fields start at long.MinValue, a sentinel that
        /// DecimalConverttoString shows as "-" until a real value is assigned. The other fields
        /// start at zero and so show a formatted zero, such as "0.00".
        /// </summary>
        private decimal _FloatProfitByTrade = long.MinValue;
        private decimal _FloatProfitByDate = long.MinValue;
        #endregion

        #region Properties
        #region 平倉損益
        public decimal GrossPL
        {
            get { return this._GrossPL; }
            set
            {
                // Returning early on an equal value means no change event fires, so reassigning
                // the same number never triggers a needless view refresh.
                if (value == this._GrossPL)
                    return;
                this._GrossPL = value;
                this.Notify("GrossPLString");
                this.Notify("GrossPL");
            }
        }
        public String GrossPLString
        {
            get { return DecimalConverttoString(this._GrossPL); }
            set
            {
            }
        }
        #endregion
        #region 佣金
        public decimal Commission
        {
            get { return this._Commission; }
            set
            {
                if (value == this._Commission)
                    return;
                this._Commission = value;
                this.Notify("Commission");
                this.Notify("CommissionString");
            }
        }
        public String CommissionString
        {
            get { return DecimalConverttoString(_Commission); }
            set
            {

            }
        }
        #endregion
        #region 權利金
        public decimal Dynamic
        {
            get { return this._Dynamic; }
            set
            {
                if (value == this._Dynamic)
                    return;
                this._Dynamic = value;
                this.Notify("Dynamic");
                this.Notify("DynamicString");
            }
        }
        public String DynamicString
        {
            get { return DecimalConverttoString(this._Dynamic); }
            set
            {
            }
        }
        #endregion
        #region OTEnPL
        public decimal OTEnPL
        {
            get { return this._OTEnPL; }
            set
            {
                if (value == this._OTEnPL)
                    return;
                this._OTEnPL = value;
                this.Notify("OTEnPL");
                this.Notify("OTEnPLString");
            }
        }
        public String OTEnPLString
        {
            get { return DecimalConverttoString(this._OTEnPL); }
            set
            {
            }
        }
        #endregion
        #region 淨資產
        public decimal NetLiquidityValue
        {
            get { return this._NetLiquidityValue; }
            set
            {
                if (value == this._NetLiquidityValue)
                    return;
                this._NetLiquidityValue = value;
                this.Notify("NetLiquidityValue");
                this.Notify("NetLiquidityValueString");
            }
        }
        public String NetLiquidityValueString
        {
            get { return DecimalConverttoString(this._NetLiquidityValue); }
            set
            {
            }
        }
        #endregion
        #region 浮動損益
        public decimal FloatProfitByTrade
        {
            get { return this._FloatProfitByTrade; }
            set
            {
                if (value == this._FloatProfitByTrade)
                    return;
                this._FloatProfitByTrade = value;
                this.Notify("FloatProfitByTradeString");
                this.Notify("FloatProfitByTrade");
            }
        }

        /// <summary>
        /// Same pattern as FloatProfitByTrade. Its string name is notified here, but NotifyAll does
        /// not include this pair.
        /// </summary>
        public decimal FloatProfitByDate
        {
            get { return _FloatProfitByDate; }
            set
            {
                if (value == this._FloatProfitByDate)
                    return;
                this._FloatProfitByDate = value;
                Notify("FloatProfitByDateString");
                Notify("FloatProfitByDate");
            }
        }

        /// <summary>
        /// The setter discards what is assigned; the text always comes from the decimal field.
        /// </summary>
        public String FloatProfitByTradeString
        {
            get { return DecimalConverttoString(this._FloatProfitByTrade); }
            set
            {
            }
        }

        public String FloatProfitByDateString
        {
            get { return this.DecimalConverttoString(this._FloatProfitByDate); }
            set { }
        }
        #endregion
        #endregion

        #region Function
        /// <summary>
        /// Turns a figure into display text using the current culture's N formats. For example,
        /// 1234.56 becomes "1,234.56" under plain "N" with a culture using comma groups and two
        /// decimals, or "1,235" under "N0".
        /// </summary>
        public String DecimalConverttoString(decimal deci)
        {
            // long.MinValue converts exactly to decimal, so only the untouched sentinel, or that
            // exact number assigned later, prints as "-".
            if (deci == long.MinValue)
                return "-";

            // The string "1" selects whole-number output. Any other value, including null, falls
            // through to the culture's default number of decimal places.
            if (Common.isDecimal == "1")
                return deci.ToString("N0");
            else
                return deci.ToString("N");
        }
        #endregion
    }
    #endregion
}
