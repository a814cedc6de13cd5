/*
 * Provides SQLite data access for lesson plans, products, curricula, activities, modules and
 * training records through one shared instance. Each public DDM_ method builds a parameterized
 * SQLiteCommand and hands it to one of three private runners. CommandFillDataTable loads query
 * rows into a caller's DataTable, CommandExecuteInsert runs inserts, updates and deletes inside a
 * transaction, and CommandExecuteScaler returns a single value such as a new row ID. Every runner
 * opens a new connection from the base class's SqlConnectionString, binds it to the command and
 * detaches it after success, so no connection outlives a call. The static CreateDatabase uses its
 * own connection built from a file path and needs no instance.
 */
using System;
using System.Collections.Generic;
using Galtalio.Desktop.Data;
using System.Data.SQLite;
using System.Data;
using System.IO;
using Galtalio.Desktop.Logging;
using Galtalio.Desktop.Utils;
using System.Linq;
using System.Collections;

namespace EvroRo.Data
{
    /// <summary>
    /// Singleton implementation Instatiation class ...
    /// </summary>
    public class DataMgrSqliteCTV : DesktopDataMgrSqlite, IDataMgrCTV
    {
        /// <summary>
        /// Holds the single shared instance. It is volatile so that a thread reading it outside the
        /// lock in Instance sees a fully published object rather than a stale null or a partly
        /// built one.
        /// </summary>
        private static volatile DataMgrSqliteCTV _instance;

        /// <summary>
        /// Uses double-checked locking: the outer null test skips the lock once the instance
        /// exists, so later reads cost no locking.
        /// </summary>
        public static DataMgrSqliteCTV Instance
        {

            get
            {
                if (_instance == null)
                {

                    lock (_syncRoot)
                    {

                        // The second test under _syncRoot stops two threads that both saw null
                        // outside the lock from each building an instance.
                        if (_instance == null)
                        {
                            _instance = new DataMgrSqliteCTV();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Loads one user's lesson plan rows ordered by curriculum, then activity sort key, then
        /// module sort key, so a caller can group them in that nesting without sorting again.
        /// </summary>
        public void DDM_GetLessonPlan(int userid, DataTable plan)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = @"select * from LessonPlanView 
                            where UserID = @UserID
                            Order by CurriculumID,ActivitySort,ModuleSort;";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@UserID", userid);

                CommandFillDataTable(cmd, plan);
            }
        }

        /// <summary>
        /// Reads the listed Product columns, ProductID included, with no filter, so every product
        /// row is returned.
        /// </summary>
        public void DDM_GetProducts(DataTable products)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = @"Select ProductID, ProductUID, Name, Description, Path, Version, License, Status, Reportable, Note from Product";
                cmd.CommandType = CommandType.Text;

                CommandFillDataTable(cmd, products);
            }
        }

        /// <summary>
        /// Inserts a product, stamps Updated with the current time converted to UTC, and returns
        /// the new ProductID, or -1 when no value comes back.
        /// </summary>
        public int DDM_SetProduct(string ProductUID, string Name, string Description, string Path, string Version, string License, int Status, int Reportable, string Note)
        {
            Int32 value = -1;
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandType = CommandType.Text;
                // The trailing select runs on the same connection as the insert, which
                // last_insert_rowid needs because it reports the last row inserted on that
                // connection. ExecuteScalar returns that ID as the first value of the first result
                // row.
                cmd.CommandText = @"Insert into Product (ProductUID,Name,Description,Path,Version,License,Status,Reportable,Note,Updated)
                           Values (@ProductUID,@Name,@Description,@Path,@Version,@License,@Status,@Reportable,@Note,datetime(@Updated,'utc')); 
                           Select last_insert_rowid();";
                cmd.Parameters.AddWithValue("@ProductUID", ProductUID);
                cmd.Parameters.AddWithValue("@Name", Name);
                cmd.Parameters.AddWithValue("@Description", Description);
                cmd.Parameters.AddWithValue("@Path", Path);
                cmd.Parameters.AddWithValue("@Version", Version);
                cmd.Parameters.AddWithValue("@License", License);
                cmd.Parameters.AddWithValue("@Status", Status);
                cmd.Parameters.AddWithValue("@Reportable", Reportable);
                cmd.Parameters.AddWithValue("@Note", Note);
                // DateTime.Now is local time. The SQLite 'utc' modifier treats it as local and
                // shifts it to UTC, so at UTC+2 a local 14:00 is stored as 12:00.
                cmd.Parameters.AddWithValue("@Updated", DateTime.Now);

                object result = CommandExecuteScaler(cmd);
                // Convert.ToInt32 narrows the 64-bit row ID and throws an OverflowException if the
                // ID is above Int32.MaxValue.
                if (result != null)
                    return Convert.ToInt32(result);
            }

            return value;

        }

        /// <summary>
        /// With Delete true, removes every UserCurricula row of the user, whatever CurriculumID and
        /// AssignorID hold. Otherwise inserts one assignment row.
        /// </summary>
        public void DDM_SetUserCurriculum(int UserID, int CurriculumID, int AssignorID, bool Delete)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@UserID", UserID);
                if (Delete)
                {
                    cmd.CommandText = @"Delete from UserCurricula where UserID = @UserID;";
                }
                else
                {
                    cmd.CommandText = @"Insert into UserCurricula (UserCurriculaUID,UserID,CurriculumID,AssignorID)
                        Values (@UserCurriculaUID, @UserID, @CurriculumID, @AssignorID);";
                    cmd.Parameters.AddWithValue("@CurriculumID", CurriculumID);
                    cmd.Parameters.AddWithValue("@AssignorID", AssignorID);
                    // A new GUID is made per call, so repeated calls with the same user and
                    // curriculum add separate rows unless the table's own constraints reject them.
                    cmd.Parameters.AddWithValue("@UserCurriculaUID", Guid.NewGuid().ToString());
                }
                CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// Updates the editable fields of an existing product by ProductID and restamps Updated in
        /// UTC; Name, Description, Path and ProductUID keep their values. An ID that matches no row
        /// changes nothing and raises no error.
        /// </summary>
        public void DDM_SetProductStatus(int ProductID, string Version, string License, int Status, int Reportable, string Note)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"Update Product set Version = @Version, License = @License, Status = @Status,
                            Reportable = @Reportable, Note = @Note, Updated = datetime(@Updated,'utc')
                            Where ProductID = @ProductID;";
                cmd.Parameters.AddWithValue("@Version", Version);
                cmd.Parameters.AddWithValue("@License", License);
                cmd.Parameters.AddWithValue("@Status", Status);
                cmd.Parameters.AddWithValue("@Reportable", Reportable);
                cmd.Parameters.AddWithValue("@Note", Note);
                cmd.Parameters.AddWithValue("@Updated", DateTime.Now);
                cmd.Parameters.AddWithValue("@ProductID", ProductID);

                CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// Removes one product by ID in its own transaction; an ID with no row changes nothing.
        /// </summary>
        public void DDM_DeleteProduct(int ProductID)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"Delete from Product Where ProductID = @ProductID;";
                cmd.Parameters.AddWithValue("@ProductID", ProductID);
                CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// Loads certificate rows whose Date lies in the inclusive range from start to end, newest
        /// first. A userid of zero or less drops the user filter, so every user's rows in the range
        /// are returned.
        /// </summary>
        public void DDM_GetPrintCertView(DataTable results, DateTime start, DateTime end, int userid)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                // Both bounds pass through the 'utc' modifier, so they are read as local times and
                // compared against stored UTC values.
                cmd.CommandText = @"select * from PrintCertView where Date >= datetime(@Start,'utc') and Date <= datetime(@End,'utc')";
                if (userid > 0)
                {
                    cmd.CommandText += " and UserID = @UserID";
                    cmd.Parameters.AddWithValue("@UserID", userid);
                }
                // ORDER BY is appended after the optional user filter so the clauses stay in valid
                // SQL order.
                cmd.CommandText += " Order by Date DESC";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@Start", start);
                cmd.Parameters.AddWithValue("@End", end);

                CommandFillDataTable(cmd, results);
            }
        }

        /// <summary>
        /// Inserts one training record with a fresh GUID as RecordUID. CompletedDate is read as
        /// local time and stored in UTC, like the other timestamps here.
        /// </summary>
        public void DDM_SetTrainingRecord(int TraineeID, int CompetentPersonID, string Activity, string Description, string Location, int Duration, string Score, DateTime CompletedDate, int CreatorID)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"Insert into TrainingRecords (RecordUID,TraineeID,CompetentPersonID,Activity,Description,Location,Duration,Score,CompletedDate,CreatorID) Values (@RecordUID,@TraineeID,@CompetentPersonID,@Activity,@Description,@Location,@Duration,@Score,datetime(@CompletedDate,'utc'),@CreatorID);";
                cmd.Parameters.AddWithValue("@RecordUID", System.Guid.NewGuid().ToString());
                cmd.Parameters.AddWithValue("@TraineeID", TraineeID);
                cmd.Parameters.AddWithValue("@CompetentPersonID", CompetentPersonID);
                cmd.Parameters.AddWithValue("@Activity", Activity);
                cmd.Parameters.AddWithValue("@Description", Description);
                cmd.Parameters.AddWithValue("@Location", Location);
                cmd.Parameters.AddWithValue("@Duration", Duration);
                cmd.Parameters.AddWithValue("@Score", Score);
                cmd.Parameters.AddWithValue("@CompletedDate", CompletedDate);
                cmd.Parameters.AddWithValue("@CreatorID", CreatorID);
                CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// Follows the same range, ordering and userid rules as DDM_GetPrintCertView, but filters
        /// on CompletedDate and on TraineeID. Here userid selects the trainee, not the creator or
        /// the competent person.
        /// </summary>
        public void DDM_GetTrainingRecords(DataTable records, DateTime start, DateTime end, int userid)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = @"select * from TrainingRecords where CompletedDate >= datetime(@Start,'utc') and CompletedDate <= datetime(@End,'utc')";
                if (userid > 0)
                {
                    cmd.CommandText += " and TraineeID = @UserID";
                    cmd.Parameters.AddWithValue("@UserID", userid);
                }
                cmd.CommandText += " Order by CompletedDate DESC";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@Start", start);
                cmd.Parameters.AddWithValue("@End", end);

                CommandFillDataTable(cmd, records);
            }
        }

        /// <summary>
        /// Deletes a single training record by RecordID in its own transaction.
        /// </summary>
        public void DDM_DeleteTrainingRecord(int RecordID)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"Delete from TrainingRecords Where RecordID = @RecordID;";
                cmd.Parameters.AddWithValue("@RecordID", RecordID);
                CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// Returns the distinct values of one column of one table as strings. Sorting happens in
        /// SQLite on the stored values, so numbers stored as numbers sort numerically before being
        /// turned into text.
        /// </summary>
        public IList<string> DDM_GetUniqueColumnInfo(string table, string column)
        {
            IList<string> list = new List<string>();
            using (DataTable datatable = new DataTable())
            {
                // The preset column has the same name the SELECT returns, so DataTable.Load fills
                // this column instead of adding another.
                datatable.Columns.Add(column);
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    // Identifiers cannot be bound as parameters, so both names are quoted and
                    // spliced into the text. A name that matches no table or column makes the
                    // command fail with a DataMgrException.
                    cmd.CommandText = "Select DISTINCT " + QuoteIdentifier(column) + " from " + QuoteIdentifier(table) + " order by 1 ASC";
                    cmd.CommandType = CommandType.Text;
                    CommandFillDataTable(cmd, datatable);
                    // Rows are read by position, so only the first column is used.
                    list = (from t in datatable.Rows.Cast<DataRow>() select t[0].ToString()).ToList();
                }  
            }

            return list;
        }

        /// <summary>
        /// Loads the combined training view in the inclusive range, sorted by user name, then user
        /// ID to keep apart users with the same name, then date ascending. A userid of zero or less
        /// means all users.
        /// </summary>
        public void DDM_GetUserCombinedTrainingView(DataTable records, DateTime start, DateTime end, int userid)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = @"select * from UserCombinedTrainingView where Date >= datetime(@Start,'utc') and Date <= datetime(@End,'utc')";
                if (userid > 0)
                {
                    cmd.CommandText += " and UserID = @UserID";
                    cmd.Parameters.AddWithValue("@UserID", userid);
                }
                cmd.CommandText += " Order by UserFullName,UserID,Date";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@Start", start);
                cmd.Parameters.AddWithValue("@End", end);

                CommandFillDataTable(cmd, records);
            }
        }

        /// <summary>
        /// Returns the IDs of users who have session results, training records, or both.
        /// </summary>
        public IList<int> DDM_GetUserIDsWithTraining()
        {
            IList<int> list = new List<int>();
            using (DataTable datatable = new DataTable())
            {
                // UNION takes its column name from the first SELECT, UserID, so the loaded values
                // land in this preset column.
                datatable.Columns.Add("UserID");
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    // UNION, unlike UNION ALL, removes duplicates, so a user present in both
                    // tables appears once.
                    cmd.CommandText = @"select distinct UserID from SessionResults
                              union
                              select distinct TraineeID from TrainingRecords";
                    cmd.CommandType = CommandType.Text;
                    CommandFillDataTable(cmd, datatable);
                    // Values arrive in an untyped, string-valued column, and Convert.ToInt32
                    // parses them. A NULL ID in either table makes the conversion throw.
                    list = (from t in datatable.Rows.Cast<DataRow>() select Convert.ToInt32(t[0])).ToList();
                }
            }

            return list;
        }

        /// <summary>
        /// Inserts a curriculum under the caller's GUID and returns the new CurriculumID from
        /// last_insert_rowid, or -1 when no value comes back.
        /// </summary>
        public int DDM_SetCurriculum(string name, string description, string guid, int isassignable)
        {
            Int32 value = -1;

            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = "INSERT INTO Curriculum ( CurriculumUID, Name, Description, IsAssignable ) Values ( @CurriculumUID, @Name, @Description, @IsAssignable ); Select last_insert_rowid();";
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SQLiteParameter("CurriculumUID", guid));
                cmd.Parameters.Add(new SQLiteParameter("Name", name));
                cmd.Parameters.Add(new SQLiteParameter("Description", description));
                cmd.Parameters.Add(new SQLiteParameter("IsAssignable", isassignable));

                object result = CommandExecuteScaler(cmd);
                if (result != null)
                    return Convert.ToInt32(result);
            }

            return value;
        }

        /// <summary>
        /// Inserts an activity under the caller's GUID and returns its new row ID, using the same
        /// insert-then-select pattern as DDM_SetCurriculum.
        /// </summary>
        public int DDM_SetActivity(string name, string description, string guid)
        {
            Int32 value = -1;

            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = "INSERT INTO Activity ( ActivityUID, Name, Description ) Values ( @ActivityUID, @Name, @Description ); Select last_insert_rowid();";
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SQLiteParameter("ActivityUID", guid));
                cmd.Parameters.Add(new SQLiteParameter("Name", name));
                cmd.Parameters.Add(new SQLiteParameter("Description", description));

                object result = CommandExecuteScaler(cmd);
                if (result != null)
                    return Convert.ToInt32(result);
            }

            return value;
        }

        /// <summary>
        /// Inserts a module with its URL, duration, expiry and owner IDs and returns the new
        /// ModuleID. Width and height are stored separately through DDM_SetModuleDimensions.
        /// </summary>
        public int DDM_SetModule(string name, string description, string url, int duration, int expirationDays, int supervisorID, int productID, string guid)
        {
            Int32 value = -1;

            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = "INSERT INTO Module ( ModuleUID, Name, Description, URL, Duration, ExpirationDays, SupervisorID, ProductID ) Values ( @ModuleUID, @Name, @Description, @URL, @Duration, @ExpirationDays, @SupervisorID, @ProductID ); Select last_insert_rowid();";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SQLiteParameter("ModuleUID", guid));
                cmd.Parameters.Add(new SQLiteParameter("Name", name));
                cmd.Parameters.Add(new SQLiteParameter("Description", description));
                cmd.Parameters.Add(new SQLiteParameter("URL", url));
                cmd.Parameters.Add(new SQLiteParameter("Duration", duration));
                cmd.Parameters.Add(new SQLiteParameter("ExpirationDays", expirationDays));
                cmd.Parameters.Add(new SQLiteParameter("SupervisorID", supervisorID));
                cmd.Parameters.Add(new SQLiteParameter("ProductID", productID));

                object result = CommandExecuteScaler(cmd);
                if (result != null)
                    return Convert.ToInt32(result);
            }

            return value;

        }

        /// <summary>
        /// Loads every module with two extra columns, Width and Height, read from its INTERNAL
        /// ModuleProperties rows; a module without such a row gets NULL there. A scalar subquery
        /// yields only one value, and DDM_SetModuleDimensions keeps one row per name by deleting
        /// before it inserts.
        /// </summary>
        public void DDM_GetModules(DataTable modules)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = @"
select 
*,
(select mpw.Value from ModuleProperties as mpw where mpw.ModuleID = Module.ModuleID and TypeName = 'INTERNAL' and Name = 'Width') as Width,
(select mph.Value from ModuleProperties as mph where mph.ModuleID = Module.ModuleID and TypeName = 'INTERNAL' and Name = 'Height') as Height
from Module
";
                cmd.CommandType = CommandType.Text;

                CommandFillDataTable(cmd, modules);
            }
        }

        /// <summary>
        /// Stores width and height as two INTERNAL ModuleProperties rows, each written by a
        /// delete-then-insert. Each pair runs in its own transaction, so a failure on Height leaves
        /// the new Width in place.
        /// </summary>
        public void DDM_SetModuleDimensions(int moduleid, string width, string height)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = @"Delete From ModuleProperties where ModuleID = @ModuleID and TypeName = 'INTERNAL' and Name = @Name; Insert into ModuleProperties (PropertyUID,ModuleID,TypeName,Name,Value) Values (@PropertyUID,@ModuleID,'INTERNAL',@Name,@Value); ";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SQLiteParameter("@PropertyUID", Guid.NewGuid().ToString()));
                cmd.Parameters.Add(new SQLiteParameter("@ModuleID", moduleid));
                cmd.Parameters.Add(new SQLiteParameter("@Name", "Width"));
                cmd.Parameters.Add(new SQLiteParameter("@Value", width));
                CommandExecuteInsert(cmd);

                // Clearing and re-adding all four parameters gives the Height row its own new
                // PropertyUID instead of reusing the one given to Width.
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SQLiteParameter("@PropertyUID", Guid.NewGuid().ToString()));
                cmd.Parameters.Add(new SQLiteParameter("@ModuleID", moduleid));
                cmd.Parameters.Add(new SQLiteParameter("@Name", "Height"));
                cmd.Parameters.Add(new SQLiteParameter("@Value", height));
                CommandExecuteInsert(cmd);
            }
        }

        public void DDM_SetTableColumnName(int id, string table, string value)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = "Update " + QuoteIdentifier(table) + " set Name = @Name where " + QuoteIdentifier(table + "ID") + " = @ID";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SQLiteParameter("@ID", id));
                cmd.Parameters.Add(new SQLiteParameter("@Name", value));
                CommandExecuteInsert(cmd);
            }
        }

        /// <summary>
        /// Finds a curriculum that contains a module of the given product by joining module to
        /// activity to curriculum. When several match, the highest CurriculumID wins.
        /// </summary>
        public int DDM_GetCurriculumIDByProductID(int productID)
        {
            Int32 value = -1;
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.CommandText = @"
select Max(CA.CurriculumID) as CurriculumID
From Module as M
Join ActivityModules as AM on AM.ModuleID = M.ModuleID
Join CurriculumActivities as CA on CA.ActivityID = AM.ActivityID
Where M.ProductID = @ProductID;";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SQLiteParameter("@ProductID", productID));

                object result = CommandExecuteScaler(cmd);
                // Max over no rows yields one row holding NULL, which arrives as DBNull rather
                // than null. Both are checked, and in that case the method returns -1.
                if (result != null && result != DBNull.Value)
                    return Convert.ToInt32(result);
            }

            return value;

        }

        /// <summary>
        /// A fresh install has no database yet: it is made at path from the schema script, in one
        /// transaction.
        /// </summary>
        public static void CreateDatabase(string path, string schemaFile)
        {
            // Any existing file, even an empty one, counts as a database and is left alone.
            if (File.Exists(path))
                return;

            // CreateDirectory makes every missing folder on the path and does nothing for folders
            // that already exist.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            // Opening the connection creates the database file, so the file exists from this point
            // even if the script later fails.
            using (SQLiteConnection cn = new SQLiteConnection("data source=" + path))
            {
                cn.Open();
                using (SQLiteTransaction trx = cn.BeginTransaction())
                using (SQLiteCommand cmd = new SQLiteCommand(File.ReadAllText(schemaFile), cn, trx))
                {
                    // The whole script runs as one command, with System.Data.SQLite executing each
                    // statement in turn. If any statement throws, the transaction is disposed
                    // without Commit and rolled back.
                    cmd.ExecuteNonQuery();
                    trx.Commit();
                }
            }
        }


        /// <summary>
        /// Runs a non-query command (insert, update or delete) on a fresh connection inside its own
        /// transaction, so each call commits whole or rolls back whole.
        /// </summary>
        private void CommandExecuteInsert(SQLiteCommand cmd)
        {
            if (cmd == null)
                throw new DataMgrException("SQLiteCommand cmd is null");

            using (SQLiteConnection conn = new SQLiteConnection())
            {
                try
                {
                    conn.ConnectionString = base.SqlConnectionString;
                    cmd.Connection = conn;
                    conn.Open();
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            cmd.ExecuteNonQuery();

                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rolling back before rethrowing means a multi-statement command, such
                            // as the delete-then-insert in DDM_SetModuleDimensions, leaves no
                            // half-applied change.
                            tran.Rollback();
                            throw new DataMgrException(ex);
                        }
                    }
                    // Detaching frees the caller's command from the connection the using block
                    // disposes next; each runner assigns a new connection anyway.
                    cmd.Connection = null;
                }
                catch (Exception ex)
                {
                    // Any failure, including the DataMgrException from the inner catch, is wrapped
                    // once more together with the connection string.
                    throw new DataMgrException(conn.ConnectionString, ex);
                }
            }
        }

        /// <summary>
        /// Executes a query and loads its rows into the caller's table, added to whatever the table
        /// already holds. With LoadOption.OverwriteChanges a row whose primary key matches an
        /// existing row replaces it; without a key every call appends.
        /// </summary>
        private void CommandFillDataTable(SQLiteCommand cmd, DataTable datatable)
        {
            if (cmd == null)
                throw new DataMgrException("SQLiteCommand cmd is null");
            if (datatable == null)
                throw new DataMgrException("DataTable datatable is null");

            using (SQLiteConnection conn = new SQLiteConnection())
            {
                try
                {
                    conn.ConnectionString = base.SqlConnectionString;
                    cmd.Connection = conn;
                    conn.Open();
                    try
                    {
                        using (SQLiteDataReader sqldatareader = cmd.ExecuteReader())
                        {
                            // With no rows the table is left untouched, so an empty result adds
                            // neither rows nor columns to a table that had none.
                            if (sqldatareader.HasRows)
                                datatable.Load(sqldatareader, LoadOption.OverwriteChanges);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new DataMgrException(ex);
                    }
                    cmd.Connection = null;
                }
                catch (Exception ex)
                {
                    throw new DataMgrException(conn.ConnectionString, ex);
                }
            }
        }

        /// <summary>
        /// Runs a command on a fresh connection without an explicit transaction and returns the
        /// first column of the first row, or null when the command yields no row. Under SQLite's
        /// autocommit each statement stands alone, so in the insert-then-select commands the insert
        /// stays even if reading the ID fails.
        /// </summary>
        private object CommandExecuteScaler(SQLiteCommand cmd)
        {
            object scalerobject = null;

            if (cmd == null)
                throw new DataMgrException("SQLiteCommand cmd is null");

            using (SQLiteConnection conn = new SQLiteConnection())
            {
                try
                {
                    conn.ConnectionString = base.SqlConnectionString;
                    cmd.Connection = conn;
                    conn.Open();
                    scalerobject = cmd.ExecuteScalar();
                    cmd.Connection = null;
                }
                catch (Exception ex)
                {
                    throw new DataMgrException(conn.ConnectionString, ex);
                }
            }

            return scalerobject;

        }

        /// <summary>
        /// Wraps a name in double quotes for use as an SQL identifier and doubles any embedded
        /// quote, so my"col becomes "my""col".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// This is a static field initializer, so the lock object exists before Instance first
        /// needs it to guard creation of the singleton.
        /// </summary>
        private static object _syncRoot = new object();
    }
}
