/*
 * Holds one row of combination-order report data as strings for a data-bound grid, and raises
 * PropertyChanged when a settable column changes value. The constructor stores the raw fields and
 * maps CombSide and ExecType to the integer codes ColorSide and ColorExecType. It then fills
 * SymbolA, SymbolB, Product and ProductName from Symbol through the Common helpers. Text columns
 * such as CombSideString, ExecTypeString and ShowAccount are worked out on every read from the
 * stored fields. The setters of their source fields raise extra notifications so that bound views
 * re-read them.
 */
using System;
using System.Web;
using System.ComponentModel;

namespace Order
{
	public class CombReportData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for the given property name and does nothing when no handler is
		/// attached; the setters call it only after the stored value has actually changed.
		/// </summary>
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		/// <summary>
		/// Backing fields for the columns; the constructor overwrites each one it receives, while
		/// _SymbolA, _SymbolB, _Product and _ProductName are filled by the Common helpers instead.
		/// </summary>
		private string _BrokerID = "";
		private string _Account = "";
		private string _CombSide = "";
        private string _StatusMsg = "";
		private string _ExecType = "";
		private string _InsertTime = "";
		private string _FilledTime = "";
		private string _OptCombCode = "";
		private string _OrderID = "";
		private string _FilledID = "";
		private string _Quantity = "";
		private string _FilledQuantity = "";
		private string _Symbol = "";
        private string _SymbolA = "";
        private string _SymbolB = "";

        private string _SpreadType = "";
        private string _SpreadTypeString = "";

        private string _Product = "";
        private string _ProductName = "";

        /// <summary>
        /// Integer codes derived only in the constructor from CombSide and ExecType; later changes
        /// to those strings through their setters do not recompute them.
        /// </summary>
        private int _ColorSide = 0;
		private int _ColorExecType = 0;

		public CombReportData(
			string brokerID,
			string account,
            string combSide,
            string statusMsg,
            string execType,
            string insertTime,
			string filledTime,
			string optCombCode,
			string orderID,
			string filledID,
			string quantity,
			string filledQuantity,
            string symbol,
            string spreadType,
            string spreadTypeString)
		{
			this._BrokerID = brokerID;
			this._Account = account;
			this._CombSide = combSide;
            this._StatusMsg = statusMsg;
            this._ExecType = execType;
			this._InsertTime = insertTime;
			this._FilledTime = filledTime;
			this._OptCombCode = optCombCode;
			this._OrderID = orderID;
			this._FilledID = filledID;
			this._Quantity = quantity;
			this._FilledQuantity = filledQuantity;
			this._Symbol = symbol;
            this._SpreadType = spreadType;
            this._SpreadTypeString = spreadTypeString;

			// CombSide "1" gives ColorSide 3, "2" gives 4, and anything else, including an empty
			// string, gives 0.
			if (this._CombSide == "1") 
			{
				this._ColorSide = 3;
			}
			else if (this._CombSide == "2") 
			{
				this._ColorSide = 4;
			}
			else 
			{
				this._ColorSide = 0;
			}

			// ExecType "0" maps to 1 and "1" to 2; "-1" and any other value leave ColorExecType at
			// 0, the field's initial value.
			if (this._ExecType == "0") 
			{
				this._ColorExecType = 1;
			}
			else if (this._ExecType == "1")
			{
				this._ColorExecType = 2;
			}
			else if (this._ExecType == "-1") 
			{
				this._ColorExecType = 0;
			}

            // Must run before the next call, which reads the _SymbolA and _SymbolB that this call
            // fills through ref.
            Common.GetSymbolAB(this._Symbol, ref _SymbolA ,ref _SymbolB);

            // Product and ProductName are derived from Symbol, both legs and the two spread-type
            // fields; they are set only here, so a later Symbol assignment leaves them and the
            // legs as they were.
            Common.GetProductAndProductName(_Symbol, _SymbolA, _SymbolB, _SpreadType, _SpreadTypeString, ref _Product, ref _ProductName);
            
        }


		# region Columns

		/// <summary>
		/// Always returns an empty string; the setter drops any assigned value, so a two-way
		/// binding can write to it without effect.
		/// </summary>
		public string RowTitle
		{
			get { return ""; }
			set { }
		}

		public string BrokerID
		{
			get { return _BrokerID; }
			set { if (_BrokerID == value) return; _BrokerID = value; Notify("BrokerID"); }
		}

		public string Account
		{
			get { return _Account; }
			set { if (_Account == value) return; _Account = value; Notify("Account"); }
		}

		public string CombSide
		{
			get { return _CombSide; }
			// Also notifies CombSideString, because that column is derived from CombSide.
			set { if (_CombSide == value) return; _CombSide = value; Notify("CombSide"); Notify("CombSideString"); }
		}

		public string CombSideString
		{
			get
			{
                // Codes "1" and "2" return a localized resource for Buy or Sell; any other code,
                // including an empty one, is shown as the raw code.
                if (this.CombSide == "1")
                    return I4Framework.Func.GetResource("CombReport.k07.1", "Buy").ToString();
                else if (this.CombSide == "2")
                    return I4Framework.Func.GetResource("CombReport.k07.2", "Sell").ToString();
                else
                    return this.CombSide;
			}
			set { }
		}

        public string StatusMsg
        {
            get { return _StatusMsg; }
            // Notifies ExecTypeString as well, since the status message is appended to it.
            set { if (_StatusMsg == value) return; _StatusMsg = value; Notify("StatusMsg"); Notify("ExecTypeString"); }
		}

		public string ExecType
		{
			get { return _ExecType; }
            set { if (_ExecType == value) return; _ExecType = value; Notify("ExecType"); Notify("ExecTypeString"); }
		}

		public string ExecTypeString
		{
			get
			{
                // Builds the code, a colon, the resource for key CombReport.k08.<code>, then the
                // status message in parentheses when it is not empty; e.g. ExecType "1" with
                // StatusMsg "rejected" yields "1: " plus that resource text plus "(rejected)".
                return this.ExecType + ": " + I4Framework.Func.GetResource("CombReport.k08." + this.ExecType, "").ToString() 
                    + (this.StatusMsg == "" ? "" : "(" + this.StatusMsg + ")");
			}
			set { }
		}

		public string InsertTime
		{
			get { return _InsertTime; }
			set { if (_InsertTime == value) return; _InsertTime = value; Notify("InsertTime"); }
		}

		public string FilledTime
		{
			get { return _FilledTime; }
			set { if (_FilledTime == value) return; _FilledTime = value; Notify("FilledTime"); }
		}

		public string OptCombCode
		{
			get { return _OptCombCode; }
			set { if (_OptCombCode == value) return; _OptCombCode = value; Notify("OptCombCode"); Notify("OptCombCodeString"); }
		}

		public string OptCombCodeString
		{
			get
			{
				// Looks up a resource keyed by the combination code and passes the raw code as the
				// second argument; the OptCombCode setter notifies this column.
				return I4Framework.Func.GetResource("PositionAssembleSettingWindow.k01." + this.OptCombCode, this.OptCombCode).ToString();
			}
			set { }
		}

		public string OrderID
		{
			get { return _OrderID; }
			set { if (_OrderID == value) return; _OrderID = value; Notify("OrderID"); }
		}

		public string FilledID
		{
			get { return _FilledID; }
			set { if (_FilledID == value) return; _FilledID = value; Notify("FilledID"); }
		}

		public string Quantity
		{
			get { return _Quantity; }
			set { if (_Quantity == value) return; _Quantity = value; Notify("Quantity"); }
		}

		public string FilledQuantity
		{
			get { return _FilledQuantity; }
			set { if (_FilledQuantity == value) return; _FilledQuantity = value; Notify("FilledQuantity"); }
		}

		public string Symbol
		{
			get { return _Symbol; }
			set { if (_Symbol == value) return; _Symbol = value; Notify("Symbol");}
		}

        public string SymbolA
        {
            get { return _SymbolA; }
            set { if (_SymbolA == value) return; _SymbolA = value; Notify("SymbolA"); }
        }
		
        public string SymbolB
        {
            get { return _SymbolB; }
            set { if (_SymbolB == value) return; _SymbolB = value; Notify("SymbolB"); }
        }

        public string Product
        {
            get { return _Product; }
            set { if (_Product == value) return; _Product = value; Notify("Product");}
        }

        public string ProductName
        {
            get { return _ProductName; }
            set { if (_ProductName == value) return; _ProductName = value; Notify("ProductName"); }
        }

        /// <summary>
        /// Computed on each read and raises no notification of its own, so changing BrokerID or
        /// Account does not refresh a bound view of it.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                // Resolution order: a display name registered for "BrokerID-Account" wins. Next,
                // accounts starting with "1998_" or "1999_" are shown whole. Otherwise the text
                // after the first hyphen is shown, e.g. "X-123" gives "123" and "X-1-2" gives "1",
                // while an account with no hyphen is shown unchanged.
                if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(this.BrokerID + "-" + this.Account))
                    return ToggleButtons.dict_brokerAcc_showName[this.BrokerID + "-" + this.Account];
                else if (this.Account.StartsWith("1998_") || this.Account.StartsWith("1999_"))
                    return this.Account;
                else
                {
                    var tmp = this.Account.Split(new char[] { '-' });
                    if (tmp.Length > 1)
                        return tmp[1];
                    else
                        return this.Account;
                }
            }
            set
            {
            }
        }
        public int ColorSide
		{
			get { return _ColorSide; }
			set { if (_ColorSide == value) return; _ColorSide = value; Notify("ColorSide"); }
		}

		public int ColorExecType
		{
			get { return _ColorExecType; }
			set { if (_ColorExecType == value) return; _ColorExecType = value; Notify("ColorExecType"); }
		}
		# endregion;
	}
}
