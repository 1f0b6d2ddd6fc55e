/*
 * Checks that DCoreConnector's quote client, Prop.TCOMM.QuoteAPI, is the very object
 * TCoreAPI.APIManage.GetQuoteAPI returns, and that its private _isConnected field already reads
 * true.
 */
using System.Reflection;
using Client.Tests.I4Framework;
using TCQuoteWrapperAPILib;
using Xunit;

namespace Client.Tests.DCoreConnector
{
    [Collection("I4Framework")]
    public class ConnectorTests
    {
        [Fact]
        public void TheWorkspacesChildWindowMessagesGoOverTheProcesssConnectedQuoteClient()
        {
            using (new FrameworkTestFolder())
            {
                TCQuoteAPIEx client = global::DCoreConnector.Prop.TCOMM.QuoteAPI;

                Assert.Same(global::TCoreAPI.APIManage.GetQuoteAPI(), client);
                Assert.True((bool)typeof(TCQuoteAPIEx).GetField("_isConnected", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client));
            }
        }
    }
}
