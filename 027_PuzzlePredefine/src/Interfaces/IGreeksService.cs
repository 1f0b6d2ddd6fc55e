/*
 * Greeks service: set up volatility, apply custom settings and spread edits, and create an
 * IGreeksDataProvider from a target price, date, count and interval.
 */
using Puzzle.Predefine.Domains;
using System;

namespace Puzzle.Predefine.Interfaces
{
    public interface IGreeksService
    {
        void InitializeVolatility();
        void SetCustomGreekSetting(object jobj);
        void EditSpread(SpreadSetting obj);

        IGreeksDataProvider GetGreeksDataProvider(decimal targetPrice, DateTime currentDate, int count, decimal interval);
    }
}
