/*
 * Declares SCORMRTEDataMgrException, an ApplicationException built either from a message alone or
 * from a message plus the exception that caused it.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;


namespace Galtalio.Desktop.SCORM.Data
{
    using System;
    using System.Data.SqlClient;
    using System.Data.Common;

    public class SCORMRTEDataMgrException : System.ApplicationException
    {
        public SCORMRTEDataMgrException(string msg) : base(msg) { }
        public SCORMRTEDataMgrException(string msg, Exception ex) : base(msg, ex) { }
    }
}
