using System;
using System.Collections.Generic;
using VolCurveManager.Enum;

namespace VolCurveManager.Models
{
    /// <summary>
    /// Sent on a class's selection channel: the month picked and the months shown (Mode None), or
    /// a moment picked on the ATM chart (Mode Time).
    /// </summary>
    public class ChartHistoryUpdateArgs
    {
        public SelectionMode Mode { get; set; }
        public string SelectedMonth { get; set; }
        public List<string> DisplayMonth { get; set; }
        public DateTime Time { get; set; }
        public bool IsRestoreSetting { get; set; }
    }
}
