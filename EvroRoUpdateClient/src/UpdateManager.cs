using System;
using Galtalio.Services.Update.Client.WS;
using Galtalio.Services.Update.Shared;

namespace EvroRo.Update.Client
{
    /// <summary>
    /// This class manages the Update process of this application.
    /// </summary>
    internal sealed class UpdateManager
    {
        #region Member Variables

        public IUpdateServer serverProxy;

        #endregion

        public UpdateManager()
        {
            // The proxy is created once per manager and reused by every call below.
            serverProxy = ProxyFactory.GetProxy(GetProxyTypeFromConfig());
        }

        #region Public Methods

        /// <summary>
        /// This method contacts the Update Server and returns a list of updates 
        ///	available for this installation.
        /// </summary>
        public IUpdateManifest GetAvailableUpdateInfo(IInstallationManifest manifest)
        {
            // Passes the installation manifest straight to the server; any failure from the proxy
            // reaches the caller unhandled.
            return serverProxy.GetAvailableUpdateInfo(manifest);
        }

        /// <summary>
        /// This method retrieves the component dependency information	
        /// </summary>
        public ComponentDependencies GetComponentDependencies(Guid uid, string version)
        {
            return serverProxy.GetComponentDependencies(uid, version);
        }

        /// <summary>
        /// This method pings the WS with a simple request. 
        /// </summary>
        public String PingClientWS()
        {
            // Sends a simple request, so a returned string shows the service is answering.
            return serverProxy.PingClientWS();
        }

        #endregion

        /// <summary>
        /// Always returns WebService; no configuration is read here.
        /// </summary>
        private ProxyFactory.ProxyType GetProxyTypeFromConfig()
        {
            return ProxyFactory.ProxyType.WebService;
        }
    }
}
