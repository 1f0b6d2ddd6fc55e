namespace OptionSheets
{
    /// <summary>The sheet's choices that survive a refresh of the account list.</summary>
    public static class CustomConfig
    {
        /// <summary>
        /// "BrokerID-Account" of the account the sheet trades with (MainControl.m_trade_account),
        /// so a rebuilt account list selects it again; "" before one is chosen.
        /// </summary>
        public static string LastSelectedBroker_Account
        {
            get
            {
                return MainControl.m_trade_account == null ? "" : MainControl.m_trade_account.BrokerID + "-" + MainControl.m_trade_account.Account;
            }
        }
    }

    /// <summary>Exec types of an order report that the sheet tells apart (the server's codes).</summary>
    public enum enum_ExecType
    {
        Rejected = 9
    }
}
