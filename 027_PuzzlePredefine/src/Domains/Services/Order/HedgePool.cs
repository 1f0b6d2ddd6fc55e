/*
 * Holds one pool entry's fields, all strings except the integer DataType, and keeps them current
 * through update, which overwrites them from another entry. It builds two key kinds: a
 * broker-account key and a pool key in the channel-key format.
 */
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Interfaces.Services.Order;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// A hedge pool entry as the order service reports it (read from the server's JSON): the
    /// security it monitors and the symbol it orders.
    /// </summary>
    public class HedgePool : IHedgePoolTemplate
    {
        public string Key { get; set; }
        public string ReportID { get; set; }
        public int DataType { get; set; }
        public string Symbol { get; set; }
        public string BrokerID { get; set; }
        public string AccountID { get; set; }
        public string Exchange { get; set; }
        public string UserKey { get; set; }
        public string MonitorAccount { get; set; }
        public string MonitorSecurity { get; set; }
        public string MonitorSecurityID { get; set; }
        public string MonitorSecurityName { get; set; }
        public string OrderSymbol { get; set; }
        public string OrderSymbolName { get; set; }

        /// <summary>
        /// Copies all fourteen properties only when the argument is a HedgePool; another
        /// IHedgePoolTemplate implementation, or null, leaves this entry unchanged.
        /// </summary>
        public void update(IHedgePoolTemplate hedgePool)
        {
            if (hedgePool is HedgePool other)
            {
                Key = other.Key;
                ReportID = other.ReportID;
                DataType = other.DataType;
                Symbol = other.Symbol;
                BrokerID = other.BrokerID;
                AccountID = other.AccountID;
                Exchange = other.Exchange;
                UserKey = other.UserKey;
                MonitorAccount = other.MonitorAccount;
                MonitorSecurity = other.MonitorSecurity;
                MonitorSecurityID = other.MonitorSecurityID;
                MonitorSecurityName = other.MonitorSecurityName;
                OrderSymbol = other.OrderSymbol;
                OrderSymbolName = other.OrderSymbolName;
            }
        }

        /// <summary>
        /// Every property is a string or an int, so the MemberwiseClone copy shares nothing that
        /// can be changed in place.
        /// </summary>
        public IHedgePoolTemplate clone()
        {
            return (HedgePool)MemberwiseClone();
        }

        /// <summary>
        /// Only broker and account, joined by a dash: BrokerID "B1" and AccountID "A1" give
        /// "B1-A1", and a null BrokerID gives "-A1".
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format("{0}-{1}", BrokerID, AccountID);
        }

        /// <summary>
        /// Returns the same string as ToAccountKey, with no exchange or symbol, unlike
        /// FilledReport.ToChannelKey.
        /// </summary>
        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, AccountID);
        }

        /// <summary>
        /// Built from Symbol, not OrderSymbol or MonitorSecurity, in the same format as the channel
        /// keys of fills and orders.
        /// </summary>
        public string ToPoolKey()
        {
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, Symbol, BrokerID, AccountID);
        }
    }
}
