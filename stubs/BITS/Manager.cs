// Stand-in for the BITS (Background Intelligent Transfer Service) wrapper: only the members that
// EvroRo.PackageTransfer calls. Jobs transfer on a background thread (HTTP, or a file copy) and
// keep their state in one small file each, so another process or a later start finds them.
using System;
using System.Collections.Generic;
using System.IO;

namespace Galtalio.Services.Update.BITS
{
    /// <summary>
    /// Creates and opens the transfer jobs of this machine.
    /// </summary>
    public class Manager
    {
        private static readonly Dictionary<Guid, Job> ownJobs = new Dictionary<Guid, Job>();

        /// <summary>
        /// The folder of the job state files: BITS_JOBS_DIR when it is set, else
        /// CommonApplicationData\Galtalio\CTV\BITS (the application data folder of the app config).
        /// </summary>
        internal static string JobsFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("BITS_JOBS_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Galtalio", "CTV", "BITS");
                return folder;
            }
        }

        public Job CreateJob(string displayName)
        {
            Job job = new Job(Guid.NewGuid(), displayName);
            job.Save();
            lock (ownJobs)
                ownJobs[job.ID] = job;
            return job;
        }

        /// <summary>
        /// Throws FileNotFoundException for an unknown id. A job whose process has ended goes on
        /// transferring in this one.
        /// </summary>
        public Job GetJob(Guid jobId)
        {
            lock (ownJobs)
            {
                Job job;
                if (!ownJobs.TryGetValue(jobId, out job))
                {
                    job = Job.Load(jobId);
                    if (job.ResumeIfOrphaned())
                        ownJobs[jobId] = job;
                }
                return job;
            }
        }

        internal static void Forget(Guid jobId)
        {
            lock (ownJobs)
                ownJobs.Remove(jobId);
        }
    }
}
