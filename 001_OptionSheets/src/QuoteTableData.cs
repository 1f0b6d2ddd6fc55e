/*
 * Holds one row of a WPF quote table: a title, a month, an end-date text with a day count derived
 * from it, and fifty numbered columns. Each column carries a text, a second "change" text, two
 * integer colour codes, two integer alert codes and a selection flag. Apart from RowTitle and
 * dataobj, each setter stores a value only when it differs from the current one, then raises
 * PropertyChanged through Notify using the property's exact name. The Set methods map a zero-based
 * column index from 0 to 49 onto properties 1 to 50 and ignore any other index. They assign
 * through the properties, so the same guard and notification apply.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace OptionSheets
{
    /// <summary>
    /// Implements INotifyPropertyChanged so a binding target can observe more than three hundred
    /// properties. There is no collection or indexer: a column is reached either by its numbered
    /// property name in a binding path or through one of the Set methods, which translate a
    /// zero-based index.
    /// </summary>
    public class QuoteTableData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged with the given name. The name must match a property name
        /// character for character, because a WPF binding compares it against its path; a
        /// misspelled name would leave the bound cell showing the old value. The method is
        /// protected, so a derived class can notify for its own properties as well.
        /// </summary>
        protected void Notify(string propName)
        {
            // With no subscriber attached the event field is null, so this check skips the call
            // instead of throwing NullReferenceException; a row that is built but not yet bound
            // raises nothing.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// _Title and _Month start as empty strings rather than null, so a new row shows blank text
        /// and a setter call with "" counts as no change.
        /// </summary>
        string _Title = "";
        string _Month = "";
        /// <summary>
        /// Left at default(Visibility), which is Visibility.Visible because that member is the
        /// enum's zero value, so a new row is shown until RowVisibility is changed.
        /// </summary>
        Visibility _RowVisibility;
        /// <summary>
        /// Backing text for columns 1 to 50. Each field starts as "", so a first SetData call that
        /// passes an empty string raises no notification, while passing null does, because null and
        /// "" compare unequal.
        /// </summary>
        string _Data1 = "";
        string _Data2 = "";
        string _Data3 = "";
        string _Data4 = "";
        string _Data5 = "";
        string _Data6 = "";
        string _Data7 = "";
        string _Data8 = "";
        string _Data9 = "";
        string _Data10 = "";
        string _Data11 = "";
        string _Data12 = "";
        string _Data13 = "";
        string _Data14 = "";
        string _Data15 = "";
        string _Data16 = "";
        string _Data17 = "";
        string _Data18 = "";
        string _Data19 = "";
        string _Data20 = "";
        string _Data21 = "";
        string _Data22 = "";
        string _Data23 = "";
        string _Data24 = "";
        string _Data25 = "";
        string _Data26 = "";
        string _Data27 = "";
        string _Data28 = "";
        string _Data29 = "";
        string _Data30 = "";
        string _Data31 = "";
        string _Data32 = "";
        string _Data33 = "";
        string _Data34 = "";
        string _Data35 = "";
        string _Data36 = "";
        string _Data37 = "";
        string _Data38 = "";
        string _Data39 = "";
        string _Data40 = "";
        string _Data41 = "";
        string _Data42 = "";
        string _Data43 = "";
        string _Data44 = "";
        string _Data45 = "";
        string _Data46 = "";
        string _Data47 = "";
        string _Data48 = "";
        string _Data49 = "";
        string _Data50 = "";
        /// <summary>
        /// Second text for each column, paired by number with the _Data fields; they have the same
        /// empty-string start and the same no-change rule for "".
        /// </summary>
        string _Data1_Change = "";
        string _Data2_Change = "";
        string _Data3_Change = "";
        string _Data4_Change = "";
        string _Data5_Change = "";
        string _Data6_Change = "";
        string _Data7_Change = "";
        string _Data8_Change = "";
        string _Data9_Change = "";
        string _Data10_Change = "";
        string _Data11_Change = "";
        string _Data12_Change = "";
        string _Data13_Change = "";
        string _Data14_Change = "";
        string _Data15_Change = "";
        string _Data16_Change = "";
        string _Data17_Change = "";
        string _Data18_Change = "";
        string _Data19_Change = "";
        string _Data20_Change = "";
        string _Data21_Change = "";
        string _Data22_Change = "";
        string _Data23_Change = "";
        string _Data24_Change = "";
        string _Data25_Change = "";
        string _Data26_Change = "";
        string _Data27_Change = "";
        string _Data28_Change = "";
        string _Data29_Change = "";
        string _Data30_Change = "";
        string _Data31_Change = "";
        string _Data32_Change = "";
        string _Data33_Change = "";
        string _Data34_Change = "";
        string _Data35_Change = "";
        string _Data36_Change = "";
        string _Data37_Change = "";
        string _Data38_Change = "";
        string _Data39_Change = "";
        string _Data40_Change = "";
        string _Data41_Change = "";
        string _Data42_Change = "";
        string _Data43_Change = "";
        string _Data44_Change = "";
        string _Data45_Change = "";
        string _Data46_Change = "";
        string _Data47_Change = "";
        string _Data48_Change = "";
        string _Data49_Change = "";
        string _Data50_Change = "";
        /// <summary>
        /// Row-level integer colour code that starts at 0, like every int field here; this class
        /// never turns it into a brush or colour, so the number-to-colour mapping happens outside
        /// it.
        /// </summary>
        int _RowColor;
        /// <summary>
        /// Per-column colour codes for columns 1 to 50, starting at 0. SetColor writes them
        /// outright. SetColor2 shifts a code by exactly 10, so a code below 10 and the same code
        /// plus 10 form a pair it switches between.
        /// </summary>
        int _DataColor1;
        int _DataColor2;
        int _DataColor3;
        int _DataColor4;
        int _DataColor5;
        int _DataColor6;
        int _DataColor7;
        int _DataColor8;
        int _DataColor9;
        int _DataColor10;
        int _DataColor11;
        int _DataColor12;
        int _DataColor13;
        int _DataColor14;
        int _DataColor15;
        int _DataColor16;
        int _DataColor17;
        int _DataColor18;
        int _DataColor19;
        int _DataColor20;
        int _DataColor21;
        int _DataColor22;
        int _DataColor23;
        int _DataColor24;
        int _DataColor25;
        int _DataColor26;
        int _DataColor27;
        int _DataColor28;
        int _DataColor29;
        int _DataColor30;
        int _DataColor31;
        int _DataColor32;
        int _DataColor33;
        int _DataColor34;
        int _DataColor35;
        int _DataColor36;
        int _DataColor37;
        int _DataColor38;
        int _DataColor39;
        int _DataColor40;
        int _DataColor41;
        int _DataColor42;
        int _DataColor43;
        int _DataColor44;
        int _DataColor45;
        int _DataColor46;
        int _DataColor47;
        int _DataColor48;
        int _DataColor49;
        int _DataColor50;
        /// <summary>
        /// Colour codes paired with the _Change texts and written by SetColorChange; unlike the
        /// _DataColor fields, nothing in this class shifts them by 10.
        /// </summary>
        int _DataColor1_Change;
        int _DataColor2_Change;
        int _DataColor3_Change;
        int _DataColor4_Change;
        int _DataColor5_Change;
        int _DataColor6_Change;
        int _DataColor7_Change;
        int _DataColor8_Change;
        int _DataColor9_Change;
        int _DataColor10_Change;
        int _DataColor11_Change;
        int _DataColor12_Change;
        int _DataColor13_Change;
        int _DataColor14_Change;
        int _DataColor15_Change;
        int _DataColor16_Change;
        int _DataColor17_Change;
        int _DataColor18_Change;
        int _DataColor19_Change;
        int _DataColor20_Change;
        int _DataColor21_Change;
        int _DataColor22_Change;
        int _DataColor23_Change;
        int _DataColor24_Change;
        int _DataColor25_Change;
        int _DataColor26_Change;
        int _DataColor27_Change;
        int _DataColor28_Change;
        int _DataColor29_Change;
        int _DataColor30_Change;
        int _DataColor31_Change;
        int _DataColor32_Change;
        int _DataColor33_Change;
        int _DataColor34_Change;
        int _DataColor35_Change;
        int _DataColor36_Change;
        int _DataColor37_Change;
        int _DataColor38_Change;
        int _DataColor39_Change;
        int _DataColor40_Change;
        int _DataColor41_Change;
        int _DataColor42_Change;
        int _DataColor43_Change;
        int _DataColor44_Change;
        int _DataColor45_Change;
        int _DataColor46_Change;
        int _DataColor47_Change;
        int _DataColor48_Change;
        int _DataColor49_Change;
        int _DataColor50_Change;
        /// <summary>
        /// Integer codes written by SetIVAlert, one per column, all starting at 0.
        /// </summary>
        int _AlertStroke1;
        int _AlertStroke2;
        int _AlertStroke3;
        int _AlertStroke4;
        int _AlertStroke5;
        int _AlertStroke6;
        int _AlertStroke7;
        int _AlertStroke8;
        int _AlertStroke9;
        int _AlertStroke10;
        int _AlertStroke11;
        int _AlertStroke12;
        int _AlertStroke13;
        int _AlertStroke14;
        int _AlertStroke15;
        int _AlertStroke16;
        int _AlertStroke17;
        int _AlertStroke18;
        int _AlertStroke19;
        int _AlertStroke20;
        int _AlertStroke21;
        int _AlertStroke22;
        int _AlertStroke23;
        int _AlertStroke24;
        int _AlertStroke25;
        int _AlertStroke26;
        int _AlertStroke27;
        int _AlertStroke28;
        int _AlertStroke29;
        int _AlertStroke30;
        int _AlertStroke31;
        int _AlertStroke32;
        int _AlertStroke33;
        int _AlertStroke34;
        int _AlertStroke35;
        int _AlertStroke36;
        int _AlertStroke37;
        int _AlertStroke38;
        int _AlertStroke39;
        int _AlertStroke40;
        int _AlertStroke41;
        int _AlertStroke42;
        int _AlertStroke43;
        int _AlertStroke44;
        int _AlertStroke45;
        int _AlertStroke46;
        int _AlertStroke47;
        int _AlertStroke48;
        int _AlertStroke49;
        int _AlertStroke50;
        /// <summary>
        /// Integer codes written by SetVolumeAlert, one per column, all starting at 0 and kept
        /// apart from the _AlertStroke codes.
        /// </summary>
        int _AlertFill1;
        int _AlertFill2;
        int _AlertFill3;
        int _AlertFill4;
        int _AlertFill5;
        int _AlertFill6;
        int _AlertFill7;
        int _AlertFill8;
        int _AlertFill9;
        int _AlertFill10;
        int _AlertFill11;
        int _AlertFill12;
        int _AlertFill13;
        int _AlertFill14;
        int _AlertFill15;
        int _AlertFill16;
        int _AlertFill17;
        int _AlertFill18;
        int _AlertFill19;
        int _AlertFill20;
        int _AlertFill21;
        int _AlertFill22;
        int _AlertFill23;
        int _AlertFill24;
        int _AlertFill25;
        int _AlertFill26;
        int _AlertFill27;
        int _AlertFill28;
        int _AlertFill29;
        int _AlertFill30;
        int _AlertFill31;
        int _AlertFill32;
        int _AlertFill33;
        int _AlertFill34;
        int _AlertFill35;
        int _AlertFill36;
        int _AlertFill37;
        int _AlertFill38;
        int _AlertFill39;
        int _AlertFill40;
        int _AlertFill41;
        int _AlertFill42;
        int _AlertFill43;
        int _AlertFill44;
        int _AlertFill45;
        int _AlertFill46;
        int _AlertFill47;
        int _AlertFill48;
        int _AlertFill49;
        int _AlertFill50;
        /// <summary>
        /// Per-column selection flags, all false on construction; SetSelected either clears or
        /// toggles them.
        /// </summary>
        bool _IsSelected1;
        bool _IsSelected2;
        bool _IsSelected3;
        bool _IsSelected4;
        bool _IsSelected5;
        bool _IsSelected6;
        bool _IsSelected7;
        bool _IsSelected8;
        bool _IsSelected9;
        bool _IsSelected10;
        bool _IsSelected11;
        bool _IsSelected12;
        bool _IsSelected13;
        bool _IsSelected14;
        bool _IsSelected15;
        bool _IsSelected16;
        bool _IsSelected17;
        bool _IsSelected18;
        bool _IsSelected19;
        bool _IsSelected20;
        bool _IsSelected21;
        bool _IsSelected22;
        bool _IsSelected23;
        bool _IsSelected24;
        bool _IsSelected25;
        bool _IsSelected26;
        bool _IsSelected27;
        bool _IsSelected28;
        bool _IsSelected29;
        bool _IsSelected30;
        bool _IsSelected31;
        bool _IsSelected32;
        bool _IsSelected33;
        bool _IsSelected34;
        bool _IsSelected35;
        bool _IsSelected36;
        bool _IsSelected37;
        bool _IsSelected38;
        bool _IsSelected39;
        bool _IsSelected40;
        bool _IsSelected41;
        bool _IsSelected42;
        bool _IsSelected43;
        bool _IsSelected44;
        bool _IsSelected45;
        bool _IsSelected46;
        bool _IsSelected47;
        bool _IsSelected48;
        bool _IsSelected49;
        bool _IsSelected50;

        /// <summary>
        /// One alignment shared by every column of the row; it starts as Right, so bound cells
        /// begin right-aligned until DataAlign is changed.
        /// </summary>
        HorizontalAlignment _DataAlign = HorizontalAlignment.Right;
        /// <summary>
        /// Starts as Collapsed, so whatever binds to ExpandarVisibility begins hidden and takes no
        /// layout space.
        /// </summary>
        Visibility _ExpandarVisibility = Visibility.Collapsed;
        /// <summary>
        /// Filled once by the constructor from a PNG path; the ExpanderImageSource setter can
        /// replace it later.
        /// </summary>
        ImageSource _ExpanderImageSource;
        /// <summary>
        /// End-date text as last assigned; it is the source from which _LeftDay is derived.
        /// </summary>
        string _EndDate = "";
        /// <summary>
        /// Whole days from the moment EndDate was last set until that end date. It is not refreshed
        /// as time passes, only when EndDate changes or LeftDay is assigned directly.
        /// </summary>
        int _LeftDay;
        /// <summary>
        /// Untyped reference returned by dataobj; the constructor points it at the row itself.
        /// </summary>
        object _dataobj;

        /// <summary>
        /// Besides the field initialisers, sets dataobj to this row and loads the expander image.
        /// Any exception thrown by the image loader leaves the constructor, and no row is produced.
        /// </summary>
        public QuoteTableData()
        {
            // Self-reference: a binding whose path goes through dataobj reaches this same
            // instance.
            this._dataobj = this;
            // The path is the AppDictionariesAPath prefix joined directly with
            // "Images/collapse.png". No separator is added, so the prefix must carry its own
            // trailing slash for the file name to resolve.
            _ExpanderImageSource = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/collapse.png", System.Drawing.Imaging.ImageFormat.Png, true);
        }
        /// <summary>
        /// Raised by Notify; subscribers receive this row as sender and the changed property name
        /// in the event arguments.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Placeholder property: the getter always yields an empty string and the setter discards
        /// its value without notifying, so a two-way binding on it never changes anything.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        /// <summary>
        /// Row caption text. Nearly every property below uses the same setter pattern: compare with
        /// the stored value, return early when equal, otherwise store and notify under the
        /// property's own name.
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set
            {
                // String == compares contents, so assigning an equal but separate string instance
                // stores nothing and raises no notice.
                if (_Title == value) return;
                _Title = value;
                Notify("Title");
            }
        }
        /// <summary>
        /// Same change guard as Title; assigning null is stored and notified because it differs
        /// from the initial empty string.
        /// </summary>
        public string Month
        {
            get { return _Month; }
            set
            {
                if (_Month == value) return;
                _Month = value;
                Notify("Month");
            }
        }
        /// <summary>
        /// A move from Hidden to Collapsed counts as a change and notifies, even though both values
        /// hide the row.
        /// </summary>
        public Visibility RowVisibility
        {
            get { return _RowVisibility; }
            set
            {
                if (_RowVisibility == value) return;
                _RowVisibility = value;
                Notify("RowVisibility");
            }
        }

        /// <summary>
        /// End-date text. Setting it also recomputes LeftDay from the current clock, so the two
        /// agree at the moment of assignment.
        /// </summary>
        public string EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                // An identical string returns here before any parsing, so LeftDay is not
                // recomputed and keeps the count from the earlier assignment, even if days have
                // passed since then.
                if (_EndDate == value) return;
                // The text is stored before parsing. If Convert.ToDateTime throws, _EndDate
                // already holds the new text, while the LeftDay update and both notifications for
                // this change are skipped.
                _EndDate = value;

                // Local time from DateTime.Now, including the time of day, so the resulting day
                // count depends on the hour at which the setter runs.
                var nowDate = DateTime.Now;
                // Parses with the current culture's date rules. A null string yields
                // DateTime.MinValue; an empty or unparsable string throws FormatException.
                var endDate = Convert.ToDateTime(_EndDate);
                // TimeSpan.Days truncates toward zero. An end date 2 days 18 hours ahead gives 2;
                // one 10 hours in the past gives 0, the same as a moment later today; one 1 day 6
                // hours past gives -1. A date-only string parses to midnight, so on the end date
                // itself any later hour yields 0.
                LeftDay = endDate.Subtract(nowDate).Days;

                // LeftDay has already raised its own notice inside the assignment above, so
                // listeners see LeftDay change before EndDate and EndDateString.
                Notify("EndDate");
                Notify("EndDateString");
            }
        }

        /// <summary>
        /// The public setter lets LeftDay be overwritten on its own; such a value is replaced the
        /// next time EndDate changes.
        /// </summary>
        public int LeftDay
        {
            get
            {
                return _LeftDay;
            }
            set
            {
                // When the recomputed count equals the stored one, no LeftDay notice is sent,
                // although the EndDate and EndDateString notices still follow.
                if (_LeftDay == value) return;
                _LeftDay = value;
                Notify("LeftDay");
            }
        }

        /* Data1 */
        public string Data1
        {
            // Column 1 text, written by SetData(0, text). Like each DataN property, the getter
            // returns the backing field and the setter notifies only when the contents change.
            get { return _Data1; }
            set
            {
                if (_Data1 == value) return;
                _Data1 = value;
                Notify("Data1");
            }
        }
        /// <summary>
        /// Column 2 text; SetData(1, text) assigns it and notifies "Data2" on a real change.
        /// </summary>
        public string Data2
        {
            get { return _Data2; }
            set
            {
                if (_Data2 == value) return;
                _Data2 = value;
                Notify("Data2");
            }
        }
        /// <summary>
        /// Column 3 text, the target of SetData index 2.
        /// </summary>
        public string Data3
        {
            get { return _Data3; }
            set
            {
                if (_Data3 == value) return;
                _Data3 = value;
                Notify("Data3");
            }
        }
        /// <summary>
        /// Column 4 text; SetData with index 3 lands here.
        /// </summary>
        public string Data4
        {
            get { return _Data4; }
            set
            {
                if (_Data4 == value) return;
                _Data4 = value;
                Notify("Data4");
            }
        }
        /// <summary>
        /// Column 5 text, reached by SetData(4, text).
        /// </summary>
        public string Data5
        {
            get { return _Data5; }
            set
            {
                if (_Data5 == value) return;
                _Data5 = value;
                Notify("Data5");
            }
        }
        /// <summary>
        /// Column 6 text; index 5 in SetData maps here.
        /// </summary>
        public string Data6
        {
            get { return _Data6; }
            set
            {
                if (_Data6 == value) return;
                _Data6 = value;
                Notify("Data6");
            }
        }
        /// <summary>
        /// Column 7 text, written by SetData(6, text); an equal string is ignored.
        /// </summary>
        public string Data7
        {
            get { return _Data7; }
            set
            {
                if (_Data7 == value) return;
                _Data7 = value;
                Notify("Data7");
            }
        }
        /// <summary>
        /// Column 8 text; SetData index 7.
        /// </summary>
        public string Data8
        {
            get { return _Data8; }
            set
            {
                if (_Data8 == value) return;
                _Data8 = value;
                Notify("Data8");
            }
        }
        /// <summary>
        /// Column 9 text, filled by SetData(8, text).
        /// </summary>
        public string Data9
        {
            get { return _Data9; }
            set
            {
                if (_Data9 == value) return;
                _Data9 = value;
                Notify("Data9");
            }
        }
        /// <summary>
        /// Column 10 text; SetData(9, text) assigns it, closing the first block of ten columns.
        /// </summary>
        public string Data10
        {
            get { return _Data10; }
            set
            {
                if (_Data10 == value) return;
                _Data10 = value;
                Notify("Data10");
            }
        }


        /// <summary>
        /// Column 11 text; SetData index 10 maps here, one below the property number as in every
        /// case.
        /// </summary>
        public string Data11
        {
            get { return _Data11; }
            set
            {
                if (_Data11 == value) return;
                _Data11 = value;
                Notify("Data11");
            }
        }
        /// <summary>
        /// Column 12 text, written by SetData(11, text).
        /// </summary>
        public string Data12
        {
            get { return _Data12; }
            set
            {
                if (_Data12 == value) return;
                _Data12 = value;
                Notify("Data12");
            }
        }
        /// <summary>
        /// Column 13 text; SetData index 12.
        /// </summary>
        public string Data13
        {
            get { return _Data13; }
            set
            {
                if (_Data13 == value) return;
                _Data13 = value;
                Notify("Data13");
            }
        }
        /// <summary>
        /// Column 14 text, the target of SetData(13, text).
        /// </summary>
        public string Data14
        {
            get { return _Data14; }
            set
            {
                if (_Data14 == value) return;
                _Data14 = value;
                Notify("Data14");
            }
        }
        /// <summary>
        /// Column 15 text; index 14 reaches it.
        /// </summary>
        public string Data15
        {
            get { return _Data15; }
            set
            {
                if (_Data15 == value) return;
                _Data15 = value;
                Notify("Data15");
            }
        }
        /// <summary>
        /// Column 16 text, assigned by SetData(15, text).
        /// </summary>
        public string Data16
        {
            get { return _Data16; }
            set
            {
                if (_Data16 == value) return;
                _Data16 = value;
                Notify("Data16");
            }
        }
        /// <summary>
        /// Column 17 text; SetData index 16 lands here.
        /// </summary>
        public string Data17
        {
            get { return _Data17; }
            set
            {
                if (_Data17 == value) return;
                _Data17 = value;
                Notify("Data17");
            }
        }
        /// <summary>
        /// Column 18 text, written through SetData(17, text).
        /// </summary>
        public string Data18
        {
            get { return _Data18; }
            set
            {
                if (_Data18 == value) return;
                _Data18 = value;
                Notify("Data18");
            }
        }
        /// <summary>
        /// Column 19 text; SetData(18, text) assigns it.
        /// </summary>
        public string Data19
        {
            get { return _Data19; }
            set
            {
                if (_Data19 == value) return;
                _Data19 = value;
                Notify("Data19");
            }
        }
        /// <summary>
        /// Column 20 text, reached by SetData index 19.
        /// </summary>
        public string Data20
        {
            get { return _Data20; }
            set
            {
                if (_Data20 == value) return;
                _Data20 = value;
                Notify("Data20");
            }
        }

        /// <summary>
        /// Column 21 text; SetData(20, text) writes here and notifies "Data21".
        /// </summary>
        public string Data21
        {
            get { return _Data21; }
            set
            {
                if (_Data21 == value) return;
                _Data21 = value;
                Notify("Data21");
            }
        }
        /// <summary>
        /// Column 22 text, index 21.
        /// </summary>
        public string Data22
        {
            get { return _Data22; }
            set
            {
                if (_Data22 == value) return;
                _Data22 = value;
                Notify("Data22");
            }
        }
        /// <summary>
        /// Column 23 text; SetData(22, text).
        /// </summary>
        public string Data23
        {
            get { return _Data23; }
            set
            {
                if (_Data23 == value) return;
                _Data23 = value;
                Notify("Data23");
            }
        }
        /// <summary>
        /// Column 24 text, the target of SetData index 23.
        /// </summary>
        public string Data24
        {
            get { return _Data24; }
            set
            {
                if (_Data24 == value) return;
                _Data24 = value;
                Notify("Data24");
            }
        }
        /// <summary>
        /// Column 25 text; SetData(24, text) assigns it, halfway through the fifty columns.
        /// </summary>
        public string Data25
        {
            get { return _Data25; }
            set
            {
                if (_Data25 == value) return;
                _Data25 = value;
                Notify("Data25");
            }
        }
        /// <summary>
        /// Column 26 text, written by index 25.
        /// </summary>
        public string Data26
        {
            get { return _Data26; }
            set
            {
                if (_Data26 == value) return;
                _Data26 = value;
                Notify("Data26");
            }
        }
        /// <summary>
        /// Column 27 text; SetData(26, text).
        /// </summary>
        public string Data27
        {
            get { return _Data27; }
            set
            {
                if (_Data27 == value) return;
                _Data27 = value;
                Notify("Data27");
            }
        }
        /// <summary>
        /// Column 28 text, reached by SetData index 27.
        /// </summary>
        public string Data28
        {
            get { return _Data28; }
            set
            {
                if (_Data28 == value) return;
                _Data28 = value;
                Notify("Data28");
            }
        }
        /// <summary>
        /// Column 29 text; index 28 maps here.
        /// </summary>
        public string Data29
        {
            get { return _Data29; }
            set
            {
                if (_Data29 == value) return;
                _Data29 = value;
                Notify("Data29");
            }
        }
        /// <summary>
        /// Column 30 text, written by SetData(29, text).
        /// </summary>
        public string Data30
        {
            get { return _Data30; }
            set
            {
                if (_Data30 == value) return;
                _Data30 = value;
                Notify("Data30");
            }
        }


        /// <summary>
        /// Column 31 text; SetData index 30 lands here.
        /// </summary>
        public string Data31
        {
            get { return _Data31; }
            set
            {
                if (_Data31 == value) return;
                _Data31 = value;
                Notify("Data31");
            }
        }
        /// <summary>
        /// Column 32 text, SetData(31, text).
        /// </summary>
        public string Data32
        {
            get { return _Data32; }
            set
            {
                if (_Data32 == value) return;
                _Data32 = value;
                Notify("Data32");
            }
        }
        /// <summary>
        /// Column 33 text; index 32.
        /// </summary>
        public string Data33
        {
            get { return _Data33; }
            set
            {
                if (_Data33 == value) return;
                _Data33 = value;
                Notify("Data33");
            }
        }
        /// <summary>
        /// Column 34 text, the target of SetData(33, text).
        /// </summary>
        public string Data34
        {
            get { return _Data34; }
            set
            {
                if (_Data34 == value) return;
                _Data34 = value;
                Notify("Data34");
            }
        }
        /// <summary>
        /// Column 35 text; SetData index 34.
        /// </summary>
        public string Data35
        {
            get { return _Data35; }
            set
            {
                if (_Data35 == value) return;
                _Data35 = value;
                Notify("Data35");
            }
        }
        /// <summary>
        /// Column 36 text, written by SetData(35, text).
        /// </summary>
        public string Data36
        {
            get { return _Data36; }
            set
            {
                if (_Data36 == value) return;
                _Data36 = value;
                Notify("Data36");
            }
        }
        /// <summary>
        /// Column 37 text; index 36 reaches it.
        /// </summary>
        public string Data37
        {
            get { return _Data37; }
            set
            {
                if (_Data37 == value) return;
                _Data37 = value;
                Notify("Data37");
            }
        }
        /// <summary>
        /// Column 38 text, assigned by SetData(37, text).
        /// </summary>
        public string Data38
        {
            get { return _Data38; }
            set
            {
                if (_Data38 == value) return;
                _Data38 = value;
                Notify("Data38");
            }
        }
        /// <summary>
        /// Column 39 text; SetData index 38.
        /// </summary>
        public string Data39
        {
            get { return _Data39; }
            set
            {
                if (_Data39 == value) return;
                _Data39 = value;
                Notify("Data39");
            }
        }
        /// <summary>
        /// Column 40 text, written by SetData(39, text).
        /// </summary>
        public string Data40
        {
            get { return _Data40; }
            set
            {
                if (_Data40 == value) return;
                _Data40 = value;
                Notify("Data40");
            }
        }

        /// <summary>
        /// Column 41 text; SetData(40, text) assigns it and notifies "Data41".
        /// </summary>
        public string Data41
        {
            get { return _Data41; }
            set
            {
                if (_Data41 == value) return;
                _Data41 = value;
                Notify("Data41");
            }
        }
        /// <summary>
        /// Column 42 text, index 41.
        /// </summary>
        public string Data42
        {
            get { return _Data42; }
            set
            {
                if (_Data42 == value) return;
                _Data42 = value;
                Notify("Data42");
            }
        }
        /// <summary>
        /// Column 43 text; SetData(42, text).
        /// </summary>
        public string Data43
        {
            get { return _Data43; }
            set
            {
                if (_Data43 == value) return;
                _Data43 = value;
                Notify("Data43");
            }
        }
        /// <summary>
        /// Column 44 text, reached by SetData index 43.
        /// </summary>
        public string Data44
        {
            get { return _Data44; }
            set
            {
                if (_Data44 == value) return;
                _Data44 = value;
                Notify("Data44");
            }
        }
        /// <summary>
        /// Column 45 text; index 44 maps here.
        /// </summary>
        public string Data45
        {
            get { return _Data45; }
            set
            {
                if (_Data45 == value) return;
                _Data45 = value;
                Notify("Data45");
            }
        }
        /// <summary>
        /// Column 46 text, written by SetData(45, text).
        /// </summary>
        public string Data46
        {
            get { return _Data46; }
            set
            {
                if (_Data46 == value) return;
                _Data46 = value;
                Notify("Data46");
            }
        }
        /// <summary>
        /// Column 47 text; SetData index 46.
        /// </summary>
        public string Data47
        {
            get { return _Data47; }
            set
            {
                if (_Data47 == value) return;
                _Data47 = value;
                Notify("Data47");
            }
        }
        /// <summary>
        /// Column 48 text, the target of SetData(47, text).
        /// </summary>
        public string Data48
        {
            get { return _Data48; }
            set
            {
                if (_Data48 == value) return;
                _Data48 = value;
                Notify("Data48");
            }
        }
        /// <summary>
        /// Column 49 text; index 48 lands here.
        /// </summary>
        public string Data49
        {
            get { return _Data49; }
            set
            {
                if (_Data49 == value) return;
                _Data49 = value;
                Notify("Data49");
            }
        }
        /// <summary>
        /// Column 50 text, the last slot, written by SetData(49, text); index 50 or above never
        /// reaches any property.
        /// </summary>
        public string Data50
        {
            get { return _Data50; }
            set
            {
                if (_Data50 == value) return;
                _Data50 = value;
                Notify("Data50");
            }
        }
        /// <summary>
        /// Routes a zero-based column index to the matching one-based DataN property, so index 0
        /// fills Data1 and index 49 fills Data50. Assigning through the property keeps the
        /// no-change guard and the notification. An index below 0 or above 49 matches no case, and
        /// the call does nothing without throwing.
        /// </summary>
        public void SetData(int index, string data)
        {
            switch (index)
            {
                // Example: SetData(0, "1.25") sets Data1 and raises PropertyChanged for "Data1";
                // repeating the same call raises nothing, because the setter finds the value
                // unchanged.
                case 0: Data1 = data; break;
                case 1: Data2 = data; break;
                case 2: Data3 = data; break;
                case 3: Data4 = data; break;
                case 4: Data5 = data; break;
                case 5: Data6 = data; break;
                case 6: Data7 = data; break;
                case 7: Data8 = data; break;
                case 8: Data9 = data; break;
                case 9: Data10 = data; break;

                case 10: Data11 = data; break;
                case 11: Data12 = data; break;
                case 12: Data13 = data; break;
                case 13: Data14 = data; break;
                case 14: Data15 = data; break;
                case 15: Data16 = data; break;
                case 16: Data17 = data; break;
                case 17: Data18 = data; break;
                case 18: Data19 = data; break;
                case 19: Data20 = data; break;

                case 20: Data21 = data; break;
                case 21: Data22 = data; break;
                case 22: Data23 = data; break;
                case 23: Data24 = data; break;
                case 24: Data25 = data; break;
                case 25: Data26 = data; break;
                case 26: Data27 = data; break;
                case 27: Data28 = data; break;
                case 28: Data29 = data; break;
                case 29: Data30 = data; break;

                case 30: Data31 = data; break;
                case 31: Data32 = data; break;
                case 32: Data33 = data; break;
                case 33: Data34 = data; break;
                case 34: Data35 = data; break;
                case 35: Data36 = data; break;
                case 36: Data37 = data; break;
                case 37: Data38 = data; break;
                case 38: Data39 = data; break;
                case 39: Data40 = data; break;

                case 40: Data41 = data; break;
                case 41: Data42 = data; break;
                case 42: Data43 = data; break;
                case 43: Data44 = data; break;
                case 44: Data45 = data; break;
                case 45: Data46 = data; break;
                case 46: Data47 = data; break;
                case 47: Data48 = data; break;
                case 48: Data49 = data; break;
                // Last mapped index; SetData(50, x) or SetData(-1, x) falls past every case and
                // the value is dropped.
                case 49: Data50 = data; break;
            }
        }


        /* Data1_Change */
        public string Data1_Change
        {
            // Second text for column 1, written by SetDataChange(0, text). It is held apart from
            // Data1, so changing one never notifies for the other.
            get { return _Data1_Change; }
            set
            {
                if (_Data1_Change == value) return;
                _Data1_Change = value;
                Notify("Data1_Change");
            }
        }
        /// <summary>
        /// Second text for column 2; SetDataChange(1, text) assigns it and notifies "Data2_Change".
        /// </summary>
        public string Data2_Change
        {
            get { return _Data2_Change; }
            set
            {
                if (_Data2_Change == value) return;
                _Data2_Change = value;
                Notify("Data2_Change");
            }
        }
        /// <summary>
        /// Column 3 change text, SetDataChange index 2.
        /// </summary>
        public string Data3_Change
        {
            get { return _Data3_Change; }
            set
            {
                if (_Data3_Change == value) return;
                _Data3_Change = value;
                Notify("Data3_Change");
            }
        }
        /// <summary>
        /// Column 4 change text; SetDataChange(3, text) writes here.
        /// </summary>
        public string Data4_Change
        {
            get { return _Data4_Change; }
            set
            {
                if (_Data4_Change == value) return;
                _Data4_Change = value;
                Notify("Data4_Change");
            }
        }
        /// <summary>
        /// Column 5 change text, reached by index 4.
        /// </summary>
        public string Data5_Change
        {
            get { return _Data5_Change; }
            set
            {
                if (_Data5_Change == value) return;
                _Data5_Change = value;
                Notify("Data5_Change");
            }
        }
        /// <summary>
        /// Column 6 change text; SetDataChange(5, text).
        /// </summary>
        public string Data6_Change
        {
            get { return _Data6_Change; }
            set
            {
                if (_Data6_Change == value) return;
                _Data6_Change = value;
                Notify("Data6_Change");
            }
        }
        /// <summary>
        /// Column 7 change text, the target of index 6.
        /// </summary>
        public string Data7_Change
        {
            get { return _Data7_Change; }
            set
            {
                if (_Data7_Change == value) return;
                _Data7_Change = value;
                Notify("Data7_Change");
            }
        }
        /// <summary>
        /// Column 8 change text; SetDataChange index 7.
        /// </summary>
        public string Data8_Change
        {
            get { return _Data8_Change; }
            set
            {
                if (_Data8_Change == value) return;
                _Data8_Change = value;
                Notify("Data8_Change");
            }
        }
        /// <summary>
        /// Column 9 change text, written by SetDataChange(8, text).
        /// </summary>
        public string Data9_Change
        {
            get { return _Data9_Change; }
            set
            {
                if (_Data9_Change == value) return;
                _Data9_Change = value;
                Notify("Data9_Change");
            }
        }
        /// <summary>
        /// Column 10 change text; index 9.
        /// </summary>
        public string Data10_Change
        {
            get { return _Data10_Change; }
            set
            {
                if (_Data10_Change == value) return;
                _Data10_Change = value;
                Notify("Data10_Change");
            }
        }


        /// <summary>
        /// Column 11 change text; SetDataChange(10, text) assigns it.
        /// </summary>
        public string Data11_Change
        {
            get { return _Data11_Change; }
            set
            {
                if (_Data11_Change == value) return;
                _Data11_Change = value;
                Notify("Data11_Change");
            }
        }
        /// <summary>
        /// Column 12 change text, index 11.
        /// </summary>
        public string Data12_Change
        {
            get { return _Data12_Change; }
            set
            {
                if (_Data12_Change == value) return;
                _Data12_Change = value;
                Notify("Data12_Change");
            }
        }
        /// <summary>
        /// Column 13 change text; SetDataChange index 12.
        /// </summary>
        public string Data13_Change
        {
            get { return _Data13_Change; }
            set
            {
                if (_Data13_Change == value) return;
                _Data13_Change = value;
                Notify("Data13_Change");
            }
        }
        /// <summary>
        /// Column 14 change text, written by SetDataChange(13, text).
        /// </summary>
        public string Data14_Change
        {
            get { return _Data14_Change; }
            set
            {
                if (_Data14_Change == value) return;
                _Data14_Change = value;
                Notify("Data14_Change");
            }
        }
        /// <summary>
        /// Column 15 change text; index 14 maps here.
        /// </summary>
        public string Data15_Change
        {
            get { return _Data15_Change; }
            set
            {
                if (_Data15_Change == value) return;
                _Data15_Change = value;
                Notify("Data15_Change");
            }
        }
        /// <summary>
        /// Column 16 change text, SetDataChange(15, text).
        /// </summary>
        public string Data16_Change
        {
            get { return _Data16_Change; }
            set
            {
                if (_Data16_Change == value) return;
                _Data16_Change = value;
                Notify("Data16_Change");
            }
        }
        /// <summary>
        /// Column 17 change text; index 16.
        /// </summary>
        public string Data17_Change
        {
            get { return _Data17_Change; }
            set
            {
                if (_Data17_Change == value) return;
                _Data17_Change = value;
                Notify("Data17_Change");
            }
        }
        /// <summary>
        /// Column 18 change text, reached by SetDataChange index 17.
        /// </summary>
        public string Data18_Change
        {
            get { return _Data18_Change; }
            set
            {
                if (_Data18_Change == value) return;
                _Data18_Change = value;
                Notify("Data18_Change");
            }
        }
        /// <summary>
        /// Column 19 change text; SetDataChange(18, text).
        /// </summary>
        public string Data19_Change
        {
            get { return _Data19_Change; }
            set
            {
                if (_Data19_Change == value) return;
                _Data19_Change = value;
                Notify("Data19_Change");
            }
        }
        /// <summary>
        /// Column 20 change text, written by index 19.
        /// </summary>
        public string Data20_Change
        {
            get { return _Data20_Change; }
            set
            {
                if (_Data20_Change == value) return;
                _Data20_Change = value;
                Notify("Data20_Change");
            }
        }


        /// <summary>
        /// Column 21 change text; SetDataChange(20, text) writes here and notifies "Data21_Change".
        /// </summary>
        public string Data21_Change
        {
            get { return _Data21_Change; }
            set
            {
                if (_Data21_Change == value) return;
                _Data21_Change = value;
                Notify("Data21_Change");
            }
        }
        /// <summary>
        /// Column 22 change text, index 21.
        /// </summary>
        public string Data22_Change
        {
            get { return _Data22_Change; }
            set
            {
                if (_Data22_Change == value) return;
                _Data22_Change = value;
                Notify("Data22_Change");
            }
        }
        /// <summary>
        /// Column 23 change text; SetDataChange(22, text).
        /// </summary>
        public string Data23_Change
        {
            get { return _Data23_Change; }
            set
            {
                if (_Data23_Change == value) return;
                _Data23_Change = value;
                Notify("Data23_Change");
            }
        }
        /// <summary>
        /// Column 24 change text, the target of index 23.
        /// </summary>
        public string Data24_Change
        {
            get { return _Data24_Change; }
            set
            {
                if (_Data24_Change == value) return;
                _Data24_Change = value;
                Notify("Data24_Change");
            }
        }
        /// <summary>
        /// Column 25 change text; SetDataChange index 24.
        /// </summary>
        public string Data25_Change
        {
            get { return _Data25_Change; }
            set
            {
                if (_Data25_Change == value) return;
                _Data25_Change = value;
                Notify("Data25_Change");
            }
        }
        /// <summary>
        /// Column 26 change text, written by SetDataChange(25, text).
        /// </summary>
        public string Data26_Change
        {
            get { return _Data26_Change; }
            set
            {
                if (_Data26_Change == value) return;
                _Data26_Change = value;
                Notify("Data26_Change");
            }
        }
        /// <summary>
        /// Column 27 change text; index 26.
        /// </summary>
        public string Data27_Change
        {
            get { return _Data27_Change; }
            set
            {
                if (_Data27_Change == value) return;
                _Data27_Change = value;
                Notify("Data27_Change");
            }
        }
        /// <summary>
        /// Column 28 change text, SetDataChange(27, text).
        /// </summary>
        public string Data28_Change
        {
            get { return _Data28_Change; }
            set
            {
                if (_Data28_Change == value) return;
                _Data28_Change = value;
                Notify("Data28_Change");
            }
        }
        /// <summary>
        /// Column 29 change text; index 28 reaches it.
        /// </summary>
        public string Data29_Change
        {
            get { return _Data29_Change; }
            set
            {
                if (_Data29_Change == value) return;
                _Data29_Change = value;
                Notify("Data29_Change");
            }
        }
        /// <summary>
        /// Column 30 change text, written by SetDataChange(29, text).
        /// </summary>
        public string Data30_Change
        {
            get { return _Data30_Change; }
            set
            {
                if (_Data30_Change == value) return;
                _Data30_Change = value;
                Notify("Data30_Change");
            }
        }


        /// <summary>
        /// Column 31 change text; SetDataChange index 30.
        /// </summary>
        public string Data31_Change
        {
            get { return _Data31_Change; }
            set
            {
                if (_Data31_Change == value) return;
                _Data31_Change = value;
                Notify("Data31_Change");
            }
        }
        /// <summary>
        /// Column 32 change text, index 31.
        /// </summary>
        public string Data32_Change
        {
            get { return _Data32_Change; }
            set
            {
                if (_Data32_Change == value) return;
                _Data32_Change = value;
                Notify("Data32_Change");
            }
        }
        /// <summary>
        /// Column 33 change text; SetDataChange(32, text).
        /// </summary>
        public string Data33_Change
        {
            get { return _Data33_Change; }
            set
            {
                if (_Data33_Change == value) return;
                _Data33_Change = value;
                Notify("Data33_Change");
            }
        }
        /// <summary>
        /// Column 34 change text, reached by index 33.
        /// </summary>
        public string Data34_Change
        {
            get { return _Data34_Change; }
            set
            {
                if (_Data34_Change == value) return;
                _Data34_Change = value;
                Notify("Data34_Change");
            }
        }
        /// <summary>
        /// Column 35 change text; SetDataChange(34, text).
        /// </summary>
        public string Data35_Change
        {
            get { return _Data35_Change; }
            set
            {
                if (_Data35_Change == value) return;
                _Data35_Change = value;
                Notify("Data35_Change");
            }
        }
        /// <summary>
        /// Column 36 change text, index 35.
        /// </summary>
        public string Data36_Change
        {
            get { return _Data36_Change; }
            set
            {
                if (_Data36_Change == value) return;
                _Data36_Change = value;
                Notify("Data36_Change");
            }
        }
        /// <summary>
        /// Column 37 change text; SetDataChange index 36.
        /// </summary>
        public string Data37_Change
        {
            get { return _Data37_Change; }
            set
            {
                if (_Data37_Change == value) return;
                _Data37_Change = value;
                Notify("Data37_Change");
            }
        }
        /// <summary>
        /// Column 38 change text, written by SetDataChange(37, text).
        /// </summary>
        public string Data38_Change
        {
            get { return _Data38_Change; }
            set
            {
                if (_Data38_Change == value) return;
                _Data38_Change = value;
                Notify("Data38_Change");
            }
        }
        /// <summary>
        /// Column 39 change text; index 38.
        /// </summary>
        public string Data39_Change
        {
            get { return _Data39_Change; }
            set
            {
                if (_Data39_Change == value) return;
                _Data39_Change = value;
                Notify("Data39_Change");
            }
        }
        /// <summary>
        /// Column 40 change text, SetDataChange(39, text).
        /// </summary>
        public string Data40_Change
        {
            get { return _Data40_Change; }
            set
            {
                if (_Data40_Change == value) return;
                _Data40_Change = value;
                Notify("Data40_Change");
            }
        }

        /// <summary>
        /// Column 41 change text; SetDataChange(40, text) assigns it.
        /// </summary>
        public string Data41_Change
        {
            get { return _Data41_Change; }
            set
            {
                if (_Data41_Change == value) return;
                _Data41_Change = value;
                Notify("Data41_Change");
            }
        }
        /// <summary>
        /// Column 42 change text, index 41.
        /// </summary>
        public string Data42_Change
        {
            get { return _Data42_Change; }
            set
            {
                if (_Data42_Change == value) return;
                _Data42_Change = value;
                Notify("Data42_Change");
            }
        }
        /// <summary>
        /// Column 43 change text; SetDataChange(42, text).
        /// </summary>
        public string Data43_Change
        {
            get { return _Data43_Change; }
            set
            {
                if (_Data43_Change == value) return;
                _Data43_Change = value;
                Notify("Data43_Change");
            }
        }
        /// <summary>
        /// Column 44 change text, the target of index 43.
        /// </summary>
        public string Data44_Change
        {
            get { return _Data44_Change; }
            set
            {
                if (_Data44_Change == value) return;
                _Data44_Change = value;
                Notify("Data44_Change");
            }
        }
        /// <summary>
        /// Column 45 change text; SetDataChange index 44.
        /// </summary>
        public string Data45_Change
        {
            get { return _Data45_Change; }
            set
            {
                if (_Data45_Change == value) return;
                _Data45_Change = value;
                Notify("Data45_Change");
            }
        }
        /// <summary>
        /// Column 46 change text, written by SetDataChange(45, text).
        /// </summary>
        public string Data46_Change
        {
            get { return _Data46_Change; }
            set
            {
                if (_Data46_Change == value) return;
                _Data46_Change = value;
                Notify("Data46_Change");
            }
        }
        /// <summary>
        /// Column 47 change text; index 46.
        /// </summary>
        public string Data47_Change
        {
            get { return _Data47_Change; }
            set
            {
                if (_Data47_Change == value) return;
                _Data47_Change = value;
                Notify("Data47_Change");
            }
        }
        /// <summary>
        /// Column 48 change text, SetDataChange(47, text).
        /// </summary>
        public string Data48_Change
        {
            get { return _Data48_Change; }
            set
            {
                if (_Data48_Change == value) return;
                _Data48_Change = value;
                Notify("Data48_Change");
            }
        }
        /// <summary>
        /// Column 49 change text; index 48 maps here.
        /// </summary>
        public string Data49_Change
        {
            get { return _Data49_Change; }
            set
            {
                if (_Data49_Change == value) return;
                _Data49_Change = value;
                Notify("Data49_Change");
            }
        }
        /// <summary>
        /// Column 50 change text, the last slot, written by SetDataChange(49, text).
        /// </summary>
        public string Data50_Change
        {
            get { return _Data50_Change; }
            set
            {
                if (_Data50_Change == value) return;
                _Data50_Change = value;
                Notify("Data50_Change");
            }
        }
        /// <summary>
        /// Same index scheme as SetData but aimed at the DataN_Change texts: index 0 writes
        /// Data1_Change and index 49 writes Data50_Change. Any other index is silently ignored. The
        /// DataN texts are never touched, so the two families can be filled in either order.
        /// </summary>
        public void SetDataChange(int index, string data)
        {
            switch (index)
            {
                // Example: SetDataChange(0, "+0.05") sets Data1_Change and notifies
                // "Data1_Change"; Data1 keeps whatever SetData put there.
                case 0: Data1_Change = data; break;
                case 1: Data2_Change = data; break;
                case 2: Data3_Change = data; break;
                case 3: Data4_Change = data; break;
                case 4: Data5_Change = data; break;
                case 5: Data6_Change = data; break;
                case 6: Data7_Change = data; break;
                case 7: Data8_Change = data; break;
                case 8: Data9_Change = data; break;
                case 9: Data10_Change = data; break;

                case 10: Data11_Change = data; break;
                case 11: Data12_Change = data; break;
                case 12: Data13_Change = data; break;
                case 13: Data14_Change = data; break;
                case 14: Data15_Change = data; break;
                case 15: Data16_Change = data; break;
                case 16: Data17_Change = data; break;
                case 17: Data18_Change = data; break;
                case 18: Data19_Change = data; break;
                case 19: Data20_Change = data; break;

                case 20: Data21_Change = data; break;
                case 21: Data22_Change = data; break;
                case 22: Data23_Change = data; break;
                case 23: Data24_Change = data; break;
                case 24: Data25_Change = data; break;
                case 25: Data26_Change = data; break;
                case 26: Data27_Change = data; break;
                case 27: Data28_Change = data; break;
                case 28: Data29_Change = data; break;
                case 29: Data30_Change = data; break;

                case 30: Data31_Change = data; break;
                case 31: Data32_Change = data; break;
                case 32: Data33_Change = data; break;
                case 33: Data34_Change = data; break;
                case 34: Data35_Change = data; break;
                case 35: Data36_Change = data; break;
                case 36: Data37_Change = data; break;
                case 37: Data38_Change = data; break;
                case 38: Data39_Change = data; break;
                case 39: Data40_Change = data; break;

                case 40: Data41_Change = data; break;
                case 41: Data42_Change = data; break;
                case 42: Data43_Change = data; break;
                case 43: Data44_Change = data; break;
                case 44: Data45_Change = data; break;
                case 45: Data46_Change = data; break;
                case 46: Data47_Change = data; break;
                case 47: Data48_Change = data; break;
                case 48: Data49_Change = data; break;
                // Index 49 is the highest mapped value; 50 and above, like negative indexes, leave
                // every property unchanged.
                case 49: Data50_Change = data; break;
            }
        }

        /// <summary>
        /// One code for the whole row, independent of the per-column DataColor values; none of the
        /// Set methods in this class writes it, so it changes through this setter alone.
        /// </summary>
        public int RowColor
        {
            get { return _RowColor; }
            set
            {
                if (_RowColor == value) return;
                _RowColor = value;
                Notify("RowColor");
            }
        }
        /* DataColor1 */
        public int DataColor1
        {
            // Colour code for column 1. SetColor(0, c) replaces it; SetColor2(0, 1) raises a value
            // under 10 by 10, for example 0 to 10, and SetColor2(0, 0) takes it back down.
            get { return _DataColor1; }
            set
            {
                if (_DataColor1 == value) return;
                _DataColor1 = value;
                Notify("DataColor1");
            }
        }
        /// <summary>
        /// Column 2 colour code; SetColor(1, c) sets it, and SetColor2(1, 1) turns 4 into 14.
        /// </summary>
        public int DataColor2
        {
            get { return _DataColor2; }
            set
            {
                if (_DataColor2 == value) return;
                _DataColor2 = value;
                Notify("DataColor2");
            }
        }
        /// <summary>
        /// Column 3 colour code, index 2; SetColor2(2, 0) turns 12 into 2.
        /// </summary>
        public int DataColor3
        {
            get { return _DataColor3; }
            set
            {
                if (_DataColor3 == value) return;
                _DataColor3 = value;
                Notify("DataColor3");
            }
        }
        /// <summary>
        /// Column 4 colour code; SetColor(3, c), or SetColor2(3, 1) to lift 7 to 17.
        /// </summary>
        public int DataColor4
        {
            get { return _DataColor4; }
            set
            {
                if (_DataColor4 == value) return;
                _DataColor4 = value;
                Notify("DataColor4");
            }
        }
        /// <summary>
        /// Column 5 colour code, index 4; SetColor2(4, 0) leaves 9 unchanged, since it is already
        /// below 10.
        /// </summary>
        public int DataColor5
        {
            get { return _DataColor5; }
            set
            {
                if (_DataColor5 == value) return;
                _DataColor5 = value;
                Notify("DataColor5");
            }
        }
        /// <summary>
        /// Column 6 colour code; SetColor2(5, 1) leaves 10 at 10 because it is not below 10.
        /// </summary>
        public int DataColor6
        {
            get { return _DataColor6; }
            set
            {
                if (_DataColor6 == value) return;
                _DataColor6 = value;
                Notify("DataColor6");
            }
        }
        /// <summary>
        /// Column 7 colour code, index 6; 1 becomes 11 under SetColor2(6, 1).
        /// </summary>
        public int DataColor7
        {
            get { return _DataColor7; }
            set
            {
                if (_DataColor7 == value) return;
                _DataColor7 = value;
                Notify("DataColor7");
            }
        }
        /// <summary>
        /// Column 8 colour code; SetColor(7, c) writes it outright.
        /// </summary>
        public int DataColor8
        {
            get { return _DataColor8; }
            set
            {
                if (_DataColor8 == value) return;
                _DataColor8 = value;
                Notify("DataColor8");
            }
        }
        /// <summary>
        /// Column 9 colour code, index 8; SetColor2(8, 0) drops 18 to 8.
        /// </summary>
        public int DataColor9
        {
            get { return _DataColor9; }
            set
            {
                if (_DataColor9 == value) return;
                _DataColor9 = value;
                Notify("DataColor9");
            }
        }
        /// <summary>
        /// Column 10 colour code; SetColor(9, c) or SetColor2(9, type).
        /// </summary>
        public int DataColor10
        {
            get { return _DataColor10; }
            set
            {
                if (_DataColor10 == value) return;
                _DataColor10 = value;
                Notify("DataColor10");
            }
        }

        /// <summary>
        /// Column 11 colour code, index 10; SetColor2(10, 0) turns 30 into 20, a single step of 10.
        /// </summary>
        public int DataColor11
        {
            get { return _DataColor11; }
            set
            {
                if (_DataColor11 == value) return;
                _DataColor11 = value;
                Notify("DataColor11");
            }
        }
        /// <summary>
        /// Column 12 colour code; SetColor(11, c) replaces it.
        /// </summary>
        public int DataColor12
        {
            get { return _DataColor12; }
            set
            {
                if (_DataColor12 == value) return;
                _DataColor12 = value;
                Notify("DataColor12");
            }
        }
        /// <summary>
        /// Column 13 colour code, index 12; SetColor2(12, 1) makes 4 into 14.
        /// </summary>
        public int DataColor13
        {
            get { return _DataColor13; }
            set
            {
                if (_DataColor13 == value) return;
                _DataColor13 = value;
                Notify("DataColor13");
            }
        }
        /// <summary>
        /// Column 14 colour code; SetColor2(13, 0) takes 10 to 0.
        /// </summary>
        public int DataColor14
        {
            get { return _DataColor14; }
            set
            {
                if (_DataColor14 == value) return;
                _DataColor14 = value;
                Notify("DataColor14");
            }
        }
        /// <summary>
        /// Column 15 colour code, index 14.
        /// </summary>
        public int DataColor15
        {
            get { return _DataColor15; }
            set
            {
                if (_DataColor15 == value) return;
                _DataColor15 = value;
                Notify("DataColor15");
            }
        }
        /// <summary>
        /// Column 16 colour code; SetColor(15, c) writes it.
        /// </summary>
        public int DataColor16
        {
            get { return _DataColor16; }
            set
            {
                if (_DataColor16 == value) return;
                _DataColor16 = value;
                Notify("DataColor16");
            }
        }
        /// <summary>
        /// Column 17 colour code, index 16; SetColor2(16, 1) on 6 yields 16.
        /// </summary>
        public int DataColor17
        {
            get { return _DataColor17; }
            set
            {
                if (_DataColor17 == value) return;
                _DataColor17 = value;
                Notify("DataColor17");
            }
        }
        /// <summary>
        /// Column 18 colour code; SetColor2(17, 0) on 19 yields 9.
        /// </summary>
        public int DataColor18
        {
            get { return _DataColor18; }
            set
            {
                if (_DataColor18 == value) return;
                _DataColor18 = value;
                Notify("DataColor18");
            }
        }
        /// <summary>
        /// Column 19 colour code, index 18.
        /// </summary>
        public int DataColor19
        {
            get { return _DataColor19; }
            set
            {
                if (_DataColor19 == value) return;
                _DataColor19 = value;
                Notify("DataColor19");
            }
        }
        /// <summary>
        /// Column 20 colour code; SetColor(19, c), or SetColor2 with index 19.
        /// </summary>
        public int DataColor20
        {
            get { return _DataColor20; }
            set
            {
                if (_DataColor20 == value) return;
                _DataColor20 = value;
                Notify("DataColor20");
            }
        }

        /// <summary>
        /// Column 21 colour code, index 20; SetColor2(20, 1) on 2 yields 12.
        /// </summary>
        public int DataColor21
        {
            get { return _DataColor21; }
            set
            {
                if (_DataColor21 == value) return;
                _DataColor21 = value;
                Notify("DataColor21");
            }
        }
        /// <summary>
        /// Column 22 colour code; SetColor(21, c).
        /// </summary>
        public int DataColor22
        {
            get { return _DataColor22; }
            set
            {
                if (_DataColor22 == value) return;
                _DataColor22 = value;
                Notify("DataColor22");
            }
        }
        /// <summary>
        /// Column 23 colour code, index 22; SetColor2(22, 0) on 15 yields 5.
        /// </summary>
        public int DataColor23
        {
            get { return _DataColor23; }
            set
            {
                if (_DataColor23 == value) return;
                _DataColor23 = value;
                Notify("DataColor23");
            }
        }
        /// <summary>
        /// Column 24 colour code; index 23.
        /// </summary>
        public int DataColor24
        {
            get { return _DataColor24; }
            set
            {
                if (_DataColor24 == value) return;
                _DataColor24 = value;
                Notify("DataColor24");
            }
        }
        /// <summary>
        /// Column 25 colour code, SetColor(24, c); SetColor2(24, 5) does nothing, because only
        /// types 0 and 1 act.
        /// </summary>
        public int DataColor25
        {
            get { return _DataColor25; }
            set
            {
                if (_DataColor25 == value) return;
                _DataColor25 = value;
                Notify("DataColor25");
            }
        }
        /// <summary>
        /// Column 26 colour code; index 25.
        /// </summary>
        public int DataColor26
        {
            get { return _DataColor26; }
            set
            {
                if (_DataColor26 == value) return;
                _DataColor26 = value;
                Notify("DataColor26");
            }
        }
        /// <summary>
        /// Column 27 colour code, SetColor(26, c).
        /// </summary>
        public int DataColor27
        {
            get { return _DataColor27; }
            set
            {
                if (_DataColor27 == value) return;
                _DataColor27 = value;
                Notify("DataColor27");
            }
        }
        /// <summary>
        /// Column 28 colour code; SetColor2(27, 1) on 8 yields 18.
        /// </summary>
        public int DataColor28
        {
            get { return _DataColor28; }
            set
            {
                if (_DataColor28 == value) return;
                _DataColor28 = value;
                Notify("DataColor28");
            }
        }
        /// <summary>
        /// Column 29 colour code, index 28.
        /// </summary>
        public int DataColor29
        {
            get { return _DataColor29; }
            set
            {
                if (_DataColor29 == value) return;
                _DataColor29 = value;
                Notify("DataColor29");
            }
        }
        /// <summary>
        /// Column 30 colour code; SetColor(29, c).
        /// </summary>
        public int DataColor30
        {
            get { return _DataColor30; }
            set
            {
                if (_DataColor30 == value) return;
                _DataColor30 = value;
                Notify("DataColor30");
            }
        }

        /// <summary>
        /// Column 31 colour code, index 30; SetColor2(30, 0) on 11 yields 1.
        /// </summary>
        public int DataColor31
        {
            get { return _DataColor31; }
            set
            {
                if (_DataColor31 == value) return;
                _DataColor31 = value;
                Notify("DataColor31");
            }
        }
        /// <summary>
        /// Column 32 colour code; SetColor(31, c).
        /// </summary>
        public int DataColor32
        {
            get { return _DataColor32; }
            set
            {
                if (_DataColor32 == value) return;
                _DataColor32 = value;
                Notify("DataColor32");
            }
        }
        /// <summary>
        /// Column 33 colour code, index 32.
        /// </summary>
        public int DataColor33
        {
            get { return _DataColor33; }
            set
            {
                if (_DataColor33 == value) return;
                _DataColor33 = value;
                Notify("DataColor33");
            }
        }
        /// <summary>
        /// Column 34 colour code; SetColor2(33, 1) on 3 yields 13.
        /// </summary>
        public int DataColor34
        {
            get { return _DataColor34; }
            set
            {
                if (_DataColor34 == value) return;
                _DataColor34 = value;
                Notify("DataColor34");
            }
        }
        /// <summary>
        /// Column 35 colour code, SetColor(34, c).
        /// </summary>
        public int DataColor35
        {
            get { return _DataColor35; }
            set
            {
                if (_DataColor35 == value) return;
                _DataColor35 = value;
                Notify("DataColor35");
            }
        }
        /// <summary>
        /// Column 36 colour code; index 35.
        /// </summary>
        public int DataColor36
        {
            get { return _DataColor36; }
            set
            {
                if (_DataColor36 == value) return;
                _DataColor36 = value;
                Notify("DataColor36");
            }
        }
        /// <summary>
        /// Column 37 colour code, SetColor(36, c); SetColor2(36, 0) on 14 yields 4.
        /// </summary>
        public int DataColor37
        {
            get { return _DataColor37; }
            set
            {
                if (_DataColor37 == value) return;
                _DataColor37 = value;
                Notify("DataColor37");
            }
        }
        /// <summary>
        /// Column 38 colour code; index 37.
        /// </summary>
        public int DataColor38
        {
            get { return _DataColor38; }
            set
            {
                if (_DataColor38 == value) return;
                _DataColor38 = value;
                Notify("DataColor38");
            }
        }
        /// <summary>
        /// Column 39 colour code, SetColor(38, c).
        /// </summary>
        public int DataColor39
        {
            get { return _DataColor39; }
            set
            {
                if (_DataColor39 == value) return;
                _DataColor39 = value;
                Notify("DataColor39");
            }
        }
        /// <summary>
        /// Column 40 colour code; index 39.
        /// </summary>
        public int DataColor40
        {
            get { return _DataColor40; }
            set
            {
                if (_DataColor40 == value) return;
                _DataColor40 = value;
                Notify("DataColor40");
            }
        }

        /// <summary>
        /// Column 41 colour code, index 40; SetColor2(40, 1) on 5 yields 15.
        /// </summary>
        public int DataColor41
        {
            get { return _DataColor41; }
            set
            {
                if (_DataColor41 == value) return;
                _DataColor41 = value;
                Notify("DataColor41");
            }
        }
        /// <summary>
        /// Column 42 colour code; SetColor(41, c).
        /// </summary>
        public int DataColor42
        {
            get { return _DataColor42; }
            set
            {
                if (_DataColor42 == value) return;
                _DataColor42 = value;
                Notify("DataColor42");
            }
        }
        /// <summary>
        /// Column 43 colour code, index 42.
        /// </summary>
        public int DataColor43
        {
            get { return _DataColor43; }
            set
            {
                if (_DataColor43 == value) return;
                _DataColor43 = value;
                Notify("DataColor43");
            }
        }
        /// <summary>
        /// Column 44 colour code; SetColor2(43, 0) on 16 yields 6.
        /// </summary>
        public int DataColor44
        {
            get { return _DataColor44; }
            set
            {
                if (_DataColor44 == value) return;
                _DataColor44 = value;
                Notify("DataColor44");
            }
        }
        /// <summary>
        /// Column 45 colour code, SetColor(44, c).
        /// </summary>
        public int DataColor45
        {
            get { return _DataColor45; }
            set
            {
                if (_DataColor45 == value) return;
                _DataColor45 = value;
                Notify("DataColor45");
            }
        }
        /// <summary>
        /// Column 46 colour code; index 45.
        /// </summary>
        public int DataColor46
        {
            get { return _DataColor46; }
            set
            {
                if (_DataColor46 == value) return;
                _DataColor46 = value;
                Notify("DataColor46");
            }
        }
        /// <summary>
        /// Column 47 colour code, SetColor(46, c).
        /// </summary>
        public int DataColor47
        {
            get { return _DataColor47; }
            set
            {
                if (_DataColor47 == value) return;
                _DataColor47 = value;
                Notify("DataColor47");
            }
        }
        /// <summary>
        /// Column 48 colour code; index 47.
        /// </summary>
        public int DataColor48
        {
            get { return _DataColor48; }
            set
            {
                if (_DataColor48 == value) return;
                _DataColor48 = value;
                Notify("DataColor48");
            }
        }
        /// <summary>
        /// Column 49 colour code, SetColor(48, c).
        /// </summary>
        public int DataColor49
        {
            get { return _DataColor49; }
            set
            {
                if (_DataColor49 == value) return;
                _DataColor49 = value;
                Notify("DataColor49");
            }
        }
        /// <summary>
        /// Column 50 colour code, the last, written by SetColor(49, c) or SetColor2(49, type).
        /// </summary>
        public int DataColor50
        {
            get { return _DataColor50; }
            set
            {
                if (_DataColor50 == value) return;
                _DataColor50 = value;
                Notify("DataColor50");
            }
        }
        /// <summary>
        /// Moves one column's colour code between a band below 10 and a band of 10 and above: type
        /// 0 lowers it by 10, type 1 raises it by 10, and any other type changes nothing. Each
        /// branch checks the band first, so repeating a call with the same type cannot shift a
        /// value twice. Example: with DataColor5 = 3, SetColor2(4, 1) makes 13, a second
        /// SetColor2(4, 1) leaves 13, and SetColor2(4, 0) restores 3.
        /// </summary>
        public void SetColor2(int index, int type)
        {
            // Type 0 leaves values under 10 alone: 10 becomes 0 and 17 becomes 7, but 25 drops
            // only to 15, because the shift is a single subtraction.
            if (type == 0)
            {
                switch (index)
                {
                    // Reads and writes go through the DataColor1 property. Whenever the test
                    // passes the value really changes, so that branch always raises a notice.
                    case 0: if (DataColor1 >= 10) { DataColor1 -= 10; } break;
                    case 1: if (DataColor2 >= 10) { DataColor2 -= 10; } break;
                    case 2: if (DataColor3 >= 10) { DataColor3 -= 10; } break;
                    case 3: if (DataColor4 >= 10) { DataColor4 -= 10; } break;
                    case 4: if (DataColor5 >= 10) { DataColor5 -= 10; } break;
                    case 5: if (DataColor6 >= 10) { DataColor6 -= 10; } break;
                    case 6: if (DataColor7 >= 10) { DataColor7 -= 10; } break;
                    case 7: if (DataColor8 >= 10) { DataColor8 -= 10; } break;
                    case 8: if (DataColor9 >= 10) { DataColor9 -= 10; } break;
                    case 9: if (DataColor10 >= 10) { DataColor10 -= 10; } break;

                    case 10: if (DataColor11 >= 10) { DataColor11 -= 10; } break;
                    case 11: if (DataColor12 >= 10) { DataColor12 -= 10; } break;
                    case 12: if (DataColor13 >= 10) { DataColor13 -= 10; } break;
                    case 13: if (DataColor14 >= 10) { DataColor14 -= 10; } break;
                    case 14: if (DataColor15 >= 10) { DataColor15 -= 10; } break;
                    case 15: if (DataColor16 >= 10) { DataColor16 -= 10; } break;
                    case 16: if (DataColor17 >= 10) { DataColor17 -= 10; } break;
                    case 17: if (DataColor18 >= 10) { DataColor18 -= 10; } break;
                    case 18: if (DataColor19 >= 10) { DataColor19 -= 10; } break;
                    case 19: if (DataColor20 >= 10) { DataColor20 -= 10; } break;

                    case 20: if (DataColor21 >= 10) { DataColor21 -= 10; } break;
                    case 21: if (DataColor22 >= 10) { DataColor22 -= 10; } break;
                    case 22: if (DataColor23 >= 10) { DataColor23 -= 10; } break;
                    case 23: if (DataColor24 >= 10) { DataColor24 -= 10; } break;
                    case 24: if (DataColor25 >= 10) { DataColor25 -= 10; } break;
                    case 25: if (DataColor26 >= 10) { DataColor26 -= 10; } break;
                    case 26: if (DataColor27 >= 10) { DataColor27 -= 10; } break;
                    case 27: if (DataColor28 >= 10) { DataColor28 -= 10; } break;
                    case 28: if (DataColor29 >= 10) { DataColor29 -= 10; } break;
                    case 29: if (DataColor30 >= 10) { DataColor30 -= 10; } break;

                    case 30: if (DataColor31 >= 10) { DataColor31 -= 10; } break;
                    case 31: if (DataColor32 >= 10) { DataColor32 -= 10; } break;
                    case 32: if (DataColor33 >= 10) { DataColor33 -= 10; } break;
                    case 33: if (DataColor34 >= 10) { DataColor34 -= 10; } break;
                    case 34: if (DataColor35 >= 10) { DataColor35 -= 10; } break;
                    case 35: if (DataColor36 >= 10) { DataColor36 -= 10; } break;
                    case 36: if (DataColor37 >= 10) { DataColor37 -= 10; } break;
                    case 37: if (DataColor38 >= 10) { DataColor38 -= 10; } break;
                    case 38: if (DataColor39 >= 10) { DataColor39 -= 10; } break;
                    case 39: if (DataColor40 >= 10) { DataColor40 -= 10; } break;

                    case 40: if (DataColor41 >= 10) { DataColor41 -= 10; } break;
                    case 41: if (DataColor42 >= 10) { DataColor42 -= 10; } break;
                    case 42: if (DataColor43 >= 10) { DataColor43 -= 10; } break;
                    case 43: if (DataColor44 >= 10) { DataColor44 -= 10; } break;
                    case 44: if (DataColor45 >= 10) { DataColor45 -= 10; } break;
                    case 45: if (DataColor46 >= 10) { DataColor46 -= 10; } break;
                    case 46: if (DataColor47 >= 10) { DataColor47 -= 10; } break;
                    case 47: if (DataColor48 >= 10) { DataColor48 -= 10; } break;
                    case 48: if (DataColor49 >= 10) { DataColor49 -= 10; } break;
                    // Index 49 reaches DataColor50; indexes outside 0 to 49 fall through this
                    // switch and the matching one below untouched.
                    case 49: if (DataColor50 >= 10) { DataColor50 -= 10; } break;
                }
            }
            else if (type == 1)
            {
                // Type 1 raises only values under 10, so 9 becomes 19 while 10 stays 10. A
                // negative code such as -4 becomes 6, still below 10, so another call would raise
                // it again to 16.
                switch (index)
                {
                    case 0: if (DataColor1 < 10) { DataColor1 += 10; } break;
                    case 1: if (DataColor2 < 10) { DataColor2 += 10; } break;
                    case 2: if (DataColor3 < 10) { DataColor3 += 10; } break;
                    case 3: if (DataColor4 < 10) { DataColor4 += 10; } break;
                    case 4: if (DataColor5 < 10) { DataColor5 += 10; } break;
                    case 5: if (DataColor6 < 10) { DataColor6 += 10; } break;
                    case 6: if (DataColor7 < 10) { DataColor7 += 10; } break;
                    case 7: if (DataColor8 < 10) { DataColor8 += 10; } break;
                    case 8: if (DataColor9 < 10) { DataColor9 += 10; } break;
                    case 9: if (DataColor10 < 10) { DataColor10 += 10; } break;

                    case 10: if (DataColor11 < 10) { DataColor11 += 10; } break;
                    case 11: if (DataColor12 < 10) { DataColor12 += 10; } break;
                    case 12: if (DataColor13 < 10) { DataColor13 += 10; } break;
                    case 13: if (DataColor14 < 10) { DataColor14 += 10; } break;
                    case 14: if (DataColor15 < 10) { DataColor15 += 10; } break;
                    case 15: if (DataColor16 < 10) { DataColor16 += 10; } break;
                    case 16: if (DataColor17 < 10) { DataColor17 += 10; } break;
                    case 17: if (DataColor18 < 10) { DataColor18 += 10; } break;
                    case 18: if (DataColor19 < 10) { DataColor19 += 10; } break;
                    case 19: if (DataColor20 < 10) { DataColor20 += 10; } break;

                    case 20: if (DataColor21 < 10) { DataColor21 += 10; } break;
                    case 21: if (DataColor22 < 10) { DataColor22 += 10; } break;
                    case 22: if (DataColor23 < 10) { DataColor23 += 10; } break;
                    case 23: if (DataColor24 < 10) { DataColor24 += 10; } break;
                    case 24: if (DataColor25 < 10) { DataColor25 += 10; } break;
                    case 25: if (DataColor26 < 10) { DataColor26 += 10; } break;
                    case 26: if (DataColor27 < 10) { DataColor27 += 10; } break;
                    case 27: if (DataColor28 < 10) { DataColor28 += 10; } break;
                    case 28: if (DataColor29 < 10) { DataColor29 += 10; } break;
                    case 29: if (DataColor30 < 10) { DataColor30 += 10; } break;

                    case 30: if (DataColor31 < 10) { DataColor31 += 10; } break;
                    case 31: if (DataColor32 < 10) { DataColor32 += 10; } break;
                    case 32: if (DataColor33 < 10) { DataColor33 += 10; } break;
                    case 33: if (DataColor34 < 10) { DataColor34 += 10; } break;
                    case 34: if (DataColor35 < 10) { DataColor35 += 10; } break;
                    case 35: if (DataColor36 < 10) { DataColor36 += 10; } break;
                    case 36: if (DataColor37 < 10) { DataColor37 += 10; } break;
                    case 37: if (DataColor38 < 10) { DataColor38 += 10; } break;
                    case 38: if (DataColor39 < 10) { DataColor39 += 10; } break;
                    case 39: if (DataColor40 < 10) { DataColor40 += 10; } break;

                    case 40: if (DataColor41 < 10) { DataColor41 += 10; } break;
                    case 41: if (DataColor42 < 10) { DataColor42 += 10; } break;
                    case 42: if (DataColor43 < 10) { DataColor43 += 10; } break;
                    case 43: if (DataColor44 < 10) { DataColor44 += 10; } break;
                    case 44: if (DataColor45 < 10) { DataColor45 += 10; } break;
                    case 45: if (DataColor46 < 10) { DataColor46 += 10; } break;
                    case 46: if (DataColor47 < 10) { DataColor47 += 10; } break;
                    case 47: if (DataColor48 < 10) { DataColor48 += 10; } break;
                    case 48: if (DataColor49 < 10) { DataColor49 += 10; } break;
                    // Last case of the raising switch; with index 49, DataColor50 goes from, say,
                    // 2 to 12.
                    case 49: if (DataColor50 < 10) { DataColor50 += 10; } break;
                }
            }
        }
        /// <summary>
        /// Writes a colour code outright, replacing whatever band SetColor2 had moved it into.
        /// Example: after SetColor2 raised DataColor3 from 2 to 12, SetColor(2, 2) brings it back
        /// to 2 and notifies, while SetColor(2, 12) would notify nothing because the value is
        /// already 12.
        /// </summary>
        public void SetColor(int index, int color)
        {
            switch (index)
            {
                // Index 0 maps to DataColor1; the pattern continues one below the property number
                // down to index 49.
                case 0: DataColor1 = color; break;
                case 1: DataColor2 = color; break;
                case 2: DataColor3 = color; break;
                case 3: DataColor4 = color; break;
                case 4: DataColor5 = color; break;
                case 5: DataColor6 = color; break;
                case 6: DataColor7 = color; break;
                case 7: DataColor8 = color; break;
                case 8: DataColor9 = color; break;
                case 9: DataColor10 = color; break;

                case 10: DataColor11 = color; break;
                case 11: DataColor12 = color; break;
                case 12: DataColor13 = color; break;
                case 13: DataColor14 = color; break;
                case 14: DataColor15 = color; break;
                case 15: DataColor16 = color; break;
                case 16: DataColor17 = color; break;
                case 17: DataColor18 = color; break;
                case 18: DataColor19 = color; break;
                case 19: DataColor20 = color; break;

                case 20: DataColor21 = color; break;
                case 21: DataColor22 = color; break;
                case 22: DataColor23 = color; break;
                case 23: DataColor24 = color; break;
                case 24: DataColor25 = color; break;
                case 25: DataColor26 = color; break;
                case 26: DataColor27 = color; break;
                case 27: DataColor28 = color; break;
                case 28: DataColor29 = color; break;
                case 29: DataColor30 = color; break;

                case 30: DataColor31 = color; break;
                case 31: DataColor32 = color; break;
                case 32: DataColor33 = color; break;
                case 33: DataColor34 = color; break;
                case 34: DataColor35 = color; break;
                case 35: DataColor36 = color; break;
                case 36: DataColor37 = color; break;
                case 37: DataColor38 = color; break;
                case 38: DataColor39 = color; break;
                case 39: DataColor40 = color; break;

                case 40: DataColor41 = color; break;
                case 41: DataColor42 = color; break;
                case 42: DataColor43 = color; break;
                case 43: DataColor44 = color; break;
                case 44: DataColor45 = color; break;
                case 45: DataColor46 = color; break;
                case 46: DataColor47 = color; break;
                case 47: DataColor48 = color; break;
                case 48: DataColor49 = color; break;
                // Final mapped index; any other value leaves every colour code as it was.
                case 49: DataColor50 = color; break;
            }
        }

        /* DataColor1_Change */
        public int DataColor1_Change
        {
            // Colour code paired with Data1_Change, written by SetColorChange(0, c). It starts at
            // 0, and nothing in this class shifts it by 10 the way SetColor2 shifts DataColor1.
            get { return _DataColor1_Change; }
            set
            {
                if (_DataColor1_Change == value) return;
                _DataColor1_Change = value;
                Notify("DataColor1_Change");
            }
        }
        /// <summary>
        /// Change colour code for column 2; SetColorChange(1, c) writes it.
        /// </summary>
        public int DataColor2_Change
        {
            get { return _DataColor2_Change; }
            set
            {
                if (_DataColor2_Change == value) return;
                _DataColor2_Change = value;
                Notify("DataColor2_Change");
            }
        }
        /// <summary>
        /// Column 3 change colour, index 2.
        /// </summary>
        public int DataColor3_Change
        {
            get { return _DataColor3_Change; }
            set
            {
                if (_DataColor3_Change == value) return;
                _DataColor3_Change = value;
                Notify("DataColor3_Change");
            }
        }
        /// <summary>
        /// Column 4 change colour; SetColorChange(3, c).
        /// </summary>
        public int DataColor4_Change
        {
            get { return _DataColor4_Change; }
            set
            {
                if (_DataColor4_Change == value) return;
                _DataColor4_Change = value;
                Notify("DataColor4_Change");
            }
        }
        /// <summary>
        /// Column 5 change colour, index 4.
        /// </summary>
        public int DataColor5_Change
        {
            get { return _DataColor5_Change; }
            set
            {
                if (_DataColor5_Change == value) return;
                _DataColor5_Change = value;
                Notify("DataColor5_Change");
            }
        }
        /// <summary>
        /// Column 6 change colour; SetColorChange(5, c).
        /// </summary>
        public int DataColor6_Change
        {
            get { return _DataColor6_Change; }
            set
            {
                if (_DataColor6_Change == value) return;
                _DataColor6_Change = value;
                Notify("DataColor6_Change");
            }
        }
        /// <summary>
        /// Column 7 change colour, index 6.
        /// </summary>
        public int DataColor7_Change
        {
            get { return _DataColor7_Change; }
            set
            {
                if (_DataColor7_Change == value) return;
                _DataColor7_Change = value;
                Notify("DataColor7_Change");
            }
        }
        /// <summary>
        /// Column 8 change colour; SetColorChange(7, c).
        /// </summary>
        public int DataColor8_Change
        {
            get { return _DataColor8_Change; }
            set
            {
                if (_DataColor8_Change == value) return;
                _DataColor8_Change = value;
                Notify("DataColor8_Change");
            }
        }
        /// <summary>
        /// Column 9 change colour, index 8.
        /// </summary>
        public int DataColor9_Change
        {
            get { return _DataColor9_Change; }
            set
            {
                if (_DataColor9_Change == value) return;
                _DataColor9_Change = value;
                Notify("DataColor9_Change");
            }
        }
        /// <summary>
        /// Column 10 change colour; SetColorChange(9, c).
        /// </summary>
        public int DataColor10_Change
        {
            get { return _DataColor10_Change; }
            set
            {
                if (_DataColor10_Change == value) return;
                _DataColor10_Change = value;
                Notify("DataColor10_Change");
            }
        }

        /// <summary>
        /// Column 11 change colour, index 10.
        /// </summary>
        public int DataColor11_Change
        {
            get { return _DataColor11_Change; }
            set
            {
                if (_DataColor11_Change == value) return;
                _DataColor11_Change = value;
                Notify("DataColor11_Change");
            }
        }
        /// <summary>
        /// Column 12 change colour; SetColorChange(11, c).
        /// </summary>
        public int DataColor12_Change
        {
            get { return _DataColor12_Change; }
            set
            {
                if (_DataColor12_Change == value) return;
                _DataColor12_Change = value;
                Notify("DataColor12_Change");
            }
        }
        /// <summary>
        /// Column 13 change colour, index 12.
        /// </summary>
        public int DataColor13_Change
        {
            get { return _DataColor13_Change; }
            set
            {
                if (_DataColor13_Change == value) return;
                _DataColor13_Change = value;
                Notify("DataColor13_Change");
            }
        }
        /// <summary>
        /// Column 14 change colour; SetColorChange(13, c).
        /// </summary>
        public int DataColor14_Change
        {
            get { return _DataColor14_Change; }
            set
            {
                if (_DataColor14_Change == value) return;
                _DataColor14_Change = value;
                Notify("DataColor14_Change");
            }
        }
        /// <summary>
        /// Column 15 change colour, index 14.
        /// </summary>
        public int DataColor15_Change
        {
            get { return _DataColor15_Change; }
            set
            {
                if (_DataColor15_Change == value) return;
                _DataColor15_Change = value;
                Notify("DataColor15_Change");
            }
        }
        /// <summary>
        /// Column 16 change colour; SetColorChange(15, c).
        /// </summary>
        public int DataColor16_Change
        {
            get { return _DataColor16_Change; }
            set
            {
                if (_DataColor16_Change == value) return;
                _DataColor16_Change = value;
                Notify("DataColor16_Change");
            }
        }
        /// <summary>
        /// Column 17 change colour, index 16.
        /// </summary>
        public int DataColor17_Change
        {
            get { return _DataColor17_Change; }
            set
            {
                if (_DataColor17_Change == value) return;
                _DataColor17_Change = value;
                Notify("DataColor17_Change");
            }
        }
        /// <summary>
        /// Column 18 change colour; SetColorChange(17, c).
        /// </summary>
        public int DataColor18_Change
        {
            get { return _DataColor18_Change; }
            set
            {
                if (_DataColor18_Change == value) return;
                _DataColor18_Change = value;
                Notify("DataColor18_Change");
            }
        }
        /// <summary>
        /// Column 19 change colour, index 18.
        /// </summary>
        public int DataColor19_Change
        {
            get { return _DataColor19_Change; }
            set
            {
                if (_DataColor19_Change == value) return;
                _DataColor19_Change = value;
                Notify("DataColor19_Change");
            }
        }
        /// <summary>
        /// Column 20 change colour; SetColorChange(19, c).
        /// </summary>
        public int DataColor20_Change
        {
            get { return _DataColor20_Change; }
            set
            {
                if (_DataColor20_Change == value) return;
                _DataColor20_Change = value;
                Notify("DataColor20_Change");
            }
        }

        /// <summary>
        /// Column 21 change colour, index 20; an equal code raises no notice.
        /// </summary>
        public int DataColor21_Change
        {
            get { return _DataColor21_Change; }
            set
            {
                if (_DataColor21_Change == value) return;
                _DataColor21_Change = value;
                Notify("DataColor21_Change");
            }
        }
        /// <summary>
        /// Column 22 change colour; SetColorChange(21, c).
        /// </summary>
        public int DataColor22_Change
        {
            get { return _DataColor22_Change; }
            set
            {
                if (_DataColor22_Change == value) return;
                _DataColor22_Change = value;
                Notify("DataColor22_Change");
            }
        }
        /// <summary>
        /// Column 23 change colour, index 22.
        /// </summary>
        public int DataColor23_Change
        {
            get { return _DataColor23_Change; }
            set
            {
                if (_DataColor23_Change == value) return;
                _DataColor23_Change = value;
                Notify("DataColor23_Change");
            }
        }
        /// <summary>
        /// Column 24 change colour; SetColorChange(23, c).
        /// </summary>
        public int DataColor24_Change
        {
            get { return _DataColor24_Change; }
            set
            {
                if (_DataColor24_Change == value) return;
                _DataColor24_Change = value;
                Notify("DataColor24_Change");
            }
        }
        /// <summary>
        /// Column 25 change colour, index 24.
        /// </summary>
        public int DataColor25_Change
        {
            get { return _DataColor25_Change; }
            set
            {
                if (_DataColor25_Change == value) return;
                _DataColor25_Change = value;
                Notify("DataColor25_Change");
            }
        }
        /// <summary>
        /// Column 26 change colour; SetColorChange(25, c).
        /// </summary>
        public int DataColor26_Change
        {
            get { return _DataColor26_Change; }
            set
            {
                if (_DataColor26_Change == value) return;
                _DataColor26_Change = value;
                Notify("DataColor26_Change");
            }
        }
        /// <summary>
        /// Column 27 change colour, index 26.
        /// </summary>
        public int DataColor27_Change
        {
            get { return _DataColor27_Change; }
            set
            {
                if (_DataColor27_Change == value) return;
                _DataColor27_Change = value;
                Notify("DataColor27_Change");
            }
        }
        /// <summary>
        /// Column 28 change colour; SetColorChange(27, c).
        /// </summary>
        public int DataColor28_Change
        {
            get { return _DataColor28_Change; }
            set
            {
                if (_DataColor28_Change == value) return;
                _DataColor28_Change = value;
                Notify("DataColor28_Change");
            }
        }
        /// <summary>
        /// Column 29 change colour, index 28.
        /// </summary>
        public int DataColor29_Change
        {
            get { return _DataColor29_Change; }
            set
            {
                if (_DataColor29_Change == value) return;
                _DataColor29_Change = value;
                Notify("DataColor29_Change");
            }
        }
        /// <summary>
        /// Column 30 change colour; SetColorChange(29, c).
        /// </summary>
        public int DataColor30_Change
        {
            get { return _DataColor30_Change; }
            set
            {
                if (_DataColor30_Change == value) return;
                _DataColor30_Change = value;
                Notify("DataColor30_Change");
            }
        }

        /// <summary>
        /// Column 31 change colour, index 30.
        /// </summary>
        public int DataColor31_Change
        {
            get { return _DataColor31_Change; }
            set
            {
                if (_DataColor31_Change == value) return;
                _DataColor31_Change = value;
                Notify("DataColor31_Change");
            }
        }
        /// <summary>
        /// Column 32 change colour; SetColorChange(31, c).
        /// </summary>
        public int DataColor32_Change
        {
            get { return _DataColor32_Change; }
            set
            {
                if (_DataColor32_Change == value) return;
                _DataColor32_Change = value;
                Notify("DataColor32_Change");
            }
        }
        /// <summary>
        /// Column 33 change colour, index 32.
        /// </summary>
        public int DataColor33_Change
        {
            get { return _DataColor33_Change; }
            set
            {
                if (_DataColor33_Change == value) return;
                _DataColor33_Change = value;
                Notify("DataColor33_Change");
            }
        }
        /// <summary>
        /// Column 34 change colour; SetColorChange(33, c).
        /// </summary>
        public int DataColor34_Change
        {
            get { return _DataColor34_Change; }
            set
            {
                if (_DataColor34_Change == value) return;
                _DataColor34_Change = value;
                Notify("DataColor34_Change");
            }
        }
        /// <summary>
        /// Column 35 change colour, index 34.
        /// </summary>
        public int DataColor35_Change
        {
            get { return _DataColor35_Change; }
            set
            {
                if (_DataColor35_Change == value) return;
                _DataColor35_Change = value;
                Notify("DataColor35_Change");
            }
        }
        /// <summary>
        /// Column 36 change colour; SetColorChange(35, c).
        /// </summary>
        public int DataColor36_Change
        {
            get { return _DataColor36_Change; }
            set
            {
                if (_DataColor36_Change == value) return;
                _DataColor36_Change = value;
                Notify("DataColor36_Change");
            }
        }
        /// <summary>
        /// Column 37 change colour, index 36.
        /// </summary>
        public int DataColor37_Change
        {
            get { return _DataColor37_Change; }
            set
            {
                if (_DataColor37_Change == value) return;
                _DataColor37_Change = value;
                Notify("DataColor37_Change");
            }
        }
        /// <summary>
        /// Column 38 change colour; SetColorChange(37, c).
        /// </summary>
        public int DataColor38_Change
        {
            get { return _DataColor38_Change; }
            set
            {
                if (_DataColor38_Change == value) return;
                _DataColor38_Change = value;
                Notify("DataColor38_Change");
            }
        }
        /// <summary>
        /// Column 39 change colour, index 38.
        /// </summary>
        public int DataColor39_Change
        {
            get { return _DataColor39_Change; }
            set
            {
                if (_DataColor39_Change == value) return;
                _DataColor39_Change = value;
                Notify("DataColor39_Change");
            }
        }
        /// <summary>
        /// Column 40 change colour; SetColorChange(39, c).
        /// </summary>
        public int DataColor40_Change
        {
            get { return _DataColor40_Change; }
            set
            {
                if (_DataColor40_Change == value) return;
                _DataColor40_Change = value;
                Notify("DataColor40_Change");
            }
        }

        /// <summary>
        /// Column 41 change colour, index 40.
        /// </summary>
        public int DataColor41_Change
        {
            get { return _DataColor41_Change; }
            set
            {
                if (_DataColor41_Change == value) return;
                _DataColor41_Change = value;
                Notify("DataColor41_Change");
            }
        }
        /// <summary>
        /// Column 42 change colour; SetColorChange(41, c).
        /// </summary>
        public int DataColor42_Change
        {
            get { return _DataColor42_Change; }
            set
            {
                if (_DataColor42_Change == value) return;
                _DataColor42_Change = value;
                Notify("DataColor42_Change");
            }
        }
        /// <summary>
        /// Column 43 change colour, index 42.
        /// </summary>
        public int DataColor43_Change
        {
            get { return _DataColor43_Change; }
            set
            {
                if (_DataColor43_Change == value) return;
                _DataColor43_Change = value;
                Notify("DataColor43_Change");
            }
        }
        /// <summary>
        /// Column 44 change colour; SetColorChange(43, c).
        /// </summary>
        public int DataColor44_Change
        {
            get { return _DataColor44_Change; }
            set
            {
                if (_DataColor44_Change == value) return;
                _DataColor44_Change = value;
                Notify("DataColor44_Change");
            }
        }
        /// <summary>
        /// Column 45 change colour, index 44.
        /// </summary>
        public int DataColor45_Change
        {
            get { return _DataColor45_Change; }
            set
            {
                if (_DataColor45_Change == value) return;
                _DataColor45_Change = value;
                Notify("DataColor45_Change");
            }
        }
        /// <summary>
        /// Column 46 change colour; SetColorChange(45, c).
        /// </summary>
        public int DataColor46_Change
        {
            get { return _DataColor46_Change; }
            set
            {
                if (_DataColor46_Change == value) return;
                _DataColor46_Change = value;
                Notify("DataColor46_Change");
            }
        }
        /// <summary>
        /// Column 47 change colour, index 46.
        /// </summary>
        public int DataColor47_Change
        {
            get { return _DataColor47_Change; }
            set
            {
                if (_DataColor47_Change == value) return;
                _DataColor47_Change = value;
                Notify("DataColor47_Change");
            }
        }
        /// <summary>
        /// Column 48 change colour; SetColorChange(47, c).
        /// </summary>
        public int DataColor48_Change
        {
            get { return _DataColor48_Change; }
            set
            {
                if (_DataColor48_Change == value) return;
                _DataColor48_Change = value;
                Notify("DataColor48_Change");
            }
        }
        /// <summary>
        /// Column 49 change colour, index 48.
        /// </summary>
        public int DataColor49_Change
        {
            get { return _DataColor49_Change; }
            set
            {
                if (_DataColor49_Change == value) return;
                _DataColor49_Change = value;
                Notify("DataColor49_Change");
            }
        }
        /// <summary>
        /// Column 50 change colour, the last, written by SetColorChange(49, c).
        /// </summary>
        public int DataColor50_Change
        {
            get { return _DataColor50_Change; }
            set
            {
                if (_DataColor50_Change == value) return;
                _DataColor50_Change = value;
                Notify("DataColor50_Change");
            }
        }
        /// <summary>
        /// Writes the colour code that goes with a column's change text: index 0 goes to
        /// DataColor1_Change and index 49 to DataColor50_Change. Other indexes are ignored. The
        /// value is stored as given, with no band test, so SetColorChange(3, 27) stores 27 even
        /// though SetColor2 would treat that value as already raised.
        /// </summary>
        public void SetColorChange(int index, int color)
        {
            switch (index)
            {
                // Example: SetColorChange(0, 2) on a fresh row moves DataColor1_Change from 0 to 2
                // and notifies; a repeat call notifies nothing.
                case 0: DataColor1_Change = color; break;
                case 1: DataColor2_Change = color; break;
                case 2: DataColor3_Change = color; break;
                case 3: DataColor4_Change = color; break;
                case 4: DataColor5_Change = color; break;
                case 5: DataColor6_Change = color; break;
                case 6: DataColor7_Change = color; break;
                case 7: DataColor8_Change = color; break;
                case 8: DataColor9_Change = color; break;
                case 9: DataColor10_Change = color; break;

                case 10: DataColor11_Change = color; break;
                case 11: DataColor12_Change = color; break;
                case 12: DataColor13_Change = color; break;
                case 13: DataColor14_Change = color; break;
                case 14: DataColor15_Change = color; break;
                case 15: DataColor16_Change = color; break;
                case 16: DataColor17_Change = color; break;
                case 17: DataColor18_Change = color; break;
                case 18: DataColor19_Change = color; break;
                case 19: DataColor20_Change = color; break;

                case 20: DataColor21_Change = color; break;
                case 21: DataColor22_Change = color; break;
                case 22: DataColor23_Change = color; break;
                case 23: DataColor24_Change = color; break;
                case 24: DataColor25_Change = color; break;
                case 25: DataColor26_Change = color; break;
                case 26: DataColor27_Change = color; break;
                case 27: DataColor28_Change = color; break;
                case 28: DataColor29_Change = color; break;
                case 29: DataColor30_Change = color; break;

                case 30: DataColor31_Change = color; break;
                case 31: DataColor32_Change = color; break;
                case 32: DataColor33_Change = color; break;
                case 33: DataColor34_Change = color; break;
                case 34: DataColor35_Change = color; break;
                case 35: DataColor36_Change = color; break;
                case 36: DataColor37_Change = color; break;
                case 37: DataColor38_Change = color; break;
                case 38: DataColor39_Change = color; break;
                case 39: DataColor40_Change = color; break;

                case 40: DataColor41_Change = color; break;
                case 41: DataColor42_Change = color; break;
                case 42: DataColor43_Change = color; break;
                case 43: DataColor44_Change = color; break;
                case 44: DataColor45_Change = color; break;
                case 45: DataColor46_Change = color; break;
                case 46: DataColor47_Change = color; break;
                case 47: DataColor48_Change = color; break;
                case 48: DataColor49_Change = color; break;
                // Highest mapped index; values outside 0 to 49 drop through without effect.
                case 49: DataColor50_Change = color; break;
            }
        }

        /// <summary>
        /// Alert code for column 1, written by SetIVAlert(0, c). It starts at 0 and, like the
        /// others, notifies only when the integer actually changes.
        /// </summary>
        public int AlertStroke1
        {
            get { return _AlertStroke1; }
            set
            {
                if (_AlertStroke1 == value) return;
                _AlertStroke1 = value;
                Notify("AlertStroke1");
            }
        }
        /// <summary>
        /// Column 2 alert code; SetIVAlert(1, c).
        /// </summary>
        public int AlertStroke2
        {
            get { return _AlertStroke2; }
            set
            {
                if (_AlertStroke2 == value) return;
                _AlertStroke2 = value;
                Notify("AlertStroke2");
            }
        }
        /// <summary>
        /// Column 3 alert code, index 2.
        /// </summary>
        public int AlertStroke3
        {
            get { return _AlertStroke3; }
            set
            {
                if (_AlertStroke3 == value) return;
                _AlertStroke3 = value;
                Notify("AlertStroke3");
            }
        }
        /// <summary>
        /// Column 4 alert code; SetIVAlert(3, c).
        /// </summary>
        public int AlertStroke4
        {
            get { return _AlertStroke4; }
            set
            {
                if (_AlertStroke4 == value) return;
                _AlertStroke4 = value;
                Notify("AlertStroke4");
            }
        }
        /// <summary>
        /// Column 5 alert code, index 4.
        /// </summary>
        public int AlertStroke5
        {
            get { return _AlertStroke5; }
            set
            {
                if (_AlertStroke5 == value) return;
                _AlertStroke5 = value;
                Notify("AlertStroke5");
            }
        }
        /// <summary>
        /// Column 6 alert code; SetIVAlert(5, c).
        /// </summary>
        public int AlertStroke6
        {
            get { return _AlertStroke6; }
            set
            {
                if (_AlertStroke6 == value) return;
                _AlertStroke6 = value;
                Notify("AlertStroke6");
            }
        }
        /// <summary>
        /// Column 7 alert code, index 6.
        /// </summary>
        public int AlertStroke7
        {
            get { return _AlertStroke7; }
            set
            {
                if (_AlertStroke7 == value) return;
                _AlertStroke7 = value;
                Notify("AlertStroke7");
            }
        }
        /// <summary>
        /// Column 8 alert code; SetIVAlert(7, c).
        /// </summary>
        public int AlertStroke8
        {
            get { return _AlertStroke8; }
            set
            {
                if (_AlertStroke8 == value) return;
                _AlertStroke8 = value;
                Notify("AlertStroke8");
            }
        }
        /// <summary>
        /// Column 9 alert code, index 8.
        /// </summary>
        public int AlertStroke9
        {
            get { return _AlertStroke9; }
            set
            {
                if (_AlertStroke9 == value) return;
                _AlertStroke9 = value;
                Notify("AlertStroke9");
            }
        }
        /// <summary>
        /// Column 10 alert code; SetIVAlert(9, c).
        /// </summary>
        public int AlertStroke10
        {
            get { return _AlertStroke10; }
            set
            {
                if (_AlertStroke10 == value) return;
                _AlertStroke10 = value;
                Notify("AlertStroke10");
            }
        }

        /// <summary>
        /// Column 11 alert code, index 10.
        /// </summary>
        public int AlertStroke11
        {
            get { return _AlertStroke11; }
            set
            {
                if (_AlertStroke11 == value) return;
                _AlertStroke11 = value;
                Notify("AlertStroke11");
            }
        }
        /// <summary>
        /// Column 12 alert code; SetIVAlert(11, c).
        /// </summary>
        public int AlertStroke12
        {
            get { return _AlertStroke12; }
            set
            {
                if (_AlertStroke12 == value) return;
                _AlertStroke12 = value;
                Notify("AlertStroke12");
            }
        }
        /// <summary>
        /// Column 13 alert code, index 12.
        /// </summary>
        public int AlertStroke13
        {
            get { return _AlertStroke13; }
            set
            {
                if (_AlertStroke13 == value) return;
                _AlertStroke13 = value;
                Notify("AlertStroke13");
            }
        }
        /// <summary>
        /// Column 14 alert code; SetIVAlert(13, c).
        /// </summary>
        public int AlertStroke14
        {
            get { return _AlertStroke14; }
            set
            {
                if (_AlertStroke14 == value) return;
                _AlertStroke14 = value;
                Notify("AlertStroke14");
            }
        }
        /// <summary>
        /// Column 15 alert code, index 14.
        /// </summary>
        public int AlertStroke15
        {
            get { return _AlertStroke15; }
            set
            {
                if (_AlertStroke15 == value) return;
                _AlertStroke15 = value;
                Notify("AlertStroke15");
            }
        }
        /// <summary>
        /// Column 16 alert code; SetIVAlert(15, c).
        /// </summary>
        public int AlertStroke16
        {
            get { return _AlertStroke16; }
            set
            {
                if (_AlertStroke16 == value) return;
                _AlertStroke16 = value;
                Notify("AlertStroke16");
            }
        }
        /// <summary>
        /// Column 17 alert code, index 16.
        /// </summary>
        public int AlertStroke17
        {
            get { return _AlertStroke17; }
            set
            {
                if (_AlertStroke17 == value) return;
                _AlertStroke17 = value;
                Notify("AlertStroke17");
            }
        }
        /// <summary>
        /// Column 18 alert code; SetIVAlert(17, c).
        /// </summary>
        public int AlertStroke18
        {
            get { return _AlertStroke18; }
            set
            {
                if (_AlertStroke18 == value) return;
                _AlertStroke18 = value;
                Notify("AlertStroke18");
            }
        }
        /// <summary>
        /// Column 19 alert code, index 18.
        /// </summary>
        public int AlertStroke19
        {
            get { return _AlertStroke19; }
            set
            {
                if (_AlertStroke19 == value) return;
                _AlertStroke19 = value;
                Notify("AlertStroke19");
            }
        }
        /// <summary>
        /// Column 20 alert code; SetIVAlert(19, c).
        /// </summary>
        public int AlertStroke20
        {
            get { return _AlertStroke20; }
            set
            {
                if (_AlertStroke20 == value) return;
                _AlertStroke20 = value;
                Notify("AlertStroke20");
            }
        }

        /// <summary>
        /// Column 21 alert code, index 20.
        /// </summary>
        public int AlertStroke21
        {
            get { return _AlertStroke21; }
            set
            {
                if (_AlertStroke21 == value) return;
                _AlertStroke21 = value;
                Notify("AlertStroke21");
            }
        }
        /// <summary>
        /// Column 22 alert code; SetIVAlert(21, c).
        /// </summary>
        public int AlertStroke22
        {
            get { return _AlertStroke22; }
            set
            {
                if (_AlertStroke22 == value) return;
                _AlertStroke22 = value;
                Notify("AlertStroke22");
            }
        }
        /// <summary>
        /// Column 23 alert code, index 22.
        /// </summary>
        public int AlertStroke23
        {
            get { return _AlertStroke23; }
            set
            {
                if (_AlertStroke23 == value) return;
                _AlertStroke23 = value;
                Notify("AlertStroke23");
            }
        }
        /// <summary>
        /// Column 24 alert code; SetIVAlert(23, c).
        /// </summary>
        public int AlertStroke24
        {
            get { return _AlertStroke24; }
            set
            {
                if (_AlertStroke24 == value) return;
                _AlertStroke24 = value;
                Notify("AlertStroke24");
            }
        }
        /// <summary>
        /// Column 25 alert code, index 24.
        /// </summary>
        public int AlertStroke25
        {
            get { return _AlertStroke25; }
            set
            {
                if (_AlertStroke25 == value) return;
                _AlertStroke25 = value;
                Notify("AlertStroke25");
            }
        }
        /// <summary>
        /// Column 26 alert code; SetIVAlert(25, c).
        /// </summary>
        public int AlertStroke26
        {
            get { return _AlertStroke26; }
            set
            {
                if (_AlertStroke26 == value) return;
                _AlertStroke26 = value;
                Notify("AlertStroke26");
            }
        }
        /// <summary>
        /// Column 27 alert code, index 26.
        /// </summary>
        public int AlertStroke27
        {
            get { return _AlertStroke27; }
            set
            {
                if (_AlertStroke27 == value) return;
                _AlertStroke27 = value;
                Notify("AlertStroke27");
            }
        }
        /// <summary>
        /// Column 28 alert code; SetIVAlert(27, c).
        /// </summary>
        public int AlertStroke28
        {
            get { return _AlertStroke28; }
            set
            {
                if (_AlertStroke28 == value) return;
                _AlertStroke28 = value;
                Notify("AlertStroke28");
            }
        }
        /// <summary>
        /// Column 29 alert code, index 28.
        /// </summary>
        public int AlertStroke29
        {
            get { return _AlertStroke29; }
            set
            {
                if (_AlertStroke29 == value) return;
                _AlertStroke29 = value;
                Notify("AlertStroke29");
            }
        }
        /// <summary>
        /// Column 30 alert code; SetIVAlert(29, c).
        /// </summary>
        public int AlertStroke30
        {
            get { return _AlertStroke30; }
            set
            {
                if (_AlertStroke30 == value) return;
                _AlertStroke30 = value;
                Notify("AlertStroke30");
            }
        }

        /// <summary>
        /// Column 31 alert code, index 30.
        /// </summary>
        public int AlertStroke31
        {
            get { return _AlertStroke31; }
            set
            {
                if (_AlertStroke31 == value) return;
                _AlertStroke31 = value;
                Notify("AlertStroke31");
            }
        }
        /// <summary>
        /// Column 32 alert code; SetIVAlert(31, c).
        /// </summary>
        public int AlertStroke32
        {
            get { return _AlertStroke32; }
            set
            {
                if (_AlertStroke32 == value) return;
                _AlertStroke32 = value;
                Notify("AlertStroke32");
            }
        }
        /// <summary>
        /// Column 33 alert code, index 32.
        /// </summary>
        public int AlertStroke33
        {
            get { return _AlertStroke33; }
            set
            {
                if (_AlertStroke33 == value) return;
                _AlertStroke33 = value;
                Notify("AlertStroke33");
            }
        }
        /// <summary>
        /// Column 34 alert code; SetIVAlert(33, c).
        /// </summary>
        public int AlertStroke34
        {
            get { return _AlertStroke34; }
            set
            {
                if (_AlertStroke34 == value) return;
                _AlertStroke34 = value;
                Notify("AlertStroke34");
            }
        }
        /// <summary>
        /// Column 35 alert code, index 34.
        /// </summary>
        public int AlertStroke35
        {
            get { return _AlertStroke35; }
            set
            {
                if (_AlertStroke35 == value) return;
                _AlertStroke35 = value;
                Notify("AlertStroke35");
            }
        }
        /// <summary>
        /// Column 36 alert code; SetIVAlert(35, c).
        /// </summary>
        public int AlertStroke36
        {
            get { return _AlertStroke36; }
            set
            {
                if (_AlertStroke36 == value) return;
                _AlertStroke36 = value;
                Notify("AlertStroke36");
            }
        }
        /// <summary>
        /// Column 37 alert code, index 36.
        /// </summary>
        public int AlertStroke37
        {
            get { return _AlertStroke37; }
            set
            {
                if (_AlertStroke37 == value) return;
                _AlertStroke37 = value;
                Notify("AlertStroke37");
            }
        }
        /// <summary>
        /// Column 38 alert code; SetIVAlert(37, c).
        /// </summary>
        public int AlertStroke38
        {
            get { return _AlertStroke38; }
            set
            {
                if (_AlertStroke38 == value) return;
                _AlertStroke38 = value;
                Notify("AlertStroke38");
            }
        }
        /// <summary>
        /// Column 39 alert code, index 38.
        /// </summary>
        public int AlertStroke39
        {
            get { return _AlertStroke39; }
            set
            {
                if (_AlertStroke39 == value) return;
                _AlertStroke39 = value;
                Notify("AlertStroke39");
            }
        }
        /// <summary>
        /// Column 40 alert code; SetIVAlert(39, c).
        /// </summary>
        public int AlertStroke40
        {
            get { return _AlertStroke40; }
            set
            {
                if (_AlertStroke40 == value) return;
                _AlertStroke40 = value;
                Notify("AlertStroke40");
            }
        }

        /// <summary>
        /// Column 41 alert code, index 40.
        /// </summary>
        public int AlertStroke41
        {
            get { return _AlertStroke41; }
            set
            {
                if (_AlertStroke41 == value) return;
                _AlertStroke41 = value;
                Notify("AlertStroke41");
            }
        }
        /// <summary>
        /// Column 42 alert code; SetIVAlert(41, c).
        /// </summary>
        public int AlertStroke42
        {
            get { return _AlertStroke42; }
            set
            {
                if (_AlertStroke42 == value) return;
                _AlertStroke42 = value;
                Notify("AlertStroke42");
            }
        }
        /// <summary>
        /// Column 43 alert code, index 42.
        /// </summary>
        public int AlertStroke43
        {
            get { return _AlertStroke43; }
            set
            {
                if (_AlertStroke43 == value) return;
                _AlertStroke43 = value;
                Notify("AlertStroke43");
            }
        }
        /// <summary>
        /// Column 44 alert code; SetIVAlert(43, c).
        /// </summary>
        public int AlertStroke44
        {
            get { return _AlertStroke44; }
            set
            {
                if (_AlertStroke44 == value) return;
                _AlertStroke44 = value;
                Notify("AlertStroke44");
            }
        }
        /// <summary>
        /// Column 45 alert code, index 44.
        /// </summary>
        public int AlertStroke45
        {
            get { return _AlertStroke45; }
            set
            {
                if (_AlertStroke45 == value) return;
                _AlertStroke45 = value;
                Notify("AlertStroke45");
            }
        }
        /// <summary>
        /// Column 46 alert code; SetIVAlert(45, c).
        /// </summary>
        public int AlertStroke46
        {
            get { return _AlertStroke46; }
            set
            {
                if (_AlertStroke46 == value) return;
                _AlertStroke46 = value;
                Notify("AlertStroke46");
            }
        }
        /// <summary>
        /// Column 47 alert code, index 46.
        /// </summary>
        public int AlertStroke47
        {
            get { return _AlertStroke47; }
            set
            {
                if (_AlertStroke47 == value) return;
                _AlertStroke47 = value;
                Notify("AlertStroke47");
            }
        }
        /// <summary>
        /// Column 48 alert code; SetIVAlert(47, c).
        /// </summary>
        public int AlertStroke48
        {
            get { return _AlertStroke48; }
            set
            {
                if (_AlertStroke48 == value) return;
                _AlertStroke48 = value;
                Notify("AlertStroke48");
            }
        }
        /// <summary>
        /// Column 49 alert code, index 48.
        /// </summary>
        public int AlertStroke49
        {
            get { return _AlertStroke49; }
            set
            {
                if (_AlertStroke49 == value) return;
                _AlertStroke49 = value;
                Notify("AlertStroke49");
            }
        }
        /// <summary>
        /// Column 50 alert code, the last, written by SetIVAlert(49, c).
        /// </summary>
        public int AlertStroke50
        {
            get { return _AlertStroke50; }
            set
            {
                if (_AlertStroke50 == value) return;
                _AlertStroke50 = value;
                Notify("AlertStroke50");
            }
        }
        /// <summary>
        /// Stores an integer code into the AlertStroke property for the given zero-based column, so
        /// SetIVAlert(7, c) lands in AlertStroke8. The method name and the property family differ,
        /// so a search for one name will not find the other. Out-of-range indexes do nothing, and
        /// an equal code raises no notice.
        /// </summary>
        public void SetIVAlert(int index, int color)
        {
            switch (index)
            {
                // Example: SetIVAlert(0, 1) on a new row moves AlertStroke1 from 0 to 1 and
                // notifies "AlertStroke1"; SetIVAlert(0, 0) then returns it to 0 with a second
                // notice.
                case 0: AlertStroke1 = color; break;
                case 1: AlertStroke2 = color; break;
                case 2: AlertStroke3 = color; break;
                case 3: AlertStroke4 = color; break;
                case 4: AlertStroke5 = color; break;
                case 5: AlertStroke6 = color; break;
                case 6: AlertStroke7 = color; break;
                case 7: AlertStroke8 = color; break;
                case 8: AlertStroke9 = color; break;
                case 9: AlertStroke10 = color; break;

                case 10: AlertStroke11 = color; break;
                case 11: AlertStroke12 = color; break;
                case 12: AlertStroke13 = color; break;
                case 13: AlertStroke14 = color; break;
                case 14: AlertStroke15 = color; break;
                case 15: AlertStroke16 = color; break;
                case 16: AlertStroke17 = color; break;
                case 17: AlertStroke18 = color; break;
                case 18: AlertStroke19 = color; break;
                case 19: AlertStroke20 = color; break;

                case 20: AlertStroke21 = color; break;
                case 21: AlertStroke22 = color; break;
                case 22: AlertStroke23 = color; break;
                case 23: AlertStroke24 = color; break;
                case 24: AlertStroke25 = color; break;
                case 25: AlertStroke26 = color; break;
                case 26: AlertStroke27 = color; break;
                case 27: AlertStroke28 = color; break;
                case 28: AlertStroke29 = color; break;
                case 29: AlertStroke30 = color; break;

                case 30: AlertStroke31 = color; break;
                case 31: AlertStroke32 = color; break;
                case 32: AlertStroke33 = color; break;
                case 33: AlertStroke34 = color; break;
                case 34: AlertStroke35 = color; break;
                case 35: AlertStroke36 = color; break;
                case 36: AlertStroke37 = color; break;
                case 37: AlertStroke38 = color; break;
                case 38: AlertStroke39 = color; break;
                case 39: AlertStroke40 = color; break;

                case 40: AlertStroke41 = color; break;
                case 41: AlertStroke42 = color; break;
                case 42: AlertStroke43 = color; break;
                case 43: AlertStroke44 = color; break;
                case 44: AlertStroke45 = color; break;
                case 45: AlertStroke46 = color; break;
                case 46: AlertStroke47 = color; break;
                case 47: AlertStroke48 = color; break;
                case 48: AlertStroke49 = color; break;
                // Index 49 is the last mapped value; 50 or a negative index changes nothing.
                case 49: AlertStroke50 = color; break;
            }
        }

        /// <summary>
        /// Code for column 1, written by SetVolumeAlert(0, c). It is independent of AlertStroke1,
        /// so the two can hold different values for the same column.
        /// </summary>
        public int AlertFill1
        {
            get { return _AlertFill1; }
            set
            {
                if (_AlertFill1 == value) return;
                _AlertFill1 = value;
                Notify("AlertFill1");
            }
        }
        /// <summary>
        /// Column 2 fill code; SetVolumeAlert(1, c).
        /// </summary>
        public int AlertFill2
        {
            get { return _AlertFill2; }
            set
            {
                if (_AlertFill2 == value) return;
                _AlertFill2 = value;
                Notify("AlertFill2");
            }
        }
        /// <summary>
        /// Column 3 fill code, index 2.
        /// </summary>
        public int AlertFill3
        {
            get { return _AlertFill3; }
            set
            {
                if (_AlertFill3 == value) return;
                _AlertFill3 = value;
                Notify("AlertFill3");
            }
        }
        /// <summary>
        /// Column 4 fill code; SetVolumeAlert(3, c).
        /// </summary>
        public int AlertFill4
        {
            get { return _AlertFill4; }
            set
            {
                if (_AlertFill4 == value) return;
                _AlertFill4 = value;
                Notify("AlertFill4");
            }
        }
        /// <summary>
        /// Column 5 fill code, index 4.
        /// </summary>
        public int AlertFill5
        {
            get { return _AlertFill5; }
            set
            {
                if (_AlertFill5 == value) return;
                _AlertFill5 = value;
                Notify("AlertFill5");
            }
        }
        /// <summary>
        /// Column 6 fill code; SetVolumeAlert(5, c).
        /// </summary>
        public int AlertFill6
        {
            get { return _AlertFill6; }
            set
            {
                if (_AlertFill6 == value) return;
                _AlertFill6 = value;
                Notify("AlertFill6");
            }
        }
        /// <summary>
        /// Column 7 fill code, index 6.
        /// </summary>
        public int AlertFill7
        {
            get { return _AlertFill7; }
            set
            {
                if (_AlertFill7 == value) return;
                _AlertFill7 = value;
                Notify("AlertFill7");
            }
        }
        /// <summary>
        /// Column 8 fill code; SetVolumeAlert(7, c).
        /// </summary>
        public int AlertFill8
        {
            get { return _AlertFill8; }
            set
            {
                if (_AlertFill8 == value) return;
                _AlertFill8 = value;
                Notify("AlertFill8");
            }
        }
        /// <summary>
        /// Column 9 fill code, index 8.
        /// </summary>
        public int AlertFill9
        {
            get { return _AlertFill9; }
            set
            {
                if (_AlertFill9 == value) return;
                _AlertFill9 = value;
                Notify("AlertFill9");
            }
        }
        /// <summary>
        /// Column 10 fill code; SetVolumeAlert(9, c).
        /// </summary>
        public int AlertFill10
        {
            get { return _AlertFill10; }
            set
            {
                if (_AlertFill10 == value) return;
                _AlertFill10 = value;
                Notify("AlertFill10");
            }
        }

        /// <summary>
        /// Column 11 fill code, index 10.
        /// </summary>
        public int AlertFill11
        {
            get { return _AlertFill11; }
            set
            {
                if (_AlertFill11 == value) return;
                _AlertFill11 = value;
                Notify("AlertFill11");
            }
        }
        /// <summary>
        /// Column 12 fill code; SetVolumeAlert(11, c).
        /// </summary>
        public int AlertFill12
        {
            get { return _AlertFill12; }
            set
            {
                if (_AlertFill12 == value) return;
                _AlertFill12 = value;
                Notify("AlertFill12");
            }
        }
        /// <summary>
        /// Column 13 fill code, index 12.
        /// </summary>
        public int AlertFill13
        {
            get { return _AlertFill13; }
            set
            {
                if (_AlertFill13 == value) return;
                _AlertFill13 = value;
                Notify("AlertFill13");
            }
        }
        /// <summary>
        /// Column 14 fill code; SetVolumeAlert(13, c).
        /// </summary>
        public int AlertFill14
        {
            get { return _AlertFill14; }
            set
            {
                if (_AlertFill14 == value) return;
                _AlertFill14 = value;
                Notify("AlertFill14");
            }
        }
        /// <summary>
        /// Column 15 fill code, index 14.
        /// </summary>
        public int AlertFill15
        {
            get { return _AlertFill15; }
            set
            {
                if (_AlertFill15 == value) return;
                _AlertFill15 = value;
                Notify("AlertFill15");
            }
        }
        /// <summary>
        /// Column 16 fill code; SetVolumeAlert(15, c).
        /// </summary>
        public int AlertFill16
        {
            get { return _AlertFill16; }
            set
            {
                if (_AlertFill16 == value) return;
                _AlertFill16 = value;
                Notify("AlertFill16");
            }
        }
        /// <summary>
        /// Column 17 fill code, index 16.
        /// </summary>
        public int AlertFill17
        {
            get { return _AlertFill17; }
            set
            {
                if (_AlertFill17 == value) return;
                _AlertFill17 = value;
                Notify("AlertFill17");
            }
        }
        /// <summary>
        /// Column 18 fill code; SetVolumeAlert(17, c).
        /// </summary>
        public int AlertFill18
        {
            get { return _AlertFill18; }
            set
            {
                if (_AlertFill18 == value) return;
                _AlertFill18 = value;
                Notify("AlertFill18");
            }
        }
        /// <summary>
        /// Column 19 fill code, index 18.
        /// </summary>
        public int AlertFill19
        {
            get { return _AlertFill19; }
            set
            {
                if (_AlertFill19 == value) return;
                _AlertFill19 = value;
                Notify("AlertFill19");
            }
        }
        /// <summary>
        /// Column 20 fill code; SetVolumeAlert(19, c).
        /// </summary>
        public int AlertFill20
        {
            get { return _AlertFill20; }
            set
            {
                if (_AlertFill20 == value) return;
                _AlertFill20 = value;
                Notify("AlertFill20");
            }
        }

        /// <summary>
        /// Column 21 fill code, index 20.
        /// </summary>
        public int AlertFill21
        {
            get { return _AlertFill21; }
            set
            {
                if (_AlertFill21 == value) return;
                _AlertFill21 = value;
                Notify("AlertFill21");
            }
        }
        /// <summary>
        /// Column 22 fill code; SetVolumeAlert(21, c).
        /// </summary>
        public int AlertFill22
        {
            get { return _AlertFill22; }
            set
            {
                if (_AlertFill22 == value) return;
                _AlertFill22 = value;
                Notify("AlertFill22");
            }
        }
        /// <summary>
        /// Column 23 fill code, index 22.
        /// </summary>
        public int AlertFill23
        {
            get { return _AlertFill23; }
            set
            {
                if (_AlertFill23 == value) return;
                _AlertFill23 = value;
                Notify("AlertFill23");
            }
        }
        /// <summary>
        /// Column 24 fill code; SetVolumeAlert(23, c).
        /// </summary>
        public int AlertFill24
        {
            get { return _AlertFill24; }
            set
            {
                if (_AlertFill24 == value) return;
                _AlertFill24 = value;
                Notify("AlertFill24");
            }
        }
        /// <summary>
        /// Column 25 fill code, index 24.
        /// </summary>
        public int AlertFill25
        {
            get { return _AlertFill25; }
            set
            {
                if (_AlertFill25 == value) return;
                _AlertFill25 = value;
                Notify("AlertFill25");
            }
        }
        /// <summary>
        /// Column 26 fill code; SetVolumeAlert(25, c).
        /// </summary>
        public int AlertFill26
        {
            get { return _AlertFill26; }
            set
            {
                if (_AlertFill26 == value) return;
                _AlertFill26 = value;
                Notify("AlertFill26");
            }
        }
        /// <summary>
        /// Column 27 fill code, index 26.
        /// </summary>
        public int AlertFill27
        {
            get { return _AlertFill27; }
            set
            {
                if (_AlertFill27 == value) return;
                _AlertFill27 = value;
                Notify("AlertFill27");
            }
        }
        /// <summary>
        /// Column 28 fill code; SetVolumeAlert(27, c).
        /// </summary>
        public int AlertFill28
        {
            get { return _AlertFill28; }
            set
            {
                if (_AlertFill28 == value) return;
                _AlertFill28 = value;
                Notify("AlertFill28");
            }
        }
        /// <summary>
        /// Column 29 fill code, index 28.
        /// </summary>
        public int AlertFill29
        {
            get { return _AlertFill29; }
            set
            {
                if (_AlertFill29 == value) return;
                _AlertFill29 = value;
                Notify("AlertFill29");
            }
        }
        /// <summary>
        /// Column 30 fill code; SetVolumeAlert(29, c).
        /// </summary>
        public int AlertFill30
        {
            get { return _AlertFill30; }
            set
            {
                if (_AlertFill30 == value) return;
                _AlertFill30 = value;
                Notify("AlertFill30");
            }
        }

        /// <summary>
        /// Column 31 fill code, index 30.
        /// </summary>
        public int AlertFill31
        {
            get { return _AlertFill31; }
            set
            {
                if (_AlertFill31 == value) return;
                _AlertFill31 = value;
                Notify("AlertFill31");
            }
        }
        /// <summary>
        /// Column 32 fill code; SetVolumeAlert(31, c).
        /// </summary>
        public int AlertFill32
        {
            get { return _AlertFill32; }
            set
            {
                if (_AlertFill32 == value) return;
                _AlertFill32 = value;
                Notify("AlertFill32");
            }
        }
        /// <summary>
        /// Column 33 fill code, index 32.
        /// </summary>
        public int AlertFill33
        {
            get { return _AlertFill33; }
            set
            {
                if (_AlertFill33 == value) return;
                _AlertFill33 = value;
                Notify("AlertFill33");
            }
        }
        /// <summary>
        /// Column 34 fill code; SetVolumeAlert(33, c).
        /// </summary>
        public int AlertFill34
        {
            get { return _AlertFill34; }
            set
            {
                if (_AlertFill34 == value) return;
                _AlertFill34 = value;
                Notify("AlertFill34");
            }
        }
        /// <summary>
        /// Column 35 fill code, index 34.
        /// </summary>
        public int AlertFill35
        {
            get { return _AlertFill35; }
            set
            {
                if (_AlertFill35 == value) return;
                _AlertFill35 = value;
                Notify("AlertFill35");
            }
        }
        /// <summary>
        /// Column 36 fill code; SetVolumeAlert(35, c).
        /// </summary>
        public int AlertFill36
        {
            get { return _AlertFill36; }
            set
            {
                if (_AlertFill36 == value) return;
                _AlertFill36 = value;
                Notify("AlertFill36");
            }
        }
        /// <summary>
        /// Column 37 fill code, index 36.
        /// </summary>
        public int AlertFill37
        {
            get { return _AlertFill37; }
            set
            {
                if (_AlertFill37 == value) return;
                _AlertFill37 = value;
                Notify("AlertFill37");
            }
        }
        /// <summary>
        /// Column 38 fill code; SetVolumeAlert(37, c).
        /// </summary>
        public int AlertFill38
        {
            get { return _AlertFill38; }
            set
            {
                if (_AlertFill38 == value) return;
                _AlertFill38 = value;
                Notify("AlertFill38");
            }
        }
        /// <summary>
        /// Column 39 fill code, index 38.
        /// </summary>
        public int AlertFill39
        {
            get { return _AlertFill39; }
            set
            {
                if (_AlertFill39 == value) return;
                _AlertFill39 = value;
                Notify("AlertFill39");
            }
        }
        /// <summary>
        /// Column 40 fill code; SetVolumeAlert(39, c).
        /// </summary>
        public int AlertFill40
        {
            get { return _AlertFill40; }
            set
            {
                if (_AlertFill40 == value) return;
                _AlertFill40 = value;
                Notify("AlertFill40");
            }
        }

        /// <summary>
        /// Column 41 fill code, index 40.
        /// </summary>
        public int AlertFill41
        {
            get { return _AlertFill41; }
            set
            {
                if (_AlertFill41 == value) return;
                _AlertFill41 = value;
                Notify("AlertFill41");
            }
        }
        /// <summary>
        /// Column 42 fill code; SetVolumeAlert(41, c).
        /// </summary>
        public int AlertFill42
        {
            get { return _AlertFill42; }
            set
            {
                if (_AlertFill42 == value) return;
                _AlertFill42 = value;
                Notify("AlertFill42");
            }
        }
        /// <summary>
        /// Column 43 fill code, index 42.
        /// </summary>
        public int AlertFill43
        {
            get { return _AlertFill43; }
            set
            {
                if (_AlertFill43 == value) return;
                _AlertFill43 = value;
                Notify("AlertFill43");
            }
        }
        /// <summary>
        /// Column 44 fill code; SetVolumeAlert(43, c).
        /// </summary>
        public int AlertFill44
        {
            get { return _AlertFill44; }
            set
            {
                if (_AlertFill44 == value) return;
                _AlertFill44 = value;
                Notify("AlertFill44");
            }
        }
        /// <summary>
        /// Column 45 fill code, index 44.
        /// </summary>
        public int AlertFill45
        {
            get { return _AlertFill45; }
            set
            {
                if (_AlertFill45 == value) return;
                _AlertFill45 = value;
                Notify("AlertFill45");
            }
        }
        /// <summary>
        /// Column 46 fill code; SetVolumeAlert(45, c).
        /// </summary>
        public int AlertFill46
        {
            get { return _AlertFill46; }
            set
            {
                if (_AlertFill46 == value) return;
                _AlertFill46 = value;
                Notify("AlertFill46");
            }
        }
        /// <summary>
        /// Column 47 fill code, index 46.
        /// </summary>
        public int AlertFill47
        {
            get { return _AlertFill47; }
            set
            {
                if (_AlertFill47 == value) return;
                _AlertFill47 = value;
                Notify("AlertFill47");
            }
        }
        /// <summary>
        /// Column 48 fill code; SetVolumeAlert(47, c).
        /// </summary>
        public int AlertFill48
        {
            get { return _AlertFill48; }
            set
            {
                if (_AlertFill48 == value) return;
                _AlertFill48 = value;
                Notify("AlertFill48");
            }
        }
        /// <summary>
        /// Column 49 fill code, index 48.
        /// </summary>
        public int AlertFill49
        {
            get { return _AlertFill49; }
            set
            {
                if (_AlertFill49 == value) return;
                _AlertFill49 = value;
                Notify("AlertFill49");
            }
        }
        /// <summary>
        /// Column 50 fill code, the last, written by SetVolumeAlert(49, c).
        /// </summary>
        public int AlertFill50
        {
            get { return _AlertFill50; }
            set
            {
                if (_AlertFill50 == value) return;
                _AlertFill50 = value;
                Notify("AlertFill50");
            }
        }
        /// <summary>
        /// Stores an integer code into the AlertFill property for the given zero-based column, so
        /// SetVolumeAlert(12, c) lands in AlertFill13. It works like SetIVAlert but writes the
        /// separate AlertFill family, so calling one method never disturbs the codes set by the
        /// other. Indexes outside 0 to 49 are ignored.
        /// </summary>
        public void SetVolumeAlert(int index, int color)
        {
            switch (index)
            {
                // Example: SetVolumeAlert(0, 3) sets AlertFill1 to 3 and notifies; AlertStroke1
                // keeps its own value.
                case 0: AlertFill1 = color; break;
                case 1: AlertFill2 = color; break;
                case 2: AlertFill3 = color; break;
                case 3: AlertFill4 = color; break;
                case 4: AlertFill5 = color; break;
                case 5: AlertFill6 = color; break;
                case 6: AlertFill7 = color; break;
                case 7: AlertFill8 = color; break;
                case 8: AlertFill9 = color; break;
                case 9: AlertFill10 = color; break;

                case 10: AlertFill11 = color; break;
                case 11: AlertFill12 = color; break;
                case 12: AlertFill13 = color; break;
                case 13: AlertFill14 = color; break;
                case 14: AlertFill15 = color; break;
                case 15: AlertFill16 = color; break;
                case 16: AlertFill17 = color; break;
                case 17: AlertFill18 = color; break;
                case 18: AlertFill19 = color; break;
                case 19: AlertFill20 = color; break;

                case 20: AlertFill21 = color; break;
                case 21: AlertFill22 = color; break;
                case 22: AlertFill23 = color; break;
                case 23: AlertFill24 = color; break;
                case 24: AlertFill25 = color; break;
                case 25: AlertFill26 = color; break;
                case 26: AlertFill27 = color; break;
                case 27: AlertFill28 = color; break;
                case 28: AlertFill29 = color; break;
                case 29: AlertFill30 = color; break;

                case 30: AlertFill31 = color; break;
                case 31: AlertFill32 = color; break;
                case 32: AlertFill33 = color; break;
                case 33: AlertFill34 = color; break;
                case 34: AlertFill35 = color; break;
                case 35: AlertFill36 = color; break;
                case 36: AlertFill37 = color; break;
                case 37: AlertFill38 = color; break;
                case 38: AlertFill39 = color; break;
                case 39: AlertFill40 = color; break;

                case 40: AlertFill41 = color; break;
                case 41: AlertFill42 = color; break;
                case 42: AlertFill43 = color; break;
                case 43: AlertFill44 = color; break;
                case 44: AlertFill45 = color; break;
                case 45: AlertFill46 = color; break;
                case 46: AlertFill47 = color; break;
                case 47: AlertFill48 = color; break;
                case 48: AlertFill49 = color; break;
                // Highest mapped index; larger or negative indexes fall through with no effect.
                case 49: AlertFill50 = color; break;
            }
        }
        /// <summary>
        /// Selection flag for column 1, false on construction; SetSelected(0, t) clears it when t
        /// is 0 and flips it otherwise.
        /// </summary>
        public bool IsSelected1
        {
            get { return _IsSelected1; }
            set
            {
                if (_IsSelected1 == value) return;
                _IsSelected1 = value;
                Notify("IsSelected1");
            }
        }
        /// <summary>
        /// Column 2 flag; SetSelected(1, 1) flips it and SetSelected(1, 0) clears it.
        /// </summary>
        public bool IsSelected2
        {
            get { return _IsSelected2; }
            set
            {
                if (_IsSelected2 == value) return;
                _IsSelected2 = value;
                Notify("IsSelected2");
            }
        }
        /// <summary>
        /// Column 3 flag, index 2.
        /// </summary>
        public bool IsSelected3
        {
            get { return _IsSelected3; }
            set
            {
                if (_IsSelected3 == value) return;
                _IsSelected3 = value;
                Notify("IsSelected3");
            }
        }
        /// <summary>
        /// Column 4 flag; SetSelected(3, t).
        /// </summary>
        public bool IsSelected4
        {
            get { return _IsSelected4; }
            set
            {
                if (_IsSelected4 == value) return;
                _IsSelected4 = value;
                Notify("IsSelected4");
            }
        }
        /// <summary>
        /// Column 5 flag, index 4; two calls with a non-zero type return it to its starting state.
        /// </summary>
        public bool IsSelected5
        {
            get { return _IsSelected5; }
            set
            {
                if (_IsSelected5 == value) return;
                _IsSelected5 = value;
                Notify("IsSelected5");
            }
        }
        /// <summary>
        /// Column 6 flag; SetSelected(5, t).
        /// </summary>
        public bool IsSelected6
        {
            get { return _IsSelected6; }
            set
            {
                if (_IsSelected6 == value) return;
                _IsSelected6 = value;
                Notify("IsSelected6");
            }
        }
        /// <summary>
        /// Column 7 flag, index 6.
        /// </summary>
        public bool IsSelected7
        {
            get { return _IsSelected7; }
            set
            {
                if (_IsSelected7 == value) return;
                _IsSelected7 = value;
                Notify("IsSelected7");
            }
        }
        /// <summary>
        /// Column 8 flag; SetSelected(7, t).
        /// </summary>
        public bool IsSelected8
        {
            get { return _IsSelected8; }
            set
            {
                if (_IsSelected8 == value) return;
                _IsSelected8 = value;
                Notify("IsSelected8");
            }
        }
        /// <summary>
        /// Column 9 flag, index 8.
        /// </summary>
        public bool IsSelected9
        {
            get { return _IsSelected9; }
            set
            {
                if (_IsSelected9 == value) return;
                _IsSelected9 = value;
                Notify("IsSelected9");
            }
        }
        /// <summary>
        /// Column 10 flag; SetSelected(9, t).
        /// </summary>
        public bool IsSelected10
        {
            get { return _IsSelected10; }
            set
            {
                if (_IsSelected10 == value) return;
                _IsSelected10 = value;
                Notify("IsSelected10");
            }
        }

        /// <summary>
        /// Column 11 flag, index 10.
        /// </summary>
        public bool IsSelected11
        {
            get { return _IsSelected11; }
            set
            {
                if (_IsSelected11 == value) return;
                _IsSelected11 = value;
                Notify("IsSelected11");
            }
        }
        /// <summary>
        /// Column 12 flag; SetSelected(11, t).
        /// </summary>
        public bool IsSelected12
        {
            get { return _IsSelected12; }
            set
            {
                if (_IsSelected12 == value) return;
                _IsSelected12 = value;
                Notify("IsSelected12");
            }
        }
        /// <summary>
        /// Column 13 flag, index 12.
        /// </summary>
        public bool IsSelected13
        {
            get { return _IsSelected13; }
            set
            {
                if (_IsSelected13 == value) return;
                _IsSelected13 = value;
                Notify("IsSelected13");
            }
        }
        /// <summary>
        /// Column 14 flag; SetSelected(13, t).
        /// </summary>
        public bool IsSelected14
        {
            get { return _IsSelected14; }
            set
            {
                if (_IsSelected14 == value) return;
                _IsSelected14 = value;
                Notify("IsSelected14");
            }
        }
        /// <summary>
        /// Column 15 flag, index 14.
        /// </summary>
        public bool IsSelected15
        {
            get { return _IsSelected15; }
            set
            {
                if (_IsSelected15 == value) return;
                _IsSelected15 = value;
                Notify("IsSelected15");
            }
        }
        /// <summary>
        /// Column 16 flag; SetSelected(15, t).
        /// </summary>
        public bool IsSelected16
        {
            get { return _IsSelected16; }
            set
            {
                if (_IsSelected16 == value) return;
                _IsSelected16 = value;
                Notify("IsSelected16");
            }
        }
        /// <summary>
        /// Column 17 flag, index 16.
        /// </summary>
        public bool IsSelected17
        {
            get { return _IsSelected17; }
            set
            {
                if (_IsSelected17 == value) return;
                _IsSelected17 = value;
                Notify("IsSelected17");
            }
        }
        /// <summary>
        /// Column 18 flag; SetSelected(17, t).
        /// </summary>
        public bool IsSelected18
        {
            get { return _IsSelected18; }
            set
            {
                if (_IsSelected18 == value) return;
                _IsSelected18 = value;
                Notify("IsSelected18");
            }
        }
        /// <summary>
        /// Column 19 flag, index 18.
        /// </summary>
        public bool IsSelected19
        {
            get { return _IsSelected19; }
            set
            {
                if (_IsSelected19 == value) return;
                _IsSelected19 = value;
                Notify("IsSelected19");
            }
        }
        /// <summary>
        /// Column 20 flag; SetSelected(19, t).
        /// </summary>
        public bool IsSelected20
        {
            get { return _IsSelected20; }
            set
            {
                if (_IsSelected20 == value) return;
                _IsSelected20 = value;
                Notify("IsSelected20");
            }
        }

        /// <summary>
        /// Column 21 flag, index 20.
        /// </summary>
        public bool IsSelected21
        {
            get { return _IsSelected21; }
            set
            {
                if (_IsSelected21 == value) return;
                _IsSelected21 = value;
                Notify("IsSelected21");
            }
        }
        /// <summary>
        /// Column 22 flag; SetSelected(21, t).
        /// </summary>
        public bool IsSelected22
        {
            get { return _IsSelected22; }
            set
            {
                if (_IsSelected22 == value) return;
                _IsSelected22 = value;
                Notify("IsSelected22");
            }
        }
        /// <summary>
        /// Column 23 flag, index 22.
        /// </summary>
        public bool IsSelected23
        {
            get { return _IsSelected23; }
            set
            {
                if (_IsSelected23 == value) return;
                _IsSelected23 = value;
                Notify("IsSelected23");
            }
        }
        /// <summary>
        /// Column 24 flag; SetSelected(23, t).
        /// </summary>
        public bool IsSelected24
        {
            get { return _IsSelected24; }
            set
            {
                if (_IsSelected24 == value) return;
                _IsSelected24 = value;
                Notify("IsSelected24");
            }
        }
        /// <summary>
        /// Column 25 flag, index 24.
        /// </summary>
        public bool IsSelected25
        {
            get { return _IsSelected25; }
            set
            {
                if (_IsSelected25 == value) return;
                _IsSelected25 = value;
                Notify("IsSelected25");
            }
        }
        /// <summary>
        /// Column 26 flag; SetSelected(25, t).
        /// </summary>
        public bool IsSelected26
        {
            get { return _IsSelected26; }
            set
            {
                if (_IsSelected26 == value) return;
                _IsSelected26 = value;
                Notify("IsSelected26");
            }
        }
        /// <summary>
        /// Column 27 flag, index 26.
        /// </summary>
        public bool IsSelected27
        {
            get { return _IsSelected27; }
            set
            {
                if (_IsSelected27 == value) return;
                _IsSelected27 = value;
                Notify("IsSelected27");
            }
        }
        /// <summary>
        /// Column 28 flag; SetSelected(27, t).
        /// </summary>
        public bool IsSelected28
        {
            get { return _IsSelected28; }
            set
            {
                if (_IsSelected28 == value) return;
                _IsSelected28 = value;
                Notify("IsSelected28");
            }
        }
        /// <summary>
        /// Column 29 flag, index 28.
        /// </summary>
        public bool IsSelected29
        {
            get { return _IsSelected29; }
            set
            {
                if (_IsSelected29 == value) return;
                _IsSelected29 = value;
                Notify("IsSelected29");
            }
        }
        /// <summary>
        /// Column 30 flag; SetSelected(29, t).
        /// </summary>
        public bool IsSelected30
        {
            get { return _IsSelected30; }
            set
            {
                if (_IsSelected30 == value) return;
                _IsSelected30 = value;
                Notify("IsSelected30");
            }
        }

        /// <summary>
        /// Column 31 flag, index 30.
        /// </summary>
        public bool IsSelected31
        {
            get { return _IsSelected31; }
            set
            {
                if (_IsSelected31 == value) return;
                _IsSelected31 = value;
                Notify("IsSelected31");
            }
        }
        /// <summary>
        /// Column 32 flag; SetSelected(31, t).
        /// </summary>
        public bool IsSelected32
        {
            get { return _IsSelected32; }
            set
            {
                if (_IsSelected32 == value) return;
                _IsSelected32 = value;
                Notify("IsSelected32");
            }
        }
        /// <summary>
        /// Column 33 flag, index 32.
        /// </summary>
        public bool IsSelected33
        {
            get { return _IsSelected33; }
            set
            {
                if (_IsSelected33 == value) return;
                _IsSelected33 = value;
                Notify("IsSelected33");
            }
        }
        /// <summary>
        /// Column 34 flag; SetSelected(33, t).
        /// </summary>
        public bool IsSelected34
        {
            get { return _IsSelected34; }
            set
            {
                if (_IsSelected34 == value) return;
                _IsSelected34 = value;
                Notify("IsSelected34");
            }
        }
        /// <summary>
        /// Column 35 flag, index 34.
        /// </summary>
        public bool IsSelected35
        {
            get { return _IsSelected35; }
            set
            {
                if (_IsSelected35 == value) return;
                _IsSelected35 = value;
                Notify("IsSelected35");
            }
        }
        /// <summary>
        /// Column 36 flag; SetSelected(35, t).
        /// </summary>
        public bool IsSelected36
        {
            get { return _IsSelected36; }
            set
            {
                if (_IsSelected36 == value) return;
                _IsSelected36 = value;
                Notify("IsSelected36");
            }
        }
        /// <summary>
        /// Column 37 flag, index 36.
        /// </summary>
        public bool IsSelected37
        {
            get { return _IsSelected37; }
            set
            {
                if (_IsSelected37 == value) return;
                _IsSelected37 = value;
                Notify("IsSelected37");
            }
        }
        /// <summary>
        /// Column 38 flag; SetSelected(37, t).
        /// </summary>
        public bool IsSelected38
        {
            get { return _IsSelected38; }
            set
            {
                if (_IsSelected38 == value) return;
                _IsSelected38 = value;
                Notify("IsSelected38");
            }
        }
        /// <summary>
        /// Column 39 flag, index 38.
        /// </summary>
        public bool IsSelected39
        {
            get { return _IsSelected39; }
            set
            {
                if (_IsSelected39 == value) return;
                _IsSelected39 = value;
                Notify("IsSelected39");
            }
        }
        /// <summary>
        /// Column 40 flag; SetSelected(39, t).
        /// </summary>
        public bool IsSelected40
        {
            get { return _IsSelected40; }
            set
            {
                if (_IsSelected40 == value) return;
                _IsSelected40 = value;
                Notify("IsSelected40");
            }
        }

        /// <summary>
        /// Column 41 flag, index 40.
        /// </summary>
        public bool IsSelected41
        {
            get { return _IsSelected41; }
            set
            {
                if (_IsSelected41 == value) return;
                _IsSelected41 = value;
                Notify("IsSelected41");
            }
        }
        /// <summary>
        /// Column 42 flag; SetSelected(41, t).
        /// </summary>
        public bool IsSelected42
        {
            get { return _IsSelected42; }
            set
            {
                if (_IsSelected42 == value) return;
                _IsSelected42 = value;
                Notify("IsSelected42");
            }
        }
        /// <summary>
        /// Column 43 flag, index 42.
        /// </summary>
        public bool IsSelected43
        {
            get { return _IsSelected43; }
            set
            {
                if (_IsSelected43 == value) return;
                _IsSelected43 = value;
                Notify("IsSelected43");
            }
        }
        /// <summary>
        /// Column 44 flag; SetSelected(43, t).
        /// </summary>
        public bool IsSelected44
        {
            get { return _IsSelected44; }
            set
            {
                if (_IsSelected44 == value) return;
                _IsSelected44 = value;
                Notify("IsSelected44");
            }
        }
        /// <summary>
        /// Column 45 flag, index 44.
        /// </summary>
        public bool IsSelected45
        {
            get { return _IsSelected45; }
            set
            {
                if (_IsSelected45 == value) return;
                _IsSelected45 = value;
                Notify("IsSelected45");
            }
        }
        /// <summary>
        /// Column 46 flag; SetSelected(45, t).
        /// </summary>
        public bool IsSelected46
        {
            get { return _IsSelected46; }
            set
            {
                if (_IsSelected46 == value) return;
                _IsSelected46 = value;
                Notify("IsSelected46");
            }
        }
        /// <summary>
        /// Column 47 flag, index 46.
        /// </summary>
        public bool IsSelected47
        {
            get { return _IsSelected47; }
            set
            {
                if (_IsSelected47 == value) return;
                _IsSelected47 = value;
                Notify("IsSelected47");
            }
        }
        /// <summary>
        /// Column 48 flag; SetSelected(47, t).
        /// </summary>
        public bool IsSelected48
        {
            get { return _IsSelected48; }
            set
            {
                if (_IsSelected48 == value) return;
                _IsSelected48 = value;
                Notify("IsSelected48");
            }
        }
        /// <summary>
        /// Column 49 flag, index 48.
        /// </summary>
        public bool IsSelected49
        {
            get { return _IsSelected49; }
            set
            {
                if (_IsSelected49 == value) return;
                _IsSelected49 = value;
                Notify("IsSelected49");
            }
        }
        /// <summary>
        /// Column 50 flag, the last, reached by SetSelected(49, t).
        /// </summary>
        public bool IsSelected50
        {
            get { return _IsSelected50; }
            set
            {
                if (_IsSelected50 == value) return;
                _IsSelected50 = value;
                Notify("IsSelected50");
            }
        }
        /// <summary>
        /// Type 0 always clears the chosen column's flag, and any non-zero type flips it, so 2 or
        /// -1 behave like 1. Example: with IsSelected3 false, SetSelected(2, 1) makes it true, a
        /// second SetSelected(2, 1) makes it false, and SetSelected(2, 0) leaves it false and,
        /// since nothing changed, raises no notice. Flags of other columns are never touched, so
        /// several columns can be selected at once.
        /// </summary>
        public void SetSelected(int index, int type)
        {
            switch (index)
            {
                // The current value is read through the getter before the assignment, so the flip
                // uses the flag as it stands at call time; the && short-circuits, so with type 0
                // the flag is not even read.
                case 0: IsSelected1 = (type != 0 && !IsSelected1); break;
                case 1: IsSelected2 = (type != 0 && !IsSelected2); break;
                case 2: IsSelected3 = (type != 0 && !IsSelected3); break;
                case 3: IsSelected4 = (type != 0 && !IsSelected4); break;
                case 4: IsSelected5 = (type != 0 && !IsSelected5); break;
                case 5: IsSelected6 = (type != 0 && !IsSelected6); break;
                case 6: IsSelected7 = (type != 0 && !IsSelected7); break;
                case 7: IsSelected8 = (type != 0 && !IsSelected8); break;
                case 8: IsSelected9 = (type != 0 && !IsSelected9); break;
                case 9: IsSelected10 = (type != 0 && !IsSelected10); break;

                case 10: IsSelected11 = (type != 0 && !IsSelected11); break;
                case 11: IsSelected12 = (type != 0 && !IsSelected12); break;
                case 12: IsSelected13 = (type != 0 && !IsSelected13); break;
                case 13: IsSelected14 = (type != 0 && !IsSelected14); break;
                case 14: IsSelected15 = (type != 0 && !IsSelected15); break;
                case 15: IsSelected16 = (type != 0 && !IsSelected16); break;
                case 16: IsSelected17 = (type != 0 && !IsSelected17); break;
                case 17: IsSelected18 = (type != 0 && !IsSelected18); break;
                case 18: IsSelected19 = (type != 0 && !IsSelected19); break;
                case 19: IsSelected20 = (type != 0 && !IsSelected20); break;

                case 20: IsSelected21 = (type != 0 && !IsSelected21); break;
                case 21: IsSelected22 = (type != 0 && !IsSelected22); break;
                case 22: IsSelected23 = (type != 0 && !IsSelected23); break;
                case 23: IsSelected24 = (type != 0 && !IsSelected24); break;
                case 24: IsSelected25 = (type != 0 && !IsSelected25); break;
                case 25: IsSelected26 = (type != 0 && !IsSelected26); break;
                case 26: IsSelected27 = (type != 0 && !IsSelected27); break;
                case 27: IsSelected28 = (type != 0 && !IsSelected28); break;
                case 28: IsSelected29 = (type != 0 && !IsSelected29); break;
                case 29: IsSelected30 = (type != 0 && !IsSelected30); break;

                case 30: IsSelected31 = (type != 0 && !IsSelected31); break;
                case 31: IsSelected32 = (type != 0 && !IsSelected32); break;
                case 32: IsSelected33 = (type != 0 && !IsSelected33); break;
                case 33: IsSelected34 = (type != 0 && !IsSelected34); break;
                case 34: IsSelected35 = (type != 0 && !IsSelected35); break;
                case 35: IsSelected36 = (type != 0 && !IsSelected36); break;
                case 36: IsSelected37 = (type != 0 && !IsSelected37); break;
                case 37: IsSelected38 = (type != 0 && !IsSelected38); break;
                case 38: IsSelected39 = (type != 0 && !IsSelected39); break;
                case 39: IsSelected40 = (type != 0 && !IsSelected40); break;

                case 40: IsSelected41 = (type != 0 && !IsSelected41); break;
                case 41: IsSelected42 = (type != 0 && !IsSelected42); break;
                case 42: IsSelected43 = (type != 0 && !IsSelected43); break;
                case 43: IsSelected44 = (type != 0 && !IsSelected44); break;
                case 44: IsSelected45 = (type != 0 && !IsSelected45); break;
                case 45: IsSelected46 = (type != 0 && !IsSelected46); break;
                case 46: IsSelected47 = (type != 0 && !IsSelected47); break;
                case 47: IsSelected48 = (type != 0 && !IsSelected48); break;
                case 48: IsSelected49 = (type != 0 && !IsSelected49); break;
                // Last mapped index; out-of-range indexes select or clear nothing.
                case 49: IsSelected50 = (type != 0 && !IsSelected50); break;
            }
        }
        /// <summary>
        /// One alignment value for all fifty columns of the row, starting as Right; changing it
        /// raises a single notice under "DataAlign", not one per column.
        /// </summary>
        public HorizontalAlignment DataAlign
        {
            get { return _DataAlign; }
            set
            {
                if (_DataAlign == value) return;
                _DataAlign = value;
                Notify("DataAlign");
            }
        }
        /// <summary>
        /// Starts as Collapsed; the setter follows the usual guard, so setting Collapsed again
        /// raises nothing.
        /// </summary>
        public Visibility ExpandarVisibility
        {
            get { return _ExpandarVisibility; }
            set
            {
                if (_ExpandarVisibility == value) return;
                _ExpandarVisibility = value;
                Notify("ExpandarVisibility");
            }
        }
        /// <summary>
        /// Holds the image loaded by the constructor until it is replaced here.
        /// </summary>
        public ImageSource ExpanderImageSource
        {
            get { return _ExpanderImageSource; }
            set
            {
                // ImageSource does not overload ==, so this is a reference comparison: assigning
                // the same image object again is ignored, while a different object showing the
                // same picture still notifies.
                if (_ExpanderImageSource == value) return;
                _ExpanderImageSource = value;
                Notify("ExpanderImageSource");
            }
        }
        /// <summary>
        /// Unlike the other properties, the setter neither compares nor notifies, so a binding that
        /// reads dataobj is not refreshed when it is reassigned; the constructor's value is this
        /// row.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                // Any value, null included, is stored as given and replaces the self-reference set
                // in the constructor.
                _dataobj = value;
            }
        }
    }
}
