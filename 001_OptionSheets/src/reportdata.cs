/*
 * Builds one order-report row for a bindable grid. The constructor takes a flat positional record,
 * stores the raw fields, and then derives display state from them: a product caption for
 * single-leg or spread symbols, ShowID, a close flag, side and status color codes, and the cancel
 * and change button flags through SetBtnEnable. Setters raise PropertyChanged for themselves and
 * for any text property computed from them. The ExecType, LeavesQty, ReportID, OrderID and
 * PositionEffect setters also recompute their derived state. Text getters turn codes into text
 * through Util and Func lookups each time they are read. DetailData holds a nested collection of
 * further ReportData rows.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using I4Framework;
using TCoreAPI;

namespace OptionSheets
{
    public class ReportData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name and is silent when there are no subscribers;
        /// the name must match the property exactly.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Always reads as the empty string, and writes are discarded without a notification.
        /// </summary>
        public string RowTitle                          //string：RowTitle(委託回報列)
        {
            set { }
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Most of these fields are filled once by the constructor. Afterwards they change only
        /// through the setters below, which keep bound views in step.
        /// </summary>
        private string _Date;                           //string：成交日期
        private string _Time;                           //string：成交時間
        private string _BrokerID;                       //string：券商代碼
        private string _Account;                        //string：交易帳號
        private string _ReportID;                       //string：委託序號
        private string _Product = "";                   //string：Product
        private string _ProductName = "";               //string：ProductName
        private string _BuySell;                        //string：BuySell
        /// <summary>
        /// The int side is stored independently of _BuySell; ColorSide is derived from _BuySell,
        /// not from this field.
        /// </summary>
        private int _Side;                              //int：BuySell
        private int _PositionEffect;                    //int：倉別
        private string _Status;                         //string：委託書狀態
        
        private int _OriginalQty;                       //int：原始委託量
        private int _OrderQty;                          //int：委託量
        private int _OrderQty_Change;                   //int：委託量(改價量用) 改價量詢後顯示在此   改價量詢的委託狀態亦顯示在此
        private int _CumQty;                            //int：成交量
                
        private string _OrderPrice;                     //string：委託價
        private string _OrderPrice_Change;              //string：委託價(改價量用) 改價量詢後顯示在此   改價量詢的委託狀態亦顯示在此
        private string _AvgPrice;                       //string：成交均價
        private string _Memo;
        /// <summary>
        /// Only ever set to "Y" inside this class, by the constructor or the PositionEffect setter.
        /// Otherwise it stays null unless a caller assigns it through CloseFlag.
        /// </summary>
        private string _CloseFlag;
        private string _StopPrice;                      //string：觸發價
        private string _StopPrice_Change;               //string：觸發價(改價量用) 改價量詢後顯示在此 改價量詢的委託狀態亦顯示在此
        private string _ExecTypeText;                   //string：繁中的委託狀態        
        private int _ErrorCode;                         //int：委託失敗原因              
        
        private string _Trader;                         //string：交易人
        private int _OrderType;                         //int：委託方式
        private int _TimeInForce;                       //int：委託時效
        
        private bool _BtnEnable;                        //bool：撤單按鈕狀態        
        private bool _ChangeBtnEnable;                  //bool：改價量按鈕狀態
        private string _OrderID;                        //string：字母區群組代號
        private string _ShowID;                         //string：序號：有OrderID顯示OrderID,沒有OrderID顯示ReportID
        private string _COND;                       //string：是否顯示紅點
        private string _ItsOdSeq;
        private int _ExecType;                      //int：用來判斷委託/改價量/狀態變更/删單
        private int _LeavesQty;                     //int：剩餘量
        
        private string _StrikePrice;                    //string：履約價
        private string _CallPut;                        //string：買賣權        
        private string _Symbol;                         //string：序號
        
        /// <summary>
        /// Set to 3 or 4 from _BuySell at construction; changing BuySell later does not recompute
        /// it.
        /// </summary>
        private int _ColorSide;                         //int：買賣顏色
        private int _ColorExecType;                     //int：委託狀態顏色
        private string _TouchCondition = "";            //string：觸發條件顯示
        private int _SlicedType;                        //int：是否有母子單
        private string _Group;                          //string：群組代號
        private string _GroupID;
        private string _StrategyNo;                     //string：策略單號
        private string _Strategy;                       //string：策略模式
        private int _GroupQty;                          //int：組合單股數
        private string _UID;
        private string _GroupPrice;                     //string：組合單成交均價

       
        private string _UserKey1;
        private string _SymbolA = "";                   //兩腳商品代碼
        private string _SymbolB = "";                   //兩腳商品代碼
        private string _SpreadType;                     //價差類型


        /// <summary>
        /// The constructor starts this at Collapsed.
        /// </summary>
        private System.Windows.Visibility _ChangePriceQtyVisibility; //改、刪價量按鈕顯示

        public string COND
        {
            set
            {
                if (_COND == value) return;
                _COND = value;
                Notify("COND");
            }
            get { return (_COND); }
        }
        public string ItsOdSeq
        {
            set
            {
                if (_ItsOdSeq == value) return;
                _ItsOdSeq = value;
                Notify("ItsOdSeq");
            }
            get { return (_ItsOdSeq); }
        }
        public int ExecType
        {
            set
            {
                // An equal code returns here, so neither the color nor the buttons are recomputed
                // when the same ExecType is assigned again.
                if (_ExecType == value) return;
                _ExecType = value;
                Notify("ExecType");
                
                // Maps the code to a color: 2, 7, 10 or 12 give 0, 0 gives 1, 3 gives 2, and any
                // other code gives 3. For example, setting 5 yields 3. The constructor repeats
                // this mapping, so a change must be made in both places.
                if ((_ExecType == 2) || (_ExecType == 7) || (_ExecType == 10) || (_ExecType == 12)) //全部成交 or 刪單成功
                {
                    this.ColorExecType = 0;
                }
                else if (_ExecType == 0)
                {
                    this.ColorExecType = 1;
                }
                else if (_ExecType == 3)
                {
                    this.ColorExecType = 2;
                }
                else
                {
                    this.ColorExecType = 3;
                }

                // Runs after the color because both button flags depend on whether the new code is
                // in SetBtnEnable's list.
                SetBtnEnable();
            }
            get { return (_ExecType); }
        }
        public int LeavesQty
        {
            set
            {
                if (_LeavesQty == value) return;
                _LeavesQty = value;
                Notify("LeavesQty");
                // LeavesQtyString is computed from this value, so it is notified along with it;
                // SetBtnEnable then re-applies the LeavesQty <= 0 rule that turns both buttons
                // off.
                Notify("LeavesQtyString");

                SetBtnEnable();
            }
            get
            {
                return (_LeavesQty);
            }
        }
        public string LeavesQtyString
        {
            set { }
            get
            {
                // Blank only when Product is empty and LeavesQty is 0. With Product "X" and 0 the
                // text is "0", and any nonzero quantity shows its digits.
                if ((_Product == "") && (_LeavesQty == 0)) //回報與淨部位 不顯示 LeavesQty=0 的資料
                {
                    return "";
                }
                else
                {                    
                    return _LeavesQty.ToString();
                }
            }
        }
        
        public string StrikePrice
        {
            set
            {
                if (_StrikePrice == value) return;
                _StrikePrice = value;
                Notify("StrikePrice");
            }
            get { return (_StrikePrice); }
        }
        public string CallPut
        {
            set
            {
                if (_CallPut == value) return;
                _CallPut = value;
                Notify("CallPut");
            }
            get { return (_CallPut); }
        }
        /// <summary>
        /// Changing Symbol after construction does not rebuild Product or ProductName, which are
        /// derived from it only in the constructor.
        /// </summary>
        public string Symbol
        {
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
            get { return (_Symbol); }
        }
        
        public int ColorSide
        {
            set
            {
                if (_ColorSide == value) return;
                _ColorSide = value;
                Notify("ColorSide");
            }
            get { return (_ColorSide); }
        }
        public int ColorExecType
        {
            set
            {
                // Publicly settable, but every ExecType change overwrites it with the mapped code.
                if (_ColorExecType == value) return;
                _ColorExecType = value;
                Notify("ColorExecType");
            }
            get { return (_ColorExecType); }
        }
        public System.Windows.Visibility ChangePriceQtyVisibility
        {
            set
            {
                if (_ChangePriceQtyVisibility == value) return;
                _ChangePriceQtyVisibility = value;
                Notify("ChangePriceQtyVisibility");
            }
            get { return (_ChangePriceQtyVisibility); }
        }
        /// <summary>
        /// Starts as "" from the initializer, and the constructor then replaces it with its
        /// touchcondition argument.
        /// </summary>
        public string TouchCondition
        {
            set
            {
                if (_TouchCondition == value) return;
                _TouchCondition = value;
                Notify("TouchCondition");
            }
            get
            {
                return (_TouchCondition);
            }
        }
        public int SlicedType
        {
            set
            {
                if (_SlicedType == value) return;
                _SlicedType = value;
                Notify("SlicedType");
            }
            get
            {
                return (_SlicedType);
            }
        }
        
        public string UserKey1
        {
            set
            {
                if (_UserKey1 == value) return;
                _UserKey1 = value;
                Notify("UserKey1");
            }
            get
            {
                return (_UserKey1);
            }
        }
        /// <summary>
        /// The spread legs are read by the constructor only, to build the Product and ProductName
        /// captions.
        /// </summary>
        public string SymbolA
        {
            set
            {
                if (_SymbolA == value) return;
                _SymbolA = value;
                Notify("SymbolA");
            }
            get
            {
                return (_SymbolA);
            }
        }
        public string SymbolB
        {
            set
            {
                if (_SymbolB == value) return;
                _SymbolB = value;
                Notify("SymbolB");
            }
            get
            {
                return (_SymbolB);
            }
        }
        /// <summary>
        /// Setting this later does not rebuild the captions; the constructor alone decides between
        /// the single-leg and spread naming.
        /// </summary>
        public string SpreadType
        {
            set
            {
                if (_SpreadType == value) return;
                _SpreadType = value;
                Notify("SpreadType");
            }
            get
            {
                return (_SpreadType);
            }
        }


        /// <summary>
        /// Arguments are positional and must be passed in exactly this order. c8 lands in _Status,
        /// c13 in _Memo, side in _Side, and buysell in _BuySell and the side color. The group
        /// argument goes to _Group, not _GroupID.
        /// </summary>
        public ReportData(string date, string time, string brokerID,
                          string account, string reportID, string product,
                          string buysell, int positioneffect, string c8,
                          int orderqty, int cumqty, string stopprice,
                          string orderprice, string avgprice, string c13,
                          string exectypetext, string trader, int ordertype,
                          int timeinforce, string orderID, string cond,
                          string itsodseq, int exectype, int leavesqty,
                          string strikeprice, string callput, string symbol,
                          string symbola, string symbolb, string group,
                          string touchcondition, int originalqty, int errorcode,
                          int slicedtype, string strategy, string userkey1,
                          string spreadtype, int side)
        {

            // Raw values are stored first because the caption logic below reads _Symbol, _SymbolA,
            // _SymbolB and _SpreadType.
            _Date = date;                           //string：成交日期
            _Time = time;                           //string：成交時間
            _BrokerID = brokerID;                   //string：券商代碼
            _Account = account;                     //string：交易帳號
            _ReportID = reportID;                   //string：委託序號

            _Product = product;                     //string：Product
            _BuySell = buysell;                     //string：買賣別
            _Side = side;                           //int：買賣別
            _PositionEffect = positioneffect;        //int：倉別
            _Status = c8;

            _OrderQty = orderqty;                  //int：委託量
            _CumQty = cumqty;                      //int：成交量
            _OrderPrice = orderprice;              //string：委託價
            _AvgPrice = avgprice;                  //string：成交均價
            _Memo = c13;
            _StopPrice = stopprice;                //string：觸發價

            _ExecTypeText = exectypetext;          //string：委託狀態
            _Trader = trader;
            _OrderType = ordertype;                //int：委託方式   
            _TimeInForce = timeinforce;            //int：委託時效

            _OrderID = orderID;                    //string：母子單群組代號
            
            _StrikePrice = strikeprice;            //string：履約價
            _CallPut = callput;                    //string：買賣權
            _Symbol = symbol;                      //string：序號
            
            _SymbolA = symbola;
            _SymbolB = symbolb;
            
            _Group = group;                       //string：組合單群組代號

            _TouchCondition = touchcondition;     //string：觸發條件顯示
            _OriginalQty = originalqty;           //int：原始委託量
            _ErrorCode = errorcode;               //int：失敗原因
            _SlicedType = slicedtype;             //int：是否為子單或母單
            // The change columns start equal to the live order price and stop price, and the
            // quantity copy takes leavesqty, not orderqty.
            _OrderPrice_Change = orderprice;      //string：改價量詢回來之後的委託狀態
            _StopPrice_Change = stopprice;        //string：改價量詢回來之後的委託狀態
            _OrderQty_Change = leavesqty;         //int：改價量詢回來之後的委託狀態
            // These start empty or zero whatever the arguments say, and are filled only through
            // their setters.
            _UID = "";
            _StrategyNo = "";                     //string：策略單號
            _GroupQty = 0;                        //int：組合單股數
            _GroupPrice = "";                     //string：組合單成交均價用
            _Strategy = strategy;                 //string：策略模式

       
            _UserKey1 = userkey1;                 //商品原始資訊，用來做商品類型篩選用
            _SpreadType = spreadtype;             //組合單類型
            

            // A null, empty or "0" spread type marks a single-leg symbol, whose name comes
            // straight from Util.GetSymbolName; any other value takes the spread branch.
            if(_SpreadType == null || _SpreadType == "" || _SpreadType == "0") //portfolio，單腳商品
            {
                //ProductName 單腳商品名稱
                _ProductName = Util.GetSymbolName(_Symbol);
            }
            else  //組合式商品
            {
                //_Product, _ProductName取代值

                string spreadname = "";
                // The third dot piece selects a position-specific resource. For example, symbol
                // "A.B.C.D^E" with SpreadType "2" first tries key TCoreAPI.SpreadType.k2.C. If
                // that is empty, or the symbol has fewer than three pieces, the plain key
                // TCoreAPI.SpreadType.k2 is tried next.
                string[] symbollist = _Symbol.Split('.');
                if(symbollist.Length >= 3)
                {                    
                    string posname = symbollist[2];                                                            
                    spreadname = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + posname, "").ToString(); 
                }

                if(spreadname == "")
                {                    
                    spreadname = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();             
                }
                
                // When neither key resolves, this branch changes nothing: Product keeps the
                // constructor argument and ProductName stays empty until the fallback after the
                // branch copies Product into it.
                if(spreadname != "")
                {
                    _Product = spreadname;
                    _ProductName = spreadname;

                    string aname = Util.GetProductShowName(_SymbolA);
                    string bname = Util.GetProductShowName(_SymbolB);
                    string cname, dname;

                    // When both legs have show names, say spread name "S" with legs "a" and "b",
                    // the caption becomes "S a & b".
                    if(aname != "" && bname != "")
                    {
                        _Product = _Product + " " + aname + " & " + bname;
                    }
                    else
                    {
                        // Without leg names, the legs are cut from the symbol, and the part before
                        // the first '^' loses its first three dot pieces. For example,
                        // "A.B.C.D.E^F" gives "D.E" and "F", so Product becomes "S D.E & F". Only
                        // the first two '^' segments are used, and a first part with three or
                        // fewer pieces is kept whole.
                        string[] symbollist2 = _Symbol.Split('^');
                        if(symbollist2.Length > 1)
                        {                            
                            string aanme = symbollist2[0];
                            string[] symbollist3 = aanme.Split('.');
                            if(symbollist3.Length > 3)
                            {
                                aanme = "";
                                for(int i = 3 ; i < symbollist3.Length ; i++)
                                {
                                    if(aanme.Length > 0) 
                                    {
                                        aanme += ".";
                                    }
                                    aanme += symbollist3[i];
                                }
                            }
                            // Covers a first part whose pieces after the third are all empty, such
                            // as "A.B.C.^F", by falling back to the unsplit "A.B.C.".
                            if(aanme == "")
                            {
                                aanme = symbollist2[0];
                            }
                            
                            string bbnme = symbollist2[1];
                           
                            _Product = _Product + " " + aanme + " & " + bbnme;
                        }
                        else
                        {
                            // A symbol with no '^' replaces the whole caption, spread name
                            // included, with the product show name, or with the raw symbol when
                            // that name is empty.
                            string pname = Util.GetProductShowName(_Symbol);
                            if (pname != "")
                            {
                                _Product = pname;
                            }
                            else
                            {
                                _Product = _Symbol;
                            }
                        }
                    }

                    // ProductName follows the same three-way choice as Product but uses
                    // GetSymbolName instead of GetProductShowName, so the two captions share a
                    // shape but can differ in wording.
                    cname = Util.GetSymbolName(_SymbolA);
                    dname = Util.GetSymbolName(_SymbolB);
                    
                    if(cname != "" && dname != "")
                    {
                        _ProductName = _ProductName + " " + cname + " & " + dname;
                    }
                    else
                    {
                        string[] symbollist3 = _Symbol.Split('^');
                        if (symbollist3.Length > 1)
                        {                            
                            cname = symbollist3[0];
                            string[] symbollist4 = cname.Split('.');
                            if (symbollist4.Length > 3)
                            {
                                cname = "";
                                for (int i = 3; i < symbollist4.Length; i++)
                                {
                                    if (cname.Length > 0)
                                    {
                                        cname += ".";
                                    }
                                    cname += symbollist4[i];
                                }
                            }
                            if (cname == "")
                            {
                                cname = symbollist3[0];
                            }
                                                       
                            dname = symbollist3[1];
                            
                            _ProductName = _ProductName + " " + cname + " & " + dname;
                        }
                        else
                        {
                            string pname = Util.GetSymbolName(_Symbol);
                            if (pname != "")
                            {
                                _ProductName = pname;
                            }
                            else
                            {
                                _ProductName = _Symbol;
                            }
                        }
                    }                    
                }
            }

            // Ensures ProductName is never left empty when Product has text; this covers both a
            // blank single-leg name and an unresolved spread name.
            if(_ProductName == "")
            {
                _ProductName = _Product;
            }

            // These are assigned to fields directly, so no setter side effects run here;
            // SetBtnEnable below applies their effect on the buttons.
            _COND = cond;
            _ItsOdSeq = itsodseq;
            _ExecType = exectype;
            _LeavesQty = leavesqty;
            // Only the empty string counts as no OrderID here and in the setters, so a null
            // OrderID is copied into ShowID as is.
            if (_OrderID == "") //沒有OrderID時顯示ReportID，否則顯示OrderID
            {
                _ShowID = _ReportID;
            }
            else
            {
                _ShowID = _OrderID;
            }

            // Symbols beginning with "TC.S." never get the flag; for any other symbol,
            // PositionEffect 3 sets it to "Y".
            if(!_Symbol.StartsWith("TC.S.") && _PositionEffect == 3)
            {
                _CloseFlag = "Y";
            }
            
            // Any BuySell other than "1", including null, gets side color 4.
            if(_BuySell == "1")
            {
                _ColorSide = 3;
            }
            else 
            {
                _ColorSide = 4;
            }

            // Uses the same mapping as the ExecType setter. It goes through the ColorExecType
            // property, whose notification has no subscriber yet during construction.
            if((_ExecType == 2) || (_ExecType == 7) || (_ExecType == 10) || (_ExecType == 12)) //全部成交 or 刪單成功
            {
                this.ColorExecType = 0;
            }
            else if(_ExecType == 0)
            {
                this.ColorExecType = 1;
            }
            else if(_ExecType == 3)
            {
                this.ColorExecType = 2;
            }
            else
            {
                this.ColorExecType = 3;
            }

            // Must run after _ExecType, _LeavesQty, _OrderQty, _OrderType and _Group are assigned,
            // because it reads all of them through their getters.
            this.SetBtnEnable();

            this.ChangePriceQtyVisibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Recomputes BtnEnable and ChangeBtnEnable from ExecType, OrderQty, OrderType, Group and
        /// LeavesQty. The constructor and the ExecType and LeavesQty setters call it; the OrderQty,
        /// OrderType and Group setters do not.
        /// </summary>
        private void SetBtnEnable()
        {
            // Any exec type code in this list turns off the cancel button and, while the app
            // setting is on, the change button too.
            int[] iarray = { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };

            if(iarray.Contains(this.ExecType)) //全部成交 or 子母單刪單失敗 or 組合單刪單失敗 or 組合單成交 or 取消成功 or不明原因刪單失敗,or Failed
            {
                this.BtnEnable = false;                 
            }
            else
            {
                this.BtnEnable = true;
            }

            // Rows whose Group mentions OTO or OCO are written to the trace output with their
            // ReportID; this does not affect either flag.
            if(this.Group.Contains("OTO") || this.Group.Contains("OCO") || this.Group.Contains("OTOCO") )
            {
                System.Diagnostics.Trace.WriteLine(this.Group + " " + this.ReportID);
            }

            
            //可改價量旗標
            string bEnableChangePriceQtyButton = Func.GetAppCommonProperty("OrderManager_ShowChangePriceQtyButton", "1").ToString();

            // The app setting OrderManager_ShowChangePriceQtyButton, which defaults to "1", gates
            // the change button; any other value disables it on every row.
            if (bEnableChangePriceQtyButton == "1")
            {
                // With the setting on, the change button is off for an OrderQty of zero or less, a
                // listed exec type, OrderType 5 or 6, or an OTO or OCO group, and on in every
                // other case.
                if(this.OrderQty <= 0)
                {
                    this.ChangeBtnEnable = false;
                }
                else if (iarray.Contains(this.ExecType) || this.OrderType == 5 || this.OrderType == 6 ||
                    this.Group.Contains("OTO") || this.Group.Contains("OCO") || this.Group.Contains("OTOCO"))
                {
                    this.ChangeBtnEnable = false;
                }
                else
                {
                    this.ChangeBtnEnable = true;
                }
            }
            else
            {
                this.ChangeBtnEnable = false; 
            }


            // Applied last, so it overrides everything above. ExecType 0, OrderQty 5, OrderType 1
            // and no group with LeavesQty 0 leaves both buttons false. The same row with LeavesQty
            // 5 gets both true when the setting is "1".
            if (this.LeavesQty <= 0)
            {
                this.BtnEnable = false;
                this.ChangeBtnEnable = false;
            }
        }

        public string Date
        {
            set
            {
                if (_Date == value) return;
                _Date = value;
                Notify("Date");
            }
            get { return (_Date); }
        }
        public string Time
        {
            set
            {
                if (_Time == value) return;
                _Time = value;
                Notify("Time");
            }
            get { return (_Time); }
        }
        public string BrokerID
        {
            set
            {
                if (_BrokerID == value) return;
                _BrokerID = value;
                Notify("BrokerID");
            }
            get { return (_BrokerID); }
        }
        public string Account
        {
            set
            {
                if (_Account == value) return;
                _Account = value;
                Notify("Account");
                // ShowAccount is computed from Account, so it is notified together with it.
                Notify("ShowAccount");
            }
            get { return (_Account); }
        }

        public string AccountName
        {
            set { }
            get
            {
                // Looks up the name under the key BrokerID + "-" + Account in
                // MainControl.dict_accountName and returns "" when the key is missing.
                if (!MainControl.dict_accountName.ContainsKey(this.BrokerID + "-" + this.Account))
                {
                    return "";
                }
                return MainControl.dict_accountName[this.BrokerID + "-" + this.Account];
            }
        }


        public string ShowAccount
        {
            set { }
            get
            {
                // Accounts starting with "1998_" or "1999_" are shown whole. Otherwise only the
                // second '-' segment is shown, so "A-B-C" shows "B", and an account without '-' is
                // shown unchanged.
                if (Account.StartsWith("1998_") || Account.StartsWith("1999_")) return Account;
                string[] split = Account.Split('-');
                if (split.Length > 1)
                {
                    return split[1];
                }
                return Account;
            }
        }

        public string Product
        {
            set
            {
                if (_Product == value) return;
                _Product = value;
                Notify("Product");
            }
            get { return (_Product); }
        }
        public string ProductName
        {
            set
            {
                if (_ProductName == value) return;
                _ProductName = value;
                Notify("ProductName");
            }
            get
            {
                return (_ProductName);
            }
        }
        public string BuySell
        {
            set
            {
                if (_BuySell == value) return;
                _BuySell = value;
                Notify("BuySell");
            }
            // The getter returns localized text, not the stored code, while the setter compares
            // raw codes. "1" gets a trailing full-width space and "2" a leading one, which offsets
            // the two words; any other code reads as "".
            get
            {
                if (_BuySell == "1") return Func.GetResource("TradeReport.k30").ToString() + "　";
                else if (_BuySell == "2") return "　" + Func.GetResource("TradeReport.k31").ToString();
                else return "";
            }
        }
        public int Side
        {
            set
            {
                if (_Side == value) return;
                _Side = value;
                Notify("Side");
            }
            get { return (_Side); }
        }

        public int PositionEffect
        {
            set
            {
                if (_PositionEffect == value) return;
                // The close flag is only raised here, never cleared, so a later change away from 3
                // leaves "Y" in place.
                _PositionEffect = value;
                //全自動化沖銷判斷
                if (!_Symbol.StartsWith("TC.S.") && _PositionEffect == 3)
                {
                    _CloseFlag = "Y";
                    Notify("CloseFlag");
                }

                Notify("PositionEffect");
                Notify("PositionEffectString");
            }
            get
            {
                return (_PositionEffect);
            }
        }

        public string PositionEffectString
        {
            set { }
            get
            {
                // Empty for "TC.S." symbols and "-" for a negative code. Otherwise it is the
                // resource PositionEffect.k{code}, with the code itself as the default text.
                if (_Symbol.StartsWith("TC.S.")) return "";
                string pos = "-";
                if (PositionEffect >= 0) pos = Func.GetResource("PositionEffect.k" + PositionEffect, PositionEffect).ToString();
                return pos;
            }
        }

        public string Status
        {
            set
            {
                if (_Status == value) return;
                _Status = value;
                Notify("Status");
            }
            get { return (_Status); }
        }

        public int OriginalQty
        {
            set
            {
                if (_OriginalQty == value) return;
                _OriginalQty = value;
                Notify("OriginalQty");
                Notify("OriginalQtyString");
            }
            get { return (_OriginalQty); }
        }
        public string OriginalQtyString
        {
            set { }
            get
            {
                // A quantity of 0 shows as blank rather than "0".
                if (_OriginalQty == 0)
                {
                    return "";
                }
                else
                {
                    return _OriginalQty.ToString();
                }
            }
        }
        public int OrderQty
        {
            set
            {
                // Changing OrderQty does not re-run SetBtnEnable, even though the change button
                // depends on it.
                if (_OrderQty == value) return;
                _OrderQty = value;
                Notify("OrderQty");
                Notify("OrderQtyString");
            }
            get { return (_OrderQty); }
        }
        public string OrderQtyString
        {
            set { }
            get
            {
                if (_OrderQty == 0)
                {
                    return "";
                }
                else
                {
                    return _OrderQty.ToString();
                }
            }
        }
        public int OrderQty_Change
        {
            set
            {
                if (_OrderQty_Change == value) return;
                _OrderQty_Change = value;
                Notify("OrderQty_Change");
            }
            get { return (_OrderQty_Change); }
        }

        public int CumQty
        {
            set
            {
                if (_CumQty == value) return;
                _CumQty = value;
                Notify("CumQty");
            }
            get { return (_CumQty); }
        }

        public string OrderPrice
        {
            set {
                if (_OrderPrice == value) return;
                _OrderPrice = value;
                Notify("OrderPrice");
            } 
            get { return (_OrderPrice); }
        }
        public string OrderPrice_Change
        {
            set
            {
                if (_OrderPrice_Change == value) return;
                _OrderPrice_Change = value;
                Notify("OrderPrice_Change");
            }
            get { return (_OrderPrice_Change); }
        }

        public string AvgPrice
        {
            set
            {
                if (_AvgPrice == value) return;
                _AvgPrice = value;
                Notify("AvgPrice");
            }
            get { return (_AvgPrice); }
        }
        public string Memo
        {
            set
            {
                if (_Memo == value) return;
                _Memo = value;
                Notify("Memo");
            }
            get { return (_Memo); }
        }
        public string CloseFlag
        {
            set
            {
                if (_CloseFlag == value) return;
                _CloseFlag = value;
                Notify("CloseFlag");
            }
            get { return (_CloseFlag); }
        }
        public string StopPrice
        {
            set
            {
                if (_StopPrice == value) return;
                _StopPrice = value;
                Notify("StopPrice");
            }
            get { return (_StopPrice); }
        }
        public string StopPrice_Change
        {
            set
            {
                if (_StopPrice_Change == value) return;
                _StopPrice_Change = value;
                Notify("StopPrice_Change");
            }
            get { return (_StopPrice_Change); }
        }
        /// <summary>
        /// A separate field from _Memo: the constructor's c13 argument fills _Memo, so this starts
        /// null.
        /// </summary>
        private string _C13;
        /// <summary>Exec type code of the last report, as text (the order list's code column).</summary>
        public string C13
        {
            set
            {
                if (_C13 == value) return;
                _C13 = value;
                Notify("C13");
            }
            get { return (_C13); }
        }
        public string ExecTypeText
        {
            set
            {
                if (_ExecTypeText == value) return;
                _ExecTypeText = value;
                Notify("ExecTypeText");
                Notify("ExecTypeTextString");
            }
            get { return (_ExecTypeText); }
        }
        /// <summary>
        /// Prefers error text over the exec type text. The [..] part of ExecTypeText is shown only
        /// when the error lookup yields nothing.
        /// </summary>
        public string ExecTypeTextString
        {
            set { }
            get
            {
                string showstring = "";
                string e = "";
                // Only negative codes other than -777 are looked up. For example, code -5 with
                // lookup text "X" shows "X(-5)", while 0 or -777 skips the lookup.
                if (this._ErrorCode < 0 && this._ErrorCode != -777)
                {
                    e = Util.GetErrorCodeString(_ErrorCode.ToString());
                }
                if (e != "")
                {
                    e = e + "(" + _ErrorCode + ")";
                    showstring = e;
                }
                else
                {                    
                    // Takes the text after the first '[' up to the next '[' and trims it, so
                    // "abc[def]" gives "def". Text without '[' gives "".
                    if (_ExecTypeText.Contains("["))
                    {
                        string[] split = _ExecTypeText.Split('[');
                        if (split.Length > 1)
                        {
                            showstring = split[1].Trim();
                            if (showstring.EndsWith("]"))
                            {
                                showstring = showstring.Substring(0, showstring.Length - 1);
                            }
                        }
                    }
                }

                return showstring;
            }
        }

        public int ErrorCode
        {
            set
            {
                if (_ErrorCode == value) return;
                _ErrorCode = value;
                Notify("ErrorCode");
                Notify("ExecTypeTextString"); //此欄位為判斷後顯示的欄位故也需為失敗原因更新時顯示的欄位
            }
            get { return (_ErrorCode); }
        }

        public string Trader
        {
            set
            {
                if (_Trader == value) return;
                _Trader = value;
                Notify("Trader");
            }
            get { return (_Trader); }
        }
        public int OrderType
        {
            set
            {
                if (_OrderType == value) return;
                _OrderType = value;
                Notify("OrderType");
                Notify("OrderTypeString");
            }
            get { return (_OrderType); }
        }
        public string OrderTypeString
        {
            set { }
            get
            {
                string ordertype = "-";
                // OrderType 0 shows "-"; any other value, known or not, goes to
                // Util.GetOrderTypeText.
                if (OrderType != 0) ordertype = Util.GetOrderTypeText(OrderType);
                return ordertype;
            }
        }
        public int TimeInForce
        {
            set
            {
                if (_TimeInForce == value) return;
                _TimeInForce = value;
                Notify("TimeInForce");
                Notify("TimeInForceString");
            }
            get { return (_TimeInForce); }
        }
        public string TimeInForceString
        {
            set { }
            get
            {
                // Unlike OrderTypeString, every value, 0 included, goes to
                // Util.GetTimeInForceText.
                return Util.GetTimeInForceText(TimeInForce);
            }
        }

        public bool BtnEnable
        {
            set
            {
                // Both button flags are normally written by SetBtnEnable; the equality check keeps
                // repeated recalculations from raising events.
                if (_BtnEnable == value) return;
                _BtnEnable = value;
                Notify("BtnEnable");
            }
            get { return (_BtnEnable); }
        }

        public bool ChangeBtnEnable
        {
            set
            {
                if (_ChangeBtnEnable == value) return;
                _ChangeBtnEnable = value;
                Notify("ChangeBtnEnable");
            }
            get { return (_ChangeBtnEnable); }
        }
        public string ReportID
        {
            set 
            {
                if (_ReportID == value) return;
                _ReportID = value;
                Notify("ReportID");

                // ShowID is derived here and in OrderID, so either ID changing keeps it current.
                this._ShowID = (this._OrderID == "") ? this._ReportID : this._OrderID; //如果有OrderID的情況，顯示OrderID，否則顯示ReportID
                Notify("ShowID");
            }
            get { return (_ReportID); }
        }
        public string OrderID
        {
            set
            {
                if (_OrderID == value) return;
                _OrderID = value;
                Notify("OrderID");

                this._ShowID = (this._OrderID == "") ? this._ReportID : this._OrderID; //如果有OrderID的情況，顯示OrderID，否則顯示ReportID
                Notify("ShowID");
            }
            get { return (_OrderID); }
        }
        public string ShowID
        {
            set
            {
                // Ignores the assigned value and recomputes from OrderID and ReportID before
                // notifying, so writing it only forces a refresh.
                this._ShowID = (this._OrderID == "") ? this._ReportID : this._OrderID; //如果有OrderID的情況，顯示OrderID，否則顯示ReportID
                Notify("ShowID");
            }
            get { return (_ShowID); }
        }

        public string Group
        {
            set
            {
                if (_Group == value) return;
                _Group = value;
                Notify("Group");
            }
            get { return (_Group); }
        }
        public string GroupID
        {
            set
            {
                if (_GroupID == value) return;
                _GroupID = value;
                Notify("GroupID");
            }
            get { return (_GroupID); }
        }
        public string StrategyNo
        {
            set
            {
                if (_StrategyNo == value) return;
                _StrategyNo = value;
                Notify("StrategyNo");
            }
            get { return (_StrategyNo); }
        }
        public string Strategy
        {
            set
            {
                if (_Strategy == value) return;
                _Strategy = value;
                Notify("Strategy");
            }
            get { return (_Strategy); }
        }


        public int GroupQty
        {
            set
            {
                if (_GroupQty == value) return;
                _GroupQty = value;
                Notify("GroupQty");
            }
            get { return (_GroupQty); }
        }

        public string UID
        {
            set
            {
                if (_UID == value) return;
                _UID = value;
                Notify("UID");
            }
            get { return (_UID); }
        }

        public string GroupPrice
        {
            set
            {
                if (_GroupPrice == value) return;
                _GroupPrice = value;
                Notify("GroupPrice");
            }
            get { return (_GroupPrice); }
        }

        /// <summary>
        /// Starts as an empty collection, so readers get a non-null list until a setter replaces
        /// it; assigning the same instance again raises no event.
        /// </summary>
        private ObservableCollection<ReportData> _DetailData = new ObservableCollection<ReportData>();
        public ObservableCollection<ReportData> DetailData
        {
            set 
            {
                if (_DetailData == value)
                    return;
                _DetailData = value;

                Notify("DetailData");
            }
            get 
            { 
                return (_DetailData); 
            }
        }
    }
}
