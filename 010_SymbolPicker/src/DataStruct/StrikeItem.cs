/*
 * Represents one option strike. It keeps the text it was created from, a decimal parsed from that
 * text for ordering, and a separately assigned display text. Each instance also acts as an
 * IComparer that orders items by the parsed decimal. ToString returns DisplayStrike, which stays
 * null until it is set.
 */
using Prism.Mvvm;
using System.Collections.Generic;

namespace SymbolPicker.DataStruct
{
    internal class StrikeItem : BindableBase, IComparer<StrikeItem>
    {
        #region Private Fields

        private string strikeString;
        private string displayStrike;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// 执行价(用于排序)
        /// </summary>
        public decimal Strike { get; private set; }

        /// <summary>
        /// 执行价
        /// </summary>
        public string StrikeString
        {
            get => strikeString;
            set
            {
                if (strikeString == value)
                {
                    return;
                }
                strikeString = value;
                RaisePropertyChanged(nameof(StrikeString));
            }
        }

        /// <summary>
        /// 显示执行价
        /// </summary>
        public string DisplayStrike
        {
            get => displayStrike;
            set
            {
                if (displayStrike == value)
                {
                    return;
                }
                displayStrike = value;
                RaisePropertyChanged(nameof(DisplayStrike));
            }
        }
        #endregion Public Properties

        #region Constructor
        public StrikeItem(string strike)
        {
            StrikeString = strike;
            // decimal.Parse uses the current culture and throws on null or non-numeric text. For
            // example, "2.50" parses to 2.50m.
            Strike = decimal.Parse(strike);
        }

        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Compares numerically, not as text: "2.5" sorts before "10", while an ordinal string
        /// comparison would put "10" first. The instance it is called on is not used, and a null x
        /// or y throws.
        /// </summary>
        public int Compare(StrikeItem x, StrikeItem y)
        {
            return x.Strike.CompareTo(y.Strike);
        }
        public override string ToString()
        {
            // Returns null until DisplayStrike has been assigned.
            return DisplayStrike;
        }

        #endregion Public Methods
    }
}
