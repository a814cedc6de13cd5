// Stand-in for the content database holder of the Cassini local web server: it keeps the module's
// content database that EvroRo hands it before a lesson, and closes it when asked. The server
// answers a request that is no file of the content folder from its table
// Pages (Path TEXT PRIMARY KEY, Data BLOB): Path is the page's path below the server's root, with
// forward slashes and no leading slash (e.g. "module1/index.htm"), Data the page's bytes.
using System;
using System.Data;

namespace Cassini
{
    public class DBContent
    {
        private IDbConnection connection;
        private Type connectionType;

        public void SetContentDB(IDbConnection connection, Type connectionType)
        {
            lock (this)
            {
                if (this.connection != null && this.connection != connection)
                    CloseDBConn();
                this.connection = connection;
                this.connectionType = connectionType;
            }
        }

        public void CloseDBConn()
        {
            lock (this)
            {
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                    connectionType = null;
                }
            }
        }

        /// <summary>
        /// The bytes of the page at the path, or null when no content database is set or it holds
        /// no such page.
        /// </summary>
        public byte[] GetPage(string path)
        {
            lock (this)
            {
                if (connection == null)
                    return null;
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT Data FROM Pages WHERE Path = @Path";
                    IDbDataParameter parameter = cmd.CreateParameter();
                    parameter.ParameterName = "@Path";
                    parameter.Value = path;
                    cmd.Parameters.Add(parameter);
                    return cmd.ExecuteScalar() as byte[];
                }
            }
        }
    }
}
