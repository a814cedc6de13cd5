using System;
using System.Data;
using System.Data.SQLite;

namespace EvroRo.Update.Client.Data
{
    /// <summary>
    /// An abstraction layer
    /// over the SQLITE command/read 
    /// proccess.
    /// 
    /// This class helps make smaller
    /// methods.
    /// 
    /// 
    /// NOTE:
    /// -----
    /// This is not a general utility
    /// and does not handle all 
    /// situations.
    /// </summary>
    public class SQLiteCmdReader : IDisposable
    {
        /// <summary>
        /// A string representing
        /// the database connection string.
        /// </summary>
        private string sqlConnectionString;

        /// <summary>
        /// The command object.
        /// </summary>
        private SQLiteCommand cmd;

        /// <summary>
        /// The connection to the SQLITE database.
        /// </summary>
        private SQLiteConnection cnn;

        /// <summary>
        /// A flag to check whether
        /// a connection to the database was
        /// made.
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// Constructs an instance of the SQL Command Reader
        /// object.
        /// </summary>
        /// <param name="sqlConnectionString">The SQLITE connection string.</param>
        public SQLiteCmdReader(string sqlConnectionString)
        {
            this.sqlConnectionString = sqlConnectionString;
        }

        #region Disposal Pattern

        /// <summary>
        /// Releases the command before the connection it is bound to. Runs only when disposing is
        /// true, so nothing is released from a finalizer path. Both fields are set to null, so a
        /// second call skips both branches and does nothing.
        /// </summary>
        protected void dispose(bool disposing)
        {
            if (disposing)
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (cnn != null)
                {
                    cnn.Dispose();
                }

                // Clearing cmd makes CommandText throw SQLiteCmdReaderException after disposal.
                // isConnected is never reset, so ExecuteReader gets past its state check and then
                // fails on the null command instead.
                cmd = null;
                cnn = null;
            }
        }

        /// <summary>
        /// Connects this object to the database. Called after constructor.
        /// </summary>
        public void Connect()
        {
            // If Open throws, cnn is already assigned but cmd and isConnected are not, so
            // ExecuteReader still reports "Invalid State". Dispose will still release the
            // half-made connection.
            cnn = new SQLiteConnection(sqlConnectionString);
            cnn.Open();

            cmd = new SQLiteCommand();
            cmd.Connection = cnn;

            // Set last, so the flag is true only after both the open connection and its command
            // exist.
            isConnected = true;
        }
        #endregion

        #region CMD Wrapping

        /// <summary>
        /// Gets or sets the text to give to the
        /// command to be executed when a call to 
        /// one of the command's "Execute" methods is made.
        /// </summary>
        public string CommandText
        {
            // Reading or writing the text before Connect throws, because the command is created
            // only in Connect.
            get
            {
                enforceCmdIsCreated();

                return cmd.CommandText;
            }
            set
            {
                enforceCmdIsCreated();
                cmd.CommandText = value;
            }
        }

        /// <summary>
        /// Executes the command string assigned to the CommandText
        /// property to a connection object and builds a SQLiteDataReader.
        /// </summary>
        /// <returns>A SQLiteDataReader object.</returns>
        public SQLiteDataReader ExecuteReader()
        {
            // The reader uses this object's connection, so read every row before disposing this
            // object.
            enforceIsConnected();

            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Executes the command string assigned to the CommandText
        /// property to a connection object with a CommandBehavior 
        /// and builds a SQLiteDataReader.
        /// </summary>
        /// <param name="behavior">The command behavior to use.</param>
        /// <returns>A SQLiteDataReader object.</returns>
        public SQLiteDataReader ExecuteReader(CommandBehavior behavior)
        {
            enforceIsConnected();

            // The behavior is passed straight through to the command unchanged.
            return cmd.ExecuteReader(behavior);
        }
        #endregion

        #region Parent Class Utilities

        /// <summary>
        /// Asserts whether the command object is 
        /// assigned a value.
        /// </summary>
        private void enforceCmdIsCreated()
        {
            if (cmd == null)
            {
                throw new SQLiteCmdReaderException("Command is NULL");
            }
        }

        /// <summary>
        /// Asserts whether Connect() has been 
        /// called on this object.
        /// </summary>
        private void enforceIsConnected()
        {
            if (!isConnected)
            {
                throw new SQLiteCmdReaderException("Invalid State");
            }
        }
        #endregion


        /// <summary>
        /// Gives no finalizer suppression and no guard against use after disposal. Calling it more
        /// than once is harmless.
        /// </summary>
        public void Dispose()
        {
            dispose(true);
        }
    }
}
