using System;

namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// Undefined is -1, so an unset field reads as Pending (0).
    /// </summary>
    public enum OrderState
    {
        Undefined = -1,
        Pending = 0,    // '等待委託'
        NotReply = 1,    // '系統未回複'
        Ready = 2,    // '在市場裏'
        Filled = 3,
        PartialFilled = 4,    // '部分成交'
        Canceled = 5,    // '已取消'
        Canceling = 6,    // '正在取消'
        ReplacingQuantity = 7,    // '改單量'
        ReplacingPrice = 8,    // '改價格'
        Failure = 9,    // '委託失敗'
        Error = 10,   // '委託錯誤'
        QuedCanceling = 11,   // '正在塞撤單'
        NewOrderAcked = 12,   // '新委託被確認'
        ReplacingAcked = 13,   // '改單被確認'
        CancelAcked = 14,    // '撤單被確認'
        Waiting = 15,    // '等待中'
        WaitingCanDel = 16,    // '等待中可被否決'
        Block = 17     // '阻塞'
    }
}
