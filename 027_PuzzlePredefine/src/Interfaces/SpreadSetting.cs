/*
 * Plain data record of a spread: symbol, symbol name, formula text and five further symbols A to
 * E, all public string fields.
 */
using Puzzle.Predefine.Enum;

namespace Puzzle.Predefine.Interfaces
{
    #region Interface

    public class SpreadSetting
    {
        public string Symbol;
        public string SymbolName;
        public string Formula;
        public string SymbolA;
        public string SymbolB;
        public string SymbolC;
        public string SymbolD;
        public string SymbolE;
    }

    #endregion
}
