/*
 * Holds a panel name and a display string, together with two doubles and two long indices. All are
 * plain properties that skip redundant writes and raise no change event.
 */
namespace VolatilityTrend
{
    public class LabelValue
    {
        /// <summary>
        /// Both strings default to "-", so an unfilled label shows a dash rather than empty text.
        /// </summary>
        string _strPanelName = "-";
        public string strPanelName
        {
            set
            {
                if (_strPanelName == value) return;
                _strPanelName = value;
            }
            get
            {
                return _strPanelName;
            }
        }
        string _strValue = "-";
        public string strValue
        {
            set
            {
                if (_strValue == value) return;
                _strValue = value;
            }
            get
            {
                return _strValue;
            }
        }
        double _dbValue = 0;
        public double dbValue
        {
            set
            {
                if (_dbValue == value) return;
                _dbValue = value;
            }
            get
            {
                return _dbValue;
            }
        }
        /// <summary>
        /// Both indices default to -1, which lies outside any zero-based range, so an unassigned
        /// index can be told apart from index 0.
        /// </summary>
        long _lInedex = -1;
        public long lInedex
        {
            set
            {
                if (_lInedex == value) return;
                _lInedex = value;
            }
            get
            {
                return _lInedex;
            }
        }
        long _lInedex2 = -1;
        public long lInedex2
        {
            set
            {
                if (_lInedex2 == value) return;
                _lInedex2 = value;
            }
            get
            {
                return _lInedex2;
            }
        }
        /// <summary>
        /// Unlike the indices, dbValue2 starts at 0, as dbValue does, so zero also stands for its
        /// unset state.
        /// </summary>
        double _dbValue2 = 0;
        public double dbValue2
        {
            set
            {
                if (_dbValue2 == value) return;
                _dbValue2 = value;
            }
            get
            {
                return _dbValue2;
            }
        }

    }
}
