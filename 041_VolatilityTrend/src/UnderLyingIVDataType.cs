/*
 * Holds one sample of underlying IV, with call and put values, for line drawing. It has a
 * timestamp, three doubles and one bool flag for each double. Setters skip equal values and raise
 * no change event.
 */
using System;

namespace VolatilityTrend
{
    /// <summary>
    /// 存放用來畫線的資料結構
    /// </summary>
    public class UnderLyingIVDataType
    {
        /// <summary>
        /// The time keeps default(DateTime) until it is set.
        /// </summary>
        DateTime _UnderLyingIVdateTime;
        public DateTime UnderLyingIVdateTime
        {
            set
            {
                if (_UnderLyingIVdateTime == value) return;
                _UnderLyingIVdateTime = value;
            }
            get
            {
                return _UnderLyingIVdateTime;
            }
        }
        /// <summary>
        /// All three doubles start at NaN as the unset state. Because NaN compares unequal even to
        /// itself, the early return never fires when a NaN is involved. Use double.IsNaN, not ==,
        /// to test for it.
        /// </summary>
        double _dbUnderLyingIV = double.NaN;
        public double dbUnderLyingIV
        {
            set
            {
                if (_dbUnderLyingIV == value) return;
                _dbUnderLyingIV = value;
            }
            get
            {
                return _dbUnderLyingIV;
            }
        }
        double _dbUnderLyingCall = double.NaN;
        public double dbUnderLyingCall
        {
            set
            {
                if (_dbUnderLyingCall == value) return;
                _dbUnderLyingCall = value;
            }
            get
            {
                return _dbUnderLyingCall;
            }
        }
        double _dbUnderLyingPut = double.NaN;
        public double dbUnderLyingPut
        {
            set
            {
                if (_dbUnderLyingPut == value) return;
                _dbUnderLyingPut = value;
            }
            get
            {
                return _dbUnderLyingPut;
            }
        }
        /// <summary>
        /// Each flag starts false and is independent of its double: setting dbUnderLyingIV does not
        /// change bUnderLyingIV. Callers must keep each pair in step themselves.
        /// </summary>
        bool _bUnderLyingIV;
        public bool bUnderLyingIV
        {
            set
            {
                if (_bUnderLyingIV == value) return;
                _bUnderLyingIV = value;
            }
            get
            {
                return _bUnderLyingIV;
            }
        }
        bool _bUnderLyingCall;
        public bool bUnderLyingCall
        {
            set
            {
                if (_bUnderLyingCall == value) return;
                _bUnderLyingCall = value;
            }
            get
            {
                return _bUnderLyingCall;
            }
        }
        bool _bUnderLyingPut;
        public bool bUnderLyingPut
        {
            set
            {
                if (_bUnderLyingPut == value) return;
                _bUnderLyingPut = value;
            }
            get
            {
                return _bUnderLyingPut;
            }
        }
    }
}
