/*
 * Holds one row of a vertical option quote table as bindable state: five quote text cells, two
 * change cells, per-cell text colour codes, alert frame and fill codes, selection flags, an expiry
 * date with days left, and a blended implied-volatility figure. Callers address cells by a 0–4
 * position through the SetData, SetColor, SetIVAlert, SetVolumeAlert and SetSelected helpers,
 * which route each value to the matching numbered property. Almost every property setter skips
 * equal values and raises PropertyChanged, so a bound view refreshes only the cells that really
 * changed. The four IV inputs and ratio each recompute AvgIV on write, and AvgIV in turn raises
 * notices for its two derived display strings. Setting EndDate recomputes LeftDay from the current
 * clock and notifies the combined date text.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace OptionSheets
{	/// <summary>
	/// 報價表格垂直資料物件
	/// </summary>	
	public class QuoteTableVerticalData : INotifyPropertyChanged
	{ 
        /// <summary>
        /// Raised only through Notify below; the numbered setters pass their own property name so a
        /// binding on, for example, DataColor3 refreshes alone.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            // With no subscribers the event field is null and the call does nothing, so the object
            // can be filled before any view binds to it.
            if (this.PropertyChanged != null) PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>設定報價資料。</summary>
        public void SetData(int index, string data)
        {
            // Positions 0 to 4 map to Data1 to Data5 in order; any other index is ignored without
            // error. Passing the same text again raises no notice because each Data setter checks
            // equality first.
            switch (index)
            {
                case 0:
                    this.Data1 = data;
                    break;
                case 1:
                    this.Data2 = data;
                    break;
                case 2:
                    this.Data3 = data;
                    break;
                case 3:
                    this.Data4 = data;
                    break;
                case 4:
                    this.Data5 = data;
                    break;
            }
        }
        /// <summary>
        /// 設定升降資料。
        /// </summary>
        /// <param name="index">升降數據列(0:Data1,3:Data4)。</param>
        /// <param name="data">資料。</param>
        public void SetDataChange(int index, string data)
        {
            // Only positions 0 and 3 have change cells, matching INDEX.CALL1 and INDEX.PUT1; a
            // change value sent for 1, 2 or 4 is dropped.
            switch (index)
            {
                case 0:
                    this.Data1_Change = data;
                    break;
                case 3:
                    this.Data4_Change = data;
                    break;
            }
        }
        private decimal _StrikePrice = 0;
        /// <summary>履約價。</summary>
        public decimal StrikePrice
        {
            get { return _StrikePrice; }
            // Unlike most setters here this one raises no PropertyChanged notice, so a view bound
            // to StrikePrice reads it only when it re-reads the object.
            set
            {
                if (this._StrikePrice == value) return;
                this._StrikePrice = value;
            }
        }
        /// <summary>設定報價資料文字顏色。</summary>
        public void SetColor2(int index, int type)
        {
            // Colour codes are kept in two bands: below 10 and 10 or above. Type 0 moves a cell
            // down into the low band and type 1 moves it up into the high band; any other type
            // leaves colours alone. Each move is guarded so a repeated call is idempotent:
            // DataColor2 = 3 with type 1 becomes 13, a second type 1 call leaves 13, then type 0
            // returns it to 3.
            switch (type)
            {
                case 0:    //委買
                    switch (index)
                    {
                        case 0:
                            // The guard subtracts at most 10 per call, so a code of 25 becomes 15
                            // after one type 0 call and needs a second call to reach the low band.
                            if (DataColor1 >= 10) this.DataColor1 -= 10;
                            break;
                        case 1:
                            if (DataColor2 >= 10) this.DataColor2 -= 10;
                            break;
                        case 2:
                            if (DataColor3 >= 10) this.DataColor3 -= 10;
                            break;
                        case 3:
                            if (DataColor4 >= 10) this.DataColor4 -= 10;
                            break;
                        case 4:
                            if (DataColor5 >= 10) this.DataColor5 -= 10;
                            break;
                    }
                    break;

                case 1:   //委賣
                    switch (index)
                    {
                        case 0:
                            // Adds 10 only while the code is below 10; a negative code such as -4
                            // would become 6, still in the low band.
                            if (DataColor1 < 10) this.DataColor1 += 10;
                            break;
                        case 1:
                            if (DataColor2 < 10) this.DataColor2 += 10;
                            break;
                        case 2:
                            if (DataColor3 < 10) this.DataColor3 += 10;
                            break;
                        case 3:
                            if (DataColor4 < 10) this.DataColor4 += 10;
                            break;
                        case 4:
                            if (DataColor5 < 10) this.DataColor5 += 10;
                            break;
                    }
                    break;
        }
        }
        /// <summary>設定報價資料文字顏色。</summary>
        public void SetColor(int index, int color)
        {
            // Writes the code as given, replacing whichever band SetColor2 had chosen; a later
            // SetColor2 call then shifts from this new value. Indices outside 0 to 4 are ignored.
            switch (index)
            {
                case 0:
                    this.DataColor1 = color;
                    break;
                case 1:
                    this.DataColor2 = color;
                    break;
                case 2:
                    this.DataColor3 = color;
                    break;
                case 3:
                    this.DataColor4 = color;
                    break;
                case 4:
                    this.DataColor5 = color;
                    break;
            }
        }
        /// <summary>設定升降資料文字顏色。</summary>
        public void SetColorChange(int index, int color)
        {
            // Same position rule as SetDataChange: only 0 and 3 have change-cell colours, other
            // indices are ignored.
            switch (index)
            {
                case 0:
                    this.DataColor1_Change = color;
                    break;
                case 3:
                    this.DataColor4_Change = color;
                    break;
            }
        }
        /// <summary>
        /// 警示框
        /// </summary>
        public void SetIVAlert(int index, int color)
        {
            // Routes a frame code to AlertStroke1 to AlertStroke5 by position 0 to 4; other
            // indices are ignored.
            switch (index)
            {
                case 0:
                    this.AlertStroke1 = color;
                    break;
                case 1:
                    this.AlertStroke2 = color;
                    break;
                case 2:
                    this.AlertStroke3 = color;
                    break;
                case 3:
                    this.AlertStroke4 = color;
                    break;
                case 4:
                    this.AlertStroke5 = color;
                    break;
            }
        }
        /// <summary>
        /// 警示背景
        /// </summary>
        public void SetVolumeAlert(int index, int color)
        {
            // Routes a background code to AlertFill1 to AlertFill5 by position 0 to 4; other
            // indices are ignored.
            switch (index)
            {
                case 0:
                    this.AlertFill1 = color;
                    break;
                case 1:
                    this.AlertFill2 = color;
                    break;
                case 2:
                    this.AlertFill3 = color;
                    break;
                case 3:
                    this.AlertFill4 = color;
                    break;
                case 4:
                    this.AlertFill5 = color;
                    break;
            }
        }

        /// <summary>Cell indices of a row: two call columns, the strike, two put columns.</summary>
        public enum INDEX
        {
            /// <summary>
            /// Position 2 has no member because it is the strike column; the numeric values match
            /// the index argument taken by the Set helpers, so (int)INDEX.PUT1 can be passed
            /// directly.
            /// </summary>
            CALL1 = 0,
            CALL2 = 1,
            PUT1 = 3,
            PUT2 = 4
        }

        /// <summary>
        /// Type 0 always clears the selection flag of the chosen cell; any other type flips it.
        /// Indices outside 0 to 4 are ignored.
        /// </summary>
        public void SetSelected(int index, int type)
        {
            switch (index)
            {
                case 0:
                    // For example, with IsSelected1 false, type 1 sets it true, type 1 again sets
                    // it false, and type 0 sets it false whatever its state.
                    this.IsSelected1 = (type == 0) ? false : !this.IsSelected1;
                    break;
                case 1:
                    this.IsSelected2 = (type == 0) ? false : !this.IsSelected2;
                    break;
                case 2:
                    this.IsSelected3 = (type == 0) ? false : !this.IsSelected3;
                    break;
                case 3:
                    this.IsSelected4 = (type == 0) ? false : !this.IsSelected4;
                    break;
                case 4:
                    this.IsSelected5 = (type == 0) ? false : !this.IsSelected5;
                    break;
            }
        }

        private string _Title = "";
        /// <summary>標題。</summary>
        public string Title
        {
            get { return _Title; }
            set
            {
                // The early return on an equal value is the pattern used by the setters below:
                // repeated writes of the same value raise no notice.
                if (this._Title == value) return;
                this._Title = value;
                Notify("Title");
            }
        }

        private string _Month = "";
        /// <summary>月份。</summary>
        public string Month
        {
            get { return _Month; }
            set
            {
                if (this._Month == value) return;
                this._Month = value;
                Notify("Month");
            }
        }

        /// <summary>列標題。</summary>
        public string RowTitle
        {
            // Always reads as an empty string and discards assignments, so it raises no notice and
            // holds no state.
            get { return ""; }
            set { }
        }
        private string _Data1 = "";
        /// <summary>數據列1。</summary>
        public string Data1
        {
            get { return _Data1; }
            set
            {
                if (this._Data1 == value) return;
                this._Data1 = value;
                Notify("Data1");
            }
        }
        private string _Data1_Change = "";
        /// <summary>升降列1。</summary>
        public string Data1_Change
        {
            get { return _Data1_Change; }
            set
            {
                if (this._Data1_Change == value) return;
                this._Data1_Change = value;
                Notify("Data1_Change");
            }
        }
        private string _Data2 = "";
        /// <summary> 數據列2。</summary>
        public string Data2
        {
            get { return _Data2; }
            set
            {
                if (this._Data2 == value) return;
                this._Data2 = value;
                Notify("Data2");
            }
        }
        private string _Data3 = "";
        /// <summary> 數據列3。</summary>
        public string Data3
        {
            get { return _Data3; }
            set
            {
                if (this._Data3 == value) return;
                this._Data3 = value;
                Notify("Data3");
            }
        }
        private string _Data4 = "";
        /// <summary>數據列4。</summary>
        public string Data4
        {
            get { return _Data4; }
            set
            {
                if (this._Data4 == value) return;
                this._Data4 = value;
                Notify("Data4");
            }
        }
        private string _Data4_Change = "";
        /// <summary>升降列4。</summary>
        public string Data4_Change
        {
            get { return _Data4_Change; }
            set
            {
                if (this._Data4_Change == value) return;
                this._Data4_Change = value;
                Notify("Data4_Change");
            }
        }
        private string _Data5 = "";
        /// <summary>數據列5。</summary>
        public string Data5
        {
            get { return _Data5; }
            set
            {
                if (this._Data5 == value) return;
                this._Data5 = value;
                Notify("Data5");
            }
        }
        private string _EndDate = "";
        /// <summary>列結算日。</summary>
        public string EndDate
        {
            get { return _EndDate; }
            set
            {
                if (this._EndDate == value) return;
                this._EndDate = value;
                // The clock is read once per assignment, so LeftDay reflects the moment EndDate
                // last changed and is not refreshed as time passes.
                var now = DateTime.Now;
                // The text is parsed with the current culture. Text that cannot be read, including
                // an empty string, resets LeftDay to 0 and still raises the notices below.
                DateTime dt;
                bool parsed = DateTime.TryParse(_EndDate, out dt);
                // TimeSpan.Days truncates toward zero and one is added. At 10:00, an end date two
                // days ahead at midnight is 1 day 14 hours away, so Days is 1 and LeftDay is 2;
                // midnight earlier today gives -10 hours, Days 0, LeftDay 1; midnight yesterday
                // gives Days -1, LeftDay 0.
                this.LeftDay = parsed ? (dt.Subtract(now).Days + 1) : 0;
                // These notices follow the LeftDay update so that a view re-reading
                // EndDaynLeftDayString sees the new day count.
                Notify("EndDate");
                Notify("EndDateString");
                Notify("EndDaynLeftDayString");
            }
        }

        private int _LeftDay = 0;
        /// <summary> 剩餘日。</summary>
        public int LeftDay
        {
            get { return _LeftDay; }
            set
            {
                // LeftDayString is derived from this value and has no field, so its notice must be
                // raised here for bound text to refresh.
                if (this._LeftDay == value) return;
                this._LeftDay = value;
                Notify("LeftDay");
                Notify("LeftDayString");
            }
        }
        /// <summary>剩餘日文字。</summary>
        public string LeftDayString
        {
            // Built on each read, e.g. LeftDay 5 gives 剩5天; assignments are discarded.
            get { return "剩" + this.LeftDay + "天"; }
            set { }
        }
        /// <summary>結算日文字。</summary>
        public string EndDaynLeftDayString
        {
            // Combines the raw EndDate text with the day count, so an EndDate of 2 days ahead
            // reads as that text followed by (剩2天). Its change notice comes from the EndDate
            // setter.
            get { return this.EndDate + "(剩" + this.LeftDay + "天)"; }
            set { }
        }

        /// <summary>
        /// A numeric code handed to the view; this class attaches no meaning to its values.
        /// </summary>
        private int _RowColor = 0;
        /// <summary> 列色彩。</summary>
        public int RowColor
        {
            get { return _RowColor; }
            set
            {
                if (this._RowColor == value) return;
                this._RowColor = value;
                Notify("RowColor");
            }
        }
        /// <summary>
        /// Read and shifted by SetColor2 and overwritten by SetColor; the band at 10 is the only
        /// structure the code relies on.
        /// </summary>
        private int _DataColor1 = 0;
        /// <summary> 數據列色彩1。</summary>
        public int DataColor1
        {
            get { return _DataColor1; }
            set
            {
                if (this._DataColor1 == value) return;
                this._DataColor1 = value;
                Notify("DataColor1");
            }
        }
        /// <summary>
        /// Set only through SetColorChange index 0 or directly; SetColor2 never touches the
        /// change-cell colours.
        /// </summary>
        private int _DataColor1_Change = 0;
        /// <summary>升降列色彩1。</summary>
        public int DataColor1_Change
        {
            get { return _DataColor1_Change; }
            set
            {
                if (this._DataColor1_Change == value) return;
                this._DataColor1_Change = value;
                Notify("DataColor1_Change");
            }
        }
        private int _DataColor2 = 0;
        /// <summary>數據列色彩2。</summary>
        public int DataColor2
        {
            get { return _DataColor2; }
            set
            {
                if (this._DataColor2 == value) return;
                this._DataColor2 = value;
                Notify("DataColor2");
            }
        }
        private int _DataColor3 = 0;
        /// <summary> 數據列色彩3。</summary>
        public int DataColor3
        {
            get { return _DataColor3; }
            set
            {
                if (this._DataColor3 == value) return;
                this._DataColor3 = value;
                Notify("DataColor3");
            }
        }
        private int _DataColor4 = 0;
        /// <summary> 數據列色彩4。</summary>
        public int DataColor4
        {
            get { return _DataColor4; }
            set
            {
                if (this._DataColor4 == value) return;
                this._DataColor4 = value;
                Notify("DataColor4");
            }
        }
        /// <summary>
        /// Set only through SetColorChange index 3 or directly.
        /// </summary>
        private int _DataColor4_Change = 0;
        /// <summary>升降列色彩4。</summary>
        public int DataColor4_Change
        {
            get { return _DataColor4_Change; }
            set
            {
                if (this._DataColor4_Change == value) return;
                this._DataColor4_Change = value;
                Notify("DataColor4_Change");
            }
        }
        private int _DataColor5 = 0;
        /// <summary> 數據列色彩5。</summary>
        public int DataColor5
        {
            get { return _DataColor5; }
            set
            {
                if (this._DataColor5 == value) return;
                this._DataColor5 = value;
                Notify("DataColor5");
            }
        }

        /// <summary>
        /// Written by SetIVAlert position 0; raises a notice only when the code changes.
        /// </summary>
        private int _AlertStroke1 = 0;
        /// <summary> 警示框1。</summary>
        public int AlertStroke1
        {
            get { return _AlertStroke1; }
            set
            {
                if (this._AlertStroke1 == value) return;
                this._AlertStroke1 = value;
                Notify("AlertStroke1");
            }
        }
        private int _AlertStroke2 = 0;
        /// <summary> 警示框2。</summary>
        public int AlertStroke2
        {
            get { return _AlertStroke2; }
            set
            {
                if (this._AlertStroke2 == value) return;
                this._AlertStroke2 = value;
                Notify("AlertStroke2");
            }
        }
        private int _AlertStroke3 = 0;
        /// <summary> 警示框3。</summary>
        public int AlertStroke3
        {
            get { return _AlertStroke3; }
            set
            {
                if (this._AlertStroke3 == value) return;
                this._AlertStroke3 = value;
                Notify("AlertStroke3");
            }
        }
        private int _AlertStroke4 = 0;
        /// <summary> 警示框4。</summary>
        public int AlertStroke4
        {
            get { return _AlertStroke4; }
            set
            {
                if (this._AlertStroke4 == value) return;
                this._AlertStroke4 = value;
                Notify("AlertStroke4");
            }
        }
        private int _AlertStroke5 = 0;
        /// <summary> 警示框5。</summary>
        public int AlertStroke5
        {
            get { return _AlertStroke5; }
            set
            {
                if (this._AlertStroke5 == value) return;
                this._AlertStroke5 = value;
                Notify("AlertStroke5");
            }
        }
        /// <summary>
        /// Written by SetVolumeAlert position 0; raises a notice only when the code changes.
        /// </summary>
        private int _AlertFill1 = 0;
        /// <summary> 警示背景1。</summary>
        public int AlertFill1
        {
            get { return _AlertFill1; }
            set
            {
                if (this._AlertFill1 == value) return;
                this._AlertFill1 = value;
                Notify("AlertFill1");
            }
        }
        private int _AlertFill2 = 0;
        /// <summary> 警示背景2。</summary>
        public int AlertFill2
        {
            get { return _AlertFill2; }
            set
            {
                if (this._AlertFill2 == value) return;
                this._AlertFill2 = value;
                Notify("AlertFill2");
            }
        }
        private int _AlertFill3 = 0;
        /// <summary> 警示背景3。</summary>
        public int AlertFill3
        {
            get { return _AlertFill3; }
            set
            {
                if (this._AlertFill3 == value) return;
                this._AlertFill3 = value;
                Notify("AlertFill3");
            }
        }
        private int _AlertFill4 = 0;
        /// <summary> 警示背景4。</summary>
        public int AlertFill4
        {
            get { return _AlertFill4; }
            set
            {
                if (this._AlertFill4 == value) return;
                this._AlertFill4 = value;
                Notify("AlertFill4");
            }
        }
        private int _AlertFill5 = 0;
        /// <summary> 警示背景5。</summary>
        public int AlertFill5
        {
            get { return _AlertFill5; }
            set
            {
                if (this._AlertFill5 == value) return;
                this._AlertFill5 = value;
                Notify("AlertFill5");
            }
        }

        /// <summary>
        /// Toggled or cleared by SetSelected position 0.
        /// </summary>
        private bool _IsSelected1 = false;
        /// <summary>狀態列1。</summary>
        public bool IsSelected1
        {
            get { return _IsSelected1; }
            set
            {
                if (this._IsSelected1 == value) return;
                this._IsSelected1 = value;
                Notify("IsSelected1");
            }
        }
        private bool _IsSelected2 = false;
        /// <summary> 狀態列2。</summary>
        public bool IsSelected2
        {
            get { return _IsSelected2; }
            set
            {
                if (this._IsSelected2 == value) return;
                this._IsSelected2 = value;
                Notify("IsSelected2");
            }
        }
        private bool _IsSelected3 = false;
        /// <summary> 狀態列3。</summary>
        public bool IsSelected3
        {
            get { return _IsSelected3; }
            set
            {
                if (this._IsSelected3 == value) return;
                this._IsSelected3 = value;
                Notify("IsSelected3");
            }
        }
        private bool _IsSelected4 = false;
        /// <summary> 狀態列4。</summary>
        public bool IsSelected4
        {
            get { return _IsSelected4; }
            set
            {
                if (this._IsSelected4 == value) return;
                this._IsSelected4 = value;
                Notify("IsSelected4");
            }
        }
        private bool _IsSelected5 = false;
        /// <summary>狀態列5。</summary>
        public bool IsSelected5
        {
            get { return _IsSelected5; }
            set
            {
                if (this._IsSelected5 == value) return;
                this._IsSelected5 = value;
                Notify("IsSelected5");
            }
        }
        /// <summary>
        /// Backing fields are declared next to the opposite property: _CallIV1 here serves CallIV1
        /// below and _PutIV1 below serves PutIV1; each property reads and writes its own same-named
        /// field.
        /// </summary>
        private decimal _CallIV1 = 0;
        /// <summary>賣權IV1。</summary>
        public decimal PutIV1
        {
            get { return _PutIV1; }
            set
            {
                if (this._PutIV1 == value) return;
                this._PutIV1 = value;
                // The IV inputs raise no notice of their own; the view learns of a change only
                // through AvgIV, and only when the recomputed average differs.
                CalcAvgIV();
            }
        }
        private decimal _PutIV1 = 0;
        /// <summary> 買權IV1。</summary>
        public decimal CallIV1
        {
            get { return _CallIV1; }
            set
            {
                if (this._CallIV1 == value) return;
                this._CallIV1 = value;
                // Writing the four IVs one after another recomputes AvgIV four times, so
                // intermediate averages are published as each input arrives.
                CalcAvgIV();
            }
        }
        private decimal _CallIV2 = 0;
        /// <summary>賣權IV2。</summary>
        public decimal PutIV2
        {
            get { return _PutIV2; }
            set
            {
                if (this._PutIV2 == value) return;
                this._PutIV2 = value;
                CalcAvgIV();
            }
        }
        private decimal _PutIV2 = 0;
        /// <summary> 買權IV2。</summary>
        public decimal CallIV2
        {
            get { return _CallIV2; }
            set
            {
                if (this._CallIV2 == value) return;
                this._CallIV2 = value;
                CalcAvgIV();
            }
        }
        /// <summary>
        /// Weighting between the two IV pairs in CalcAvgIV: 0 uses only the first pair, 1 only the
        /// second. No range is enforced, so values outside 0 to 1 extrapolate.
        /// </summary>
        private decimal _ratio = 0;
        /// <summary> 比率。</summary>
        public decimal ratio
        {
            get { return _ratio; }
            set
            {
                if (this._ratio == value) return;
                this._ratio = value;
                CalcAvgIV();
            }
        }
        private decimal _AvgIV = 0;
        /// <summary> 平均IV。</summary>
        public decimal AvgIV
        {
            get { return _AvgIV; }
            set
            {
                // AvgIVString and AvgIVDetailString have no fields, so their notices are raised
                // together here.
                if (this._AvgIV == value) return;
                this._AvgIV = value;
                Notify("AvgIV");
                Notify("AvgIVString");
                Notify("AvgIVDetailString");
            }
        }
        /// <summary> 平均IV(String)。</summary>
        public string AvgIVString
        {
            // A non-negative average is shown with the current culture's "N" format (two decimals
            // by default), e.g. 22 gives IV:22.00%; a negative value shows only "-".
            get { return (this.AvgIV >= 0 ? "IV:" + this.AvgIV.ToString("N") + "%" : "-"); }
            set { }
        }
        /// <summary>平均IV(Detail String)。</summary>
        public string AvgIVDetailString
        {
            // Prefixes the resource text from Func.GetResource for the given key. The percent sign
            // sits outside the condition, so a negative average yields that text followed by "
            // -%".
            get { return Func.GetResource("OptionSheets.k213", null).ToString() + " " + (this.AvgIV >= 0 ? "IV:" + this.AvgIV.ToString("N") : "-") + "%"; }
            set
            {
            }
        }
        /// <summary>
        /// 計算平均隱波
        /// </summary>
        public void CalcAvgIV()
        {
            // Each pair is summed, the sums are blended by ratio, and the blend is halved to
            // average call and put. With PutIV1 20, CallIV1 22, PutIV2 24, CallIV2 26 and ratio
            // 0.25: (42 × 0.75 + 50 × 0.25) / 2 = (31.5 + 12.5) / 2 = 22.
            this.AvgIV = (((PutIV1 + CallIV1) * (1 - ratio)) + ((PutIV2 + CallIV2) * ratio)) / 2;
        }
        /// <summary>清除隱波資訊。</summary>
        public void ClearIV()
        {
            // AvgIV goes through its setter so the view is notified; the inputs below are then
            // zeroed through their fields, which skips four recalculations whose result would also
            // be 0.
            this.AvgIV = 0;
            this._CallIV2 = 0;
            this._PutIV2 = 0;
            this._CallIV1 = 0;
            this._PutIV1 = 0;
            // After this all inputs are zero, matching AvgIV, so the next single IV write
            // recomputes from a clean state, e.g. CallIV1 = 30 alone gives AvgIV 15.
            this._ratio = 0;
        }

        /// <summary>
        /// Quote cells start right-aligned; changing this raises a notice so bound cells realign.
        /// </summary>
        private System.Windows.HorizontalAlignment _DataAlign = HorizontalAlignment.Right;
        /// <summary>數據對齊方式。</summary>
        public System.Windows.HorizontalAlignment DataAlign
        {
            get { return _DataAlign; }
            set
            {
                if (this._DataAlign == value) return;
                this._DataAlign = value;
                Notify("DataAlign");
            }
        }

        //建構式
        public QuoteTableVerticalData()
        {
        }

        /// <summary>
        /// Holds any caller-supplied object; nothing in this class reads it.
        /// </summary>
        private object _dataobj = null;
        /// <summary>數據物件。</summary>
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                // Stored without an equality check or notice, so views are not told when it
                // changes.
                _dataobj = value;
            }
        }
    }
}
