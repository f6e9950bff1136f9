using System;

namespace Talberen.Core.FinxServiceProxy.Data.Exceptions
{
    /// <summary>
    /// a business exception is not restricted to validation exceptions
    /// </summary>
    [Serializable]
    public class CentralDataBusinessException : Exception
    {        
        public string MessageKey;
        /// <summary>
        /// MessageKey is stored with the message so callers can tell business errors apart by key
        /// rather than by text.
        /// </summary>
        public CentralDataBusinessException(string message, string messageKey)
            : base(message)
        {
            MessageKey = messageKey;
        }
    }
    /// <summary>
    /// Exception thrown when files are already open.
    /// </summary>
    [Serializable]
    public class FileAlreadyOpenException : Exception
    {
        /// <summary>
        /// Carries only a message.
        /// </summary>
        public FileAlreadyOpenException(string message)
            : base(message)
        {

        }
    }
}
