/*
 * Holds one broker account as Newtonsoft.Json reads it from an account reply; NorbeNorCom keys its
 * per-system account maps by AccountID.
 */
using Newtonsoft.Json;

namespace NorbeNor.Model
{
    public class Account
    {
        public Account() { }
        public string BrokerID { get; set; }
        /// <summary>
        /// The JSON field named Account fills AccountID, which is the key for order routing and for
        /// report filtering.
        /// </summary>
        [JsonProperty("Account")] 
        public string AccountID { get; set; }
        public string UserName { get; set; }
        public string AccountMask { get; set; }
        public string AccountName { get; set; }
        public string BrokerName { get; set; }
        public string Status { get; set; }
        public string AccountType { get; set; }

        public string OrderExchange { get; set; }
        public string Level { get; set; }
        public string AccountReleated { get; set; }
        public string Region { get; set; }
    }
}
