/*
 * Declares four lookups that each return a WeekTradingSession, keyed by a symbol string or a
 * SymbolInfoBase, with or without a DateTime.
 */
using Puzzle.Predefine.Domains;
using System;

namespace Puzzle.Predefine.Interfaces
{
    public interface BrabeZoSessionService
    {
        WeekTradingSession GetTradingSession(string         symbol);

        WeekTradingSession GetTradingSession(SymbolInfoBase symbolInfoBase);

        WeekTradingSession GetTradingSession(string symbol, DateTime dateTime);

        WeekTradingSession GetTradingSession(SymbolInfoBase symbolInfoBase,DateTime dateTime);
    }
}
