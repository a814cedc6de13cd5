/*
 * Holds one open SQLite connection to a password-protected manifest database and answers queries
 * on its Manifest table. The constructor opens the connection with the given key, and every query
 * method borrows it: it attaches a command, runs it and detaches it. Errors are rewrapped in an
 * exception whose message is the connection string. The instance owns the connection until Dispose
 * closes it.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Galtalio.Content.Common
{
    class DataFactory : IDisposable
    {
        private string _connectionString;
        private byte[] _key;
        private SQLiteConnection _conn;

        /// <summary>
        /// Opens at once. If opening fails, the connection is disposed and the exception rethrown,
        /// so a constructed instance always starts with an open connection.
        /// </summary>
        public DataFactory(string ConnectionString, byte[] key)
        {
            _connectionString = ConnectionString;
            _key = key;
            _conn = new SQLiteConnection();
            _conn.ConnectionString = _connectionString;
            _conn.SetPassword(_key);
            try
            {
                _conn.Open();
            }
            catch
            {
                _conn.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The connection is nulled after closing, so any member used afterwards, including a
        /// second Dispose, throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {

            _conn.Close();
            _conn.Dispose();
            _conn = null;
        }

        public bool IsConnected 
        {
            get { return _conn.State == System.Data.ConnectionState.Open; }
        }

        /// <summary>
        /// Loads every Manifest row into the caller's table; when there are none, the table is left
        /// as it was.
        /// </summary>
        public void GetManifest(DataTable manifest)
        {
            using (var cmd = new SQLiteCommand())
            {
                cmd.CommandText = "Select * From Manifest;";
                cmd.CommandType = CommandType.Text;
                this.CommandFillDataTable(cmd, manifest);
            }
        }

        public int Modules
        {
            get
            {
                int items = 0;
                try
                {
                    using (var cmd = new SQLiteCommand())
                    {
                        cmd.CommandText = "Select count(*) From Manifest;";
                        cmd.CommandType = CommandType.Text;
                        // Any failure here is swallowed below, so a missing or unreadable Manifest
                        // table reads as 0 modules.
                        items = Convert.ToInt32(this.CommandExecuteScaler(cmd));
                    }
                }
                catch
                {
                }
                return items;
            }
        }

        /// <summary>
        /// Runs the command inside its own transaction, committing on success and rolling back on
        /// error. The error arrives wrapped twice: first with the message executenonquery, then
        /// with the connection string.
        /// </summary>
        private void CommandExecuteInsert(SQLiteCommand cmd)
        {
            if (cmd == null) throw new Exception("SQLiteCommand cmd is null");
            try
            {
                cmd.Connection = _conn;
                using (var tran = _conn.BeginTransaction())
                {
                    try
                    {
                        cmd.ExecuteNonQuery();
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        throw new Exception("executenonquery", ex);
                    }
                }
                cmd.Connection = null;
            }
            catch (Exception ex)
            {
                throw new Exception(_conn.ConnectionString, ex);
            }
        }

        private void CommandFillDataTable(SQLiteCommand cmd, DataTable datatable)
        {
            if (cmd == null) throw new Exception("SQLiteCommand cmd is null");
            if (datatable == null) throw new Exception("DataTable datatable is null");

            try
            {
                cmd.Connection = _conn;
                SQLiteDataReader dr = null;

                try
                {
                    dr = cmd.ExecuteReader();
                    // Load runs only when rows exist. OverwriteChanges replaces any rows already
                    // in the table that share a primary key with incoming ones.
                    if (dr.HasRows)
                        datatable.Load(dr, LoadOption.OverwriteChanges);
                }
                catch (Exception ex)
                {
                    throw new Exception("executeReader", ex);
                }
                finally
                {
                    // The reader is closed in finally even when reading fails, so no open reader
                    // is left on the shared connection.
                    if (dr != null)
                    {
                        dr.Close();
                        dr.Dispose();
                    }
                }
                // Detaching happens only on success; after an error the command keeps its
                // reference to the connection until it is disposed.
                cmd.Connection = null;
            }
            catch (Exception ex)
            {
                throw new Exception(_conn.ConnectionString, ex);
            }
        }

        private object CommandExecuteScaler(SQLiteCommand cmd)
        {
            object result = null;

            if (cmd == null) throw new Exception("SQLiteCommand cmd is null");

            try
            {
                cmd.Connection = _conn;
                // Returns the first column of the first row, or null when the query yields no
                // rows.
                result = cmd.ExecuteScalar();
                cmd.Connection = null;
            }
            catch (Exception ex)
            {
                throw new Exception(_conn.ConnectionString, ex);
            }
            return result;
        }
    }
}
