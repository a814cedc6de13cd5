/*
 * Contract for the client's list of installed components plus a remote address.
 */
using System.Collections.Generic;

namespace Galtalio.Services.Update.Shared
{
    public interface IInstallationManifest
    {
        List<InstallationComponent> Components { get; set; }
        string RemoteAddress { get; set; }
    }
}
