using System;

namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// Value 7 is skipped; TFXQ is 8.
    /// </summary>
    public enum TimeInForce
    {
        None = 0, //None
        ROD = 1, //Rest Of the Day
        IOC = 2, //Immediate Or Cancel
        FOK = 3, //Fill Or Kill
        GTC = 4, //Good 'Til Canceled
        GTD = 5, //Good 'Til Day
        OPG = 6, //Opening
        TFXQ = 8, //FX專用TIF
        FillAndKill = 9,
        GTX = 10, //Good 'Til Crossing
        ATC = 11, //At The Close
        GFA = 12, //Good For Auction
        GFD = 13 //Good For Day
    }
}
