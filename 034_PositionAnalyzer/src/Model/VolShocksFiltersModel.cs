/*
 * A CheckItem that also carries a vol-shock value and a grouping key, both notifying bindings on
 * change.
 */
namespace PositionAnalyzer.Model
{
    public class VolShocksFiltersModel : CheckItem
    {
        private int volShocks;

        private string groupingKey;

        /// <summary>
        /// Vol Shock
        /// </summary>
        public int VolShocks
        {
            get => volShocks;
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                volShocks = value;
                RaisePropertyChanged(nameof(VolShocks));
            }
        }

        public string GroupingKey
        {
            get => groupingKey;
            set
            {
                groupingKey = value;
                RaisePropertyChanged(nameof(GroupingKey));
            }
        }

        public VolShocksFiltersModel(CheckItem parent, bool isParent) : base(parent, isParent)
        {
        }

        public VolShocksFiltersModel(bool isParent) : base(null, isParent)
        {
        }
    }
}
