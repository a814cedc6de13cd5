/*
 * Serializable exception that carries a message, and optionally an inner exception, passing both
 * straight to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Galtalio.Services.Update.Shared
{
    [Serializable]
    public class ResourceWorkerException : Exception
    {
        public ResourceWorkerException(string msg, Exception ex) : base(msg, ex) { }

        public ResourceWorkerException(string msg) : base(msg) { }

        /// <summary>
        /// Serialization calls this constructor to rebuild the exception from stored data, because
        /// the class is marked Serializable.
        /// </summary>
        protected ResourceWorkerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
