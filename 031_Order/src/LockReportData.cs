/*
 * Holds one row of lock-report data as strings for a bound grid, covering login, broker, account,
 * symbol, order and exchange identifiers, timestamps and status codes. The constructor stores
 * every field and fetches ProductName for the symbol through TCoreAPI.Util, and the Symbol setter
 * repeats that lookup so the name follows later symbol changes. ActionTypeString and
 * LockStatusString turn stored codes into resource text on each read, and ShowAccount picks a
 * display form of the account. Setters raise PropertyChanged only when the new value differs.
 */
using System;
using System.Web;
using System.ComponentModel;

namespace Order
{
	public class LockReportData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for the given name only when a handler is attached.
		/// </summary>
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		/// <summary>
		/// Backing fields start empty; _ProductName is the only one not taken from a constructor
		/// argument.
		/// </summary>
		private string _LoginID = "";
		private string _UserName = "";
		private string _BrokerID = "";
		private string _BrokerName = "";
		private string _Account = "";
		private string _AccountName = "";
		private string _Symbol = "";
		private string _Volume = "";
		private string _OrderID = "";
		private string _ActionType = "";
		private string _ExchangeID = "";
		private string _ExchangeInstID = "";
		private string _InsertDate = "";
		private string _InsertTime = "";
		private string _UpdateTime = "";
		private string _ExecResult = "";
		private string _StatusMsg = "";
		private string _LockStatus = "";
		private string _ProductName = "";

		public LockReportData(
			string loginID,
			string userName,
			string brokerID,
			string brokerName,
			string account,
			string accountName,
			string symbol,
			string volume,
			string orderID,
			string actionType,
			string exchangeID,
			string exchangeInstID,
			string insertDate,
			string insertTime,
			string updateTime,
			string execResult,
			string statusMsg,
			string lockStatus)
		{
			this._LoginID = loginID;
			this._UserName = userName;
			this._BrokerID = brokerID;
			this._BrokerName = brokerName;
			this._Account = account;
			this._AccountName = accountName;
			this._Symbol = symbol;
			this._Volume = volume;
			this._OrderID = orderID;
			this._ActionType = actionType;
			this._ExchangeID = exchangeID;
			this._ExchangeInstID = exchangeInstID;
			this._InsertDate = insertDate;
			this._InsertTime = insertTime;
			this._UpdateTime = updateTime;
			this._ExecResult = execResult;
			this._StatusMsg = statusMsg;
			this._LockStatus = lockStatus;
			// Depends on _Symbol having been assigned above.
			this._ProductName = TCoreAPI.Util.GetSymbolName(this._Symbol);
		}

		# region Columns

		/// <summary>
		/// Always empty; writes are ignored.
		/// </summary>
		public string RowTitle
		{
			get { return ""; }
			set { }
		}
		public string LoginID
		{
			get { return _LoginID; }
			set { if (_LoginID == value) return; _LoginID = value; Notify("LoginID"); }
		}
		public string UserName
		{
			get { return _UserName; }
			set { if (_UserName == value) return; _UserName = value; Notify("UserName"); }
		}
		public string BrokerID
		{
			get { return _BrokerID; }
			set { if (_BrokerID == value) return; _BrokerID = value; Notify("BrokerID"); }
		}
		public string BrokerName
		{
			get { return _BrokerName; }
			set { if (_BrokerName == value) return; _BrokerName = value; Notify("BrokerName"); }
		}
		public string Account
		{
			get { return _Account; }
			set { if (_Account == value) return; _Account = value; Notify("Account"); }
		}
		public string AccountName
		{
			get { return _AccountName; }
			set { if (_AccountName == value) return; _AccountName = value; Notify("AccountName"); }
		}
		public string Symbol
		{
			get { return _Symbol; }
			// After notifying Symbol, assigns ProductName through its property, so a changed name
			// raises its own ProductName notification and an unchanged name raises none.
			set { if (_Symbol == value) return; _Symbol = value; Notify("Symbol"); ProductName = TCoreAPI.Util.GetSymbolName(this.Symbol); }
		}
		public string Volume
		{
			get { return _Volume; }
			set { if (_Volume == value) return; _Volume = value; Notify("Volume"); }
		}
		public string OrderID
		{
			get { return _OrderID; }
			set { if (_OrderID == value) return; _OrderID = value; Notify("OrderID"); }
		}
		public string ActionType
		{
			get { return _ActionType; }
			set { if (_ActionType == value) return; _ActionType = value; Notify("ActionType"); }
		}
		public string ActionTypeString
		{
			get
			{
				// The resource key is LockReport.k04. followed by the action code, with the raw
				// code as the second argument; the ActionType setter does not notify this column.
				return I4Framework.Func.GetResource("LockReport.k04." + this.ActionType, this.ActionType).ToString();
			}
			set { }
		}
		public string ExchangeID
		{
			get { return _ExchangeID; }
			set { if (_ExchangeID == value) return; _ExchangeID = value; Notify("ExchangeID"); }
		}
		public string ExchangeInstID
		{
			get { return _ExchangeInstID; }
			set { if (_ExchangeInstID == value) return; _ExchangeInstID = value; Notify("ExchangeInstID"); }
		}
		public string InsertDate
		{
			get { return _InsertDate; }
			set { if (_InsertDate == value) return; _InsertDate = value; Notify("InsertDate"); }
		}
		public string InsertTime
		{
			get { return _InsertTime; }
			set { if (_InsertTime == value) return; _InsertTime = value; Notify("InsertTime"); }
		}
		public string UpdateTime
		{
			get { return _UpdateTime; }
			set { if (_UpdateTime == value) return; _UpdateTime = value; Notify("UpdateTime"); }
		}
		public string ExecResult
		{
			get { return _ExecResult; }
			set { if (_ExecResult == value) return; _ExecResult = value; Notify("ExecResult"); }
		}
		public string StatusMsg
		{
			get { return _StatusMsg; }
			set { if (_StatusMsg == value) return; _StatusMsg = value; Notify("StatusMsg"); }
		}
		public string LockStatus
		{
			get { return _LockStatus; }
			// Also notifies LockStatusString, which is derived from this code.
			set { if (_LockStatus == value) return; _LockStatus = value; Notify("LockStatus"); Notify("LockStatusString"); }
		}
		public string LockStatusString
		{
			get
			{
				// The resource key is LockReport.k06. followed by the lock status code, with the
				// raw code passed as the second argument.
				return I4Framework.Func.GetResource("LockReport.k06." + this.LockStatus, this.LockStatus).ToString();
			}
			set { }
		}
		/// <summary>
		/// Same resolution as the combination report row: first the display-name dictionary entry
		/// for "BrokerID-Account", then accounts with the "1998_" or "1999_" prefix shown whole,
		/// otherwise the part after the first hyphen when one exists. Computed on each read without
		/// notification.
		/// </summary>
		public string ShowAccount
		{
			get
			{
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
			set { }
		}
		public string ProductName
		{
			get { return _ProductName; }
			set { if (_ProductName == value) return; _ProductName = value; Notify("ProductName"); }
		}
		# endregion;
	}
}
