/*
 * A display row that holds a broker account and fifty text columns, Col0 to Col49, and reports
 * changes through INotifyPropertyChanged so bound views can refresh. The constructor copies all
 * fifty-one arguments straight into the backing fields, so no change events fire while the row is
 * being built. After that, each BrokerAcc and ColN setter compares the new text with the stored
 * text and calls Notify only when they differ. RowTitle always reads as an empty string and
 * ignores writes. dataobj starts out pointing at the row itself, and a caller can replace it with
 * any object without raising an event.
 */
using System.ComponentModel;
namespace Order
{
    /// <summary>
    /// 通用查詢明細。
    /// </summary>
    public class CommonGenerayQueryData : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the backing field for dataobj. The constructor sets it to this, so reading
        /// dataobj returns the row itself until a caller assigns something else.
        /// </summary>
        object _dataobj = null;
        
        /// <summary>
        /// Notify raises this event, and only for the BrokerAcc and ColN properties. The event
        /// stays null until a listener subscribes, for example a binding attached after the row was
        /// created.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name as the changed property. Listeners match on
        /// that exact string, so a name that differs from the real property name, even by case,
        /// means the bound cell never refreshes.
        /// </summary>
        protected void Notify(string propName)
        {
            // Checking for null first avoids a NullReferenceException when a row is changed before
            // anything has subscribed. In that case the change is simply not reported.
            if (this.PropertyChanged != null)
            {
                // The sender is this row, so a single handler shared by many rows can tell which
                // row changed from the sender and which column changed from the name.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// The only constructor overwrites every initializer from here to _Col49, so the
        /// empty-string defaults never survive construction. A field holds whatever the caller
        /// passed, including null.
        /// </summary>
        private string _BrokerAcc = "";
        private string _Col0 = "";        // 欄位 0。
        private string _Col1 = "";        // 欄位 1。
        private string _Col2 = "";        // 欄位 2。
        private string _Col3 = "";        // 欄位 3。
        private string _Col4 = "";        // 欄位 4。
        private string _Col5 = "";        // 欄位 5。
        private string _Col6 = "";        // 欄位 6。
        private string _Col7 = "";        // 欄位 7。
        private string _Col8 = "";        // 欄位 8。
        private string _Col9 = "";        // 欄位 9。
        private string _Col10 = "";        // 欄位 10。
        private string _Col11 = "";        // 欄位 11。
        private string _Col12 = "";        // 欄位 12。
        private string _Col13 = "";        // 欄位 13。
        private string _Col14 = "";        // 欄位 14。
        private string _Col15 = "";        // 欄位 15。
        private string _Col16 = "";        // 欄位 16。
        private string _Col17 = "";        // 欄位 17。
        private string _Col18 = "";        // 欄位 18。
        private string _Col19 = "";        // 欄位 19。
        private string _Col20 = "";        // 欄位 20。
        private string _Col21 = "";        // 欄位 21。
        private string _Col22 = "";        // 欄位 22。
        private string _Col23 = "";        // 欄位 23。
        private string _Col24 = "";        // 欄位 24。
        private string _Col25 = "";        // 欄位 25。
        private string _Col26 = "";        // 欄位 26。
        private string _Col27 = "";        // 欄位 27。
        private string _Col28 = "";        // 欄位 28。
        private string _Col29 = "";        // 欄位 29。
        private string _Col30 = "";        // 欄位 30。
        private string _Col31 = "";        // 欄位 31。
        private string _Col32 = "";        // 欄位 32。
        private string _Col33 = "";        // 欄位 33。
        private string _Col34 = "";        // 欄位 34。
        private string _Col35 = "";        // 欄位 35。
        private string _Col36 = "";        // 欄位 36。
        private string _Col37 = "";        // 欄位 37。
        private string _Col38 = "";        // 欄位 38。
        private string _Col39 = "";        // 欄位 39。
        private string _Col40 = "";        // 欄位 40。
        private string _Col41 = "";        // 欄位 41。
        private string _Col42 = "";        // 欄位 42。
        private string _Col43 = "";        // 欄位 43。
        private string _Col44 = "";        // 欄位 44。
        private string _Col45 = "";        // 欄位 45。
        private string _Col46 = "";        // 欄位 46。
        private string _Col47 = "";        // 欄位 47。
        private string _Col48 = "";        // 欄位 48。
        private string _Col49 = "";        // 欄位 49。

        /// <summary>
        /// All parameters are strings and are matched by position: brokerAcc first, then col0 to
        /// col49 in order. Swapping two arguments still compiles and silently shows data in the
        /// wrong column. Adding a column means adding a field, a parameter, an assignment and a
        /// property together.
        /// </summary>
        public CommonGenerayQueryData(string brokerAcc, string col0, string col1, string col2, string col3, string col4, string col5, string col6, string col7, string col8, string col9, 
            string col10, string col11, string col12, string col13, string col14, string col15, string col16, string col17, string col18, string col19, 
            string col20, string col21, string col22, string col23, string col24, string col25, string col26, string col27, string col28, string col29, 
            string col30, string col31, string col32, string col33, string col34, string col35, string col36, string col37, string col38, string col39, 
            string col40, string col41, string col42, string col43, string col44, string col45, string col46, string col47, string col48, string col49)
        {
            // Pointing dataobj at the row itself means code that reads dataobj gets a usable
            // object even when the caller never attached a separate source object.
            _dataobj = this;
            // The constructor assigns the fields directly rather than through the setters, so no
            // Notify calls happen. No handler could be attached yet anyway, because the event is
            // null until construction finishes.
            _BrokerAcc = brokerAcc;
            _Col0 = col0;
            _Col1 = col1;
            _Col2 = col2;
            _Col3 = col3;
            _Col4 = col4;
            _Col5 = col5;
            _Col6 = col6;
            _Col7 = col7;
            _Col8 = col8;
            _Col9 = col9;
            _Col10 = col10;
            _Col11 = col11;
            _Col12 = col12;
            _Col13 = col13;
            _Col14 = col14;
            _Col15 = col15;
            _Col16 = col16;
            _Col17 = col17;
            _Col18 = col18;
            _Col19 = col19;
            _Col20 = col20;
            _Col21 = col21;
            _Col22 = col22;
            _Col23 = col23;
            _Col24 = col24;
            _Col25 = col25;
            _Col26 = col26;
            _Col27 = col27;
            _Col28 = col28;
            _Col29 = col29;
            _Col30 = col30;
            _Col31 = col31;
            _Col32 = col32;
            _Col33 = col33;
            _Col34 = col34;
            _Col35 = col35;
            _Col36 = col36;
            _Col37 = col37;
            _Col38 = col38;
            _Col39 = col39;
            _Col40 = col40;
            _Col41 = col41;
            _Col42 = col42;
            _Col43 = col43;
            _Col44 = col44;
            _Col45 = col45;
            _Col46 = col46;
            _Col47 = col47;
            _Col48 = col48;
            // col49 is the last positional argument, so the call site must pass exactly fifty-one
            // strings for the columns to line up.
            _Col49 = col49;
        }
        
        /// <summary>
        /// listview 的抬頭名稱。
        /// 裡面的內容不重要，
        /// 只要 listview item template 的 datacontext.RowTitle 對應不為 null 即可。
        /// </summary>
        public string RowTitle
        {
            // Each read returns an empty string, never null. A binding path that reads RowTitle
            // therefore always resolves to a non-null value, whatever the columns hold.
            get { return ""; }
            // Writes are discarded and raise no notification, so a two-way binding to RowTitle
            // leaves it unchanged.
            set { }
        }

        /// <summary>
        /// This is filled from the constructor's first argument, and afterwards it changes only
        /// through this setter, which follows the same guard, assign, notify steps as the ColN
        /// properties.
        /// </summary>
        public string BrokerAcc
        {
            get { return _BrokerAcc; }
            set
            {
                // For strings, == compares content, so setting "A" over "A" returns early with no
                // event. null over null also returns early, but "" and null count as different, so
                // swapping one for the other raises an event.
                if (_BrokerAcc == value) return;
                // The field is updated before Notify is called, so a handler that reads BrokerAcc
                // inside the event already sees the new value.
                _BrokerAcc = value;
                Notify("BrokerAcc");
            }
        }

        /// <summary>
        /// Col0 through Col49 all use this pattern. The literal passed to Notify must be kept equal
        /// to the property name if a property is ever renamed, or the bound view stops updating for
        /// that column.
        /// </summary>
        public string Col0
        {
            get { return _Col0; }
            set
            {
                if (_Col0 == value) return;
                _Col0 = value;
                // Example: a row built with col0 = "10" that is set to "12" raises one event named
                // "Col0". Setting "12" again raises none.
                Notify("Col0");
            }
        }
        public string Col1
        {
            get { return _Col1; }
            set
            {
                if (_Col1 == value) return;
                _Col1 = value;
                Notify("Col1");
            }
        }

        public string Col2
        {
            get { return _Col2; }
            set
            {
                if (_Col2 == value) return;
                _Col2 = value;
                Notify("Col2");
            }
        }

        public string Col3
        {
            get { return _Col3; }
            set
            {
                if (_Col3 == value) return;
                _Col3 = value;
                Notify("Col3");
            }
        }

        public string Col4
        {
            get { return _Col4; }
            set
            {
                if (_Col4 == value) return;
                _Col4 = value;
                Notify("Col4");
            }
        }

        public string Col5
        {
            get { return _Col5; }
            set
            {
                if (_Col5 == value) return;
                _Col5 = value;
                Notify("Col5");
            }
        }

        public string Col6
        {
            get { return _Col6; }
            set
            {
                if (_Col6 == value) return;
                _Col6 = value;
                Notify("Col6");
            }
        }

        public string Col7
        {
            get { return _Col7; }
            set
            {
                if (_Col7 == value) return;
                _Col7 = value;
                Notify("Col7");
            }
        }

        public string Col8
        {
            get { return _Col8; }
            set
            {
                if (_Col8 == value) return;
                _Col8 = value;
                Notify("Col8");
            }
        }

        public string Col9
        {
            get { return _Col9; }
            set
            {
                if (_Col9 == value) return;
                _Col9 = value;
                Notify("Col9");
            }
        }

        /// <summary>
        /// Each ColN property is independent. Changing Col10 raises an event only for "Col10", so a
        /// view showing other columns does not re-read them.
        /// </summary>
        public string Col10
        {
            get { return _Col10; }
            set
            {
                // Because of this early return, refreshing a whole row from fresh query data only
                // raises events for the columns whose text actually changed.
                if (_Col10 == value) return;
                _Col10 = value;
                Notify("Col10");
            }
        }

        public string Col11
        {
            get { return _Col11; }
            set
            {
                if (_Col11 == value) return;
                _Col11 = value;
                Notify("Col11");
            }
        }

        public string Col12
        {
            get { return _Col12; }
            set
            {
                if (_Col12 == value) return;
                _Col12 = value;
                Notify("Col12");
            }
        }

        public string Col13
        {
            get { return _Col13; }
            set
            {
                if (_Col13 == value) return;
                _Col13 = value;
                Notify("Col13");
            }
        }

        public string Col14
        {
            get { return _Col14; }
            set
            {
                if (_Col14 == value) return;
                _Col14 = value;
                Notify("Col14");
            }
        }

        public string Col15
        {
            get { return _Col15; }
            set
            {
                if (_Col15 == value) return;
                _Col15 = value;
                Notify("Col15");
            }
        }

        public string Col16
        {
            get { return _Col16; }
            set
            {
                if (_Col16 == value) return;
                _Col16 = value;
                Notify("Col16");
            }
        }

        public string Col17
        {
            get { return _Col17; }
            set
            {
                if (_Col17 == value) return;
                _Col17 = value;
                Notify("Col17");
            }
        }

        public string Col18
        {
            get { return _Col18; }
            set
            {
                if (_Col18 == value) return;
                _Col18 = value;
                Notify("Col18");
            }
        }

        public string Col19
        {
            get { return _Col19; }
            set
            {
                if (_Col19 == value) return;
                _Col19 = value;
                Notify("Col19");
            }
        }

        /// <summary>
        /// Assigning null clears the column to null, not to "". A later read returns null, and a
        /// bound cell displays whatever its binding shows for a null string.
        /// </summary>
        public string Col20
        {
            get { return _Col20; }
            set
            {
                if (_Col20 == value) return;
                _Col20 = value;
                Notify("Col20");
            }
        }

        public string Col21
        {
            get { return _Col21; }
            set
            {
                if (_Col21 == value) return;
                _Col21 = value;
                Notify("Col21");
            }
        }

        public string Col22
        {
            get { return _Col22; }
            set
            {
                if (_Col22 == value) return;
                _Col22 = value;
                Notify("Col22");
            }
        }

        public string Col23
        {
            get { return _Col23; }
            set
            {
                if (_Col23 == value) return;
                _Col23 = value;
                Notify("Col23");
            }
        }

        public string Col24
        {
            get { return _Col24; }
            set
            {
                if (_Col24 == value) return;
                _Col24 = value;
                Notify("Col24");
            }
        }

        public string Col25
        {
            get { return _Col25; }
            set
            {
                if (_Col25 == value) return;
                _Col25 = value;
                Notify("Col25");
            }
        }

        public string Col26
        {
            get { return _Col26; }
            set
            {
                if (_Col26 == value) return;
                _Col26 = value;
                Notify("Col26");
            }
        }
         
        public string Col27
        {
            get { return _Col27; }
            set
            {
                if (_Col27 == value) return;
                _Col27 = value;
                Notify("Col27");
            }
        }
         
        public string Col28
        {
            get { return _Col28; }
            set
            {
                if (_Col28 == value) return;
                _Col28 = value;
                Notify("Col28");
            }
        }
         
        public string Col29
        {
            get { return _Col29; }
            set
            {
                if (_Col29 == value) return;
                _Col29 = value;
                Notify("Col29");
            }
        }
         
        /// <summary>
        /// The setter does not check or convert the value, so a column may hold any text: numbers,
        /// codes or an empty string are stored exactly as given.
        /// </summary>
        public string Col30
        {
            get { return _Col30; }
            set
            {
                if (_Col30 == value) return;
                _Col30 = value;
                Notify("Col30");
            }
        }
         
        public string Col31
        {
            get { return _Col31; }
            set
            {
                if (_Col31 == value) return;
                _Col31 = value;
                Notify("Col31");
            }
        }
         
        public string Col32
        {
            get { return _Col32; }
            set
            {
                if (_Col32 == value) return;
                _Col32 = value;
                Notify("Col32");
            }
        }
         
        public string Col33
        {
            get { return _Col33; }
            set
            {
                if (_Col33 == value) return;
                _Col33 = value;
                Notify("Col33");
            }
        }
         
        public string Col34
        {
            get { return _Col34; }
            set
            {
                if (_Col34 == value) return;
                _Col34 = value;
                Notify("Col34");
            }
        }
         
        public string Col35
        {
            get { return _Col35; }
            set
            {
                if (_Col35 == value) return;
                _Col35 = value;
                Notify("Col35");
            }
        }
         
        public string Col36
        {
            get { return _Col36; }
            set
            {
                if (_Col36 == value) return;
                _Col36 = value;
                Notify("Col36");
            }
        }
         
        public string Col37
        {
            get { return _Col37; }
            set
            {
                if (_Col37 == value) return;
                _Col37 = value;
                Notify("Col37");
            }
        }
         
        public string Col38
        {
            get { return _Col38; }
            set
            {
                if (_Col38 == value) return;
                _Col38 = value;
                Notify("Col38");
            }
        }
         
        public string Col39
        {
            get { return _Col39; }
            set
            {
                if (_Col39 == value) return;
                _Col39 = value;
                Notify("Col39");
            }
        }
         
        /// <summary>
        /// Every column raises its own event, so setting several columns one after another produces
        /// one notification per changed column, in the order the assignments run.
        /// </summary>
        public string Col40
        {
            get { return _Col40; }
            set
            {
                if (_Col40 == value) return;
                _Col40 = value;
                Notify("Col40");
            }
        }
         
        public string Col41
        {
            get { return _Col41; }
            set
            {
                if (_Col41 == value) return;
                _Col41 = value;
                Notify("Col41");
            }
        }
         
        public string Col42
        {
            get { return _Col42; }
            set
            {
                if (_Col42 == value) return;
                _Col42 = value;
                Notify("Col42");
            }
        }
         
        public string Col43
        {
            get { return _Col43; }
            set
            {
                if (_Col43 == value) return;
                _Col43 = value;
                Notify("Col43");
            }
        }
         
        public string Col44
        {
            get { return _Col44; }
            set
            {
                if (_Col44 == value) return;
                _Col44 = value;
                Notify("Col44");
            }
        }
         
        public string Col45
        {
            get { return _Col45; }
            set
            {
                if (_Col45 == value) return;
                _Col45 = value;
                Notify("Col45");
            }
        }
         
        public string Col46
        {
            get { return _Col46; }
            set
            {
                if (_Col46 == value) return;
                _Col46 = value;
                Notify("Col46");
            }
        }
         
        public string Col47
        {
            get { return _Col47; }
            set
            {
                if (_Col47 == value) return;
                _Col47 = value;
                Notify("Col47");
            }
        }
         
        public string Col48
        {
            get { return _Col48; }
            set
            {
                if (_Col48 == value) return;
                _Col48 = value;
                Notify("Col48");
            }
        }
         
        /// <summary>
        /// Col49 is the last of the fifty columns. Nothing in this type limits or reports how many
        /// columns a given query fills, so unused ones keep the value passed to the constructor.
        /// </summary>
        public string Col49
        {
            get { return _Col49; }
            set
            {
                if (_Col49 == value) return;
                _Col49 = value;
                // The literal "Col49" must match the property name exactly, as it must for every
                // column above.
                Notify("Col49");
            }
        }


        /// <summary>
        /// 原始的資料物件。
        /// </summary>
        public object dataobj 
        { 
            // The getter returns the row itself unless a caller has replaced the value. It is
            // typed as object, so callers must cast it to the type they expect.
            get { return _dataobj; } 
            // There is no equality check or Notify call here, so replacing dataobj, including
            // setting it to null, is never reported to bound views.
            set { _dataobj = value; }
        }
    }

}
