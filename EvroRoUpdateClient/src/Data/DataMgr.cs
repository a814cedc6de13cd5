/*
 * Stores and reads software-update jobs in a SQLite database through one shared instance whose
 * connection string must be set before any call. The four tables are UpdateJob, JobComponent,
 * ComponentResource and ResourceBackup, linked by JobID, ComponentID and ResourceID.
 * QueueUpdateJob turns a manifest into a job row plus its component and resource rows in one
 * transaction, and GetCurrentState, GetUpdateJob and SaveUpdateJob read or change single job rows.
 * UpdateClientDataSet_GetCompleteUpdateJob fills a typed data set with one job's rows or all rows.
 * UpdateClientDataSet_Update writes that data set's pending changes back in one transaction,
 * parents before children.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Galtalio.Services.Update.Shared;

namespace EvroRo.Update.Client.Data
{
    /// <summary>
    /// Sealed, with a private constructor and a static field, so the only instance is the one
    /// handed out by Instance; callers share its connection string.
    /// </summary>
    public sealed class DataMgr : IDataMgr
    {
        /// <summary>
        /// Created when the type is first used. Its connection string stays null until a caller
        /// sets SqlConnectionString.
        /// </summary>
        private static IDataMgr instance = new DataMgr();
        /// <summary>
        /// Nothing in this class checks this value. Each public method reads it afresh when it
        /// builds its connection, so a new value affects later calls only.
        /// </summary>
        private string sqlConnString;

        /// <summary>
        /// Private, so no code outside this class can create a second instance.
        /// </summary>
        private DataMgr()
        {
        }

        
        /// <summary>
        /// Read once at the start of every database call. Connections already open keep the string
        /// they were built with.
        /// </summary>
        public string SqlConnectionString
        {
            get { return sqlConnString; }
            set { sqlConnString = value; }
        }

        /// <summary>
        /// Returned as IDataMgr, so callers see only the interface members.
        /// </summary>
        public static IDataMgr Instance
        {
            get { return instance; }
        }


        /// <summary>
        /// Returns the most recently created job that is still in progress, or null when every job
        /// is INSTALLED or FAILED or the table is empty. For example, with two DOWNLOADQUEUED jobs,
        /// the one with the later CreatedDate is returned.
        /// </summary>
        public UpdateServiceState GetCurrentState()
        {
            using (SQLiteCmdReader cmdReader = new SQLiteCmdReader(SqlConnectionString))
            {
                cmdReader.Connect();

                // UPPER makes the state test case-insensitive, so 'Installed' and 'failed' are
                // excluded as well. ORDER BY CreatedDate DESC with LIMIT 1 keeps only the newest
                // remaining job.
                cmdReader.CommandText = "Select JobID, JobUID, JobDownloadUID, JobState, CreatedDate From UpdateJob Where UPPER(JobState) NOT IN ('INSTALLED','FAILED') ORDER BY CreatedDate DESC LIMIT 1";

                SQLiteDataReader r = cmdReader.ExecuteReader();
                UpdateServiceState state = null;
                // At most one row can come back, so a single Read is enough. With no rows, state
                // stays null.
                if (r.HasRows)
                {
                    r.Read();
                    // These casts expect an integer JobID, text JobUID and JobState, and a
                    // CreatedDate the provider returns as DateTime. A NULL or differently typed
                    // value throws InvalidCastException, and a JobUID that is not Guid text makes
                    // the Guid constructor throw.
                    Int64 jobId = (Int64)r["JobID"];
                    Guid jobUID = new Guid((string)r["JobUID"]);
                    // Kept as object so a NULL column, which arrives as DBNull, can be told apart
                    // before it is parsed.
                    object db_jobDownloadUID = r["JobDownloadUID"];
                    string jobState = (string)r["JobState"];
                    DateTime createdDate = (DateTime)r["CreatedDate"];

                    // A NULL download UID becomes a null Guid?. Any other value is parsed from its
                    // text form.
                    state = new UpdateServiceState(jobId, jobUID, !(db_jobDownloadUID is System.DBNull) ? new Guid((string)db_jobDownloadUID) : (Guid?)null, jobState, createdDate);
                }
                // The reader is closed before the value is returned. The using block then disposes
                // cmdReader.
                r.Close();

                return state;
            }           
        }

        /// <summary>
        /// Looks up one job by its key and maps it the same way GetCurrentState does. Returns null
        /// when no row has that JobID.
        /// </summary>
        public UpdateJob GetUpdateJob(Int64 jobId)
        {
            UpdateJob job = null;
            using (SQLiteConnection cnn = new SQLiteConnection(SqlConnectionString))
            {
                cnn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    cmd.Connection = cnn;
                    cmd.CommandText = "Select JobID, JobUID, JobDownloadUID, JobState, CreatedDate From UpdateJob Where JobID=@JobID";
                    // The id is bound as a parameter rather than written into the SQL text.
                    cmd.Parameters.AddWithValue("@JobID", jobId);
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        // Read returns false when nothing matches, which leaves job null.
                        if (r.Read())
                        {
                            Guid jobUID = new Guid((string)r["JobUID"]);
                            object db_jobDownloadUID = r["JobDownloadUID"];
                            string jobState = (string)r["JobState"];
                            DateTime createdDate = (DateTime)r["CreatedDate"];

                            job = new UpdateJob(jobId, jobUID, !(db_jobDownloadUID is System.DBNull)?new Guid((string)db_jobDownloadUID):(Guid?)null, jobState, createdDate);
                        }
                    }
                }
            }
            return job;
        }

        /// <summary>
        /// Changes only JobDownloadUID and JobState. JobUID and CreatedDate stay as they are. A
        /// JobID with no row changes nothing, and no error is raised because the affected-row count
        /// is not checked.
        /// </summary>
        public void SaveUpdateJob(UpdateJob job)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "Update UpdateJob Set JobDownloadUID=@JobDownloadUID,JobState=@JobState Where JobID=@JobID";
                // The Guid is stored in its string form, matching the way the read methods parse
                // this column; a null Guid is stored as NULL.
                cmd.Parameters.AddWithValue("@JobDownloadUID", job.JobDownloadUID.HasValue ? (object)job.JobDownloadUID.Value.ToString() : DBNull.Value);
                cmd.Parameters.AddWithValue("@JobState", job.JobState);
                cmd.Parameters.AddWithValue("@JobID", job.JobID);
                // Runs on a fresh connection opened by CommandExecuteNonQuery, outside any
                // transaction. That method attaches and detaches the connection, and the using
                // here disposes the command.
                CommandExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Turns a manifest into stored rows: one UpdateJob row in state DOWNLOADQUEUED, one
        /// JobComponent row per component, and one ComponentResource row per resource. Returns the
        /// new job's Guid. If any step fails, everything done so far is rolled back and the error
        /// is rethrown as DataMgrException.
        /// </summary>
        public Guid QueueUpdateJob(IUpdateManifest updateManifest)
        {
            SQLiteConnection cnn = null;
            SQLiteTransaction trans = null;
            SQLiteCommand cmdUpdateJob = null;
            SQLiteCommand cmdJobComponent = null;
            SQLiteCommand cmdComponentResource = null; ;
            try
            {
                // The Guid is made before anything is written, so the same value is stored and
                // returned.
                Guid jobUID = Guid.NewGuid();
                cnn = new SQLiteConnection(SqlConnectionString);
                cnn.Open();
                // The rows written below stay only if Commit is reached. The catch block rolls
                // them back otherwise.
                trans = cnn.BeginTransaction();

                cmdUpdateJob = new SQLiteCommand(cnn);
                cmdUpdateJob.CommandType = CommandType.Text;
                // The trailing SELECT makes ExecuteScalar return the rowid just assigned, which is
                // the new JobID. JobDownloadUID and CreatedDate are not supplied, so they get
                // whatever the table gives them.
                cmdUpdateJob.CommandText = "INSERT INTO UpdateJob(JobUID,JobState) VALUES(@JobUID,'DOWNLOADQUEUED');SELECT last_insert_rowid();";
                cmdUpdateJob.Parameters.AddWithValue("@JobUID", jobUID.ToString());

                // The two child commands are created once and reused for every component and
                // resource. Only their text and parameters change inside the loops.
                cmdJobComponent = new SQLiteCommand(cnn);
                cmdJobComponent.CommandType = CommandType.Text;

                cmdComponentResource = new SQLiteCommand(cnn);
                cmdComponentResource.CommandType = CommandType.Text;


                // Convert.ToInt32 narrows the 64-bit rowid. A rowid above Int32.MaxValue throws
                // OverflowException, which the catch block turns into a rollback.
                Int32 jobId = Convert.ToInt32(cmdUpdateJob.ExecuteScalar());

                // Each component row is inserted before its resources, because the resources need
                // the ComponentID that this insert produces.
                foreach (UpdateComponent component in updateManifest.Components)
                {
                    cmdJobComponent.CommandText =
                        "INSERT INTO JobComponent(JobID,ComponentUID,ComponentType,Name,SeqNum,VersionA,VersionB,Path) VALUES(@JobID,@ComponentUID,@ComponentType,@Name,@SeqNum,@VersionA,@VersionB,@Path);SELECT last_insert_rowid();";
                    // Clearing is needed because AddWithValue appends. Without it, the previous
                    // component's parameters would stay on the command.
                    cmdJobComponent.Parameters.Clear();
                    cmdJobComponent.Parameters.AddWithValue("@JobID", jobId);
                    cmdJobComponent.Parameters.AddWithValue("@ComponentUID", Convert.ToString(component.UID));
                    cmdJobComponent.Parameters.AddWithValue("@ComponentType", Convert.ToString(component.Type));
                    cmdJobComponent.Parameters.AddWithValue("@Name", Convert.ToString(component.Name));
                    // SeqNum is stored as given. The read methods later sort components and
                    // resources by it.
                    cmdJobComponent.Parameters.AddWithValue("@SeqNum", component.SeqNum);
                    cmdJobComponent.Parameters.AddWithValue("@VersionA", Convert.ToString(component.VersionBase));
                    cmdJobComponent.Parameters.AddWithValue("@VersionB", Convert.ToString(component.Version));
                    cmdJobComponent.Parameters.AddWithValue("@Path", Convert.ToString(component.Path));

                    // Same pattern as the job insert: the rowid of the new JobComponent row
                    // becomes the foreign key for its resources.
                    Int32 componentId = Convert.ToInt32(cmdJobComponent.ExecuteScalar());

                    foreach (UpdateComponentResource resource in component.Resources)
                    {
                        // No trailing SELECT here, because nothing refers back to a resource's new
                        // id inside this method.
                        cmdComponentResource.CommandText =
                            "INSERT INTO ComponentResource(ComponentID,ResourceUID,ResourceType,BaseUrl,Filename,LocalFilename,Filesize,SeqNum) VALUES(@ComponentID,@ResourceUID,@ResourceType,@BaseUrl,@Filename,@LocalFilename,@Filesize,@SeqNum);";
                        cmdComponentResource.Parameters.Clear();
                        cmdComponentResource.Parameters.AddWithValue("@ComponentID", componentId);
                        cmdComponentResource.Parameters.AddWithValue("@ResourceUID", Convert.ToString(resource.UID));
                        cmdComponentResource.Parameters.AddWithValue("@ResourceType", Convert.ToString(resource.Type));
                        cmdComponentResource.Parameters.AddWithValue("@BaseUrl", Convert.ToString(resource.BaseUrl));
                        cmdComponentResource.Parameters.AddWithValue("@Filename", Convert.ToString(resource.Filename));
                        cmdComponentResource.Parameters.AddWithValue("@LocalFilename", Convert.ToString(resource.LocalFilename));
                        cmdComponentResource.Parameters.AddWithValue("@Filesize", resource.Filesize);
                        cmdComponentResource.Parameters.AddWithValue("@SeqNum", resource.SeqNum);

                        cmdComponentResource.ExecuteNonQuery();
                    }

                }

                // Reached only after every component and resource has been inserted. A manifest
                // with no components still commits a bare job row.
                trans.Commit();

                return jobUID;
            }
            catch (Exception e)
            {
                // trans is still null if opening the connection or starting the transaction
                // failed, and then there is nothing to roll back.
                if (trans != null)
                    trans.Rollback();

                // The original exception is kept as the inner exception, and its message is
                // reused.
                throw new DataMgrException(e.Message, e);
            }
            finally
            {
                // The objects were created inside try, so they are disposed here by hand on
                // success and failure alike. The commands go first and the connection last.
                if (cmdUpdateJob != null)
                    cmdUpdateJob.Dispose();

                if (cmdJobComponent != null)
                    cmdJobComponent.Dispose();

                if (cmdComponentResource != null)
                    cmdComponentResource.Dispose();

                if (cnn != null)
                    cnn.Dispose();
            }
        }

        /// <summary>
        /// Runs a caller-built query on its own short-lived connection and loads the rows into
        /// datatable with OverwriteChanges. The caller keeps ownership of cmd. A null cmd or table
        /// is rejected before any connection is opened.
        /// </summary>
        private void CommandFillDataTable(SQLiteCommand cmd, DataTable datatable)
        {
            if (cmd == null) throw new DataMgrException("SQLiteCommand cmd is null");
            if (datatable == null) throw new DataMgrException("DataTable datatable is null");

            using (SQLiteConnection cnn = new SQLiteConnection())
            {
                try
                {
                    cnn.ConnectionString = SqlConnectionString;
                    cmd.Connection = cnn;

                    cnn.Open();

                    SQLiteDataReader dr = null;
                    try
                    {
                        dr = cmd.ExecuteReader();
                        // When there are no rows, the table is left untouched.
                        if (dr.HasRows)
                            datatable.Load(dr, LoadOption.OverwriteChanges);
                    }
                    catch (Exception ex)
                    {
                        // Reader errors are wrapped here. The outer catch then wraps that
                        // exception again, with the connection string as its message.
                        throw new DataMgrException(ex);
                    }
                    finally
                    {
                        if (dr != null)
                        {
                            dr.Close();
                            dr.Dispose();
                        }
                    }

                    // Detaches the command from the connection that the using is about to dispose.
                    // This line runs only when the read succeeded.
                    cmd.Connection = null;
                }
                catch (Exception ex)
                {
                    throw new DataMgrException(cnn.ConnectionString, ex);
                }
            }
        }

        /// <summary>
        /// Executes one non-query on a fresh connection that lasts only for this call. The caller
        /// still owns cmd and disposes it. Any failure, including a failed Open, comes back as
        /// DataMgrException with the connection string as its message.
        /// </summary>
        private void CommandExecuteNonQuery(SQLiteCommand cmd)
        {
            if (cmd == null) throw new DataMgrException("SQLiteCommand cmd is null");

            using (SQLiteConnection cnn = new SQLiteConnection())
            {
                try
                {
                    cnn.ConnectionString = SqlConnectionString;
                    cmd.Connection = cnn;

                    cnn.Open();

                    cmd.ExecuteNonQuery();
                    // Detaching happens only on success. After a failure the command still refers
                    // to the disposed connection.
                    cmd.Connection = null;
                }
                catch (Exception ex)
                {
                    throw new DataMgrException(cnn.ConnectionString, ex);
                }
            }
        }

        /// <summary>
        /// Fills the UpdateJob, JobComponent, ComponentResource and ResourceBackup tables of ds
        /// over one connection. With jobId null, every row of each table is loaded. With a value,
        /// only that job and its own components, resources and backups are loaded. Rows already in
        /// ds are added to, or replaced where a table's primary key matches.
        /// </summary>
        public void UpdateClientDataSet_GetCompleteUpdateJob(UpdateClientDataSet ds, Int64? jobId)
        {
            using (SQLiteConnection cnn = new SQLiteConnection(SqlConnectionString))
            {
                cnn.Open();
                // A single adapter is reused for all four tables. Only its SelectCommand is
                // swapped before each Fill.
                using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter())
                {
                    using (SQLiteCommand cmdAdapter = new SQLiteCommand())
                    {
                        cmdAdapter.Connection = cnn;
                        cmdAdapter.CommandText = "Select JobID, JobUID, JobDownloadUID, JobState, CreatedDate From UpdateJob";
                        // The filter is appended only when an id is given, so the same query text
                        // serves both the one-job and the all-jobs cases.
                        if (jobId.HasValue)
                        {
                            cmdAdapter.CommandText += " Where JobID=@JobID";
                            cmdAdapter.Parameters.AddWithValue("@JobID", jobId);
                        }
                        dataAdapter.SelectCommand = cmdAdapter;
                        dataAdapter.Fill(ds.UpdateJob);
                    }
                    using (SQLiteCommand cmdAdapter = new SQLiteCommand())
                    {
                        cmdAdapter.Connection = cnn;
                        cmdAdapter.CommandText = "Select ComponentID, ComponentUID, JobID, ComponentType, Name, SeqNum, VersionA, VersionB, Path, ComponentState From JobComponent";
                        if (jobId.HasValue)
                        {
                            cmdAdapter.CommandText += " Where JobID=@JobID";
                            cmdAdapter.Parameters.AddWithValue("@JobID", jobId);
                        }
                        // Components come back in SeqNum order, the order QueueUpdateJob took from
                        // the manifest.
                        cmdAdapter.CommandText += " ORDER BY SeqNum ASC";
                        dataAdapter.SelectCommand = cmdAdapter;
                        dataAdapter.Fill(ds.JobComponent);
                    }
                    using (SQLiteCommand cmdAdapter = new SQLiteCommand())
                    {
                        cmdAdapter.Connection = cnn;
                        // Resources are joined to JobComponent so they can be picked by job. The
                        // unqualified JobID in the appended filter refers to the JobComponent
                        // column.
                        cmdAdapter.CommandText = @"Select CR.ResourceID, CR.ResourceUID, CR.ComponentID, CR.ResourceType, CR.BaseUrl, CR.Filename, CR.LocalFilename, CR.Filesize, CR.SeqNum, CR.ResourceState 
                                From JobComponent as JC
                                Join ComponentResource as CR on (CR.ComponentID = JC.ComponentID)";
                        if (jobId.HasValue)
                        {
                            cmdAdapter.CommandText += " Where JobID=@JobID";
                            cmdAdapter.Parameters.AddWithValue("@JobID", jobId);
                        }
                        // Rows are sorted by component sequence first and by resource sequence
                        // within a component. For example, component 1's resources 1 and 2 come
                        // before component 2's resource 1.
                        cmdAdapter.CommandText += " ORDER BY JC.SeqNum ASC, CR.SeqNum ASC";
                        dataAdapter.SelectCommand = cmdAdapter;
                        dataAdapter.Fill(ds.ComponentResource);

                    }
                    using (SQLiteCommand cmdAdapter = new SQLiteCommand())
                    {
                        cmdAdapter.Connection = cnn;
                        // Backups reach their job through two inner joins, so a resource with no
                        // backup adds no row here.
                        cmdAdapter.CommandText = @"Select RB.BackupID, RB.BackupUID, RB.ResourceID, RB.Filename, RB.InstallFolder, RB.BackupFolder
                                From JobComponent as JC 
                                Join ComponentResource as CR on (CR.ComponentID = JC.ComponentID) 
                                Join ResourceBackup as RB on (RB.ResourceID = CR.ResourceID)";
                        if (jobId.HasValue)
                        {
                            cmdAdapter.CommandText += " Where JobID=@JobID";
                            cmdAdapter.Parameters.AddWithValue("@JobID", jobId);
                        }
                        cmdAdapter.CommandText += " ORDER BY JC.SeqNum ASC, CR.SeqNum ASC";
                        dataAdapter.SelectCommand = cmdAdapter;
                        dataAdapter.Fill(ds.ResourceBackup);

                    }
                }
                // Closed explicitly. The using would also close it when it disposes the
                // connection.
                cnn.Close();
            }
        }

        /// <summary>
        /// Writes every pending change in the ResourceBackup table through the caller's connection,
        /// inside the caller's transaction. The adapter picks insert, update or delete for each row
        /// from its RowState. A failure is wrapped in DataMgrException and left to the caller to
        /// roll back.
        /// </summary>
        private void UpdateClientDataSet_ResourceBackupDataTable_Update(SQLiteConnection cnn, UpdateClientDataSet.ResourceBackupDataTable dt)
        {
            SQLiteCommand insertCommand = null;
            SQLiteCommand updateCommand = null;
            SQLiteCommand deleteCommand = null;

            try
            {
                using (insertCommand = new SQLiteCommand())
                {
                    insertCommand.Connection = cnn;
                    insertCommand.CommandType = CommandType.Text;
                    // The SELECT after the INSERT returns the new rowid in a BackupID column, so
                    // the row's temporary key is replaced by the one the database assigned.
                    insertCommand.CommandText = @"INSERT INTO ResourceBackup(BackupUID,ResourceID,Filename,InstallFolder,BackupFolder)
                                  VALUES(@BackupUID,@ResourceID,@Filename,@InstallFolder,@BackupFolder);SELECT last_insert_rowid() AS BackupID;";
                    insertCommand.Parameters.Add("@BackupID", DbType.Int64, 8, "BackupID");
                    // FirstReturnedRecord copies the first row that the insert text returns into
                    // the DataRow, which is how BackupID is updated.
                    insertCommand.UpdatedRowSource = UpdateRowSource.FirstReturnedRecord;
                    // Each parameter is bound by source-column name, so the adapter fills it from
                    // the matching column of every row it processes.
                    insertCommand.Parameters.Add("@BackupUID", DbType.String, 40, "BackupUID");
                    insertCommand.Parameters.Add("@ResourceID", DbType.Int64, 8, "ResourceID");
                    insertCommand.Parameters.Add("@Filename", DbType.String, 256, "Filename");
                    insertCommand.Parameters.Add("@InstallFolder", DbType.String, 256, "InstallFolder");
                    insertCommand.Parameters.Add("@BackupFolder", DbType.String, 256, "BackupFolder");

                    using (updateCommand = new SQLiteCommand())
                    {
                        updateCommand.Connection = cnn;
                        updateCommand.CommandType = CommandType.Text;
                        updateCommand.CommandText = @"Update ResourceBackup 
                                  Set BackupUID = @BackupUID, ResourceID = @ResourceID, Filename = @Filename, InstallFolder = @InstallFolder, BackupFolder = @BackupFolder
                                  Where BackupID = @BackupID";
                        // The key is bound by column name from the row. For this command, that is
                        // the current value of BackupID.
                        updateCommand.Parameters.Add("@BackupID", DbType.Int64, 8, "BackupID");
                        updateCommand.Parameters.Add("@BackupUID", DbType.String, 40, "BackupUID");
                        updateCommand.Parameters.Add("@ResourceID", DbType.Int64, 8, "ResourceID");
                        updateCommand.Parameters.Add("@Filename", DbType.String, 256, "Filename");
                        updateCommand.Parameters.Add("@InstallFolder", DbType.String, 256, "InstallFolder");
                        updateCommand.Parameters.Add("@BackupFolder", DbType.String, 256, "BackupFolder");

                        using (deleteCommand = new SQLiteCommand())
                        {
                            deleteCommand.Connection = cnn;
                            deleteCommand.CommandType = CommandType.Text;
                            deleteCommand.CommandText = "DELETE FROM ResourceBackup WHERE BackupID = @BackupID";
                            // The delete needs only the key. For a deleted row, the adapter reads
                            // it from the row's original values.
                            deleteCommand.Parameters.Add("@BackupID", DbType.Int64, 8, "BackupID");

                            using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter())
                            {
                                dataAdapter.InsertCommand = insertCommand;
                                dataAdapter.UpdateCommand = updateCommand;
                                dataAdapter.DeleteCommand = deleteCommand;
                                // Rows keep their RowState after Update. The caller then accepts
                                // them only after commit, or resets them after a rollback.
                                dataAdapter.AcceptChangesDuringUpdate = false;
                                dataAdapter.Update(dt);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DataMgrException("UpdateClientDataSet_ResourceBackupDataTable_Update(...) Failed.", e);
            }
            finally
            {
                if (insertCommand != null) insertCommand.Dispose();
                if (updateCommand != null) updateCommand.Dispose();
                if (deleteCommand != null) deleteCommand.Dispose();
            }
        }

        /// <summary>
        /// Same pattern as the ResourceBackup save, for ComponentResource rows keyed by ResourceID.
        /// It also writes ResourceState, which QueueUpdateJob never sets.
        /// </summary>
        private void UpdateClientDataSet_ComponentResourceDataTable_Update(SQLiteConnection cnn, UpdateClientDataSet.ComponentResourceDataTable dt)
        {
            SQLiteCommand insertCommand = null;
            SQLiteCommand updateCommand = null;
            SQLiteCommand deleteCommand = null;

            try
            {
                using (insertCommand = new SQLiteCommand())
                {
                    insertCommand.Connection = cnn;
                    insertCommand.CommandType = CommandType.Text;
                    // The returned ResourceID replaces the row's temporary key. ResourceBackup
                    // rows that point at this resource rely on that value when they are saved
                    // after it.
                    insertCommand.CommandText = @"INSERT INTO ComponentResource(ResourceUID,ComponentID,ResourceType,BaseUrl,Filename,LocalFilename,Filesize,SeqNum,ResourceState)
                                  VALUES(@ResourceUID,@ComponentID,@ResourceType,@BaseUrl,@Filename,@LocalFilename,@Filesize,@SeqNum,@ResourceState);SELECT last_insert_rowid() AS ResourceID;";
                    insertCommand.Parameters.Add("@ResourceID", DbType.Int64, 8, "ResourceID");
                    insertCommand.UpdatedRowSource = UpdateRowSource.FirstReturnedRecord;
                    insertCommand.Parameters.Add("@ResourceUID", DbType.String, 40, "ResourceUID");
                    insertCommand.Parameters.Add("@ComponentID", DbType.Int64, 8, "ComponentID");
                    insertCommand.Parameters.Add("@ResourceType", DbType.String, 16, "ResourceType");
                    insertCommand.Parameters.Add("@BaseUrl", DbType.String, 256, "BaseUrl");
                    insertCommand.Parameters.Add("@Filename", DbType.String, 256, "Filename");
                    insertCommand.Parameters.Add("@LocalFilename", DbType.String, 256, "LocalFilename");
                    insertCommand.Parameters.Add("@Filesize", DbType.Int64, 8, "Filesize");
                    insertCommand.Parameters.Add("@SeqNum", DbType.Int64, 8, "SeqNum");
                    insertCommand.Parameters.Add("@ResourceState", DbType.String, 16, "ResourceState");

                    using (updateCommand = new SQLiteCommand())
                    {
                        updateCommand.Connection = cnn;
                        updateCommand.CommandType = CommandType.Text;
                        updateCommand.CommandText = @"Update ComponentResource 
                                  Set ResourceUID = @ResourceUID,ComponentID=@ComponentID,ResourceType=@ResourceType,BaseUrl=@BaseUrl,Filename=@Filename,LocalFilename=@LocalFilename,Filesize=@Filesize,SeqNum=@SeqNum,ResourceState=@ResourceState
                                  Where ResourceID = @ResourceID";
                        updateCommand.Parameters.Add("@ResourceID", DbType.Int64, 8, "ResourceID");
                        updateCommand.Parameters.Add("@ResourceUID", DbType.String, 40, "ResourceUID");
                        updateCommand.Parameters.Add("@ComponentID", DbType.Int64, 8, "ComponentID");
                        updateCommand.Parameters.Add("@ResourceType", DbType.String, 16, "ResourceType");
                        updateCommand.Parameters.Add("@BaseUrl", DbType.String, 256, "BaseUrl");
                        updateCommand.Parameters.Add("@Filename", DbType.String, 256, "Filename");
                        updateCommand.Parameters.Add("@LocalFilename", DbType.String, 256, "LocalFilename");
                        updateCommand.Parameters.Add("@Filesize", DbType.Int64, 8, "Filesize");
                        updateCommand.Parameters.Add("@SeqNum", DbType.Int64, 8, "SeqNum");
                        updateCommand.Parameters.Add("@ResourceState", DbType.String, 16, "ResourceState");

                        using (deleteCommand = new SQLiteCommand())
                        {
                            deleteCommand.Connection = cnn;
                            deleteCommand.CommandType = CommandType.Text;
                            deleteCommand.CommandText = "DELETE FROM ComponentResource WHERE ResourceID = @ResourceID";
                            deleteCommand.Parameters.Add("@ResourceID", DbType.Int64, 8, "ResourceID");

                            // The three commands share the caller's connection, so each statement
                            // runs inside the transaction opened in UpdateClientDataSet_Update.
                            using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter())
                            {
                                dataAdapter.InsertCommand = insertCommand;
                                dataAdapter.UpdateCommand = updateCommand;
                                dataAdapter.DeleteCommand = deleteCommand;
                                dataAdapter.AcceptChangesDuringUpdate = false;
                                dataAdapter.Update(dt);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DataMgrException("UpdateClientDataSet_ComponentResourceDataTable_Update(...) Failed.", e);
            }
            finally
            {
                if (insertCommand != null) insertCommand.Dispose();
                if (updateCommand != null) updateCommand.Dispose();
                if (deleteCommand != null) deleteCommand.Dispose();
            }
        }

        /// <summary>
        /// Same pattern for JobComponent rows keyed by ComponentID. It also carries ComponentState,
        /// which QueueUpdateJob leaves unset.
        /// </summary>
        private void UpdateClientDataSet_JobComponentDataTable_Update(SQLiteConnection cnn, UpdateClientDataSet.JobComponentDataTable dt)
        {
            SQLiteCommand insertCommand = null;
            SQLiteCommand updateCommand = null;
            SQLiteCommand deleteCommand = null;

            try
            {
                using (insertCommand = new SQLiteCommand())
                {
                    insertCommand.Connection = cnn;
                    insertCommand.CommandType = CommandType.Text;
                    // The returned ComponentID becomes the row's key. ComponentResource rows for
                    // this component are saved afterwards and use it.
                    insertCommand.CommandText = @"INSERT INTO JobComponent(JobID,ComponentUID,ComponentType,Name,SeqNum,VersionA,VersionB,Path,ComponentState)
                                  VALUES(@JobID,@ComponentUID,@ComponentType,@Name,@SeqNum,@VersionA,@VersionB,@Path,@ComponentState);SELECT last_insert_rowid() AS ComponentID;";
                    insertCommand.Parameters.Add("@ComponentID", DbType.Int64, 8, "ComponentID");
                    insertCommand.UpdatedRowSource = UpdateRowSource.FirstReturnedRecord;
                    insertCommand.Parameters.Add("@ComponentUID", DbType.String, 40, "ComponentUID");
                    insertCommand.Parameters.Add("@JobID", DbType.Int64, 8, "JobID");
                    insertCommand.Parameters.Add("@ComponentType", DbType.String, 16, "ComponentType");
                    insertCommand.Parameters.Add("@Name", DbType.String, 128, "Name");
                    insertCommand.Parameters.Add("@SeqNum", DbType.Int64, 8, "SeqNum");
                    insertCommand.Parameters.Add("@VersionA", DbType.String, 32, "VersionA");
                    insertCommand.Parameters.Add("@VersionB", DbType.String, 32, "VersionB");
                    insertCommand.Parameters.Add("@Path", DbType.String, 256, "Path");
                    insertCommand.Parameters.Add("@ComponentState", DbType.String, 16, "ComponentState");

                    using (updateCommand = new SQLiteCommand())
                    {
                        updateCommand.Connection = cnn;
                        updateCommand.CommandType = CommandType.Text;
                        updateCommand.CommandText = @"Update JobComponent 
                                  Set JobID=@JobID,ComponentUID=@ComponentUID,ComponentType=@ComponentType,Name=@Name,SeqNum=@SeqNum,VersionA=@VersionA,VersionB=@VersionB,Path=@Path,ComponentState=@ComponentState
                                  Where ComponentID = @ComponentID";
                        updateCommand.Parameters.Add("@ComponentID", DbType.Int64, 8, "ComponentID");
                        updateCommand.Parameters.Add("@ComponentUID", DbType.String, 40, "ComponentUID");
                        updateCommand.Parameters.Add("@JobID", DbType.Int64, 8, "JobID");
                        updateCommand.Parameters.Add("@ComponentType", DbType.String, 16, "ComponentType");
                        updateCommand.Parameters.Add("@Name", DbType.String, 128, "Name");
                        updateCommand.Parameters.Add("@SeqNum", DbType.Int64, 8, "SeqNum");
                        updateCommand.Parameters.Add("@VersionA", DbType.String, 32, "VersionA");
                        updateCommand.Parameters.Add("@VersionB", DbType.String, 32, "VersionB");
                        updateCommand.Parameters.Add("@Path", DbType.String, 256, "Path");
                        updateCommand.Parameters.Add("@ComponentState", DbType.String, 16, "ComponentState");

                        using (deleteCommand = new SQLiteCommand())
                        {
                            deleteCommand.Connection = cnn;
                            deleteCommand.CommandType = CommandType.Text;
                            deleteCommand.CommandText = "DELETE FROM JobComponent WHERE ComponentID = @ComponentID";
                            deleteCommand.Parameters.Add("@ComponentID", DbType.Int64, 8, "ComponentID");

                            using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter())
                            {
                                dataAdapter.InsertCommand = insertCommand;
                                dataAdapter.UpdateCommand = updateCommand;
                                dataAdapter.DeleteCommand = deleteCommand;
                                dataAdapter.AcceptChangesDuringUpdate = false;
                                // Processes inserts, updates and deletes in one call. Any failure
                                // leaves the remaining rows unsent and throws out to the catch
                                // block below.
                                dataAdapter.Update(dt);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DataMgrException("UpdateClientDataSet_JobComponentDataTable_Update(...) Failed.", e);
            }
            finally
            {
                if (insertCommand != null) insertCommand.Dispose();
                if (updateCommand != null) updateCommand.Dispose();
                if (deleteCommand != null) deleteCommand.Dispose();
            }
        }

        /// <summary>
        /// Same pattern for UpdateJob rows keyed by JobID. Unlike QueueUpdateJob, it writes
        /// JobDownloadUID and CreatedDate explicitly.
        /// </summary>
        private void UpdateClientDataSet_UpdateJobDataTable_Update(SQLiteConnection cnn, UpdateClientDataSet.UpdateJobDataTable dt)
        {
            SQLiteCommand insertCommand = null;
            SQLiteCommand updateCommand = null;
            SQLiteCommand deleteCommand = null;

            try
            {
                using (insertCommand = new SQLiteCommand())
                {
                    insertCommand.Connection = cnn;
                    insertCommand.CommandType = CommandType.Text;
                    // The trailing SELECT hands the new rowid back in its JobID column, so
                    // the data set row gets the key the database assigned. Child rows that point
                    // at this job depend on that key being correct before their own tables are
                    // saved.
                    insertCommand.CommandText = @"INSERT INTO UpdateJob(JobUID,JobDownloadUID,JobState,CreatedDate)
                                  VALUES(@JobUID,@JobDownloadUID,@JobState,@CreatedDate);SELECT last_insert_rowid() AS JobID;";
                    insertCommand.Parameters.Add("@JobID", DbType.Int64, 8, "JobID");
                    insertCommand.UpdatedRowSource = UpdateRowSource.FirstReturnedRecord;
                    insertCommand.Parameters.Add("@JobUID", DbType.String, 40, "JobUID");
                    insertCommand.Parameters.Add("@JobDownloadUID", DbType.String, 40, "JobDownloadUID");
                    insertCommand.Parameters.Add("@JobState", DbType.String, 16, "JobState");
                    // CreatedDate is passed as DbType.DateTime, so the row's value is stored as
                    // given.
                    insertCommand.Parameters.Add("@CreatedDate", DbType.DateTime, 8, "CreatedDate");

                    using (updateCommand = new SQLiteCommand())
                    {
                        updateCommand.Connection = cnn;
                        updateCommand.CommandType = CommandType.Text;
                        updateCommand.CommandText = @"Update UpdateJob 
                                  Set JobUID=@JobUID,JobDownloadUID=@JobDownloadUID,JobState=@JobState,CreatedDate=@CreatedDate
                                  Where JobID = @JobID";
                        updateCommand.Parameters.Add("@JobID", DbType.Int64, 8, "JobID");
                        updateCommand.Parameters.Add("@JobUID", DbType.String, 40, "JobUID");
                        updateCommand.Parameters.Add("@JobDownloadUID", DbType.String, 40, "JobDownloadUID");
                        updateCommand.Parameters.Add("@JobState", DbType.String, 16, "JobState");
                        updateCommand.Parameters.Add("@CreatedDate", DbType.DateTime, 8, "CreatedDate");

                        using (deleteCommand = new SQLiteCommand())
                        {
                            deleteCommand.Connection = cnn;
                            deleteCommand.CommandType = CommandType.Text;
                            // The delete matches on JobID alone. Removing a job's component rows
                            // depends on the JobComponent rows being marked deleted in the data
                            // set as well.
                            deleteCommand.CommandText = "DELETE FROM UpdateJob WHERE JobID = @JobID";
                            deleteCommand.Parameters.Add("@JobID", DbType.Int64, 8, "JobID");

                            using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter())
                            {
                                dataAdapter.InsertCommand = insertCommand;
                                dataAdapter.UpdateCommand = updateCommand;
                                dataAdapter.DeleteCommand = deleteCommand;
                                dataAdapter.AcceptChangesDuringUpdate = false;
                                // Called first by UpdateClientDataSet_Update, so every new job has
                                // its database key before any component row is sent.
                                dataAdapter.Update(dt);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new DataMgrException("UpdateClientDataSet_UpdateJobDataTable_Update(...) Failed.", e);
            }
            finally
            {
                if (insertCommand != null) insertCommand.Dispose();
                if (updateCommand != null) updateCommand.Dispose();
                if (deleteCommand != null) deleteCommand.Dispose();
            }
        }

        /// <summary>
        /// Saves all pending changes in ds over one connection and one transaction. Tables go
        /// parent first: jobs, components, resources, backups. This order lets each new child row
        /// carry its parent's real key. On failure, everything is rolled back, inserted rows are
        /// reset so a later call can insert them again, and DataMgrException is thrown.
        /// </summary>
        public void UpdateClientDataSet_Update(UpdateClientDataSet ds)
        {
            using (SQLiteConnection cnn = new SQLiteConnection(SqlConnectionString))
            {
                cnn.Open();
                using (SQLiteTransaction transaction = cnn.BeginTransaction())
                {
                    try
                    {
                        // Constraints are off while keys change from temporary to assigned values,
                        // so mismatches in the middle of a save do not throw. The finally block
                        // turns them back on.
                        ds.EnforceConstraints = false;

                        // The order matters. Swapping these calls would send child rows while
                        // their parent's key is still temporary.
                        UpdateClientDataSet_UpdateJobDataTable_Update(cnn, ds.UpdateJob);
                        UpdateClientDataSet_JobComponentDataTable_Update(cnn, ds.JobComponent);
                        UpdateClientDataSet_ComponentResourceDataTable_Update(cnn, ds.ComponentResource);
                        UpdateClientDataSet_ResourceBackupDataTable_Update(cnn, ds.ResourceBackup);

                        transaction.Commit();
                        // Rows are accepted only once all four tables are stored, so a save that
                        // is rolled back leaves them to be written again by the next one.
                        ds.AcceptChanges();
                    }
                    catch (Exception e)
                    {
                        // The transaction was created by the using above, so it is always present
                        // here. Rollback undoes every table written so far.
                        if (transaction != null)
                            transaction.Rollback();

                        // Rows are not accepted yet, so the next save writes them again. A row
                        // inserted here takes back its temporary key, which its child rows follow,
                        // and is inserted again.
                        foreach (DataTable dt in ds.Tables)
                        {
                            // Each table needs a single-column primary key here, and PrimaryKey[0]
                            // throws if a table has none. The filter is compared against original
                            // values, so it finds rows whose key was temporary (negative) before
                            // the save. For example, a job added with JobID -1 that was given 57
                            // before a later table failed is selected here.
                            foreach (DataRow row in dt.Select(dt.PrimaryKey[0].ColumnName + " < 0", null, DataViewRowState.ModifiedOriginal))
                            {
                                // Copies the original key back. In the example, JobID goes from 57
                                // back to -1, and child rows referring to it follow.
                                row[dt.PrimaryKey[0]] = row[dt.PrimaryKey[0], DataRowVersion.Original];
                                // SetAdded works only on an Unchanged row, so the row is accepted
                                // first. That also makes -1 its original value.
                                row.AcceptChanges();
                                // Marks the row as new again, so the next save sends it to the
                                // insert command rather than the update command.
                                row.SetAdded();
                            }
                        }

                        // The caller sees DataMgrException, with the table method's exception as
                        // the inner exception.
                        throw new DataMgrException("UpdateClientDataSet_Update(...) Failed - Transaction rolled back.", e);
                    }
                    finally
                    {
                        // Runs on success and failure. Turning constraints back on makes the data
                        // set check its rows against its constraints again.
                        ds.EnforceConstraints = true;
                    }
                }
           
                // Closed explicitly once the transaction block has ended. The using also disposes
                // the connection.
                cnn.Close();
            }
        }
    }
}
