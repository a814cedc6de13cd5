/*
 * Declares SCORMRTEException, an ApplicationException built from a message and, optionally, a
 * causing exception.
 */
namespace Galtalio.Desktop.SCORM
{
    using System;
    using System.Data.SqlClient;
    using System.Data.Common;

    public class SCORMRTEException : System.ApplicationException
    {
        public SCORMRTEException(string msg) : base(msg) { }
        /// <summary>
        /// The cause stays reachable through InnerException.
        /// </summary>
        public SCORMRTEException(string msg, Exception ex) : base(msg, ex) { }
    }
}
