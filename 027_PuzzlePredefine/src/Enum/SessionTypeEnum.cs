/*
 * Session flags; FirstSession|LastSession is 3, meaning both sessions.
 */
using System;
namespace Puzzle.Predefine.Enum
{
    [Flags]
    public enum SessionTypeEnum
    {
        None = 0,
        FirstSession = 1,
        LastSession = 2,
    }
}
