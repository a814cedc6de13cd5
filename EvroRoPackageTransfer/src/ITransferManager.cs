using System;
using System.Collections.Generic;

namespace EvroRo.PackageTransfer
{
    /// <summary>
    /// Queues package downloads and keeps them in the package database until they are deleted.
    /// </summary>
    public interface ITransferManager : IDisposable
    {
        void Initialize(string connectionString);
        void Commit();
        ITransferJob CreateJob(EPackageType type, string name, string sourceBaseUrl, string sourceFilename, string destinationFilename);
        void QueueJob(ITransferJob job);
        void CancelJob(ITransferJob job);
        void DeleteJob(ITransferJob job);
        IList<ITransferJob> GetJobs(bool includeFailedJobs);
        ITransferJob GetJob(Guid packageUid);
        ITransferJob GetJobByProductUID(Guid productUid);
        void Process();
    }
}
