/*
 * Supplies a System.Net proxy whose address, credentials and on/off switch are public static
 * fields shared by every instance. IsBypassed sends traffic direct unless the proxy is enabled and
 * both server and port are non-empty. GetProxy builds an http URI from server and port, and
 * Credentials adds the domain only when one is set.
 */
using System;
using System.Net;

namespace WebModules
{
    public class WebProxy : IWebProxy
    {        
        public static bool m_proxyEnabled = false;
        public static string m_proxyUserName = "";
        public static string m_proxyPassword = "";
        public static string m_useProxyDomain = "";
        public static string m_proxyDomain = "";
        public static string m_proxyServer = "";
        public static string m_proxyPort = "";
        static bool _isUsed = false;


        public ICredentials Credentials
        {
            get
            {
                ICredentials monCredentials;
                if(m_proxyDomain == string.Empty)
                {
                    monCredentials = new NetworkCredential(m_proxyUserName, m_proxyPassword);
                }
                else
                {
                    monCredentials = new NetworkCredential(m_proxyUserName, m_proxyPassword, m_proxyDomain);
                }
                return monCredentials;
            }
            // Assigned values are discarded; credentials always come from the static fields.
            set
            {
            }
        }

        public Uri GetProxy(Uri destination)
        {
            try
            {
                Uri monProxy = new Uri("http://"+ m_proxyServer + ":"+ m_proxyPort);
                if(!_isUsed) 
                {
                    _isUsed = true;
                } 
                return monProxy;
            }
            catch (Exception)
            {
                // A server or port that forms an invalid URI makes the constructor throw, and null
                // is returned instead.
                return null;
            }
        }

        public bool IsBypassed(Uri host)
        {
            if((!m_proxyEnabled) || (string.IsNullOrEmpty(m_proxyServer)) || (string.IsNullOrEmpty(m_proxyPort)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
