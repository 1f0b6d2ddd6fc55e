/*
 * Accepts queries through AddQuery and yields PositionAnalyzerDataCollection lists keyed by int;
 * disposable.
 */
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Generic;


namespace Puzzle.Predefine.Interfaces
{
    public interface IGreeksDataProvider : IDisposable
    {
        /// <summary>
        /// Returns the dictionary directly, not a Task.
        /// </summary>
        Dictionary<int, List<PositionAnalyzerDataCollection>> GetGreeksAndPnlAsync();

        bool HaveVolShock { get; }

        void AddQuery(string symbol, int shock, double iv, Object state);

        void Clear();
    }
}
