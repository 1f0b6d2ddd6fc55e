/*
 * Models one account/connection row for a WPF list and raises PropertyChanged so bound controls
 * update. Stored values such as Status, LightStatus, AccountStatus, AccountType and BrokerType are
 * kept in fields, and each setter notifies its own name plus the names of the read-only properties
 * derived from it. The derived properties recompute their brush, text or Visibility on every get
 * from those fields and from global settings, and their setters discard the value. The constructor
 * fills the fields directly and preselects a broker from a comma-separated BrokerID list. Changing
 * Status also pushes a refresh to ConnectionWindow.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using I4Framework;

namespace APPManager.SystemManager
{
    public class ConnectionData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when no handler is attached.
        /// The names passed in must match property names exactly, because bindings match on the
        /// string.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// brokerId must not be null, because it is searched and split below. Example: brokerId
        /// "A,B,C" with UseLastBrokerID not "0" first selects "A". If dict_last_acc_broker maps
        /// inventorId to "B", the selection becomes "B". A remembered "D" is not in the list, so it
        /// is ignored and "A" stays.
        /// </summary>
        public ConnectionData(string brokerId, string inventorId, string inventorName, int status)
        {
            // Unless dataobj is replaced later, it returns the row itself.
            _dataobj = this;

            _BrokerID = brokerId;
            _InventorID = inventorId;
            _InventorName = inventorName;
            // Values go straight into fields, so no notifications fire and the Status setter's
            // calls into ConnectionWindow do not run during construction.
            _Status = status;

            var selectID = "";
            // Any value other than "0" turns on preselection. With "0", selectID stays empty even
            // when a last-used broker is remembered for this investor.
            var value = Func.GetAppGlobalPermanentData("UseLastBrokerID", "1");
            if (value != "0")
            {
                selectID = _BrokerID;
                if (_BrokerID.IndexOf(",") > 0)
                {
                    selectID = _BrokerID.Split(',')[0];
                }
            }
            string last_broker = "";
            // The lookup is keyed by investor id. The remembered broker must equal one whole
            // element of the comma-split list to be chosen.
            if (TradeAccount.dict_last_acc_broker.TryGetValue(_InventorID, out last_broker))
            {
                var arr = _BrokerID.Split(',').ToList();
                if (last_broker != "" && arr.Contains(last_broker))
                {
                    if (value != "0")
                    {
                        selectID = last_broker;
                    }
                }
            }

            // Assigned through the field, so no SelectBrokerID notification is raised here.
            _SelectBrokerID = selectID;
        }

        private string _Password = "";
        private string _Password_Quote = "";
        private string _SelectBrokerID = "";
        private string _BrokerID = "";
        private string _BrokerName = "";
        private string _InventorID = "";
        private string _InventorID_Quote = "";
        private string _InventorName = "";
        private int _BrokerType = 0;
        private int _Status = 0;
        private int _AccountStatus = 0;
        private string _Type = "";
        private string _AccountType = "";
        private string _Level = "";
        private string _NeedQuotePwd = "";
        private int _AutoLogin = 0;
        private int _AutoCheckSettlement = 0;
        private bool _CanDelete = true;
        private bool _QuoteEnable = true;
        private bool _QuoteChecked = false;
        /// <summary>
        /// Starts at 1 with every Enable* flag true. That is the same state the LightStatus setter
        /// produces for any non-zero value.
        /// </summary>
        private int _LightStatus = 1;
        private bool _EnableReserveInfo = true;
        private bool _EnableSetting = true;
        private bool _EnableDelete = true;
        private bool _EnableChangePwd = true;
        private bool _EnableAutoLogin = true;

        private object _dataobj;
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                _dataobj = value;
            }
        }

        /// <summary>
        /// Always reads as an empty string, and assignments are dropped.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set
            {
            }
        }

        /// <summary>
        /// LightColor and LightVisibility are computed from this value, so they are notified with
        /// it. Setting 0 turns off all five Enable* flags, and any other value turns them back on.
        /// Assigning the current value returns early, so the flags are not reasserted then.
        /// </summary>
        public int LightStatus
        {
            get { return _LightStatus; }
            set
            {
                if (_LightStatus == value)
                    return;
                _LightStatus = value;
                Notify("LightStatus");
                Notify("LightColor");
                Notify("LightVisibility");
                if (_LightStatus == 0)
                {
                    // Each flag is set through its property, so every flag that actually changes
                    // raises its own notification.
                    EnableReserveInfo = false;
                    EnableSetting = false;
                    EnableDelete = false;
                    EnableChangePwd = false;
                    EnableAutoLogin = false;
                }
                else
                {
                    EnableReserveInfo = true;
                    EnableSetting = true;
                    EnableDelete = true;
                    EnableChangePwd = true;
                    EnableAutoLogin = true;
                }
            }
        }
        /// <summary>
        /// 0 gives StatusBar's red brush and 1 its green brush. Any other LightStatus falls through
        /// to gray.
        /// </summary>
        public SolidColorBrush LightColor
        {
            get
            {
                if (LightStatus == 0)
                    return StatusBar.brush_red;
                else if (LightStatus == 1)
                    return StatusBar.brush_green;
                return Brushes.Gray;
            }
            set
            {
            }
        }
        /// <summary>
        /// Visible only for LightStatus 0. Hidden, not Collapsed, is returned otherwise, so the
        /// element still takes up its layout space.
        /// </summary>
        public Visibility LightVisibility
        {
            get
            {
                if (LightStatus == 0)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
            set
            {
            }
        }
        public bool EnableReserveInfo
        {
            get { return _EnableReserveInfo; }
            set
            {
                if (_EnableReserveInfo == value)
                    return;
                _EnableReserveInfo = value;
                Notify("EnableReserveInfo");
            }
        }
        public bool EnableSetting
        {
            get { return _EnableSetting; }
            set
            {
                if (_EnableSetting == value)
                    return;
                _EnableSetting = value;
                Notify("EnableSetting");
            }
        }
        public bool EnableDelete
        {
            get { return _EnableDelete; }
            set
            {
                if (_EnableDelete == value)
                    return;
                _EnableDelete = value;
                Notify("EnableDelete");
            }
        }
        public bool EnableChangePwd
        {
            get { return _EnableChangePwd; }
            set
            {
                if (_EnableChangePwd == value)
                    return;
                _EnableChangePwd = value;
                Notify("EnableChangePwd");
            }
        }
        public bool EnableAutoLogin
        {
            get { return _EnableAutoLogin; }
            set
            {
                if (_EnableAutoLogin == value)
                    return;
                _EnableAutoLogin = value;
                Notify("EnableAutoLogin");
            }
        }
        public string NeedQuotePwd
        {
            get { return _NeedQuotePwd; }
            set
            {
                if (_NeedQuotePwd == value)
                    return;
                _NeedQuotePwd = value;
                Notify("NeedQuotePwd");
            }
        }
        public string Level
        {
            get { return _Level; }
            set
            {
                if (_Level == value)
                    return;
                _Level = value;
                Notify("Level");
            }

        }
        /// <summary>
        /// VisibilityAutoSettlement reads AccountType, so it is notified here too.
        /// </summary>
        public string AccountType
        {
            get { return _AccountType; }
            set
            {
                if (_AccountType == value)
                    return;
                _AccountType = value;
                Notify("AccountType");
                Notify("VisibilityAutoSettlement");
            }

        }

        /// <summary>
        /// 帳號審核狀態
        /// </summary>
        public int AccountStatus
        {
            // LoginEnabled, LoginButtonContent and InfoVisibility branch on this value, so each
            // change notifies all three.
            get { return _AccountStatus; }
            set
            {
                if (_AccountStatus == value)
                    return;

                _AccountStatus = value;
                Notify("AccountStatus");
                Notify("LoginEnabled");
                Notify("LoginButtonContent");
                Notify("InfoVisibility");
            }
        }
        public string Type
        {
            get { return _Type; }
            set
            {
                if (_Type == value)
                    return;
                _Type = value;
                Notify("Type");
            }
        }
        public string BrokerName
        {
            get { return _BrokerName; }
            set
            {
                if (_BrokerName == value)
                    return;
                _BrokerName = value;
                Notify("BrokerName");
            }
        }
        /// <summary>
        /// VisibilityAutoSettlement reads BrokerType, so it is notified here too.
        /// </summary>
        public int BrokerType
        {
            get { return _BrokerType; }
            set
            {
                if (_BrokerType == value)
                    return;
                _BrokerType = value;
                Notify("BrokerType");
                Notify("VisibilityAutoSettlement");
            }
        }
        /// <summary>
        /// Changing the broker list here does not recompute SelectBrokerID. That choice is made
        /// only in the constructor.
        /// </summary>
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value)
                    return;
                _BrokerID = value;
                Notify("BrokerID");
            }
        }
        public string SelectBrokerID
        {
            get { return _SelectBrokerID; }
            set
            {
                if (_SelectBrokerID == value)
                    return;
                _SelectBrokerID = value;
                Notify("SelectBrokerID");
            }
        }
        public string Password
        {
            get { return _Password; }
            set
            {
                if (_Password == value)
                    return;
                _Password = value;
                Notify("Password");
            }
        }
        public string Password_Quote
        {
            get { return _Password_Quote; }
            set
            {
                if (_Password_Quote == value)
                    return;
                _Password_Quote = value;
                Notify("Password_Quote");
            }
        }
        public string InventorID
        {
            get { return _InventorID; }
            set
            {
                if (_InventorID == value)
                    return;
                _InventorID = value;
                Notify("InventorID");
            }
        }
        public string InventorID_Quote
        {
            get { return _InventorID_Quote; }
            set
            {
                if (_InventorID_Quote == value)
                    return;
                _InventorID_Quote = value;
                Notify("InventorID_Quote");
            }
        }
        public string InventorName
        {
            get { return _InventorName; }
            set
            {
                if (_InventorName == value)
                    return;
                _InventorName = value;
                Notify("InventorName");
            }
        }
        /// <summary>
        /// Besides the derived names, this setter does two more things. A change to 2 forces
        /// LightStatus to 1, which re-enables the actions. Every change also calls into
        /// ConnectionWindow.self, which must be non-null whenever Status is assigned after
        /// construction.
        /// </summary>
        public int Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value)
                    return;
                _Status = value;
                Notify("Status");
                Notify("StatusString");
                Notify("ColorStatus");
                Notify("VisibilityConnect");
                Notify("VisibilityDisconnect");
                Notify("VisibilityDelete");
                Notify("VisibilityReserveInfo");
                Notify("VisibilityAutoSettlement");
                // Only status 2 touches the light. Statuses 0 and 1 leave LightStatus as it was,
                // including 0.
                if (Status == 2)
                {
                    LightStatus = 1;
                }

                ConnectionWindow.self.UpdateDataStatus();
                ConnectionWindow.self.UpdateDataGridHeight();
                ConnectionWindow.RefreshView();
            }
        }
        /// <summary>
        /// Statuses 2, 0 and 1 map to localized resource strings. Any other value is shown as its
        /// number, for example "5".
        /// </summary>
        public string StatusString
        {
            get
            {
                if (Status == 2)
                    return Func.GetResource("SM.k1191", null).ToString();
                else if (Status == 0)
                    return Func.GetResource("SM.k1192", null).ToString();
                else if (Status == 1)
                    return Func.GetResource("SM.k1193", null).ToString();
                return Status.ToString();
            }
            set
            {
            }
        }
        public int AutoLogin
        {
            get { return _AutoLogin; }
            set
            {
                if (_AutoLogin == value)
                    return;
                _AutoLogin = value;
                Notify("AutoLogin");
            }
        }
        public int AutoCheckSettlement
        {
            get { return _AutoCheckSettlement; }
            set
            {
                if (_AutoCheckSettlement == value)
                    return;
                _AutoCheckSettlement = value;
                Notify("AutoCheckSettlement");
            }
        }

        /// <summary>
        /// Each get builds a new brush from a fixed hex colour for statuses 2, 0 and 1. Any other
        /// status gives LightGray.
        /// </summary>
        public SolidColorBrush ColorStatus
        {
            get
            {
                if (Status == 2)
                    return new BrushConverter().ConvertFromString("#15C23C") as SolidColorBrush;
                else if (Status == 0)
                    return new BrushConverter().ConvertFromString("#ED5050") as SolidColorBrush;
                else if (Status == 1)
                    return new BrushConverter().ConvertFromString("#EA8223") as SolidColorBrush;
                return Brushes.LightGray;
            }
            set
            {
            }
        }
        /// <summary>
        /// VisibilityDelete depends on CanDelete, so it is notified here too.
        /// </summary>
        public bool CanDelete
        {
            get { return _CanDelete; }
            set
            {
                if (_CanDelete == value)
                    return;
                _CanDelete = value;
                Notify("CanDelete");
                Notify("VisibilityDelete");
            }
        }
        /// <summary>
        /// Shown only when Status is 2 and the broker table holds 1 for this BrokerID. The key is
        /// the whole BrokerID string, so for "A,B" the entry must be stored under "A,B", not under
        /// "A".
        /// </summary>
        public Visibility VisibilityChangePwd
        {
            get
            {
                if (Status == 2 && TradeAccount.dict_broker_canChangePwd.ContainsKey(BrokerID) && TradeAccount.dict_broker_canChangePwd[BrokerID] == 1)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
            }

        }
        /// <summary>
        /// Visible only when Status is 0. Statuses 1, 2 and any others give Hidden.
        /// </summary>
        public Visibility VisibilityConnect
        {
            get
            {
                if (Status == 0)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
            set
            {
            }
        }
        public Visibility VisibilityDelete
        {
            get
            {
                // The global CanDeleteTradeAccount setting must read "1". If it does not, the
                // delete control stays hidden whatever CanDelete and Status are.
                if (Func.GetAppGlobalPermanentData("CanDeleteTradeAccount", "1", false) == "1")
                {
                    if (CanDelete && Status == 0)
                        return Visibility.Visible;
                    return Visibility.Hidden;
                }
                else
                    return Visibility.Hidden;
            }
            set
            {
            }

        }
        /// <summary>
        /// Visible only when Status is 2.
        /// </summary>
        public Visibility VisibilityDisconnect
        {
            get
            {
                if (Status == 2)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
            set
            {
            }
        }
        /// <summary>
        /// AccountType "S" hides the control in either case and wins over every other check.
        /// Otherwise the control needs BrokerType 1 and Status 2. Example: AccountType "s",
        /// BrokerType 1, Status 2 gives Collapsed. AccountType "F" with the same values gives
        /// Visible.
        /// </summary>
        public Visibility VisibilityAutoSettlement
        {
            get
            {
                if (AccountType.ToUpper() == "S")
                    return Visibility.Collapsed;
                if (BrokerType == 1 && Status == 2)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
            }
        }
        /// <summary>
        /// Needs Status 2 plus at least one of the two global password switches set to "1". Changes
        /// to those globals raise no notification from this row.
        /// </summary>
        public Visibility VisibilityReserveInfo
        {
            get
            {
                if (Status == 2)
                {
                    if (Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1")
                        return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            set
            {
            }

        }
        public bool QuoteEnable
        {
            get { return _QuoteEnable; }
            set
            {
                if (_QuoteEnable == value)
                    return;
                _QuoteEnable = value;
                Notify("QuoteEnable");
            }
        }
        public bool QuoteChecked
        {
            get { return _QuoteChecked; }
            set
            {
                if (_QuoteChecked == value)
                    return;
                _QuoteChecked = value;
                Notify("QuoteChecked");
            }
        }
        /// <summary>
        /// InfoVisibility, LoginEnabled and LoginButtonContent share one precedence order. First
        /// come the GALAXY / JALRELOR system names. Next is whether BrokerListUrl is remote,
        /// meaning neither empty nor "local". Only then is AccountStatus considered. Changes to
        /// this order should be made in all three together.
        /// </summary>
        public Visibility InfoVisibility
        {
            get
            {
                if (MainContent.TCSystemName.StartsWith("GALAXY"))
                    return Visibility.Collapsed;
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    return Visibility.Collapsed;

                string url = Func.GetAppGlobalPermanentData("BrokerListUrl", "");
                // Any BrokerListUrl other than "" or "local" counts as remote.
                if (url != "local" && url != "")
                {
                    // Only an unreviewed account (0) shows the info marker. Trace with a remote
                    // URL and AccountStatus 0: InfoVisibility is Visible, LoginEnabled is false
                    // and the button reads "Not reviewed".
                    if (AccountStatus == 0)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                return Visibility.Collapsed;
            }
            set
            {
            }
        }
        /// <summary>
        /// The resource text holds a literal backslash followed by n. Each such pair is replaced
        /// with Environment.NewLine, so the tooltip spans several lines.
        /// </summary>
        public string InfoToolTip
        {
            get
            {
                return Func.GetResource("APPM.k3310", "").ToString().Replace("\\n", Environment.NewLine);
            }
            set
            {
            }
        }
        public bool LoginEnabled
        {
            // The system-name checks come first, and either name match enables login regardless of
            // AccountStatus.
            get
            {
                if (MainContent.TCSystemName.StartsWith("GALAXY"))
                    return true;
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    return true;

                string url = Func.GetAppGlobalPermanentData("BrokerListUrl", "");

                // With a remote URL, only AccountStatus 1 enables login. Statuses 0, 2 and any
                // other value disable it. With no URL or "local", login is always enabled.
                if (url != "local" && url != "")
                {
                    if (AccountStatus == 1)
                        return true;
                    else
                        return false;
                }
                return true;
            }
            set
            {
            }
        }
        public string LoginButtonContent
        {
            // Follows the same precedence as LoginEnabled. The named systems and local/empty URLs
            // always show "Connect".
            get
            {
                if (MainContent.TCSystemName.StartsWith("GALAXY"))
                    return Func.GetResource("APPM.k3306", "Connect").ToString();
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                    return Func.GetResource("APPM.k3306", "Connect").ToString();

                string url = Func.GetAppGlobalPermanentData("BrokerListUrl", "");
                if (url != "local" && url != "")
                {
                    // 0 shows "Not reviewed" with a full-width space appended, and 2 shows
                    // "Suspended". Every other status, including 1, shows "Connect". So a status
                    // of 3 reads "Connect" while LoginEnabled returns false.
                    if (AccountStatus == 0)
                        return Func.GetResource("SM.k152", "Not reviewed").ToString() + "　";
                    else if (AccountStatus == 2)
                        return Func.GetResource("SM.k153", "Suspended").ToString();
                    else
                        return Func.GetResource("APPM.k3306", "Connect").ToString();
                }
                return Func.GetResource("APPM.k3306", "Connect").ToString();
            }
            set
            {

            }
        }

    }
}
