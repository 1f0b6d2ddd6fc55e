/*
 * Holds one displayed text value plus a change value, and works out the brush used to draw them.
 * The ValueChange setter colours the cell by the sign of the change text. When
 * EnableValueChangeString is on, the Value setter passes each new value and the previous one to
 * TCoreAPI.Util.GetPriceChangeStringAndColor, which fills ValueChangeString and picks a colour.
 * Whichever setter runs last decides ForegroundColor.
 */
using OptionsMatrix;
using OptionsMatrix.Views;
using System.Windows;
using System.Windows.Media;

namespace OptionsMatrix.DataStruct
{
    public class Cell : SharedSizeGroupModel
    {
        protected string _Value = null;
        protected string _ValueChange = null;
        protected string _ValueChangeString = null;
        /// <summary>
        /// Starts white until one of the setters picks a colour.
        /// </summary>
        protected Brush _ForegroundColor = OptionsMatrixView.brush_white;

        public bool EnableValueChangeString = false;

        /// <summary>
        /// Any value other than 0 takes the buy and sell branch of the ValueChange setter, not only
        /// 1.
        /// </summary>
        public int ValueChangeType = 0;//0:value change up down 1:value change by or sel

        public Cell()
        {
        }

        /// <summary>
        /// The last value seen while change tracking is on. When it is empty, the next value is
        /// stored as a first value and produces no change string and no colour.
        /// </summary>
        private string old_value = "";

        public virtual string Value
        {
            get
            {
                return this._Value;
            }
            set
            {
                // Nothing below runs when the value is unchanged, so repeating the same price
                // keeps the current change string and colour.
                if (SetProperty(ref this._Value, value))
                {
                    if (!this.EnableValueChangeString)
                        return;

                    if (string.IsNullOrEmpty(old_value))
                    {
                        old_value = this._Value;
                    }
                    else
                    {
                        string o_p = old_value, n_p = this._Value;

                        int color = 0;
                        string str = "";
                        TCoreAPI.Util.GetPriceChangeStringAndColor(o_p, n_p, ref str, ref color);

                        // A negative colour code leaves both ValueChangeString and the brush as
                        // they were. Codes 0, 1 and 2 map to the par, up and down brushes, and any
                        // other non-negative code updates only the string.
                        if (color >= 0)
                        {
                            ValueChangeString = str;

                            if (color == 0)
                                ForegroundColor = OptionsMatrixView.brush_par;
                            else if (color == 1)
                                ForegroundColor = OptionsMatrixView.brush_up;
                            else if (color == 2)
                                ForegroundColor = OptionsMatrixView.brush_down;
                        }

                        // Setting Value to null or empty stores an empty old value, so the next
                        // value starts a fresh comparison.
                        old_value = this._Value;
                    }
                }
            }
        }

        public virtual string ValueChangeString
        {
            get
            {
                return this._ValueChangeString;
            }
            set
            {
                SetProperty(ref this._ValueChangeString, value);
            }
        }

        public virtual string ValueChange
        {
            get
            {
                return this._ValueChange;
            }
            set
            {
                // The colour is recomputed even when SetProperty reports no change, because the
                // result of SetProperty is not checked here.
                this.SetProperty(ref this._ValueChange, value);

                if (ValueChangeType == 0)
                {
                    // Only the exact text "0" counts as flat. "0.00" has no leading minus, so it
                    // gets the up or buy brush, while "-0.5" gets the down or sell brush.
                    if (string.IsNullOrEmpty(this._ValueChange) || this._ValueChange == "0")
                    {
                        this.ForegroundColor = OptionsMatrixView.brush_par;
                    }
                    else if (this._ValueChange.StartsWith("-"))
                    {
                        this.ForegroundColor = OptionsMatrixView.brush_down;
                    }
                    else
                    {
                        this.ForegroundColor = OptionsMatrixView.brush_up;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(this._ValueChange) || this._ValueChange == "0")
                    {
                        this.ForegroundColor = OptionsMatrixView.brush_par;
                    }
                    else if (this._ValueChange.StartsWith("-"))
                    {
                        this.ForegroundColor = OptionsMatrixView.brush_sell;
                    }
                    else
                    {
                        this.ForegroundColor = OptionsMatrixView.brush_buy;
                    }
                }
            }
        }

        public virtual Brush ForegroundColor
        {
            get { return this._ForegroundColor; }
            // Only the two setters above change the colour; code outside the class can only read
            // it.
            private set { SetProperty(ref this._ForegroundColor, value); }
        }

        /// <summary>
        /// An empty hook; QuoteCell overrides it to raise its ValueChanged event.
        /// </summary>
        protected virtual void OnValueChanging(string oldValue, string newValue)
        {
        }
    }
}
