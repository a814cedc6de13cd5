/*
 * Typed DataSet of four tables chained by relations: jobs hold components, components hold
 * resources, and resources hold backups. KeyedDataTable gives every table a negative
 * auto-increment Int64 key and builds the other columns from short name specs. Row classes read
 * and write columns by name with direct casts and follow the relations to parent or child rows.
 * The relations carry constraints, so a child must point at an existing parent, and a parent's key
 * change or deletion reaches its children.
 */
using System;
using System.Data;

namespace EvroRo.Update.Client.Data
{
    /// <summary>
    /// Typed DataSet over the update client database. UpdateJob holds JobComponent rows (JobID),
    /// JobComponent holds ComponentResource rows (ComponentID) and ComponentResource holds
    /// ResourceBackup rows (ResourceID). New rows get negative keys until they are saved.
    /// </summary>
    public class UpdateClientDataSet : DataSet
    {
        /// <summary>
        /// Field initializers run before the constructor body, so all four tables exist when they
        /// are added and related below.
        /// </summary>
        private UpdateJobDataTable tableUpdateJob = new UpdateJobDataTable();
        private JobComponentDataTable tableJobComponent = new JobComponentDataTable();
        private ComponentResourceDataTable tableComponentResource = new ComponentResourceDataTable();
        private ResourceBackupDataTable tableResourceBackup = new ResourceBackupDataTable();

        public UpdateClientDataSet()
        {
            DataSetName = "UpdateClientDataSet";
            // All four tables must be in the DataSet before Relations.Add can link them, and
            // parents are added before children.
            Tables.Add(tableUpdateJob);
            Tables.Add(tableJobComponent);
            Tables.Add(tableComponentResource);
            Tables.Add(tableResourceBackup);
            // This Relations.Add overload also creates a unique constraint on the parent key and a
            // foreign key with cascading update and delete. When a saved job's JobID changes from
            // -1 to its database key, its components' JobID follows. Deleting a job deletes its
            // components, their resources and their backups.
            Relations.Add("UpdateJob_JobComponent", tableUpdateJob.Columns["JobID"], tableJobComponent.Columns["JobID"]);
            Relations.Add("JobComponent_ComponentResource", tableJobComponent.Columns["ComponentID"], tableComponentResource.Columns["ComponentID"]);
            Relations.Add("ComponentResource_ResourceBackup", tableComponentResource.Columns["ResourceID"], tableResourceBackup.Columns["ResourceID"]);
        }

        public UpdateJobDataTable UpdateJob { get { return tableUpdateJob; } }
        public JobComponentDataTable JobComponent { get { return tableJobComponent; } }
        public ComponentResourceDataTable ComponentResource { get { return tableComponentResource; } }
        public ResourceBackupDataTable ResourceBackup { get { return tableResourceBackup; } }

        /// <summary>
        /// A table whose first column is its auto-increment Int64 key.
        /// </summary>
        public abstract class KeyedDataTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
        {
            protected KeyedDataTable(string tableName, string keyColumn, params string[] columns)
            {
                TableName = tableName;
                // With seed -1 and step -1, new rows get -1, -2 and so on until they are saved.
                DataColumn key = Columns.Add(keyColumn, typeof(long));
                key.AutoIncrement = true;
                key.AutoIncrementSeed = -1;
                key.AutoIncrementStep = -1;
                PrimaryKey = new DataColumn[] { key };

                foreach (string column in columns)
                {
                    // "JobID:long" splits into two parts and makes an Int64 column named JobID,
                    // while "Name" stays one part and makes a string column. Any text after the
                    // colon gives long, so "X:int" would also be Int64.
                    string[] nameType = column.Split(':');
                    Columns.Add(nameType[0], nameType.Length > 1 ? typeof(long) : typeof(string));
                }
            }

            public int Count
            {
                // Rows.Count includes rows marked Deleted until changes are accepted.
                get { return Rows.Count; }
            }

            protected TRow FindByKey(long key)
            {
                // Returns null when no row has the key. Only UpdateJobDataTable exposes this, as
                // FindByJobID.
                return (TRow)Rows.Find(key);
            }

            protected override Type GetRowType()
            {
                // DataTable creates its row arrays with this type. That is what lets the
                // GetChildRows results below be cast to typed arrays.
                return typeof(TRow);
            }
        }

        public class UpdateJobDataTable : KeyedDataTable<UpdateJobRow>
        {
            public UpdateJobDataTable()
                : base("UpdateJob", "JobID", "JobUID", "JobDownloadUID", "JobState")
            {
                // Added after the base columns, so CreatedDate is the last column. It is the only
                // DateTime column in these tables.
                Columns.Add("CreatedDate", typeof(DateTime));
            }

            public UpdateJobRow FindByJobID(long jobId) { return FindByKey(jobId); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new UpdateJobRow(builder); }
        }

        public class JobComponentDataTable : KeyedDataTable<JobComponentRow>
        {
            /// <summary>
            /// JobID links to UpdateJob. SeqNum is the only other Int64 column.
            /// </summary>
            public JobComponentDataTable()
                : base("JobComponent", "ComponentID", "ComponentUID", "JobID:long", "ComponentType", "Name", "SeqNum:long",
                    "VersionA", "VersionB", "Path", "ComponentState")
            {
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new JobComponentRow(builder); }
        }

        public class ComponentResourceDataTable : KeyedDataTable<ComponentResourceRow>
        {
            /// <summary>
            /// ComponentID links to JobComponent. Filesize and SeqNum are Int64.
            /// </summary>
            public ComponentResourceDataTable()
                : base("ComponentResource", "ResourceID", "ResourceUID", "ComponentID:long", "ResourceType", "BaseUrl", "Filename",
                    "LocalFilename", "Filesize:long", "SeqNum:long", "ResourceState")
            {
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ComponentResourceRow(builder); }
        }

        public class ResourceBackupDataTable : KeyedDataTable<ResourceBackupRow>
        {
            /// <summary>
            /// ResourceID links to ComponentResource. The other columns are strings.
            /// </summary>
            public ResourceBackupDataTable()
                : base("ResourceBackup", "BackupID", "BackupUID", "ResourceID:long", "Filename", "InstallFolder", "BackupFolder")
            {
            }

            public ResourceBackupRow AddResourceBackupRow(string backupUid, ComponentResourceRow parentComponentResourceRow,
                string filename, string installFolder, string backupFolder)
            {
                // NewRow already gives the row its next negative BackupID.
                ResourceBackupRow row = (ResourceBackupRow)NewRow();
                row.BackupUID = backupUid;
                // Copies the parent's current ResourceID, which is negative if the parent is
                // unsaved: a parent at -3 gives -3 here. Rows.Add then throws if no
                // ComponentResource row has that ID. A later key change on the parent cascades
                // into this row.
                row.ResourceID = parentComponentResourceRow.ResourceID;
                row.Filename = filename;
                row.InstallFolder = installFolder;
                row.BackupFolder = backupFolder;
                // The row is in the table, in state Added, before it is returned.
                Rows.Add(row);
                return row;
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ResourceBackupRow(builder); }
        }

        public class UpdateJobRow : DataRow
        {
            internal UpdateJobRow(DataRowBuilder rb) : base(rb) { }

            public long JobID { get { return (long)this["JobID"]; } set { this["JobID"] = value; } }
            /// <summary>
            /// These are direct casts, so reading a string column that holds DBNull throws
            /// InvalidCastException. PackageRow's as reads return null instead.
            /// </summary>
            public string JobUID { get { return (string)this["JobUID"]; } set { this["JobUID"] = value; } }
            public string JobDownloadUID { get { return (string)this["JobDownloadUID"]; } set { this["JobDownloadUID"] = value; } }
            public string JobState { get { return (string)this["JobState"]; } set { this["JobState"] = value; } }
            public DateTime CreatedDate { get { return (DateTime)this["CreatedDate"]; } set { this["CreatedDate"] = value; } }

            public JobComponentRow[] GetJobComponentRows()
            {
                // Returns an empty array when the job has no components.
                return (JobComponentRow[])GetChildRows("UpdateJob_JobComponent");
            }
        }

        public class JobComponentRow : DataRow
        {
            internal JobComponentRow(DataRowBuilder rb) : base(rb) { }

            public long ComponentID { get { return (long)this["ComponentID"]; } set { this["ComponentID"] = value; } }
            public string ComponentUID { get { return (string)this["ComponentUID"]; } set { this["ComponentUID"] = value; } }
            public long JobID { get { return (long)this["JobID"]; } set { this["JobID"] = value; } }
            public string ComponentType { get { return (string)this["ComponentType"]; } set { this["ComponentType"] = value; } }
            public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
            public long SeqNum { get { return (long)this["SeqNum"]; } set { this["SeqNum"] = value; } }
            public string VersionA { get { return (string)this["VersionA"]; } set { this["VersionA"] = value; } }
            public string VersionB { get { return (string)this["VersionB"]; } set { this["VersionB"] = value; } }
            public string Path { get { return (string)this["Path"]; } set { this["Path"] = value; } }
            public string ComponentState { get { return (string)this["ComponentState"]; } set { this["ComponentState"] = value; } }

            public UpdateJobRow UpdateJobRow
            {
                // Null when no UpdateJob row has this row's JobID.
                get { return (UpdateJobRow)GetParentRow("UpdateJob_JobComponent"); }
            }

            public ComponentResourceRow[] GetComponentResourceRows()
            {
                // Returns the resources whose ComponentID equals this row's ComponentID, or an
                // empty array.
                return (ComponentResourceRow[])GetChildRows("JobComponent_ComponentResource");
            }
        }

        public class ComponentResourceRow : DataRow
        {
            internal ComponentResourceRow(DataRowBuilder rb) : base(rb) { }

            public long ResourceID { get { return (long)this["ResourceID"]; } set { this["ResourceID"] = value; } }
            public string ResourceUID { get { return (string)this["ResourceUID"]; } set { this["ResourceUID"] = value; } }
            public long ComponentID { get { return (long)this["ComponentID"]; } set { this["ComponentID"] = value; } }
            public string ResourceType { get { return (string)this["ResourceType"]; } set { this["ResourceType"] = value; } }
            public string BaseUrl { get { return (string)this["BaseUrl"]; } set { this["BaseUrl"] = value; } }
            public string Filename { get { return (string)this["Filename"]; } set { this["Filename"] = value; } }
            public string LocalFilename { get { return (string)this["LocalFilename"]; } set { this["LocalFilename"] = value; } }
            public long Filesize { get { return (long)this["Filesize"]; } set { this["Filesize"] = value; } }
            public long SeqNum { get { return (long)this["SeqNum"]; } set { this["SeqNum"] = value; } }
            public string ResourceState { get { return (string)this["ResourceState"]; } set { this["ResourceState"] = value; } }

            public ResourceBackupRow[] GetResourceBackupRows()
            {
                // Returns the backups recorded for this resource, or an empty array when none were
                // added.
                return (ResourceBackupRow[])GetChildRows("ComponentResource_ResourceBackup");
            }
        }

        public class ResourceBackupRow : DataRow
        {
            internal ResourceBackupRow(DataRowBuilder rb) : base(rb) { }

            public long BackupID { get { return (long)this["BackupID"]; } set { this["BackupID"] = value; } }
            public string BackupUID { get { return (string)this["BackupUID"]; } set { this["BackupUID"] = value; } }
            public long ResourceID { get { return (long)this["ResourceID"]; } set { this["ResourceID"] = value; } }
            public string Filename { get { return (string)this["Filename"]; } set { this["Filename"] = value; } }
            public string InstallFolder { get { return (string)this["InstallFolder"]; } set { this["InstallFolder"] = value; } }
            public string BackupFolder { get { return (string)this["BackupFolder"]; } set { this["BackupFolder"] = value; } }
        }
    }
}
