using System;
using System.Collections.Generic;
using System.Data;

namespace Galtalio.Services.Content.Providable
{
    /// <summary>
    /// Gives access to the module databases of a content product; the UID comes from ILicensable.
    /// </summary>
    public interface IContentProvidable : ILicensable
    {
        int Modules { get; }
        List<string> GetModuleUIDs();
        IDbConnection GetDBConnection(string UID);
        Type DBType { get; }
        string Version { get; }
        string Path { get; set; }
        bool Initialize(byte[] key);
    }
}
