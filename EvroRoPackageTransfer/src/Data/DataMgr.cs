/*
 * Loads and saves the Package table of the typed dataset through SQLite, using one process-wide
 * instance that holds the connection string. Reads go from PackageTransferManagerDataSet_Get to
 * PackageDataTable_Get, which builds a SELECT, and then to commandFillDataTable, which opens its
 * own short-lived connection and loads the rows. Writes go from
 * PackageTransferManagerDataSet_Update, which opens a connection and a transaction, to
 * PackageDataTable_Update, which runs insert, update and delete commands through a data adapter.
 * Changes are accepted in memory only after the commit succeeds. SqlConnectionString must be set
 * before either path is used, and failures surface as DataMgrException.
 */
using System;
using System.Data;
using System.Data.SQLite;


namespace EvroRo.PackageTransfer.Data
{
    public sealed class DataMgr 
    {
        /// <summary>
        /// Null until a caller assigns it. Both the read path and the write path build their
        /// connections from this value.
        /// </summary>
        private string sqlConnString = null;
        
        #region Singleton Instance
        
        /// <summary>
        /// Created eagerly when the type is first used. The private constructor below keeps this
        /// the only instance, so every caller shares one connection string.
        /// </summary>
        private static DataMgr instance = new DataMgr();
        
        private DataMgr() {}
        
        /// <summary>
        /// Not synchronized. Assigning it changes the target database for every later read and
        /// write in the process; TransferManager.Initialize is the caller that sets it.
        /// </summary>
        public string SqlConnectionString
        {
        	get { return sqlConnString; }
        	set { sqlConnString = value; }
        }
        
        /// <summary>
        /// Gets the singleton instance
        /// </summary>
        public static DataMgr Instance
        {
            get { return instance; }
        }

        #endregion

        #region Queries and Commands
        /// <summary>
        /// Obtains the Rows for the Query: PackageDataTable_Get
        /// </summary>
        /// <param name="dt">PackageDataTable</param>
        public void PackageDataTable_Get(PackageTransferManagerDataSet.PackageDataTable dt)
        {
            // The command is created without a connection; commandFillDataTable attaches and
            // detaches one around execution.
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandType = System.Data.CommandType.Text;
                // Reads every column, including the PackageID key, with no filter, so the whole
                // Package table is brought into memory on each load.
                cmd.CommandText = "Select  " +
				 "PackageID," +
				 "PackageUID," +
				 "JobBITSUID," +
				 "ProductUID," +
				 "JobSource," +
				 "JobState," +
				 "JobName," +
				 "JobProgress," +
				 "JobError," +
				 "PackageType," +
				 "PackageMetadata," +
				 "PackageSourceBase," +
				 "PackageSource," +
				 "PackageDestinationBase," +
				 "PackageDestination," +
				 "CreatedDate " +
			"From " +
			"Package" +
			""
				;
                commandFillDataTable(cmd, dt);
            }
        }

        /// <summary>
        /// Obtains the Rows for the Query: PackageTransferManager_Get
        /// </summary>
        /// <param name="ds">PackageTransferManagerDataSet</param>
        public void PackageTransferManagerDataSet_Get(PackageTransferManagerDataSet ds)
        {
            try
            {
                // Any failure here arrives already wrapped by commandFillDataTable, so callers see
                // a DataMgrException nested inside another DataMgrException.
                PackageDataTable_Get(ds.Package);
            }
            catch (Exception e)
            {
                throw new DataMgrException("PackageTransferManagerDataSet_Get(...) Failed.", e);
            }
        }

        /// <summary>
        /// Expects cnn to be open and inside the transaction begun by
        /// PackageTransferManagerDataSet_Update; the commands are bound to that connection and
        /// disposed before returning.
        /// </summary>
        private void PackageDataTable_Update(SQLiteConnection cnn, PackageTransferManagerDataSet.PackageDataTable dt)
        {
            SQLiteCommand insertCmd = null;
            SQLiteCommand updateCmd = null;
            SQLiteCommand deleteCmd = null;

            try
            {
                #region Setup
				if (insertCmd == null)
                {
                    insertCmd = new SQLiteCommand();
                    insertCmd.Connection = cnn;
                    insertCmd.CommandType = System.Data.CommandType.Text;
                    // PackageID is left out of the column list, so SQLite assigns the rowid. The
                    // trailing SELECT returns that id as PackageID, and FirstReturnedRecord then
                    // copies it into the DataRow in place of its in-memory key.
                    insertCmd.CommandText = "INSERT INTO Package(PackageUID,JobBITSUID,ProductUID,JobSource,JobState,JobName,JobProgress,JobError,PackageType,PackageMetadata,PackageSourceBase,PackageSource,PackageDestinationBase,PackageDestination,CreatedDate) VALUES(@PackageUID,@JobBITSUID,@ProductUID,@JobSource,@JobState,@JobName,@JobProgress,@JobError,@PackageType,@PackageMetadata,@PackageSourceBase,@PackageSource,@PackageDestinationBase,@PackageDestination,@CreatedDate);SELECT last_insert_rowid() as PackageID;";
					insertCmd.Parameters.Add("@PackageID", System.Data.DbType.Int64, 8, "PackageID");
insertCmd.Parameters.Add("@PackageUID", System.Data.DbType.String, 36, "PackageUID");
insertCmd.Parameters.Add("@JobBITSUID", System.Data.DbType.String, 36, "JobBITSUID");
insertCmd.Parameters.Add("@ProductUID", System.Data.DbType.String, 36, "ProductUID");
insertCmd.Parameters.Add("@JobSource", System.Data.DbType.String, 16, "JobSource");
insertCmd.Parameters.Add("@JobState", System.Data.DbType.String, 16, "JobState");
insertCmd.Parameters.Add("@JobName", System.Data.DbType.String, 128, "JobName");
insertCmd.Parameters.Add("@JobProgress", System.Data.DbType.Int64, 8, "JobProgress");
insertCmd.Parameters.Add("@JobError", System.Data.DbType.String, 512, "JobError");
insertCmd.Parameters.Add("@PackageType", System.Data.DbType.String, 16, "PackageType");
insertCmd.Parameters.Add("@PackageMetadata", System.Data.DbType.String, -1, "PackageMetadata");
insertCmd.Parameters.Add("@PackageSourceBase", System.Data.DbType.String, 512, "PackageSourceBase");
insertCmd.Parameters.Add("@PackageSource", System.Data.DbType.String, 256, "PackageSource");
insertCmd.Parameters.Add("@PackageDestinationBase", System.Data.DbType.String, 512, "PackageDestinationBase");
insertCmd.Parameters.Add("@PackageDestination", System.Data.DbType.String, 256, "PackageDestination");
// CreatedDate is bound only on insert; the UPDATE below does not touch it, so the creation time
// stays as first written.
insertCmd.Parameters.Add("@CreatedDate", System.Data.DbType.DateTime, 8, "CreatedDate");
					insertCmd.UpdatedRowSource = System.Data.UpdateRowSource.FirstReturnedRecord;
				}

				if (updateCmd == null)
                {
                    updateCmd = new SQLiteCommand();
                    updateCmd.Connection = cnn;
                    updateCmd.CommandType = System.Data.CommandType.Text;
                    // Rewrites every column except PackageID and CreatedDate, matching the row by
                    // its PackageID.
                    updateCmd.CommandText = "UPDATE " +
						 "Package Set PackageUID=@PackageUID,JobBITSUID=@JobBITSUID,ProductUID=@ProductUID,JobSource=@JobSource,JobState=@JobState,JobName=@JobName,JobProgress=@JobProgress,JobError=@JobError,PackageType=@PackageType,PackageMetadata=@PackageMetadata,PackageSourceBase=@PackageSourceBase,PackageSource=@PackageSource,PackageDestinationBase=@PackageDestinationBase,PackageDestination=@PackageDestination " +
						"WHERE PackageID=@PackageID";
					updateCmd.Parameters.Add("@PackageID", System.Data.DbType.Int64, 8, "PackageID");
updateCmd.Parameters.Add("@PackageUID", System.Data.DbType.String, 36, "PackageUID");
updateCmd.Parameters.Add("@JobBITSUID", System.Data.DbType.String, 36, "JobBITSUID");
updateCmd.Parameters.Add("@ProductUID", System.Data.DbType.String, 36, "ProductUID");
updateCmd.Parameters.Add("@JobSource", System.Data.DbType.String, 16, "JobSource");
updateCmd.Parameters.Add("@JobState", System.Data.DbType.String, 16, "JobState");
updateCmd.Parameters.Add("@JobName", System.Data.DbType.String, 128, "JobName");
updateCmd.Parameters.Add("@JobProgress", System.Data.DbType.Int64, 8, "JobProgress");
updateCmd.Parameters.Add("@JobError", System.Data.DbType.String, 512, "JobError");
updateCmd.Parameters.Add("@PackageType", System.Data.DbType.String, 16, "PackageType");
updateCmd.Parameters.Add("@PackageMetadata", System.Data.DbType.String, -1, "PackageMetadata");
updateCmd.Parameters.Add("@PackageSourceBase", System.Data.DbType.String, 512, "PackageSourceBase");
updateCmd.Parameters.Add("@PackageSource", System.Data.DbType.String, 256, "PackageSource");
updateCmd.Parameters.Add("@PackageDestinationBase", System.Data.DbType.String, 512, "PackageDestinationBase");
updateCmd.Parameters.Add("@PackageDestination", System.Data.DbType.String, 256, "PackageDestination");
					updateCmd.UpdatedRowSource = System.Data.UpdateRowSource.FirstReturnedRecord;
				}

				if (deleteCmd == null)
                {
                    deleteCmd = new SQLiteCommand();
                    deleteCmd.Connection = cnn;
                    deleteCmd.CommandType = System.Data.CommandType.Text;
                    // A row removed in memory is deleted from the database by its key alone.
                    deleteCmd.CommandText = "DELETE FROM Package Where PackageID=@PackageID";
					deleteCmd.Parameters.Add("@PackageID", System.Data.DbType.Int64, 8, "PackageID");
				}


                #endregion

                #region Execute Commands

                // For each row, the adapter picks the command by row state: Added uses insert,
                // Modified uses update, Deleted uses delete, and Unchanged rows are skipped.
                using (SQLiteDataAdapter da = new SQLiteDataAdapter())
                {
					// Rows keep their pending state until the caller's transaction commits, so a
					// rolled-back commit leaves them to be written again by the next one.
					da.AcceptChangesDuringUpdate = false;
                    da.InsertCommand = insertCmd;
                    da.UpdateCommand = updateCmd;
                    da.DeleteCommand = deleteCmd;
                    // Sends one command per row. Batching requires UpdatedRowSource to be None or
                    // OutputParameters, which would stop the returned rowid from reaching each
                    // inserted row.
                    da.UpdateBatchSize = 1;
                    // An update or delete that affects no database row raises a concurrency
                    // exception. Here it is wrapped and, in the caller, rolls back the whole
                    // transaction.
                    da.Update(dt);
                }

                #endregion
            }
            catch (Exception e)
            {
                throw new DataMgrException("PackageDataTable_Update(...) Failed.", e);
            }
            finally
            {
                // Only the commands are disposed here; the connection belongs to the caller.
                if (insertCmd != null)
                    insertCmd.Dispose();
                if (updateCmd != null)
                    updateCmd.Dispose();
                if (deleteCmd != null)
                    deleteCmd.Dispose();
            }
        }



        /// <summary>
        /// Commits all changes of a Typed Dataset to the backing store.
        /// </summary>
        /// <param name="ds">PackageTransferManagerDataSet</param>
        public void PackageTransferManagerDataSet_Update(PackageTransferManagerDataSet ds)
        {
            // A fresh connection is opened for each save and closed when it ends.
            using (SQLiteConnection cnn = new SQLiteConnection(this.SqlConnectionString))
            {
                cnn.Open();
                // All inserts, updates and deletes of one save share this transaction, so they
                // either all persist or none do.
                using (SQLiteTransaction transaction = cnn.BeginTransaction())
                {
                    try
                    {
                        PackageDataTable_Update(cnn, ds.Package);
                        // Commit comes before AcceptChanges. Accepting first would mark rows clean
                        // even when the commit then fails, and their edits would never be written.
                        transaction.Commit();
                        // Deleted rows leave the table, and Added or Modified rows become
                        // Unchanged, keeping the ids the inserts returned.
                        ds.Package.AcceptChanges();
                    }
                    catch (Exception e)
                    {
                        // The rows are not accepted yet, so the next commit writes them again; a row
                        // inserted here takes back its temporary key and is inserted again.
                        transaction.Rollback();
                        // The filter is evaluated against the original values of Modified rows, so
                        // it finds rows whose key was still negative before this save's insert.
                        // For example, original -1 and current 7 after the insert. RejectChanges
                        // restores -1 but leaves the row Unchanged, and SetAdded, which is only
                        // allowed on Unchanged rows, marks it for insertion again.
                        foreach (DataRow row in ds.Package.Select("PackageID < 0", null, DataViewRowState.ModifiedOriginal))
                        {
                            row.RejectChanges();
                            row.SetAdded();
                        }
                        // The in-memory rows are restored before the error propagates, so the
                        // caller can call Commit again.
                        throw new DataMgrException("PackageTransferManagerDataSet_Update(...) Failed - Transaction Rolled Back.", e);
                    }
                }
            }
        }
	


        /// <summary>
        /// Executes a SQL command, and Fills a DataTable the results.
        /// </summary>
        /// <param name="cmd">The SQLiteCommand to execute. *This parameter will be modified to align with the active connection*</param>
        /// <param name="datatable">The DataTable to fill.</param>
        private void commandFillDataTable(SQLiteCommand cmd, System.Data.DataTable datatable)
        {
            // The connection lives only for this one query and is disposed when the using block
            // ends.
            using (SQLiteConnection cnn = new SQLiteConnection())
            {
                try
                {
                    cnn.ConnectionString = this.SqlConnectionString;
                    // This changes the caller's command object; the connection is cleared again
                    // after a successful read.
                    cmd.Connection = cnn;
                    cnn.Open();
					
					using(SQLiteDataReader reader = cmd.ExecuteReader())
					{
						// An empty result leaves the table untouched. Otherwise OverwriteChanges
						// matches rows by primary key and replaces both current and original
						// values, discarding any pending local edits to those rows. Rows absent
						// from the result stay in the table.
						if (reader.HasRows)
						{
							datatable.Load(reader, LoadOption.OverwriteChanges);
						}
					}

                    cmd.Connection = null;
                }
                catch (Exception e)
                {
                    // The wrapped exception's message is the connection string, and the real cause
                    // is in the inner exception.
                    throw new DataMgrException(cnn.ConnectionString, e);
                }
            }
        }

        #endregion
    }
}
