using System;

namespace EvroRo.Update.Client
{
    /// <summary>
    /// An Update Job.
    /// </summary>
    public class UpdateJob
    {
        /// <summary>
        /// This job's primary key.
        /// </summary>
        private long jobId;

        /// <summary>
        /// This object's UID.
        /// </summary>
        private Guid jobUid;

        /// <summary>
        /// This object's download package
        /// UID.
        /// </summary>
        private Guid? jobDownloadUid;

        /// <summary>
        /// The state of this update job.
        /// </summary>
        private string jobState;

        /// <summary>
        /// The date of creation.
        /// </summary>
        private DateTime createdDate;

        /// <summary>
        /// Constructs an instance of Update Job.
        /// </summary>
        /// <param name="jobId">The ID of this job.</param>
        /// <param name="jobUid">The UID of this job.</param>
        /// <param name="jobDownloadUid">The download uid for this job.</param>
        /// <param name="jobState">The state for this job.</param>
        /// <param name="createdDate">The created date.</param>
        public UpdateJob(long jobId, Guid jobUid, Guid? jobDownloadUid, string jobState, DateTime createdDate)
        {
            // Values are stored as given, with no checks. jobState may be null or empty, and
            // jobUid may be Guid.Empty.
            this.jobId = jobId;
            this.jobUid = jobUid;
            // A null value means the job has no download package.
            this.jobDownloadUid = jobDownloadUid;
            this.jobState = jobState;
            this.createdDate = createdDate;
        }

        /// <summary>
        /// The ID of this object.
        /// </summary>
        public long JobID
        {
            // Every property setter is public, so any holder of a job can change its key, ids,
            // state or date after construction.
            get { return jobId; }
            set { jobId = value; }
        }

        /// <summary>
        /// The UID of this job.
        /// </summary>
        public Guid JobUID
        {
            get { return jobUid; }
            set { jobUid = value; }
        }

        /// <summary>
        /// The download UID for this object.
        /// </summary>
        public Guid? JobDownloadUID
        {
            get { return jobDownloadUid; }
            set { jobDownloadUid = value; }
        }

        /// <summary>
        /// A free-form string. Nothing here limits it to a set of known states.
        /// </summary>
        public string JobState
        {
            get { return jobState; }
            set { jobState = value; }
        }

        /// <summary>
        /// The DateTime Kind is kept as given. Nothing here converts the value between local time
        /// and UTC.
        /// </summary>
        public DateTime CreateDate
        {
            get { return createdDate; }
            set { createdDate = value; }
        }
    }
}
