/*
 * Holds the numeric ID, unique ID, optional download ID, state text and creation time of an update
 * job, all set by the constructor and each readable or replaceable through a matching public
 * property.
 */
using System;

namespace EvroRo.Update.Client
{
    public class UpdateServiceState
    {
        protected long jobId;
        protected Guid jobUid;
        /// <summary>
        /// Nullable, so a job can be recorded with no download identifier at all.
        /// </summary>
        protected Guid? jobDownloadUid;
        /// <summary>
        /// Kept exactly as passed in; the constructor and the JobState setter accept null or any
        /// text.
        /// </summary>
        protected string jobState;
        protected DateTime createdDate;

        public UpdateServiceState( 
            long jobId,
            Guid jobUid,
            Guid? jobDownloadUid,
            string jobState,
            DateTime createdDate
        )
        {
            this.jobId = jobId;
            this.jobUid = jobUid;
            this.jobDownloadUid = jobDownloadUid;
            this.jobState = jobState;
            this.createdDate = createdDate;
        }
        public long JobID { get { return jobId; } set { jobId = value; } }
        public Guid JobUID { get { return jobUid; } set { jobUid = value; } }
        public Guid? JobDownloadUID { get { return jobDownloadUid; } set { jobDownloadUid = value; } }
        public string JobState { get { return jobState; } set { jobState = value; } }
        public DateTime CreatedDate { get { return createdDate; } set { createdDate = value; } }
    }
}
