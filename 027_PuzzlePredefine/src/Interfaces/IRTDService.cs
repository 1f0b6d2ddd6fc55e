/*
 * Puts RTD content on the clipboard. Overloads cover one or many symbols, given as strings or as
 * SymbolInfoBase, optionally limited to a list of cells.
 */
using System.Collections.Generic;
using Puzzle.Predefine.Domains;

namespace Puzzle.Predefine.Interfaces
{
    public interface IRTDService
    {
        void SetRTDToClipboard(string                    symbol);

        void SetRTDToClipboard(string                    symbol, List<string> cells);
        void SetRTDToClipboard(string[]                  symbolArray);

        void SetRTDToClipboard(string[]                  symbolArray, List<string> cells);
        void SetRTDToClipboard(SymbolInfoBase            symbolInfoBase);

        void SetRTDToClipboard(SymbolInfoBase            symbolInfoBase, List<string> cells);
        void SetRTDToClipboard(SymbolInfoBase[]          symbolInfoBaseArray);

        void SetRTDToClipboard(SymbolInfoBase[]          symbolInfoBaseArray, List<string> cells);

        /// <summary>
        /// The int nType overloads exist only for single-string and string-array input, not for
        /// SymbolInfoBase.
        /// </summary>
        void SetRTDToClipboard(string symbol, int nType);

        void SetRTDToClipboard(string[] symbolArray, int nType);
    }
}
