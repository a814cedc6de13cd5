/*
 * Contract for a disposable worker with a description, three settable folder paths and backup
 * filenames. It is initialized, run, and reports status text through WorkerStatusCallback.
 */
using System;
using System.Xml.Serialization;

namespace Galtalio.Services.Update.Shared
{
    public interface IResourceWorker : IDisposable
    {
        void Initialize();
        bool IsInitialized { get; }
        string Description { get; }
        string ApplicationFolder { get; set; }
        string ComponentFolder { get; set; }
        string InstallFolder { get; set; }
        string[] GetBackupFilenames();

        event EventHandler<ResourceWorkerStatusEventArgs> WorkerStatusCallback;
        void Run();
    }
}
