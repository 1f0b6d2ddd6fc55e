/*
 * Order actions: new order, replace price, quantity or both, or cancel.
 */
using System;

namespace Puzzle.Predefine.Enum.Services.Order
{
    public enum OrderAction
    {
        NewOrder = 0,
        ReplacePrice = 1,
        ReplaceQty = 2,
        ReplacePriceAndQty = 3,
        CancelOrder = 4
    }
}
