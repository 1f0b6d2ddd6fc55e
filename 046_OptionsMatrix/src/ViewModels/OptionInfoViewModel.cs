/*
 * Month and IV are plain bound properties. UpdateInfo sets the month and looks up the expiry by
 * the option's symbol. ExpireDate's private setter then raises change notices for the three
 * expiry-derived properties, so the heading's date and days left refresh together.
 */
using OptionsMatrix.Interface;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using System;

namespace OptionsMatrix.ViewModels
{
    /// <summary>
    /// A month panel's heading: the month, its expiry and the days left, and the underlying's
    /// implied volatility.
    /// </summary>
    public class OptionInfoViewModel : BindableBase, IOptionInfo
    {
        private string month;
        private DateTime expireDate;
        private string iv;

        public string Month
        {
            get { return month; }
            set { SetProperty(ref month, value); }
        }

        public DateTime ExpireDate
        {
            get { return expireDate; }
            private set
            {
                // SetProperty returns true only when the value changed. The derived properties
                // have no backing field, so they must be raised here or the view keeps showing the
                // old date and days.
                if (SetProperty(ref expireDate, value))
                {
                    RaisePropertyChanged(nameof(ExpireDateString));
                    RaisePropertyChanged(nameof(ExpireDays));
                    RaisePropertyChanged(nameof(ExpireDaysString));
                }
            }
        }

        /// <summary>Empty while the expiry is unknown.</summary>
        public string ExpireDateString => ExpireDate == default(DateTime) ? string.Empty : ExpireDate.ToString("yyyy/MM/dd");

        /// <summary>
        /// Counts whole days between dates, e.g. an expiry three days after today gives 3 and a
        /// past expiry gives a negative number.
        /// </summary>
        public int ExpireDays => (ExpireDate.Date - DateTime.Today).Days;

        public string ExpireDaysString => ExpireDate == default(DateTime) ? string.Empty : ExpireDays.ToString();

        /// <summary>No caller reports a month's volume; it stays empty.</summary>
        public string Volume => string.Empty;

        public string IV
        {
            get { return iv; }
            set { SetProperty(ref iv, value); }
        }

        public void UpdateInfo(OptionSymbolInfo optionSymbolInfo)
        {
            Month = optionSymbolInfo.Month;
            // The expiry comes from the symbol info service keyed by symbol, not from Month.
            ExpireDate = SymbolInfoBase.SymbolInfoService.GetExpirationDateByDateTime(optionSymbolInfo.Symbol);
        }
    }
}
