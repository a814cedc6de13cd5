using System;
using System.Configuration;
using Galtalio.Services.Update.Shared;

namespace Galtalio.Services.Update.Client.WS
{
    /// <summary>
    /// Creates the proxy through which the client talks to the update server.
    /// </summary>
    public static class ProxyFactory
    {
        public enum ProxyType
        {
            WebService
        }

        /// <summary>
        /// The web service proxy talks to the address named by the appSettings key
        /// update_server_url.
        /// </summary>
        public static IUpdateServer GetProxy(ProxyType proxyType)
        {
            return new UpdateServerWSProxy(ConfigurationManager.AppSettings["update_server_url"]);
        }
    }
}
