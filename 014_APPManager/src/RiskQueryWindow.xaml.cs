/*
 * Shows rows read from a comma-separated text file in a reusable WPF window whose grid is bound to
 * one static collection, so rows gathered by earlier calls stay until they are pruned. SetData is
 * the entry point. It checks the file name, then drops stored rows whose BrokerAcc no longer
 * matches a logged-in connection. It then reads the file line by line, turning "*" lines into
 * column headers and other lines into CommonGenerayQueryData rows of up to fifty string fields.
 * Fields that look like decimals ending in "00" go through Common.Normalize and their column is
 * right-aligned. Closing only hides the window; OnApplyTemplate wires the template's close button
 * and title bar for hiding and dragging.
 */
using APPManager.SystemManager;
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using ReadINI;
using Order;
namespace APPManager
{    
    /// <summary>
    /// RiskQueryWindow.xaml 的互動邏輯
    /// </summary>
    public partial class RiskQueryWindow : Window
    {
        /// <summary>
        /// Static handle to the most recently constructed window. The constructor overwrites it
        /// each time, so with more than one instance it points at the last one built, which is not
        /// necessarily the one on screen.
        /// </summary>
        public static RiskQueryWindow self = null;


        /// <summary>
        /// Shared, static row store for every instance. SetData binds it once as the grid's
        /// ItemsSource, and because it is an ObservableCollection, each Add and Remove made there
        /// shows up in the grid without rebinding. Rows outlive hidden windows and are only removed
        /// by the account pruning at the start of SetData.
        /// </summary>
        public static ObservableCollection<CommonGenerayQueryData> datas = new ObservableCollection<CommonGenerayQueryData>();

        /// <summary>
        /// Builds the window, picks an icon, hooks the template parts and the closing behaviour,
        /// and switches to the dark style when the app-wide resource setting asks for it.
        /// </summary>
        public RiskQueryWindow()
        {
            // Must come first, because it creates the named XAML elements such as myDataGrid that
            // every later step and method touches.
            InitializeComponent();
            // Publishes this instance through the static self field as soon as the XAML is loaded,
            // before the icon and style steps run.
            self = this;

            // Reuses the main window's icon when a main window exists, so both windows match.
            if (Prop.MainWindow != null)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
            // Covers two cases: there is no main window, or the main window has no icon. In either
            // case the icon is loaded from Images\AppLogo.ico under Prop.AppDictionariesAPath.
            if (Icon == null)
            {
                // The path is built by plain string concatenation, so Prop.AppDictionariesAPath
                // needs its own trailing separator for the result to point inside that folder.
                // RelativeOrAbsolute lets the URI accept either kind of path.
                Uri u = new Uri(Prop.AppDictionariesAPath + @"Images\AppLogo.ico", UriKind.RelativeOrAbsolute);
                // BitmapFrame.Create turns the URI into an image source that the Icon property
                // accepts.
                Icon = BitmapFrame.Create(u);
            }
            // Called by hand here, and called again by WPF when the template is applied.
            // GetTemplateChild returns null while no template is applied, and the null checks
            // inside make this early call harmless in that case.
            OnApplyTemplate();
            this.Loaded += Passwordchange_Loaded;
            // Routes every close request to a handler that cancels it and hides the window
            // instead, keeping the instance and its grid for reuse.
            this.Closing += PasswordChangeWindow_Closing;
            // Only the exact string "Dark" selects the dark window style; any other value keeps
            // the style from XAML. The resource is read through an as cast, so a missing or
            // non-Style resource results in a null Style being assigned.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as System.Windows.Style;
            }
        }
        /// <summary>
        /// Loads one file into the shared rows and returns true only when at least one data row was
        /// added during this call. It does nothing and returns false when the file does not exist
        /// or when its name has fewer than four underscore-separated parts. Any exception after the
        /// pruning step is logged and swallowed, so the return value then reflects only the rows
        /// added before the failure.
        /// </summary>
        public bool SetData(string file)
        {
            // Stays false until the first data row is added. Once set inside the add lock, it
            // stays true for the rest of the call.
            bool setdata = false;
            try
            {
                // A missing file is not an error here: the method falls through and returns false
                // without touching the grid or the stored rows.
                if (File.Exists(file))
                {
                    // Only Name and Extension are taken from FileInfo, which gives the file name
                    // without its directory.
                    FileInfo f = new FileInfo(file);
                    // Replace removes every occurrence of the extension text, not only the suffix.
                    // For a name like "R_1_2_3.txt" the result is "R_1_2_3".
                    string guid = f.Name.Replace(f.Extension, "");
                    // For "R_1_2_3" the split gives four parts: "R", "1", "2" and "3".
                    var idlist = guid.Split('_');
                    // At least four parts are required. "R_1_2.txt" gives only three, so the whole
                    // file is ignored and the stored rows are left unpruned.
                    if(idlist.Length >= 4)
                    {
                        // Removes every "first part plus underscore" occurrence from the name, so
                        // "R_1_2_3" becomes "1_2_3". This string is the first constructor argument
                        // of every row built from this file. Because Replace works on all matches,
                        // a first part that repeats later in the name is removed there too:
                        // "R_R_2_3" becomes "2_3".
                        string templist = guid.Replace(idlist[0] + "_", "");


                        // The empty catch below swallows any exception raised while pruning, so
                        // the file is still read afterwards.
                        try
                        {
                            // The lock only keeps out other code that also locks datas. The same
                            // lock is taken again each time a row is added.
                            lock (datas)
                            {

                                // Iterates over a ToList snapshot, so removing from datas inside
                                // the loop does not invalidate the enumerator. Enumerating the
                                // ObservableCollection directly would throw on the first Remove.
                                foreach (var cur in datas.ToList())
                                {
                                    bool in_accoutuser = false;
                                    // A stored row survives if its BrokerAcc equals BrokerID + "-"
                                    // + InventorID for any entry in
                                    // ConnectionWindow.connDatas_login. With BrokerID "A" and
                                    // InventorID "7", only rows whose BrokerAcc is "A-7" match. An
                                    // empty login list removes every stored row.
                                    foreach (ConnectionData data in ConnectionWindow.connDatas_login)
                                    {
                                        // The loop keeps scanning after a match; the flag only
                                        // records that at least one match was seen.
                                        if (data.BrokerID + "-" + data.InventorID == cur.BrokerAcc)
                                        {
                                            in_accoutuser = true;
                                        }
                                    }
                                    if (!in_accoutuser)
                                    {
                                        // Removing from the bound collection updates the grid at
                                        // once, so rows for accounts no longer logged in disappear
                                        // before the new file's rows are added.
                                        datas.Remove(cur);
                                    }
                                }
                            }
                        }
                        catch(Exception)
                        {
                        }

                        // Ends up holding the field count of the last data line read. It stays 0
                        // when the file has no data lines, and the visibility step after the read
                        // then leaves the header step's column visibility in place.
                        int maxcol = 0;
                        // The using block disposes the reader even when a line throws and control
                        // jumps to the outer catch. StreamReader without an encoding argument
                        // honours a byte order mark and otherwise reads UTF-8.
                        using (StreamReader sr = new StreamReader(file))
                        {
                            string line;   
                            // ReadLine strips the line terminator, so the prefix tests below see
                            // only the text of the line.
                            while ((line = sr.ReadLine()) != null)
                            {
                                // Lines starting with "**" are skipped entirely. This test must
                                // come before the single "*" test, because every "**" line also
                                // starts with "*".
                                if(!line.StartsWith("**"))
                                {
                                    // A line starting with one "*" is a header, and its
                                    // comma-separated names go to the columns from index 0 onward.
                                    // A file may hold several such lines; each one redoes the
                                    // headers, widths and visibility.
                                    if (line.StartsWith("*"))
                                    {
                                        // Substring(1) drops the marker, so "*Name,Qty,Price"
                                        // gives three names: "Name", "Qty" and "Price".
                                        var colnames = line.Substring(1).Split(',');
                                        for (int i = 0; i < colnames.Length; i++)
                                        {
                                            var temptitle = colnames[i];
                                            // Column i must exist. More header names than grid
                                            // columns makes Columns[i] throw, and the outer catch
                                            // logs it. Reading of the file stops there, and rows
                                            // already added are kept.
                                            myDataGrid.Columns[i].Header = temptitle;
                                            myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Visible;
                                            // Auto width sizes the column to its header and cells,
                                            // undoing any zero width an earlier header line set.
                                            myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                        }
                                        // Hides columns past the last header name but stops one
                                        // short of the final column, so the last column in the
                                        // grid keeps whatever visibility and width it had. With
                                        // three names and a grid of ten columns, indices 3 to 8
                                        // are hidden and index 9 is left alone.
                                        for (int i = colnames.Length; i < myDataGrid.Columns.Count - 1; i++)
                                        {
                                            // Hidden columns keep any header text from an earlier
                                            // header line; only their visibility and width change
                                            // here.
                                            myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Hidden;
                                            myDataGrid.Columns[i].Width = new DataGridLength(0);
                                        }
                                    }   
                                    else
                                    {
                                        // Any other line is a data row, split on commas with no
                                        // quote handling, so a comma inside a value splits that
                                        // value. Split always returns at least one element, so an
                                        // empty line becomes a row whose fields are all empty.
                                        var temparr = line.Split(',');
                                        // Overwritten by every data line, so after the loop it
                                        // holds the count of the last line only.
                                        maxcol = temparr.Length;
                                        // Fields one to fifty are copied into a1 to a50, and each
                                        // is left as an empty string when the line is shorter.
                                        // "1,2" gives a1 "1", a2 "2" and empty strings for a3 to
                                        // a50.
                                        string a1 = "";
                                        if (temparr.Length > 0)
                                        {
                                            a1 = temparr[0];
                                        }
                                        string a2 = "";
                                        if (temparr.Length > 1)
                                        {
                                            a2 = temparr[1];
                                        }
                                        string a3 = "";
                                        if (temparr.Length > 2)
                                        {
                                            a3 = temparr[2];
                                        }
                                        string a4 = "";
                                        if (temparr.Length > 3)
                                        {
                                            a4 = temparr[3];
                                        }
                                        string a5 = "";
                                        if (temparr.Length > 4)
                                        {
                                            a5 = temparr[4];
                                        }
                                        string a6 = "";
                                        if (temparr.Length > 5)
                                        {
                                            a6 = temparr[5];
                                        }
                                        string a7 = "";
                                        if (temparr.Length > 6)
                                        {
                                            a7 = temparr[6];
                                        }
                                        string a8 = "";
                                        if (temparr.Length > 7)
                                        {
                                            a8 = temparr[7];
                                        }
                                        string a9 = "";
                                        if (temparr.Length > 8)
                                        {
                                            a9 = temparr[8];
                                        }
                                        string a10 = "";
                                        if (temparr.Length > 9)
                                        {
                                            a10 = temparr[9];
                                        }
                                        string a11 = "";
                                        if (temparr.Length > 10)
                                        {
                                            a11 = temparr[10];
                                        }
                                        string a12 = "";
                                        if (temparr.Length > 11)
                                        {
                                            a12 = temparr[11];
                                        }
                                        string a13 = "";
                                        if (temparr.Length > 12)
                                        {
                                            a13 = temparr[12];
                                        }
                                        string a14 = "";
                                        if (temparr.Length > 13)
                                        {
                                            a14 = temparr[13];
                                        }
                                        string a15 = "";
                                        if (temparr.Length > 14)
                                        {
                                            a15 = temparr[14];
                                        }
                                        string a16 = "";
                                        if (temparr.Length > 15)
                                        {
                                            a16 = temparr[15];
                                        }
                                        string a17 = "";
                                        if (temparr.Length > 16)
                                        {
                                            a17 = temparr[16];
                                        }
                                        string a18 = "";
                                        if (temparr.Length > 17)
                                        {
                                            a18 = temparr[17];
                                        }
                                        string a19 = "";
                                        if (temparr.Length > 18)
                                        {
                                            a19 = temparr[18];
                                        }
                                        string a20 = "";
                                        if (temparr.Length > 19)
                                        {
                                            a20 = temparr[19];
                                        }
                                        string a21 = "";
                                        if (temparr.Length > 20)
                                        {
                                            a21 = temparr[20];
                                        }
                                        string a22 = "";
                                        if (temparr.Length > 21)
                                        {
                                            a22 = temparr[21];
                                        }
                                        string a23 = "";
                                        if (temparr.Length > 22)
                                        {
                                            a23 = temparr[22];
                                        }
                                        string a24 = "";
                                        if (temparr.Length > 23)
                                        {
                                            a24 = temparr[23];
                                        }
                                        string a25 = "";
                                        if (temparr.Length > 24)
                                        {
                                            a25 = temparr[24];
                                        }
                                        string a26 = "";
                                        if (temparr.Length > 25)
                                        {
                                            a26 = temparr[25];
                                        }
                                        string a27 = "";
                                        if (temparr.Length > 26)
                                        {
                                            a27 = temparr[26];
                                        }
                                        string a28 = "";
                                        if (temparr.Length > 27)
                                        {
                                            a28 = temparr[27];
                                        }
                                        string a29 = "";
                                        if (temparr.Length > 28)
                                        {
                                            a29 = temparr[28];
                                        }
                                        string a30 = "";
                                        if (temparr.Length > 29)
                                        {
                                            a30 = temparr[29];
                                        }
                                        string a31 = "";
                                        if (temparr.Length > 30)
                                        {
                                            a31 = temparr[30];
                                        }
                                        string a32 = "";
                                        if (temparr.Length > 31)
                                        {
                                            a32 = temparr[31];
                                        }
                                        string a33 = "";
                                        if (temparr.Length > 32)
                                        {
                                            a33 = temparr[32];
                                        }
                                        string a34 = "";
                                        if (temparr.Length > 33)
                                        {
                                            a34 = temparr[33];
                                        }
                                        string a35 = "";
                                        if (temparr.Length > 34)
                                        {
                                            a35 = temparr[34];
                                        }
                                        string a36 = "";
                                        if (temparr.Length > 35)
                                        {
                                            a36 = temparr[35];
                                        }
                                        string a37 = "";
                                        if (temparr.Length > 36)
                                        {
                                            a37 = temparr[36];
                                        }
                                        string a38 = "";
                                        if (temparr.Length > 37)
                                        {
                                            a38 = temparr[37];
                                        }
                                        string a39 = "";
                                        if (temparr.Length > 38)
                                        {
                                            a39 = temparr[38];
                                        }
                                        string a40 = "";
                                        if (temparr.Length > 39)
                                        {
                                            a40 = temparr[39];
                                        }
                                        string a41 = "";
                                        if (temparr.Length > 40)
                                        {
                                            a41 = temparr[40];
                                        }
                                        string a42 = "";
                                        if (temparr.Length > 41)
                                        {
                                            a42 = temparr[41];
                                        }
                                        string a43 = "";
                                        if (temparr.Length > 42)
                                        {
                                            a43 = temparr[42];
                                        }
                                        string a44 = "";
                                        if (temparr.Length > 43)
                                        {
                                            a44 = temparr[43];
                                        }
                                        string a45 = "";
                                        if (temparr.Length > 44)
                                        {
                                            a45 = temparr[44];
                                        }
                                        string a46 = "";
                                        if (temparr.Length > 45)
                                        {
                                            a46 = temparr[45];
                                        }
                                        string a47 = "";
                                        if (temparr.Length > 46)
                                        {
                                            a47 = temparr[46];
                                        }
                                        string a48 = "";
                                        if (temparr.Length > 47)
                                        {
                                            a48 = temparr[47];
                                        }
                                        string a49 = "";
                                        if (temparr.Length > 48)
                                        {
                                            a49 = temparr[48];
                                        }
                                        // Field fifty is the last one read; any fields after the
                                        // fiftieth on a line are dropped without notice.
                                        string a50 = "";
                                        if (temparr.Length > 49)
                                        {
                                            a50 = temparr[49];
                                        }
                                        // Fetched again for each data row. The as cast leaves null
                                        // if the resource is missing or is not a Style, and that
                                        // null is then what a matching column receives as its cell
                                        // style.
                                        Style rightAlignStyle =  Func.GetResource("RightAlignedCellStyle") as Style;
                                        // Only values with a dot after the first character that
                                        // end in "00" are reformatted. "12.500" and "3.00" match;
                                        // ".00", "12.5" and "1200" do not. The same test, parse
                                        // and style step repeats for each of the fifty fields,
                                        // against column indices 0 to 49.
                                        if (a1.IndexOf('.') > 0 && a1.EndsWith("00"))
                                        {
                                            decimal a1val;
                                            // TryParse uses the current culture's number format,
                                            // so how a dotted value such as "3.00" is read depends
                                            // on that culture's separators.
                                            if (Decimal.TryParse(a1, out a1val))
                                            {
                                                // The parsed decimal is passed to Common.Normalize,
                                                // and the returned value's ToString replaces the
                                                // field text. When the parse fails, the original
                                                // text is kept.
                                                a1 = Common.Normalize(a1val).ToString();
                                            }
                                            // The right-aligned style is set even when the parse
                                            // failed, because the test above looks only at the
                                            // text. "a.00" passes that test, fails to parse and
                                            // still right-aligns column 0. Nothing in this method
                                            // resets the style, so a column stays right-aligned
                                            // for later rows and later files.
                                            myDataGrid.Columns[0].CellStyle = rightAlignStyle;
                                        }
                                        // Field two follows the same steps against column 1, and
                                        // each later field uses a column index one less than its
                                        // field number.
                                        if (a2.IndexOf('.') > 0 && a2.EndsWith("00"))
                                        {
                                            decimal a2val;
                                            if (Decimal.TryParse(a2, out a2val))
                                            {
                                                a2 = Common.Normalize(a2val).ToString();
                                            }
                                            myDataGrid.Columns[1].CellStyle = rightAlignStyle;
                                        }
                                        if (a3.IndexOf('.') > 0 && a3.EndsWith("00"))
                                        {
                                            decimal a3val;
                                            if (Decimal.TryParse(a3, out a3val))
                                            {
                                                a3 = Common.Normalize(a3val).ToString();
                                            }
                                            myDataGrid.Columns[2].CellStyle = rightAlignStyle;
                                        }
                                        if (a4.IndexOf('.') > 0 && a4.EndsWith("00"))
                                        {
                                            decimal a4val;
                                            if (Decimal.TryParse(a4, out a4val))
                                            {
                                                a4 = Common.Normalize(a4val).ToString();
                                            }
                                            myDataGrid.Columns[3].CellStyle = rightAlignStyle;
                                        }
                                        if (a5.IndexOf('.') > 0 && a5.EndsWith("00"))
                                        {
                                            decimal a5val;
                                            if (Decimal.TryParse(a5, out a5val))
                                            {
                                                a5 = Common.Normalize(a5val).ToString();
                                            }
                                            myDataGrid.Columns[4].CellStyle = rightAlignStyle;
                                        }
                                        if (a6.IndexOf('.') > 0 && a6.EndsWith("00"))
                                        {
                                            decimal a6val;
                                            if (Decimal.TryParse(a6, out a6val))
                                            {
                                                a6 = Common.Normalize(a6val).ToString();
                                            }
                                            myDataGrid.Columns[5].CellStyle = rightAlignStyle;
                                        }
                                        if (a7.IndexOf('.') > 0 && a7.EndsWith("00"))
                                        {
                                            decimal a7val;
                                            if (Decimal.TryParse(a7, out a7val))
                                            {
                                                a7 = Common.Normalize(a7val).ToString();
                                            }
                                            myDataGrid.Columns[6].CellStyle = rightAlignStyle;
                                        }
                                        if (a8.IndexOf('.') > 0 && a8.EndsWith("00"))
                                        {
                                            decimal a8val;
                                            if (Decimal.TryParse(a8, out a8val))
                                            {
                                                a8 = Common.Normalize(a8val).ToString();
                                            }
                                            myDataGrid.Columns[7].CellStyle = rightAlignStyle;
                                        }
                                        if (a9.IndexOf('.') > 0 && a9.EndsWith("00"))
                                        {
                                            decimal a9val;
                                            if (Decimal.TryParse(a9, out a9val))
                                            {
                                                a9 = Common.Normalize(a9val).ToString();
                                            }
                                            myDataGrid.Columns[8].CellStyle = rightAlignStyle;
                                        }
                                        if (a10.IndexOf('.') > 0 && a10.EndsWith("00"))
                                        {
                                            decimal a10val;
                                            if (Decimal.TryParse(a10, out a10val))
                                            {
                                                a10 = Common.Normalize(a10val).ToString();
                                            }
                                            myDataGrid.Columns[9].CellStyle = rightAlignStyle;
                                        }
                                        if (a11.IndexOf('.') > 0 && a11.EndsWith("00"))
                                        {
                                            decimal a11val;
                                            if (Decimal.TryParse(a11, out a11val))
                                            {
                                                a11 = Common.Normalize(a11val).ToString();
                                            }
                                            myDataGrid.Columns[10].CellStyle = rightAlignStyle;
                                        }
                                        if (a12.IndexOf('.') > 0 && a12.EndsWith("00"))
                                        {
                                            decimal a12val;
                                            if (Decimal.TryParse(a12, out a12val))
                                            {
                                                a12 = Common.Normalize(a12val).ToString();
                                            }
                                            myDataGrid.Columns[11].CellStyle = rightAlignStyle;
                                        }
                                        if (a13.IndexOf('.') > 0 && a13.EndsWith("00"))
                                        {
                                            decimal a13val;
                                            if (Decimal.TryParse(a13, out a13val))
                                            {
                                                a13 = Common.Normalize(a13val).ToString();
                                            }
                                            myDataGrid.Columns[12].CellStyle = rightAlignStyle;
                                        }
                                        if (a14.IndexOf('.') > 0 && a14.EndsWith("00"))
                                        {
                                            decimal a14val;
                                            if (Decimal.TryParse(a14, out a14val))
                                            {
                                                a14 = Common.Normalize(a14val).ToString();
                                            }
                                            myDataGrid.Columns[13].CellStyle = rightAlignStyle;
                                        }
                                        if (a15.IndexOf('.') > 0 && a15.EndsWith("00"))
                                        {
                                            decimal a15val;
                                            if (Decimal.TryParse(a15, out a15val))
                                            {
                                                a15 = Common.Normalize(a15val).ToString();
                                            }
                                            myDataGrid.Columns[14].CellStyle = rightAlignStyle;
                                        }
                                        if (a16.IndexOf('.') > 0 && a16.EndsWith("00"))
                                        {
                                            decimal a16val;
                                            if (Decimal.TryParse(a16, out a16val))
                                            {
                                                a16 = Common.Normalize(a16val).ToString();
                                            }
                                            myDataGrid.Columns[15].CellStyle = rightAlignStyle;
                                        }
                                        if (a17.IndexOf('.') > 0 && a17.EndsWith("00"))
                                        {
                                            decimal a17val;
                                            if (Decimal.TryParse(a17, out a17val))
                                            {
                                                a17 = Common.Normalize(a17val).ToString();
                                            }
                                            myDataGrid.Columns[16].CellStyle = rightAlignStyle;
                                        }
                                        if (a18.IndexOf('.') > 0 && a18.EndsWith("00"))
                                        {
                                            decimal a18val;
                                            if (Decimal.TryParse(a18, out a18val))
                                            {
                                                a18 = Common.Normalize(a18val).ToString();
                                            }
                                            myDataGrid.Columns[17].CellStyle = rightAlignStyle;
                                        }
                                        if (a19.IndexOf('.') > 0 && a19.EndsWith("00"))
                                        {
                                            decimal a19val;
                                            if (Decimal.TryParse(a19, out a19val))
                                            {
                                                a19 = Common.Normalize(a19val).ToString();
                                            }
                                            myDataGrid.Columns[18].CellStyle = rightAlignStyle;
                                        }
                                        if (a20.IndexOf('.') > 0 && a20.EndsWith("00"))
                                        {
                                            decimal a20val;
                                            if (Decimal.TryParse(a20, out a20val))
                                            {
                                                a20 = Common.Normalize(a20val).ToString();
                                            }
                                            myDataGrid.Columns[19].CellStyle = rightAlignStyle;
                                        }
                                        if (a21.IndexOf('.') > 0 && a21.EndsWith("00"))
                                        {
                                            decimal a21val;
                                            if (Decimal.TryParse(a21, out a21val))
                                            {
                                                a21 = Common.Normalize(a21val).ToString();
                                            }
                                            myDataGrid.Columns[20].CellStyle = rightAlignStyle;
                                        }
                                        if (a22.IndexOf('.') > 0 && a22.EndsWith("00"))
                                        {
                                            decimal a22val;
                                            if (Decimal.TryParse(a22, out a22val))
                                            {
                                                a22 = Common.Normalize(a22val).ToString();
                                            }
                                            myDataGrid.Columns[21].CellStyle = rightAlignStyle;
                                        }
                                        if (a23.IndexOf('.') > 0 && a23.EndsWith("00"))
                                        {
                                            decimal a23val;
                                            if (Decimal.TryParse(a23, out a23val))
                                            {
                                                a23 = Common.Normalize(a23val).ToString();
                                            }
                                            myDataGrid.Columns[22].CellStyle = rightAlignStyle;
                                        }
                                        if (a24.IndexOf('.') > 0 && a24.EndsWith("00"))
                                        {
                                            decimal a24val;
                                            if (Decimal.TryParse(a24, out a24val))
                                            {
                                                a24 = Common.Normalize(a24val).ToString();
                                            }
                                            myDataGrid.Columns[23].CellStyle = rightAlignStyle;
                                        }
                                        if (a25.IndexOf('.') > 0 && a25.EndsWith("00"))
                                        {
                                            decimal a25val;
                                            if (Decimal.TryParse(a25, out a25val))
                                            {
                                                a25 = Common.Normalize(a25val).ToString();
                                            }
                                            myDataGrid.Columns[24].CellStyle = rightAlignStyle;
                                        }
                                        if (a26.IndexOf('.') > 0 && a26.EndsWith("00"))
                                        {
                                            decimal a26val;
                                            if (Decimal.TryParse(a26, out a26val))
                                            {
                                                a26 = Common.Normalize(a26val).ToString();
                                            }
                                            myDataGrid.Columns[25].CellStyle = rightAlignStyle;
                                        }
                                        if (a27.IndexOf('.') > 0 && a27.EndsWith("00"))
                                        {
                                            decimal a27val;
                                            if (Decimal.TryParse(a27, out a27val))
                                            {
                                                a27 = Common.Normalize(a27val).ToString();
                                            }
                                            myDataGrid.Columns[26].CellStyle = rightAlignStyle;
                                        }
                                        if (a28.IndexOf('.') > 0 && a28.EndsWith("00"))
                                        {
                                            decimal a28val;
                                            if (Decimal.TryParse(a28, out a28val))
                                            {
                                                a28 = Common.Normalize(a28val).ToString();
                                            }
                                            myDataGrid.Columns[27].CellStyle = rightAlignStyle;
                                        }
                                        if (a29.IndexOf('.') > 0 && a29.EndsWith("00"))
                                        {
                                            decimal a29val;
                                            if (Decimal.TryParse(a29, out a29val))
                                            {
                                                a29 = Common.Normalize(a29val).ToString();
                                            }
                                            myDataGrid.Columns[28].CellStyle = rightAlignStyle;
                                        }
                                        if (a30.IndexOf('.') > 0 && a30.EndsWith("00"))
                                        {
                                            decimal a30val;
                                            if (Decimal.TryParse(a30, out a30val))
                                            {
                                                a30 = Common.Normalize(a30val).ToString();
                                            }
                                            myDataGrid.Columns[29].CellStyle = rightAlignStyle;
                                        }
                                        if (a31.IndexOf('.') > 0 && a31.EndsWith("00"))
                                        {
                                            decimal a31val;
                                            if (Decimal.TryParse(a31, out a31val))
                                            {
                                                a31 = Common.Normalize(a31val).ToString();
                                            }
                                            myDataGrid.Columns[30].CellStyle = rightAlignStyle;
                                        }
                                        if (a32.IndexOf('.') > 0 && a32.EndsWith("00"))
                                        {
                                            decimal a32val;
                                            if (Decimal.TryParse(a32, out a32val))
                                            {
                                                a32 = Common.Normalize(a32val).ToString();
                                            }
                                            myDataGrid.Columns[31].CellStyle = rightAlignStyle;
                                        }
                                        if (a33.IndexOf('.') > 0 && a33.EndsWith("00"))
                                        {
                                            decimal a33val;
                                            if (Decimal.TryParse(a33, out a33val))
                                            {
                                                a33 = Common.Normalize(a33val).ToString();
                                            }
                                            myDataGrid.Columns[32].CellStyle = rightAlignStyle;
                                        }
                                        if (a34.IndexOf('.') > 0 && a34.EndsWith("00"))
                                        {
                                            decimal a34val;
                                            if (Decimal.TryParse(a34, out a34val))
                                            {
                                                a34 = Common.Normalize(a34val).ToString();
                                            }
                                            myDataGrid.Columns[33].CellStyle = rightAlignStyle;
                                        }
                                        if (a35.IndexOf('.') > 0 && a35.EndsWith("00"))
                                        {
                                            decimal a35val;
                                            if (Decimal.TryParse(a35, out a35val))
                                            {
                                                a35 = Common.Normalize(a35val).ToString();
                                            }
                                            myDataGrid.Columns[34].CellStyle = rightAlignStyle;
                                        }
                                        if (a36.IndexOf('.') > 0 && a36.EndsWith("00"))
                                        {
                                            decimal a36val;
                                            if (Decimal.TryParse(a36, out a36val))
                                            {
                                                a36 = Common.Normalize(a36val).ToString();
                                            }
                                            myDataGrid.Columns[35].CellStyle = rightAlignStyle;
                                        }
                                        if (a37.IndexOf('.') > 0 && a37.EndsWith("00"))
                                        {
                                            decimal a37val;
                                            if (Decimal.TryParse(a37, out a37val))
                                            {
                                                a37 = Common.Normalize(a37val).ToString();
                                            }
                                            myDataGrid.Columns[36].CellStyle = rightAlignStyle;
                                        }
                                        if (a38.IndexOf('.') > 0 && a38.EndsWith("00"))
                                        {
                                            decimal a38val;
                                            if (Decimal.TryParse(a38, out a38val))
                                            {
                                                a38 = Common.Normalize(a38val).ToString();
                                            }
                                            myDataGrid.Columns[37].CellStyle = rightAlignStyle;
                                        }
                                        if (a39.IndexOf('.') > 0 && a39.EndsWith("00"))
                                        {
                                            decimal a39val;
                                            if (Decimal.TryParse(a39, out a39val))
                                            {
                                                a39 = Common.Normalize(a39val).ToString();
                                            }
                                            myDataGrid.Columns[38].CellStyle = rightAlignStyle;
                                        }
                                        if (a40.IndexOf('.') > 0 && a40.EndsWith("00"))
                                        {
                                            decimal a40val;
                                            if (Decimal.TryParse(a40, out a40val))
                                            {
                                                a40 = Common.Normalize(a40val).ToString();
                                            }
                                            myDataGrid.Columns[39].CellStyle = rightAlignStyle;
                                        }
                                        if (a41.IndexOf('.') > 0 && a41.EndsWith("00"))
                                        {
                                            decimal a41val;
                                            if (Decimal.TryParse(a41, out a41val))
                                            {
                                                a41 = Common.Normalize(a41val).ToString();
                                            }
                                            myDataGrid.Columns[40].CellStyle = rightAlignStyle;
                                        }
                                        if (a42.IndexOf('.') > 0 && a42.EndsWith("00"))
                                        {
                                            decimal a42val;
                                            if (Decimal.TryParse(a42, out a42val))
                                            {
                                                a42 = Common.Normalize(a42val).ToString();
                                            }
                                            myDataGrid.Columns[41].CellStyle = rightAlignStyle;
                                        }
                                        if (a43.IndexOf('.') > 0 && a43.EndsWith("00"))
                                        {
                                            decimal a43val;
                                            if (Decimal.TryParse(a43, out a43val))
                                            {
                                                a43 = Common.Normalize(a43val).ToString();
                                            }
                                            myDataGrid.Columns[42].CellStyle = rightAlignStyle;
                                        }
                                        if (a44.IndexOf('.') > 0 && a44.EndsWith("00"))
                                        {
                                            decimal a44val;
                                            if (Decimal.TryParse(a44, out a44val))
                                            {
                                                a44 = Common.Normalize(a44val).ToString();
                                            }
                                            myDataGrid.Columns[43].CellStyle = rightAlignStyle;
                                        }
                                        if (a45.IndexOf('.') > 0 && a45.EndsWith("00"))
                                        {
                                            decimal a45val;
                                            if (Decimal.TryParse(a45, out a45val))
                                            {
                                                a45 = Common.Normalize(a45val).ToString();
                                            }
                                            myDataGrid.Columns[44].CellStyle = rightAlignStyle;
                                        }
                                        if (a46.IndexOf('.') > 0 && a46.EndsWith("00"))
                                        {
                                            decimal a46val;
                                            if (Decimal.TryParse(a46, out a46val))
                                            {
                                                a46 = Common.Normalize(a46val).ToString();
                                            }
                                            myDataGrid.Columns[45].CellStyle = rightAlignStyle;
                                        }
                                        if (a47.IndexOf('.') > 0 && a47.EndsWith("00"))
                                        {
                                            decimal a47val;
                                            if (Decimal.TryParse(a47, out a47val))
                                            {
                                                a47 = Common.Normalize(a47val).ToString();
                                            }
                                            myDataGrid.Columns[46].CellStyle = rightAlignStyle;
                                        }
                                        if (a48.IndexOf('.') > 0 && a48.EndsWith("00"))
                                        {
                                            decimal a48val;
                                            if (Decimal.TryParse(a48, out a48val))
                                            {
                                                a48 = Common.Normalize(a48val).ToString();
                                            }
                                            myDataGrid.Columns[47].CellStyle = rightAlignStyle;
                                        }
                                        if (a49.IndexOf('.') > 0 && a49.EndsWith("00"))
                                        {
                                            decimal a49val;
                                            if (Decimal.TryParse(a49, out a49val))
                                            {
                                                a49 = Common.Normalize(a49val).ToString();
                                            }
                                            myDataGrid.Columns[48].CellStyle = rightAlignStyle;
                                        }
                                        if (a50.IndexOf('.') > 0 && a50.EndsWith("00"))
                                        {
                                            decimal a50val;
                                            if (Decimal.TryParse(a50, out a50val))
                                            {
                                                a50 = Common.Normalize(a50val).ToString();
                                            }
                                            // Column 49 is the last one these checks reach, which
                                            // matches the fiftieth field.
                                            myDataGrid.Columns[49].CellStyle = rightAlignStyle;
                                        }
                                        // Takes the same lock as the pruning step before adding
                                        // the row.
                                        lock (datas)
                                        {
                                            // Marks success for the return value. A file with
                                            // header lines but no data lines never reaches this
                                            // point and returns false.
                                            setdata = true;
                                            // The row gets the file-name remainder first, then the
                                            // fifty field strings in order. Adding to the bound
                                            // collection inserts the row into the grid right away.
                                            datas.Add(new CommonGenerayQueryData(
                                            templist,
                                            a1,
                                            a2,
                                            a3,
                                            a4,
                                            a5,
                                            a6,
                                            a7,
                                            a8,
                                            a9,
                                            a10,
                                            a11,
                                            a12,
                                            a13,
                                            a14,
                                            a15,
                                            a16,
                                            a17,
                                            a18,
                                            a19,
                                            a20,
                                            a21,
                                            a22,
                                            a23,
                                            a24,
                                            a25,
                                            a26,
                                            a27,
                                            a28,
                                            a29,
                                            a30,
                                            a31,
                                            a32,
                                            a33,
                                            a34,
                                            a35,
                                            a36,
                                            a37,
                                            a38,
                                            a39,
                                            a40,
                                            a41,
                                            a42,
                                            a43,
                                            a44,
                                            a45,
                                            a46,
                                            a47,
                                            a48,
                                            a49,
                                            a50
                                            ));
                                        }
                                    }
                                }
                            }
                        }
                        // This runs after the header handling and overrides it. Visibility is
                        // based only on the last data row's field count. If there are no data
                        // rows, maxcol is 0 and the visibility the header line set stays.
                        for (int i = 0; maxcol > 0 && i < myDataGrid.Columns.Count; i++)
                        {
                            // With maxcol 3, columns 0 to 2 become visible and every later one is
                            // hidden, including the final column that the header step leaves
                            // alone. Only Visibility is touched, so a zero width set by a header
                            // line stays even when a column turns visible here.
                            if (i < maxcol)
                            {
                                myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                myDataGrid.Columns[i].Visibility = Visibility.Hidden;
                            }
                        }
                        // Binds the grid to the static collection only on the first call that gets
                        // this far. Later calls leave the binding as it is and rely on the
                        // collection's change notifications.
                        if (myDataGrid.ItemsSource == null)
                        {
                            // Binding the static collection means every instance that runs this
                            // code shows the same rows.
                            this.myDataGrid.ItemsSource = datas;
                        }
                        // Column headers are turned on once any row exists, whether it came from
                        // this file or an earlier one. Nothing here turns them off again, even if
                        // pruning later empties the collection.
                        if (datas.Count > 0)
                        {
                            // Column shows only the header row along the top, with no row headers
                            // down the side.
                            myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace of any failure in reading or column setup. Rows
                // added before the failure remain in datas and in the grid.
                Func.SystemLogger(LogStatus.Error, this, new string[] {ex.Message+ Environment.NewLine + ex.StackTrace});
            }
            // True means at least one row was added in this call, not that the whole file was read
            // without error.
            return setdata;
        }
        /// <summary>
        /// Cancelling the close keeps this instance alive, so it can be shown again with its bound
        /// grid; Hide makes the close look normal to the user.
        /// </summary>
        private void PasswordChangeWindow_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            // A window that has been closed cannot be shown again in WPF, so the cancel is what
            // lets the instance be reused.
            e.Cancel = true;
        }
        private void Passwordchange_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Hooks the custom template's close button and title bar. GetTemplateChild only finds
        /// parts once a template is applied, so each part is looked up by name and skipped when it
        /// is absent. A template without PART_Close or PART_TITLEBAR simply loses that behaviour.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button button_Close = GetTemplateChild("PART_Close") as Button;
            if (button_Close != null)
            {
                // The close button hides the window rather than closing it, the same result as the
                // Closing handler, and also hands focus back to the application's main window.
                button_Close.Click += btn_close_Click;
            }
            Border border_TitleBar = GetTemplateChild("PART_TITLEBAR") as Border;
            if (border_TitleBar != null)
            {
                // Dragging the title bar moves the window, since the template supplies its own
                // title bar in place of the standard frame.
                border_TitleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hide keeps the instance and its rows, so showing it again redisplays the same grid.
            this.Hide();
            // Brings the application's main window to the front after hiding.
            // Application.Current.MainWindow must be set for this line to run without error.
            Application.Current.MainWindow.Activate();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left mouse button is not down
                // at the moment of the call. The catch logs that instead of letting it escape the
                // event handler.
                this.DragMove();
            }
            catch (Exception ex)
            {
                // Uses the same logger and message-plus-stack-trace format as SetData.
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
