/*
 * Holds one log message and its type; both are set only by the constructor, and the private
 * setters stop other code from changing them.
 */
using System;

namespace EvroRo.PackageTransfer
{
    /// <summary>
    /// A log message raised by the TransferManager LoggingEvent.
    /// </summary>
    public class LoggingEventArgs : EventArgs
    {
        /// <summary>
        /// Normal is the only value defined, so MessageType cannot yet tell one message from
        /// another.
        /// </summary>
        public enum EMessageType
        {
            Normal
        }

        public LoggingEventArgs(EMessageType messageType, string message)
        {
            MessageType = messageType;
            Message = message;
        }

        public EMessageType MessageType { get; private set; }

        public string Message { get; private set; }
    }
}
