/*
 * Presents one Package row as an ITransferJob, reading and writing straight through to that row.
 * Setting a property therefore creates a pending row edit, which TransferManager.Commit later
 * saves. Enum-valued fields are stored as their member names and parsed back ignoring case.
 * Nullable columns map to null values. The class holds no state besides the row reference, so two
 * wrappers over the same row always see each other's changes.
 */
using EvroRo.PackageTransfer.Data;
using System;

namespace EvroRo.PackageTransfer
{
    public class TransferJob : ITransferJob
    {
        /// <summary>
        /// Shared with the manager's dataset rather than copied; every change lands in the table
        /// that Commit writes.
        /// </summary>
        private PackageTransferManagerDataSet.PackageRow packageRow;
        
        public TransferJob(PackageTransferManagerDataSet.PackageRow packageRow)
        {
            this.packageRow = packageRow;
        }

        public Int64 PackageID
        {
            // For a job not yet committed, this is the in-memory key; after a successful commit,
            // it becomes the rowid SQLite assigned.
            get { return packageRow.PackageID; }
        }

        public Guid PackageUID
        {
            get { return packageRow.PackageUID; }
        }

        public Guid? JobBITSUID
        {
            get 
            { 
                // The null check comes first because the typed column getter throws when the
                // column holds a null.
                if(!packageRow.IsJobBITSUIDNull())
                    return packageRow.JobBITSUID;
                else 
                    return null;
            }
            set 
            {
                // Assigning null clears the column rather than storing an empty Guid.
                if (value.HasValue)
                    packageRow.JobBITSUID = value.Value;
                else
                    packageRow.SetJobBITSUIDNull();
            }
        }

        public Guid? ProductUID
        {
            get 
            {
                if (!packageRow.IsProductUIDNull()) 
                    return packageRow.ProductUID;
                else
                    return null;
            }
            set 
            {
                if (value.HasValue)
                    packageRow.ProductUID = value.Value;
                else
                    packageRow.SetProductUIDNull();
            }
        }


        public EJobSource Source
        {
            // Enum.Parse ignores case, so "queued" and "Queued" read the same, while a stored
            // string that names no member throws. The setter writes the member name, for example
            // Queued as "Queued".
            get { return (EJobSource)Enum.Parse(typeof(EJobSource), packageRow.JobSource, true); }
            set { packageRow.JobSource = value.ToString(); }
        }

        public EJobState State
        {
            get { return (EJobState)Enum.Parse(typeof(EJobState), packageRow.JobState, true); }
            set { packageRow.JobState = value.ToString(); }
        }

        public string Name
        {
            get { return packageRow.JobName; }
            set { packageRow.JobName = value; }
        }

        public Int64 Progress
        {
            get { return packageRow.JobProgress; }
            set { packageRow.JobProgress = value; }
        }

        public string ErrorText
        {
            get 
            {
                // A null column reads as null instead of throwing through the typed getter.
                if(!packageRow.IsJobErrorNull()) 
                    return packageRow.JobError;
                else
                    return null;
            }
            set { packageRow.JobError = value; }
        }

        public EPackageType PackageType
        {
            get { return (EPackageType)Enum.Parse(typeof(EPackageType), packageRow.PackageType, true); }
            set { packageRow.PackageType = value.ToString(); }
        }

        public string Metadata
        {
            get { return packageRow.PackageMetadata; }
            set { packageRow.PackageMetadata = value; }
        }

        public string SourceBaseUrl
        {
            get { return packageRow.PackageSourceBase; }
            set { packageRow.PackageSourceBase = value; }
        }

        public string SourceFilename
        {
            get { return packageRow.PackageSource; }
            set { packageRow.PackageSource = value; }
        }

        public string DestinationBaseUrl
        {
            get { return packageRow.PackageDestinationBase; }
            set { packageRow.PackageDestinationBase = value; }
        }

        public string DestinationFilename
        {
            get { return packageRow.PackageDestination; }
            set { packageRow.PackageDestination = value; }
        }

        public DateTime CreatedDate
        {
            // Read-only here; CreateJob sets it when the row is first made.
            get { return packageRow.CreatedDate; }
        }

        public bool IsModified
        {
            get { return packageRow.IsModified(); }
        }

        public bool IsDeleted
        {
            get { return packageRow.IsDeleted(); }
        }

        public bool IsValid
        {
            // TransferManager checks this before queueing, cancelling or deleting a job and
            // silently does nothing when it is false.
            get { return !packageRow.IsDetached(); }
        }
    }
}
