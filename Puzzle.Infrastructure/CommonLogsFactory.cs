/*
 * Caches one log object per log type, so that callers on any thread asking for the same type share
 * a single instance.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using System.Collections.Generic;

namespace Puzzle.Infrastructure
{
    /// <summary>
    /// One log per CommonLogsTypeEnum, made on first request; the parameterless GetInstance gives
    /// the System log.
    /// </summary>
    public class CommonLogsFactory : ICommonLogsFactory
    {
        private readonly Dictionary<CommonLogsTypeEnum, ICommonLogs> logs = new Dictionary<CommonLogsTypeEnum, ICommonLogs>();

        public ICommonLogs GetInstance()
        {
            return GetInstance(CommonLogsTypeEnum.System);
        }

        public ICommonLogs GetInstance(CommonLogsTypeEnum commonLogsType)
        {
            // The lock keeps the check and the insert together, because Dictionary is not
            // thread-safe and two racing callers could otherwise each create a log for one type.
            lock (logs)
            {
                if (!logs.TryGetValue(commonLogsType, out ICommonLogs log))
                {
                    logs[commonLogsType] = log = new CommonLogs(commonLogsType);
                }
                return log;
            }
        }
    }
}
