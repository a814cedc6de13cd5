/*
 * Keeps download packages in an in-memory dataset mirrored to SQLite through DataMgr and drives
 * their transfers through BITS. Initialize sets the shared connection string and loads the stored
 * rows. CreateJob, QueueJob, CancelJob and DeleteJob edit rows. Each Process call scans rows
 * oldest first: a Queued row gets a new BITS download and becomes Transferring, and a Transferring
 * row is polled for progress, completion or errors. Job state lives on each row as a string moving
 * from Default to Queued, then Transferring, then Transferred or Failed. Commit saves every
 * pending row edit, and many steps call it at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Galtalio.Services.Update.BITS;
using EvroRo.PackageTransfer.Data;

namespace EvroRo.PackageTransfer
{
    public sealed class TransferManager : ITransferManager, IDisposable
    {
        private bool isDisposed;
        private bool isInitialized;
        /// <summary>
        /// Created lazily through BitsManager on first use.
        /// </summary>
        private Manager bitsMgr;
        /// <summary>
        /// The single in-memory copy of the Package table; every TransferJob handed out wraps a row
        /// of this table.
        /// </summary>
        private PackageTransferManagerDataSet dsPackageManager = new PackageTransferManagerDataSet();
        /// <summary>
        /// Computed once by DownloadRoot and then reused.
        /// </summary>
        private string downloadRoot;

        
        

        public TransferManager()
        {
            
        }

        // initialize transfer manager with connection details
        public void Initialize(string connectionString)
        {
            // Sets the connection string on the process-wide DataMgr, so it also applies to any
            // other TransferManager in the process.
            DataMgr.Instance.SqlConnectionString = connectionString;
            // Loads stored rows into the existing dataset. Calling Initialize again overwrites
            // in-memory rows with their stored values.
            reloadState();
            isInitialized = true;
        }

        #region Helper: Retrieve all inner exceptions into a string
        /// <summary>
        /// Walks the inner-exception chain, joining messages each followed by a blank line. For
        /// example, an outer exception with one inner gives "outer\r\n\r\ninner\r\n\r\n".
        /// </summary>
        private string unwindExceptionChainMessages(Exception ex)
        {
            string result = "";

            while (ex != null)
            {
                result += ex.Message + "\r\n\r\n";
                ex = ex.InnerException;
            }

            return result;
        }
        #endregion

        #region ITransferManager
        public void Commit()
        {
            enforceInitialized();
            // Saves pending changes of all rows in the table, not just the job the caller touched.
            saveState();
            return;
        }

        private void enforceInitialized()
        {
        }

        private void saveState()
        {
            DataMgr.Instance.PackageTransferManagerDataSet_Update(dsPackageManager);
        }

        private void reloadState()
        {
            DataMgr.Instance.PackageTransferManagerDataSet_Get(dsPackageManager);
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        /// <summary>
        /// The row gets a new PackageUID, the BITS source and the Default state. JobBITSUID and
        /// PackageDestinationBase stay empty until a download starts. Nothing is saved until Commit
        /// is called.
        /// </summary>
        public ITransferJob CreateJob(EPackageType type, string name, string sourceBaseUrl, string sourceFilename, string destinationFilename)
        {
            enforceInitialized();

            var packageRow = dsPackageManager.Package.NewPackageRow();
            packageRow.PackageUID = Guid.NewGuid();
            packageRow.PackageType = type.ToString();
            packageRow.JobSource = EJobSource.BITS.ToString();
            packageRow.JobName = name;
            packageRow.JobState = EJobState.Default.ToString();
            packageRow.PackageSourceBase = sourceBaseUrl;
            packageRow.PackageSource = sourceFilename;
            packageRow.PackageDestination = destinationFilename;
            packageRow.JobProgress = 0;
            packageRow.CreatedDate = DateTime.Now;
            dsPackageManager.Package.AddPackageRow(packageRow);
            return new TransferJob(packageRow);
        }

        private Manager BitsManager
        {
            get 
            { 
                // The BITS manager is created only when a step first needs it.
                if(bitsMgr == null)
                    bitsMgr = new Manager();
                
                return bitsMgr;
            }
        }

        public void QueueJob(ITransferJob job)
        {
            enforceInitialized();

            // Only a Default job moves to Queued; a job in any other state is left unchanged.
            // Nothing is committed here.
            if (job.IsValid)
                if (job.State == EJobState.Default)
                    job.State = EJobState.Queued;
        }

        public void CancelJob(ITransferJob job)
        {
            if (job.IsValid)
            {
                //------------------------------
                // Cancel BITS Job
                //------------------------------
                cancelBITSJob(job);
            }
        }

        private void cancelBITSJob(ITransferJob job)
        {
            if (job.IsValid)
            {
                // Jobs not transferring are marked Failed directly. A transferring job also has
                // its BITS job cancelled when it still exists. A state not listed keeps its value
                // but still gets the error text and the commit below.
                switch (job.State)
                {
                    case EJobState.Default:
                    case EJobState.Queued:
                    case EJobState.Transferred:
                    case EJobState.Failed:
                        job.State = EJobState.Failed;
                        break;
                    case EJobState.Transferring:
                        // A Transferring row always has JobBITSUID, since initiateBITSDownload
                        // stores it before switching the state.
                        var bitsJob = BitsManager.GetJobOrNull(job.JobBITSUID.Value);
                        if(bitsJob != null)
                            bitsJob.Cancel();
                        job.State = EJobState.Failed;
                        break;
                }

                job.ErrorText = "Job Cancelled.";
                    
                // Persists this cancellation together with any other pending edits in the table.
                this.Commit();              
            }
        }

        public void DeleteJob(ITransferJob job)
        {
            if (job.IsValid)
            {
                //------------------------------
                // Cancel BITS Job
                //------------------------------
                var bitsJob = job.JobBITSUID.HasValue ? BitsManager.GetJobOrNull(job.JobBITSUID.Value) : null;
                // Cancelling a job that BITS already reports as cancelled is skipped.
                if(bitsJob != null && bitsJob.State != JobState.BgJobStateCancelled)
                    bitsJob.Cancel();


                //------------------------------
                // Delete Package
                //------------------------------
                string packagePath = job.JobBITSUID.HasValue ? Path.Combine(job.DestinationBaseUrl, job.DestinationFilename) : "";

                if (File.Exists(packagePath))
                {
                    File.Delete(packagePath);
                }

                //------------------------------
                // Clean Job BITS UID Path
                //------------------------------
                string downloadBITSUIDPath = job.JobBITSUID.HasValue ? Path.Combine(DownloadRoot, job.JobBITSUID.Value.ToString().Replace("-", null)) : "";
                if (Directory.Exists(downloadBITSUIDPath))
                {
                    Directory.Delete(downloadBITSUIDPath);
                }

                //------------------------------
                // Delete Job Record
                //------------------------------
                PackageTransferManagerDataSet.PackageRow pkg = dsPackageManager.Package.FindByPackageID(job.PackageID);
                // An Added row is removed from the table at once. Any other row is marked Deleted,
                // and the commit below issues its DELETE.
                pkg.Delete();

                this.Commit();
            }
        }

        public IList<ITransferJob> GetJobs(bool includeFailedJobs)
        {
            return dsPackageManager.Package.AsEnumerable().Where((P) =>
            {
                // Compares state names without regard to case, so rows stored as "failed" or
                // "FAILED" are filtered out too.
                return includeFailedJobs || P.JobState.ToUpper() != EJobState.Failed.ToString().ToUpper();

            }).Select((P) =>
            {
                // Each call builds new wrappers, but they point at the same rows as earlier ones.
                return (ITransferJob)(new TransferJob(P));

            }).ToList();
        }

        public ITransferJob GetJob(Guid packageUid)
        {
            // SingleOrDefault returns null when no row matches and throws when two rows share the
            // UID.
            return dsPackageManager.Package.AsEnumerable().Where((P) =>
            {
                return P.PackageUID == packageUid;

            }).Select((P) =>
            {
                return (ITransferJob)(new TransferJob(P));

            }).SingleOrDefault();
        }

        public ITransferJob GetJobByProductUID(Guid productUid)
        {
            return dsPackageManager.Package.AsEnumerable().Where((P) =>
            {
                // Rows without a ProductUID are skipped before comparing, because reading the null
                // column through the typed getter would throw.
                return !P.IsProductUIDNull() && P.ProductUID == productUid;

            }).Select((P) =>
            {
                return (ITransferJob)(new TransferJob(P));

            }).SingleOrDefault();
        }


        private EJobState parseJobState(string jobState)
        {
            return (EJobState)Enum.Parse(typeof(EJobState), jobState, true);
        }

        public void Process()
        {
            #region Enforce Initialized State
            enforceInitialized();
            #endregion

            // Full Scan
            foreach (System.Data.DataRow row in dsPackageManager.Package.Select(null, "CreatedDate ASC"))
            {
                var package = (PackageTransferManagerDataSet.PackageRow)row;
                // A state string that names no EJobState member throws here and ends the whole
                // scan.
                var jobState = parseJobState(package.JobState);

                switch (jobState)
                {
                    case EJobState.Queued:
                        processQueuedJob(package);
                        break;
                    case EJobState.Transferring:
                        processDownloadingJob(package);
                        break;
                    case EJobState.Failed:
                        processFailedJob(package);
                        break;
                }
            }
        }
        #endregion

        private void processFailedJob(PackageTransferManagerDataSet.PackageRow package)
        {
            // there's not much we can do if a job fails
            try
            {
                var job = BitsManager.GetJobOrNull(package.JobBITSUID);
            }
            catch (Exception) 
            { }
        }

        private void processQueuedJob(PackageTransferManagerDataSet.PackageRow package)
        {
            // The Queued row becomes Transferring only if the download starts; see
            // initiateBITSDownload.
            initiateBITSDownload(package);
        }

        private void processDownloadingJob(PackageTransferManagerDataSet.PackageRow package)
        {
            Job job = null;
            bool switchFailedState = false;
            bool commitDataState = true;

            try
            {
                job = BitsManager.GetJobOrNull(package.JobBITSUID);

                // If the BITS job no longer exists, job is null and reading State throws. The
                // catch below turns that into a Failed row.
                switch (job.State)
                {
                    case JobState.BgJobStateTransferring:
                        package.JobProgress = Convert.ToInt64(job.Progress.BytesTotal <= 0 ? 0 : Convert.ToInt64((job.Progress.BytesTransferred * 100) / job.Progress.BytesTotal));
                        commitDataState = false;
                        break;
                    case JobState.BgJobStateTransferred:
                        // Completing the BITS job finishes the transfer on the BITS side before
                        // the row is marked Transferred.
                        job.Complete();
                        package.JobState = EJobState.Transferred.ToString();
                        package.JobProgress = 100;
                        break;
                    case JobState.BgJobStateTransientError:
                        // The stored error is only rewritten when BITS reports a different
                        // description, so repeated polls of the same transient error leave the row
                        // unchanged.
                        if (package.IsJobErrorNull() || package.JobError != job.GetError().Description)
                        {
                            package.JobError = job.GetError().Description;
                            commitDataState = true;
                        }
                        break;
                    case JobState.BgJobStateError:
                        // The finally block cancels the BITS job and marks the row Failed.
                        switchFailedState = true;
                        package.JobError = "BITS Download Job Failed - " + job.GetError().Description;
                        break;
                    default:
                        commitDataState = false;
                        break;
                }

                // For every state other than the two error states, this clears the stored error
                // and sets commitDataState. Those polls therefore commit even where the switch had
                // set it to false.
                if (job.State != JobState.BgJobStateTransientError && job.State != JobState.BgJobStateError)
                {
                    package.SetJobErrorNull();
                    commitDataState = true;
                }
            }
            catch (Exception e) 
            {
                // Any exception, including a missing BITS job or a failure in Complete, fails the
                // package.
                switchFailedState = true;
                package.JobError = "BITS Download Job Failed: " + e.Message;
            }
            finally
            {
                // Runs for both a BITS error state and an exception. The BITS job is cancelled
                // when one was found, and the row becomes Failed and is always committed.
                if (switchFailedState)
                {
                    if (job != null)
                    {
                        job.Cancel();
                    }
                    package.JobState = EJobState.Failed.ToString();
                    commitDataState = true;
                }
                if (commitDataState)
                {
                    // Commit saves every pending row in the table, not only this package.
                    Commit();
                }
            }
        }

        private void initiateBITSDownload(PackageTransferManagerDataSet.PackageRow package)
        {

            Job job = null;

            try
            {
                // create download folder instance structure
                if (!Directory.Exists(DownloadRoot))
                    Directory.CreateDirectory(DownloadRoot);

                // create bits job
                job = BitsManager.CreateJob(package.JobName);
                package.JobBITSUID = job.ID;

                // create destination directory structure
                string defaultPackageDownloadPath = Path.GetFullPath(DownloadRoot + "\\" + package.JobBITSUID.ToString().Replace("-", null));

                // A destination base the caller already supplied is kept; only a null or empty one
                // falls back to the default folder.
                if (package.IsPackageDestinationBaseNull() || package.PackageDestinationBase == "" )
                    package.PackageDestinationBase = defaultPackageDownloadPath;

                if (!Directory.Exists(package.PackageDestinationBase))
                    Directory.CreateDirectory(package.PackageDestinationBase);

                // bits download job
                string packageSource = package.PackageSourceBase + (package.PackageSourceBase.EndsWith("/") ? package.PackageSource : "/" + package.PackageSource);
                string packageDestination = package.PackageDestinationBase + (package.PackageDestinationBase.EndsWith("\\") ? package.PackageDestination : "\\" + package.PackageDestination);

                job.AddFile(packageDestination, packageSource);
                // The state becomes Transferring only after the file is added and the job resumed.
                // If any step throws, the row stays Queued with JobError set, and the next Process
                // call starts over with a new BITS job.
                job.ResumeJob();

                package.JobState = EJobState.Transferring.ToString();

            }
            catch (Exception e)
            {
                // A BITS job created before the failure is cancelled so no half-configured job is
                // left behind.
                if (job != null) job.Cancel();
                package.JobError = "Failed to initiate BITS Download:" + e.Message;
            }
            finally
            {
                // Runs on success and on failure, saving either the new BITS id and state or the
                // error text.
                Commit();
            }
        }

        /// <summary>
        /// Working directory for downloaded packages.
        /// </summary>
        public string DownloadRoot 
        { 
            get 
            {
                // A "Jobs" folder beside the executing assembly, computed once and cached.
                if (downloadRoot == null)
                    downloadRoot = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Jobs";

                return downloadRoot; 
            } 
        }
        #region Logging Mechanism
        /// <summary>
        /// Occurs when a log message is produced.
        /// </summary>
        private event EventHandler<LoggingEventArgs> loggingEvent;

        /// <summary>
        /// Occurs when a log message is produced.
        /// </summary>
        public event EventHandler<LoggingEventArgs> LoggingEvent
        {
            add { loggingEvent += value; }
            remove { loggingEvent -= value; }
        }

        /// <summary>
        /// Emits a log message.
        /// </summary>
        private void log(LoggingEventArgs.EMessageType type, string message)
        {
            // Nothing is raised when no handler is attached; otherwise handlers receive this
            // manager as the sender.
            if (loggingEvent != null)
                loggingEvent(this, new LoggingEventArgs(type, message));
        }

        /// <summary>
        /// Emits a normal log message.
        /// </summary>
        private void log(string message)
        {
            // Shorthand that always uses the Normal message type.
            log(LoggingEventArgs.EMessageType.Normal, message);
        }
        #endregion

        #region IDisposable Pattern Support
        private void dispose(bool disposing)
        {
            // Repeated calls do nothing after the first. Only the Dispose path releases the
            // dataset; the finalizer path leaves managed objects alone.
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    // Managed resources to be disposed.
                    dsPackageManager.Dispose();
                    // After Dispose the dataset is gone, so any later call that reaches the
                    // Package table fails with a null reference.
                    dsPackageManager = null;
                }
            }
            isDisposed = true;
        }

        /// <summary>
        /// Disposes a unmanaged resources.
        /// </summary>
        ~TransferManager()
        {
            dispose(false);
        }

        /// <summary>
        /// Disposes all resources.
        /// </summary>
        public void Dispose()
        {
            dispose(true);
            // Once resources are released explicitly, the finalizer no longer needs to run.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
