/*
 * Runs the database work of installing or removing content inside one transaction on a connection
 * the caller supplies. The constructor begins the transaction and the query helpers run
 * parameterised commands on that connection. Finish commits or rolls back and then drops both
 * references, after which the helpers can no longer be used. The class also reads XML documents
 * embedded as resources in a given assembly.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.IO;
using System.Xml;
using System.Reflection;

namespace Galtalio.Content.Common
{
    public class InstallHelper
    {
        //Class Variables

        protected DbConnection _conn;
        protected DbTransaction _tran;


        //Constructor

        public InstallHelper(IDbConnection db)
        {
            // The connection must be a DbConnection that is already open, because BeginTransaction
            // needs an open connection; otherwise construction throws.
            _conn = (DbConnection)db;
            _tran = _conn.BeginTransaction();
        }


        //Public Functions

        //Method to properly close a DbTransaction and return it's value... .  
        //Highly recommended to close DbTransactions with this method.
        public void Finish(bool commit)
        {
            // A second call finds _tran null and only clears the fields again. So a rollback
            // followed by a commit attempt changes nothing further.
            if (_tran != null)
            {
                if (commit)
                {
                    _tran.Commit();
                }
                else
                {
                    _tran.Rollback();
                }
                _tran.Dispose();
            }
            _tran = null;
            _conn = null;
        }

        public XmlDocument getResourceXml(string filename, Assembly assembly)
        {
            //Try to get an embedded resource file matching the parameter filename
            String[] resources = assembly.GetManifestResourceNames();

            //Check and see if the file exsits in this compiled DLL.
            foreach (String resource in resources)
            {
                // Matches by name suffix and returns the first hit, so Curricula.xml finds a
                // resource named Some.Namespace.Curricula.xml; the method returns null when
                // nothing matches.
                if (resource.EndsWith(filename))
                {
                    //Retrieve the file from the assembly
                    Stream stream = assembly.GetManifestResourceStream(resource);
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    stream.Close();
                    return doc;
                }
            }
            return null;
        }

        //This will return -1 if not found, Module or Product IDs don't start at 1 anyway so... .
        public int TableUIDExists(string table, string column, string uid)
        {
            int result = -1;
            using (DbCommand cmd = _conn.CreateCommand())
            {
                // column is joined to ID and UID: table Module with column Module gives Select
                // ModuleID from Module where ModuleUID like @UID. Under LIKE, any % or _ in uid
                // acts as a wildcard.
                cmd.CommandText = "Select " + column + "ID from " + table + " where " + column + "UID like @UID;";
                cmd.CommandType = CommandType.Text;
                addNewParameter(cmd, "UID", uid);
                object scalar = cmd.ExecuteScalar();

                // ExecuteScalar gives null when no row matches, which leaves -1; only the first
                // matching row's ID is used.
                if (scalar != null)
                {
                    result = Convert.ToInt32(scalar);
                }
                cmd.Connection = null;
            }
            return result;
        }


        //Private Functions

        private void addNewParameter(DbCommand cmd, string name, object value)
        {
            // Parameter names are the bare hashtable keys, without the @ used in the SQL text.
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = name;
            param.Value = value;
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// Executes any non-query statement, not only inserts; callers also use it for updates and
        /// deletes. Each hashtable key becomes a parameter of that name, so the keys must match the
        /// SQL's parameter names.
        /// </summary>
        public void TableInsert(string sql, Hashtable hash)
        {

            using (DbCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                foreach(DictionaryEntry ent in hash)
                    addNewParameter(cmd, ent.Key.ToString(), ent.Value);

                cmd.ExecuteNonQuery();
                cmd.Connection = null;
            }
        }

        public ArrayList TableSelect(string sql, Hashtable hash)
        {
            ArrayList result = new ArrayList();
            using (DbCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                //Add new parameters.
                foreach (DictionaryEntry ent in hash)
                    addNewParameter(cmd, ent.Key.ToString(), ent.Value);

                
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row becomes an object array of all its column values in column
                        // order, so callers read the first column as element 0.
                        object[] valuesArray = new object[reader.FieldCount];
                        reader.GetValues(valuesArray);

                        result.Add(valuesArray);
                    }
                    reader.Close();
                    cmd.Connection = null;
                }
            }
            return result;
        }

    }
}
