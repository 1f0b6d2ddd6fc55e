/*
 * Group order roles: header, sub-order, normal, or API order.
 */
using System;

namespace Puzzle.Predefine.Enum.Services.Order
{
    public enum GroupOrderType
    {
        GroupHeader = 0,
        GroupSub = 1,
        Normal = 2,
        API = 3,
    }
}
