/*
 * Checks that WebModules.WebProxy routes requests through the proxy only when its static settings
 * are complete. It builds the proxy address from server and port, and it builds credentials from
 * the stored user name, password and optional domain.
 */
using System;
using System.Net;
using Xunit;

namespace Client.Tests.WebModules
{
    // WebProxy keeps its settings in static fields, so these cases run one after another.
    [Collection("WebProxy")]
    public class WebProxyTests
    {
        /// <summary>
        /// Writes all six static fields at once, so each case fully replaces what earlier cases
        /// left; user name and password stay the same.
        /// </summary>
        static void Set(bool enabled, string server, string port, string domain = "")
        {
            global::WebModules.WebProxy.m_proxyEnabled = enabled;
            global::WebModules.WebProxy.m_proxyServer = server;
            global::WebModules.WebProxy.m_proxyPort = port;
            global::WebModules.WebProxy.m_proxyDomain = domain;
            global::WebModules.WebProxy.m_proxyUserName = "user";
            global::WebModules.WebProxy.m_proxyPassword = "pw";
        }

        [Fact]
        public void RequestsGoThroughTheProxyOnlyWhenItIsOnWithServerAndPort()
        {
            var proxy = new global::WebModules.WebProxy();
            var host = new Uri("http://example.invalid/");

            // A disabled proxy, an empty server or a null port each make the host bypass the
            // proxy.
            Set(false, "proxy.local", "8080");
            Assert.True(proxy.IsBypassed(host));
            Set(true, "", "8080");
            Assert.True(proxy.IsBypassed(host));
            Set(true, "proxy.local", null);
            Assert.True(proxy.IsBypassed(host));

            Set(true, "proxy.local", "8080");
            Assert.False(proxy.IsBypassed(host));
            Assert.Equal(new Uri("http://proxy.local:8080/"), proxy.GetProxy(host));
        }

        [Fact]
        public void AServerThatMakesNoAddressGivesNoProxy()
        {
            // A server name with a space and a non-numeric port form no address, so GetProxy
            // returns null.
            Set(true, "bad host", "port");
            Assert.Null(new global::WebModules.WebProxy().GetProxy(new Uri("http://example.invalid/")));
        }

        [Fact]
        public void CredentialsCarryTheDomainOnlyWhenOneIsSet()
        {
            Set(true, "proxy.local", "8080");
            var plain = (NetworkCredential)new global::WebModules.WebProxy().Credentials;
            // Without a domain, the credential's domain is empty text.
            Assert.Equal("", plain.Domain);
            Assert.Equal("user", plain.UserName);

            Set(true, "proxy.local", "8080", "CORP");
            Assert.Equal("CORP", ((NetworkCredential)new global::WebModules.WebProxy().Credentials).Domain);
        }
    }
}
