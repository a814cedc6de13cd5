/*
 * Exception type carrying a message and optional inner exception, kept serializable across
 * boundaries through the attribute and protected constructor.
 */
using System;
using System.Data.SqlClient;

namespace Galtalio.Services.Content.Service
{
    [Serializable()]
    public class ContentServiceException : System.Exception
    {
        public ContentServiceException() : base() { }

        public ContentServiceException(string msg, Exception ex) : base(msg, ex) { }

        public ContentServiceException(string msg) : base(msg) { }

        /// <summary>
        /// Used by the formatter when deserializing; the base Exception constructor restores the
        /// stored message and inner exception.
        /// </summary>
        protected ContentServiceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
