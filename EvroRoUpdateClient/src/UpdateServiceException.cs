/*
 * An Exception subclass whose only constructor takes a message and passes it to the base class.
 */
using System;

namespace EvroRo.Update.Client
{
    public class UpdateServiceException : Exception
    {
        public UpdateServiceException(string message)
            : base(message)
        {
        }
    }
}
