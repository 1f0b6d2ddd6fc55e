using System.Linq;

namespace NorbeNor
{
    /// <summary>
    /// Reset the report counter and begin receiving from report index 0.
    /// </summary>
    public class OMQRequestReportReset
    {
        /// <summary>
        /// Carries only a request name, session key and start index, so its JSON stays small.
        /// </summary>
        public OMQRequestReportReset()
        {
        }

        public string Request { get; set; }

        /// <summary>
        /// defines the session key retrieved from OMQReply
        /// </summary>
        public string SessionKey { get; set; }

        /// <summary>
        /// Text index to resume from; the summary above implies starting at zero.
        /// </summary>
        public string QryIndex { get; set; }
    }
}
