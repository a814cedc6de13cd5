/*
 * Contract for the update client's data store. It reads the service state, loads, saves and queues
 * update jobs, and fills or saves an UpdateClientDataSet. Callers can set SqlConnectionString.
 */
using System;
using Galtalio.Services.Update.Shared;

namespace EvroRo.Update.Client.Data
{
    public interface IDataMgr
    {
        string SqlConnectionString { get; set; }
        UpdateServiceState GetCurrentState();
        UpdateJob GetUpdateJob(Int64 jobId);
        void SaveUpdateJob(UpdateJob job);
        Guid QueueUpdateJob(IUpdateManifest updateManifest);
        void UpdateClientDataSet_GetCompleteUpdateJob(UpdateClientDataSet ds, Int64? jobId);
        void UpdateClientDataSet_Update(UpdateClientDataSet ds);
    }
}
