/*
 * Gets an ICommonLogs, either default or for a CommonLogsTypeEnum category.
 */
using System;

namespace Puzzle.Interfaces.Infrastructure
{
    public interface ICommonLogsFactory
    {
        ICommonLogs GetInstance();
        ICommonLogs GetInstance(Puzzle.Predefine.Enum.CommonLogsTypeEnum commonLogsType);
    }
}
