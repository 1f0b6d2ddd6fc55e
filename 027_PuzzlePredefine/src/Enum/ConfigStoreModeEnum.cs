/*
 * Where configuration is stored: undefined, a file, or ApConfigServer.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    public enum ConfigStoreModeEnum
    {
        Undefined = 0,
        File = 1,
        ApConfigServer = 2
    }
}
