// Stand-in for the BITS (Background Intelligent Transfer Service) wrapper: one transfer job with
// one file. See Manager.cs.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Galtalio.Services.Update.BITS
{
    public enum JobState
    {
        BgJobStateQueued,
        BgJobStateTransferring,
        BgJobStateSuspended,
        BgJobStateError,
        BgJobStateTransientError,
        BgJobStateTransferred,
        BgJobStateCancelled
    }

    public class JobProgress
    {
        internal JobProgress(long bytesTotal, long bytesTransferred)
        {
            BytesTotal = bytesTotal;
            BytesTransferred = bytesTransferred;
        }

        /// <summary>
        /// -1 while the size is not known.
        /// </summary>
        public long BytesTotal { get; private set; }

        public long BytesTransferred { get; private set; }
    }

    public class JobError
    {
        internal JobError(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    /// <summary>
    /// Downloads into a temporary file beside the local file; Complete moves it into place and
    /// Cancel removes it. Client errors (HTTP 4xx, a missing file) end in Error, other errors are
    /// TransientError and are retried.
    /// </summary>
    public class Job
    {
        private const int RetryLimit = 5;
        private const int RetryDelay = 2000;

        private string displayName;
        private string localName;
        private string remoteName;
        private string error;
        private int owner;
        private long bytesTotal = -1;
        private long bytesTransferred;
        private volatile JobState state = JobState.BgJobStateSuspended;
        private volatile bool cancelled;
        private volatile WebRequest request;
        private Thread worker;

        internal Job(Guid id, string displayName)
        {
            ID = id;
            this.displayName = displayName;
        }

        public Guid ID { get; private set; }

        public JobState State
        {
            get { return state; }
        }

        public JobProgress Progress
        {
            get { return new JobProgress(bytesTotal, Interlocked.Read(ref bytesTransferred)); }
        }

        public JobError GetError()
        {
            return new JobError(error);
        }

        public void AddFile(string localFile, string remoteUrl)
        {
            localName = Path.GetFullPath(localFile);
            remoteName = remoteUrl;
            Save();
        }

        public void ResumeJob()
        {
            if (worker != null && worker.IsAlive)
                return;
            owner = Process.GetCurrentProcess().Id;
            setState(JobState.BgJobStateQueued, null);
            // The transfer runs on a background thread of this process and stops when the process
            // ends. The BITS service goes on after its owner exits, but here only ResumeIfOrphaned
            // restarts the job.
            worker = new Thread(run) { IsBackground = true, Name = "BITS " + displayName };
            worker.Start();
        }

        public void Complete()
        {
            if (state != JobState.BgJobStateTransferred)
                throw new InvalidOperationException("The job has not transferred its file.");
            if (File.Exists(localName))
                File.Delete(localName);
            File.Move(tempName, localName);
            forget();
        }

        public void Cancel()
        {
            cancelled = true;
            WebRequest r = request;
            if (r != null)
                r.Abort();
            if (worker != null && worker != Thread.CurrentThread)
                worker.Join();
            if (localName != null && File.Exists(tempName))
                File.Delete(tempName);
            state = JobState.BgJobStateCancelled;
            forget();
        }

        private string tempName
        {
            get { return localName + ".bits.tmp"; }
        }

        private static string stateFile(Guid id)
        {
            return Path.Combine(Manager.JobsFolder, id.ToString("N") + ".job");
        }

        private void forget()
        {
            File.Delete(stateFile(ID));
            Manager.Forget(ID);
        }

        #region State file
        internal void Save()
        {
            Directory.CreateDirectory(Manager.JobsFolder);
            File.WriteAllLines(stateFile(ID), new string[] {
                displayName, state.ToString(), localName, remoteName, owner.ToString(),
                bytesTotal.ToString(), Interlocked.Read(ref bytesTransferred).ToString(),
                error == null ? "" : error.Replace("\r", " ").Replace("\n", " ") });
        }

        internal static Job Load(Guid id)
        {
            string[] lines = File.ReadAllLines(stateFile(id));
            Job job = new Job(id, lines[0]);
            job.state = (JobState)Enum.Parse(typeof(JobState), lines[1]);
            job.localName = lines[2] == "" ? null : lines[2];
            job.remoteName = lines[3];
            job.owner = int.Parse(lines[4]);
            job.bytesTotal = long.Parse(lines[5]);
            job.bytesTransferred = long.Parse(lines[6]);
            job.error = lines[7] == "" ? null : lines[7];
            return job;
        }

        /// <summary>
        /// Restarts a job that was transferring in a process that has ended; true if it did.
        /// </summary>
        internal bool ResumeIfOrphaned()
        {
            if (state != JobState.BgJobStateQueued && state != JobState.BgJobStateTransferring && state != JobState.BgJobStateTransientError)
                return false;
            try
            {
                if (!Process.GetProcessById(owner).HasExited)
                    return false;
            }
            catch (ArgumentException)
            {
            }
            ResumeJob();
            return true;
        }
        #endregion

        #region Transfer
        private void setState(JobState newState, string newError)
        {
            state = newState;
            error = newError;
            Save();
        }

        private void run()
        {
            // BITS keeps retrying a transient error until the job's no-progress timeout. This stub
            // gives up with Error on the fifth failed attempt.
            for (int attempt = 1; !cancelled; attempt++)
            {
                try
                {
                    transfer();
                    if (!cancelled)
                        setState(JobState.BgJobStateTransferred, null);
                    return;
                }
                catch (Exception e)
                {
                    if (cancelled)
                        return;
                    HttpWebResponse response = e is WebException ? ((WebException)e).Response as HttpWebResponse : null;
                    bool fatal = attempt >= RetryLimit || e is FileNotFoundException || e is DirectoryNotFoundException
                        || (response != null && (int)response.StatusCode >= 400 && (int)response.StatusCode < 500);
                    setState(fatal ? JobState.BgJobStateError : JobState.BgJobStateTransientError, e.Message);
                    if (fatal)
                        return;
                }
                Thread.Sleep(RetryDelay);
            }
        }

        /// <summary>
        /// Goes on from the end of an earlier temporary file: HTTP asks for the rest with a Range
        /// header, a file copy seeks to it.
        /// </summary>
        private void transfer()
        {
            long offset = File.Exists(tempName) ? new FileInfo(tempName).Length : 0;
            WebResponse response = null;
            Stream source;
            Uri uri;

            if (Uri.TryCreate(remoteName, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
                if (offset > 0)
                    webRequest.AddRange(offset);
                request = webRequest;
                response = webRequest.GetResponse();
                if (((HttpWebResponse)response).StatusCode != HttpStatusCode.PartialContent)
                    offset = 0;
                bytesTotal = response.ContentLength < 0 ? -1 : offset + response.ContentLength;
                source = response.GetResponseStream();
            }
            else
            {
                source = new FileStream(uri != null && uri.IsFile ? uri.LocalPath : remoteName, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (offset > source.Length)
                    offset = 0;
                source.Seek(offset, SeekOrigin.Begin);
                bytesTotal = source.Length;
            }

            try
            {
                Interlocked.Exchange(ref bytesTransferred, offset);
                setState(JobState.BgJobStateTransferring, null);
                using (FileStream target = new FileStream(tempName, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[65536];
                    int count;
                    while (!cancelled && (count = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, count);
                        Interlocked.Add(ref bytesTransferred, count);
                    }
                }
            }
            finally
            {
                source.Dispose();
                if (response != null)
                    response.Close();
                request = null;
            }
        }
        #endregion
    }
}
