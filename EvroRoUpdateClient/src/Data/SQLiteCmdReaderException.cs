/*
 * Exception carrying only a message, with no inner exception.
 */
using System;

namespace EvroRo.Update.Client.Data
{
    public class SQLiteCmdReaderException : Exception
    {
        public SQLiteCmdReaderException(string message)
            : base(message)
        {
        }
    }
}
