using System;
using Galtalio.Services.Update.Shared;

namespace EvroRo.Update.Client
{
    /// <summary>
    /// The update service as the application uses it.
    /// </summary>
    public interface IUpdateService
    {
        IUpdateManifest CheckForUpdates();
        ComponentDependencies GetComponentDependencies(Guid componentUid, string version);
    }
}
