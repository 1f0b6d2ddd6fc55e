/*
 * Holds one underlying-price sample for a line: time, trading price, volume, change and a flag.
 * Setters skip equal values and raise no change event.
 */
using System;

namespace VolatilityTrend
{
    /// <summary>
    /// 存放用來畫線的資料結構
    /// </summary>
    public class UnderLyingDataType
    {
        DateTime _UnderLyingdateTime;
        public DateTime UnderLyingdateTime
        {
            set
            {
                if (_UnderLyingdateTime == value) return;
                _UnderLyingdateTime = value;
            }
            get
            {
                return _UnderLyingdateTime;
            }
        }
        /// <summary>
        /// The price defaults to -1, while the volume keeps the long default of 0.
        /// </summary>
        long _lUnderLyingTradingPrice = -1;
        public long lUnderLyingTradingPrice
        {
            set
            {
                if (_lUnderLyingTradingPrice == value) return;
                _lUnderLyingTradingPrice = value;
            }
            get
            {
                return _lUnderLyingTradingPrice;
            }
        }
        long _lUnderLyingVolumn;
        public long lUnderLyingVolumn
        {
            set
            {
                if (_lUnderLyingVolumn == value) return;
                _lUnderLyingVolumn = value;
            }
            get
            {
                return _lUnderLyingVolumn;
            }
        }
        /// <summary>
        /// Change starts at NaN. NaN never equals anything, so the setter's equality check is false
        /// whenever either side is NaN, and NaN values are always written. To detect the unset
        /// state, test with double.IsNaN, not ==.
        /// </summary>
        double _dbUnderLyingChange = double.NaN;
        public double dbUnderLyingChange
        {
            set
            {
                if (_dbUnderLyingChange == value) return;
                _dbUnderLyingChange = value;
            }
            get
            {
                return _dbUnderLyingChange;
            }
        }
        bool _bUnderLying;
        public bool bUnderLying
        {
            set
            {
                if (_bUnderLying == value) return;
                _bUnderLying = value;
            }
            get
            {
                return _bUnderLying;
            }
        }
    }
}
