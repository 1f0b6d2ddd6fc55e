using System;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;

namespace OptionChains.ViewModels
{
    /// <summary>
    /// The request-for-quote window's option and the trading account the request is sent for.
    /// </summary>
    public class RFQWindowViewModel : BindableBase
    {
        private string _Symbol;
        public string Symbol
        {
            get { return _Symbol; }
            set { SetProperty(ref _Symbol, value); }
        }

        private TradingAccount _SelectTradingAccount;
        public TradingAccount SelectTradingAccount
        {
            get { return _SelectTradingAccount; }
            set { SetProperty(ref _SelectTradingAccount, value); }
        }

        /// <summary>
        /// The account chosen on the window's channel (TradingAccountSelected); the request for
        /// quote goes out under it.
        /// </summary>
        public void SetAccount(TradingAccount account, Guid channel)
        {
            SelectTradingAccount = account;
        }
    }
}
