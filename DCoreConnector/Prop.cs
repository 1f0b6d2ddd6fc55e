// DCoreConnector: the maker's connector to the trading core (no part holds it), written from 042's
// calls: Prop.TCOMM.QuoteAPI, the quote client whose topics carry messages between the workspace
// and its child-window processes.
using TCQuoteWrapperAPILib;

namespace DCoreConnector
{
    /// <summary>The connector's objects, one per process.</summary>
    public static class Prop
    {
        public static TComm.TCOMM TCOMM { get; } = new TComm.TCOMM();
    }
}

namespace DCoreConnector.TComm
{
    /// <summary>The connection to the trading core.</summary>
    public class TCOMM
    {
        /// <summary>
        /// The quote client, the process's shared one (TCoreAPI.APIManage), connected to the
        /// trading core; its topics reach every subscriber the core serves.
        /// </summary>
        public TCQuoteAPIEx QuoteAPI { get; } = TCoreAPI.APIManage.GetQuoteAPI();
    }
}
