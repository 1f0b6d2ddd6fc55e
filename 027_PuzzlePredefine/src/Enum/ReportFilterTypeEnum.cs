/*
 * Report filter choices with All at 0; each carries display text in a Description attribute.
 */
using System;
using System.ComponentModel;

namespace Puzzle.Predefine.Enum
{
    public enum ReportFilterTypeEnum
    {
        /// <summary>
        /// The text is metadata, read back only through reflection.
        /// </summary>
        [Description("全部單")]
        All = 0,
        [Description("掛單")]
        Active = 1,
        [Description("已成交")]
        Filled = 2,
        [Description("已取消")]
        Canceled = 3,
        [Description("洗價單")]
        Wash = 4,
        [Description("不成交")]
        NoDeal = 5,
        [Description("異常")]
        Err = 6,
        [Description("暫停")]
        Pause = 7,
    }
}
