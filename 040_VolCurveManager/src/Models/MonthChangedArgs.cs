using System.Collections.Generic;

namespace VolCurveManager.Models
{
    /// <summary>The toolbar's checked months (display form, e.g. "2406"); IsRestoreSetting when saved settings set them.</summary>
    public class MonthChangedArgs
    {
        public List<string> Month { get; set; }
        public bool IsRestoreSetting { get; set; }
    }
}
