using System;

namespace Talberen.Common.SapConnectorApi
{
    /// <summary>Custom exception for SAPConnectorAPI</summary>
    public class SapConnectorException : ApplicationException
    {
        #region Constructor
        /// <summary>Constructor for Custom SAPConnectorAPI Exception</summary>
        /// <param name="pstrUserMessage">User Message</param>
        public SapConnectorException(string pstrUserMessage) : base(pstrUserMessage) { }

        /// <summary>
        /// Constructor for Custom SAPConnectorAPI Exception
        /// </summary>
        /// <param name="pstrUserMessage"></param>
        /// <param name="innerException"></param>
        public SapConnectorException(string pstrUserMessage, Exception innerException) : base(pstrUserMessage, innerException) { }
        #endregion
    }
}
