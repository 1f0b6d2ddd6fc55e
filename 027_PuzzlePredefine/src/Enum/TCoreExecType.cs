/*
 * Execution result codes numbered without gaps from 0 to 24, covering success, fill, cancel,
 * margin, waiting and wash states; Success is 0, so an unset value reads as success.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum TCoreExecType
    {
        Success = 0,
        PartialSuccess = 1,
        PartialSuccessOthersFail = 2,
        Filled = 3,
        PartialFilled = 4,
        PartialFillOthersCanceled = 5,
        PartialFillCanDelete = 6,
        PartialFillOthersFail = 7,
        FullCanceled = 8,
        PartialCanceled = 9,
        OrderFail = 10,
        Processing = 11,
        CancelFail = 12,
        WashingPrice = 13,
        LTS = 14,
        WaitingNoDel = 15,
        WashOrder = 16,
        MarginSuccess = 17,
        MarginFail = 18,
        MarginAccepted = 19,
        WaitingCanDel = 20,
        Block = 21,
        Canceling = 22,
        ReservationOrder = 23,
        WashPending = 24,
    }
}
