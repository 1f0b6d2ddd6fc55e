using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// A named group of accounts and products read from the portfolio settings.
    /// </summary>
    public class Portfolio
    {
        /// <summary>
        /// The section that stands for every account and product.
        /// </summary>
        public const string ALLSection = "ALL";

        public Portfolio() : this(ALLSection, string.Empty, new List<TradingAccount>(), new List<string>())
        {
        }

        public Portfolio(string section, string description, List<TradingAccount> accounts, List<string> products)
        {
            Section = section;
            Description = description;
            Accounts = accounts;
            Products = products;
        }

        public string Section { get; }
        public string Description { get; }
        public List<TradingAccount> Accounts { get; }
        public List<string> Products { get; }
    }
}
