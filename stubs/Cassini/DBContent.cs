// Stand-in for the content database holder of the Cassini local web server: it keeps the module's
// content database that EvroRo hands it before a lesson, and closes it when asked.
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
            if (this.connection != null && this.connection != connection)
                CloseDBConn();
            this.connection = connection;
            this.connectionType = connectionType;
        }

        public void CloseDBConn()
        {
            if (connection != null)
            {
                connection.Close();
                connection = null;
                connectionType = null;
            }
        }
    }
}
