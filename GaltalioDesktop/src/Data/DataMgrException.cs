using System;

namespace Galtalio.Desktop.Data
{
    /// <summary>
    /// Error of a desktop data manager; the outer layer names the connection it failed on.
    /// </summary>
    public class DataMgrException : System.ApplicationException
    {
        public DataMgrException(string msg) : base(msg) { }
        public DataMgrException(Exception ex) : base(ex.Message, ex) { }
        public DataMgrException(string connStr, Exception ex) : base(ex.Message + " (connection: " + connStr + ")", ex) { }
    }
}
