using System.Collections.Generic;
using NorbeNor.Model;

namespace NorbeNor
{
    /// <summary>
    /// defines the DataType, Reply, Success, SessionKey, SubPort, Accounts, Orders, Margins, Positions and Report data
    /// </summary>
    public class OMQReply
    {
        public OMQReply()
        {
        }

        /// <summary>
        /// Holds the request name this reply answers, which tells the caller which of the list
        /// properties below carry data.
        /// </summary>
        public string DataType { get; set; }

        public string Reply { get; set; }

        public string Success { get; set; }

        public string SessionKey { get; set; }

        /// <summary>
        /// Kept as text like every other field here, so a caller must parse it before use as a port
        /// number.
        /// </summary>
        public string SubPort { get; set; }

        public List<Account> Accounts { get; set; }

        public List<Order> Orders { get; set; }

        public List<Margin> Margins { get; set; }

        public List<Position> Positions { get; set; }

        /// <summary>
        /// A single order rather than a list, filled by report replay.
        /// </summary>
        public Order Report { get; set; }

    }
}
