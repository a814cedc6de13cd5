using System;

namespace Galtalio.Services.Update.Shared
{
    public interface IUpdateServer
    {
        // getter methods to be exposed through web service
        IUpdateManifest GetAvailableUpdateInfo( IInstallationManifest installManifest );

        ComponentDependencies GetComponentDependencies(Guid uid, string version);

        /// <summary>
        /// Lets a client check that the service answers.
        /// </summary>
        string PingClientWS();
    }
}
