/*
 * Holds one K-line sample: a timestamp, a volume and a change value. Each setter skips the write
 * when the value is unchanged, and no change event is raised.
 */
using System;

namespace VolatilityTrend
{
    /// <summary>
    /// 存放用來畫K線的資料結構
    /// </summary>
    public class KQuoteData
    {
        /// <summary>
        /// 時間
        /// </summary>
        DateTime _DatetimeValue;
        public DateTime DatetimeValue
        {
            set
            {
                if (_DatetimeValue == value) return;
                _DatetimeValue = value;
            }
            get
            {
                return _DatetimeValue;
            }
        }
        /// <summary>
        /// Volume starts at long.MinValue, so an unset volume differs from a real zero.
        /// </summary>
        long _lVolumn = long.MinValue;
        public long lVolumn
        {
            set
            {
                if (_lVolumn == value) return;
                _lVolumn = value;
            }
            get
            {
                return _lVolumn;
            }
        }
        /// <summary>
        /// Change starts at 0, so an unset change cannot be told apart from a real zero.
        /// </summary>
        double _dbChange = 0;
        public double dbChange
        {
            set
            {
                if (_dbChange == value) return;
                _dbChange = value;
            }
            get
            {
                return _dbChange;
            }
        }
    }
}
