/*
 * Exception that carries a message and the inner exception behind it.
 */
using System;

namespace EvroRo.PackageTransfer.Data
{
    public class DataMgrException : Exception
    {
        public DataMgrException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
