using System;

namespace NorbeNor
{
    /// <summary>
    /// defines the request to be sent
    /// </summary>
    public class OMQRequest
    {
        public OMQRequest()
        {
            // Param is created up front so callers can set fields without a null check; it may
            // still be replaced with null through the setter.
            Param = new OMQRequestParam();
        }

        /// <summary>
        /// defines the request type, use OMQRequestString class
        /// </summary>
        public string Request { get; set; }

        /// <summary>
        /// Taken from the login reply; empty until a login succeeds.
        /// </summary>
        public string SessionKey { get; set; }

        /// <summary>
        /// defines all request parameters
        /// </summary>
        public OMQRequestParam Param { get; set; }

        /// <summary>
        /// begin query index, use only when requesting orders, order positions and margins data
        /// </summary>
        public string QryIndex { get; set; }
        
        /// <summary>
        /// defines the account mask, to offer partial search on the account column
        /// </summary>
        public string AccountMask { get; set; }

        /// <summary>
        /// defines the type of data, orders, account, position, margin
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Separate from Param.Symbol; set the one the request type expects.
        /// </summary>
        public string Symbol { get; set; }

    }
}
