/*
 * Holds two bindable row models for a cross-month spread view. CrossMonthData carries one row's
 * month labels, implied volatility value and text, strategy text, and the brushes used to colour
 * the IV and strategy cells. CrossMonthSettingData carries each spread's month labels plus upper
 * and lower IV bounds, each kept as a decimal and a preformatted text pair. Both classes raise
 * PropertyChanged through a Notify helper, and every setter returns early when the new value
 * equals the old one. Neither class derives one value from another, so whoever fills them must
 * keep each decimal and its matching text in step.
 */
using System;
using System.ComponentModel;

namespace VolatilityTrend
{
    /// <summary>
    /// 跨月價差列表物件資料
    /// </summary>
    public class CrossMonthData : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged成員
        /// <summary>
        /// Listeners receive exactly the string passed to Notify, so a name that does not match a
        /// property will not refresh that property's binding.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; with no handlers, a
        /// property change is silent.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                //通知變更
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region 變數
        //顯示內容
        private string _strCrossMonth = "";
        /// <summary>
        /// Near-month and far-month labels start as empty strings rather than null, so bound text
        /// shows blank until it is assigned.
        /// </summary>
        private string _strForntMonth = "";
        private string _strBehindMonth = "";
        
        /// <summary>
        /// decimal.MinValue marks an IV that has not been received yet; it is a marker, not a real
        /// reading.
        /// </summary>
        private decimal _decIV = decimal.MinValue;//戰術分析 隱含波動率
        /// <summary>
        /// The IV text is kept apart from _decIV, and setting decIV does not rewrite it, so a
        /// caller updates both.
        /// </summary>
        private string _strIV = "";
        private string _strStrategy = "";

        //格式設定
        private System.Windows.Media.SolidColorBrush _SGBIVBackGround = System.Windows.Media.Brushes.Transparent;
        /// <summary>
        /// The foreground comes from the "ForegroundColor" resource: its string form is parsed by
        /// BrushConverter, and the as-cast leaves null if the result is not a SolidColorBrush.
        /// </summary>
        private System.Windows.Media.SolidColorBrush _SGBIVForeGround = (new System.Windows.Media.BrushConverter().ConvertFromString(I4Framework.Func.GetResource("ForegroundColor").ToString()) as System.Windows.Media.SolidColorBrush);      
        /// <summary>
        /// The strategy cell gets the same default pair as the IV cell: a transparent background
        /// and the resource foreground parsed the same way.
        /// </summary>
        private System.Windows.Media.SolidColorBrush _SGBStrategyBackGround = System.Windows.Media.Brushes.Transparent;
        private System.Windows.Media.SolidColorBrush _SGBStrategyForeGround = (new System.Windows.Media.BrushConverter().ConvertFromString(I4Framework.Func.GetResource("ForegroundColor").ToString()) as System.Windows.Media.SolidColorBrush);    
        #endregion 變數
        #region 屬性
        /// <summary>
        /// 預設建構函式
        /// </summary>
        public CrossMonthData()
        {
        }
        /// <summary>
        /// 列標題
        /// </summary>
        public string RowTitle
        {
            // Always empty; it carries no row data and never notifies.
            get { return ""; }
        }

        #region 顯示內容
        /// <summary>
        /// 跨月價差
        /// </summary>
        public string strCrossMonth
        {
            get
            {
                return _strCrossMonth;
            }
            set
            {
                if (_strCrossMonth == value)
                {
                    return;
                }
                _strCrossMonth = value;
                // The notified name must equal the property name exactly, including its casing, or
                // listeners re-read nothing.
                Notify("strCrossMonth");
            }
        }
        /// <summary>
        /// 近月
        /// </summary>
        public string strForntMonth
        {
            get
            {
                return _strForntMonth;
            }
            set
            {
                if (_strForntMonth == value)
                {
                    return;
                }
                _strForntMonth = value;
                Notify("strForntMonth");
            }
        }
        /// <summary>
        /// 遠月
        /// </summary>
        public string strBehindMonth
        {
            get
            {
                return _strBehindMonth;
            }
            set
            {
                if (_strBehindMonth == value)
                {
                    return;
                }
                _strBehindMonth = value;
                Notify("strBehindMonth");
            }
        }
        /// <summary>
        /// 隱含波動率
        /// </summary>
        public decimal decIV
        {
            get
            {
                return _decIV;
            }
            set
            {
                // decimal equality ignores scale, so writing 25.00 over 25.0 counts as no change
                // and raises nothing.
                if (_decIV == value)
                {
                    return;
                }
                // Only the decimal changes here. StrIV and the IV brushes stay as they are, so a
                // caller updating IV also sets StrIV and, when wanted, SGBIVBackGround and
                // SGBIVForeGround.
                _decIV = value;
                Notify("decIV");
            }
        }
        /// <summary>
        /// 隱含波動率
        /// </summary>
        public string StrIV
        {
            get
            {
                return _strIV;
            }
            set
            {
                if (_strIV == value)
                {
                    return;
                }
                _strIV = value;
                // The notified name is "StrIV" with a capital S, matching this property rather
                // than the lowercase prefix its neighbours use.
                Notify("StrIV");
            }
        }
        /// <summary>
        /// 戰術
        /// </summary>
        public string strStrategy
        {
            get
            {
                return _strStrategy;
            }
            set
            {
                if (_strStrategy == value)
                {
                    return;
                }
                    // The strategy text is independent of the strategy brushes; colouring it is
                    // left to whoever sets this property.
                    _strStrategy = value;
                Notify("strStrategy");
            }
        }
        #endregion 顯示內容

        #region 格式設定
        /// <summary>
        /// IV的背景顏色
        /// </summary>
        public System.Windows.Media.SolidColorBrush SGBIVBackGround
        {
            get
            {
                return _SGBIVBackGround;
            }
            set
            {
                // SolidColorBrush has no value equality operator, so this compares references: a
                // new brush of the same colour still replaces the old one and notifies.
                if (_SGBIVBackGround == value)
                    return;
                _SGBIVBackGround = value;
                Notify("SGBIVBackGround");
            }
        }
        /// <summary>
        /// IV的前景顏色
        /// </summary>
        public System.Windows.Media.SolidColorBrush SGBIVForeGround
        {
            get
            {
                return _SGBIVForeGround;
            }
            set
            {
                if (_SGBIVForeGround == value)
                    return;
                _SGBIVForeGround = value;
                Notify("SGBIVForeGround");
            }
        }        
        /// <summary>
        /// 戰術的背景顏色
        /// </summary>
        public System.Windows.Media.SolidColorBrush SGBStrategyBackGround
        {
            get
            {
                return _SGBStrategyBackGround;
            }
            set
            {
                if (_SGBStrategyBackGround == value)
                    return;
                _SGBStrategyBackGround = value;
                Notify("SGBStrategyBackGround");
            }
        }
        /// <summary>
        /// 戰術的前景顏色
        /// </summary>
        public System.Windows.Media.SolidColorBrush SGBStrategyForeGround
        {
            get
            {
                return _SGBStrategyForeGround;
            }
            set
            {
                if (_SGBStrategyForeGround == value)
                    return;
                _SGBStrategyForeGround = value;
                Notify("SGBStrategyForeGround");
            }
        }
        #endregion 格式設定

        #endregion 屬性
    }

    /// <summary>
    /// 跨月價差設定物件資料
    /// </summary>
    public class CrossMonthSettingData : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged成員
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                //通知變更
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region 變數
        /// <summary>
        /// These are plain copies of the same three labels as the list row; nothing here links a
        /// setting object to a CrossMonthData object.
        /// </summary>
        private string _strCrossMonth = "";
        private string _strForntMonth = "";
        private string _strBehindMonth = "";

        /// <summary>
        /// The default upper bound is 40, with text "40.00". The pair is set independently, so
        /// changing decIVUp leaves strIVUp showing the old number until it is set too.
        /// </summary>
        private decimal _decIVUp = 40;
        private string _strIVUp = "40.00";

        /// <summary>
        /// The default lower bound is 25, with text "25.00". Nothing here checks that decIVDown
        /// stays below decIVUp.
        /// </summary>
        private decimal _decIVDown = 25;
        private string _strIVDown = "25.00";

        #endregion 變數
        #region 屬性
        /// <summary>
        /// 預設建構式
        /// </summary>
        public CrossMonthSettingData()
        {
        
        }
        /// <summary>
        /// 列標題
        /// </summary>
        public string RowTitle
        {
            // Always empty, as in the list row class.
            get { return ""; }
        }
        /// <summary>
        /// 跨月價差
        /// </summary>
        public string strCrossMonth
        {
            get
            {
                return _strCrossMonth;
            }
            set
            {
                if (_strCrossMonth == value)
                {
                    return;
                }
                _strCrossMonth = value;
                Notify("strCrossMonth");
            }
        }
        /// <summary>
        /// 近月
        /// </summary>
        public string strForntMonth
        {
            get
            {
                return _strForntMonth;
            }
            set
            {
                if (_strForntMonth == value)
                {
                    return;
                }
                _strForntMonth = value;
                Notify("strForntMonth");
            }
        }
        /// <summary>
        /// 遠月
        /// </summary>
        public string strBehindMonth
        {
            get
            {
                return _strBehindMonth;
            }
            set
            {
                if (_strBehindMonth == value)
                {
                    return;
                }
                _strBehindMonth = value;
                Notify("strBehindMonth");
            }
        }
        /// <summary>
        /// IV上限
        /// </summary>
        public decimal decIVUp
        {
            get
            {
                return _decIVUp;
            }
            set
            {
                if (_decIVUp == value)
                {
                    return;
                }
                // Only "decIVUp" is raised; anything bound to strIVUp is not told about this
                // change.
                _decIVUp = value;
                Notify("decIVUp");
            }
        }
        /// <summary>
        /// IV上限
        /// </summary>
        public string strIVUp
        {
            get
            {
                return _strIVUp;
            }
            set
            {
                if (_strIVUp == value)
                {
                    return;
                }
                _strIVUp = value;
                Notify("strIVUp");
            }
        }
        /// <summary>
        /// IV下限
        /// </summary>
        public decimal decIVDown
        {
            get
            {
                return _decIVDown;
            }
            set
            {
                if (_decIVDown == value)
                {
                    return;
                }
                _decIVDown = value;
                Notify("decIVDown");
            }
        }

        /// <summary>
        /// IV下限
        /// </summary>
        public string strIVDown
        {
            get
            {
                return _strIVDown;
            }
            set
            {
                if (_strIVDown == value)
                {
                    return;
                }
                _strIVDown = value;
                Notify("strIVDown");
            }
        }
        #endregion 屬性
    }
}
