using System;
using System.Runtime.Serialization;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Represents a DataSourceException which gets thrown when there is 
    /// an error while reading data from source excel files.
    /// </summary>
    [Serializable]
    public sealed class DataSourceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the DataSourceException 
        /// class with default properties
        /// </summary>
        public DataSourceException()
        {
        }

        /// <summary>
        ///  Initializes a new instance of the DataSourceException 
        /// class with a specified error message
        /// </summary>
        /// <param name="pstrMessage">Error Message about the exception</param>
        public DataSourceException(string pstrMessage)
            : base(pstrMessage)
        {
        }

        /// <summary>
        ///  Initializes a new instance of the DataSourceException  and provides reference to inner exception for this exception.
        /// </summary>
        /// <param name="pstrMessage">Error Message about the exception</param>
        /// <param name="innerException">Reference to the inner exception that is thrown, is not a null reference</param>
        public DataSourceException(string pstrMessage, Exception innerException)
            : base(pstrMessage, innerException)
        {
        }

        /// <summary>
        /// Needed so the exception can be rebuilt when deserialized, as required for a Serializable
        /// exception.
        /// </summary>
        private DataSourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
