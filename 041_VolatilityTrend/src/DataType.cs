/*
 * Holds one sample for drawing a line: a decimal, two longs, two doubles and a timestamp. Each
 * value sits behind a property whose setter skips the write when the new value equals the stored
 * one. No change event is raised, so the early return only avoids a redundant assignment.
 */
using System;

namespace VolatilityTrend
{
    /// <summary>
    /// 存放用來畫線的資料結構
    /// </summary>
    public class DataType
    {
        /// <summary>
        /// Starts at decimal.MinValue, so a value that was never set can be told apart from a real
        /// zero.
        /// </summary>
        decimal _DecimalVaue = decimal.MinValue;
        public decimal DecimalVaue
        {
            set
            {
                if (_DecimalVaue == value) return;
                _DecimalVaue = value;
            }
            get
            {
                return _DecimalVaue;
            }
        }
        /// <summary>
        /// Both long values start at long.MinValue as an unset marker. The doubles below start at 0
        /// instead.
        /// </summary>
        long _LongValue = long.MinValue;
        public long LongValue
        {
            set
            {
                if (_LongValue == value) return;
                _LongValue = value;
            }
            get
            {
                return _LongValue;
            }
        }
        long _LongValue1 = long.MinValue;
        public long LongValue1
        {
            set
            {
                if (_LongValue1 == value) return;
                _LongValue1 = value;
            }
            get
            {
                return _LongValue1;
            }
        }
        double _DoubleValue = 0;
        public double DoubleValue
        {
            set
            {
                if (_DoubleValue == value) return;
                _DoubleValue = value;
            }
            get
            {
                return _DoubleValue;
            }
        }
        double _DoubleValue1 = 0;
        public double DoubleValue1
        {
            set
            {
                if (_DoubleValue1 == value) return;
                _DoubleValue1 = value;
            }
            get
            {
                return _DoubleValue1;
            }
        }
        /// <summary>
        /// 時間
        /// </summary>
        DateTime _DatetimeValue;
        /// <summary>
        /// Stays at default(DateTime), which is DateTime.MinValue, until it is set.
        /// </summary>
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
    }
}
