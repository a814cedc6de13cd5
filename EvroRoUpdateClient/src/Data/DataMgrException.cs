/*
 * Exception for data manager failures. The constructor taking only an inner exception reads its
 * Message, so passing null throws NullReferenceException.
 */
using System;

namespace EvroRo.Update.Client.Data
{
    public class DataMgrException : Exception
    {
        public DataMgrException(string message)
            : base(message)
        {
        }

        public DataMgrException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        public DataMgrException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
