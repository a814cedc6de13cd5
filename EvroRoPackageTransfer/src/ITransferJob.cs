/*
 * Contract for one package transfer job. PackageID and PackageUID are read-only, while JobBITSUID
 * and ProductUID are nullable, like the matching nullable columns of the Package table.
 */
using System;

namespace EvroRo.PackageTransfer
{
    /// <summary>
    /// One package download held by an ITransferManager.
    /// </summary>
    public interface ITransferJob
    {
        Int64 PackageID { get; }
        Guid PackageUID { get; }
        Guid? JobBITSUID { get; set; }
        Guid? ProductUID { get; set; }
        EJobState State { get; set; }
        string Name { get; set; }
        Int64 Progress { get; set; }
        string ErrorText { get; set; }
        EPackageType PackageType { get; set; }
        string Metadata { get; set; }
        string DestinationBaseUrl { get; set; }
        string DestinationFilename { get; set; }
        bool IsValid { get; }
    }
}
