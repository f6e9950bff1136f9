using System;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// Licensing exception related to licence checkout and modifications
    /// </summary>
    [Serializable]
    public class LicensingException : System.Exception
    {
        /// <summary>
        /// Set only by the constructors that take an error code. Otherwise it stays null.
        /// </summary>
        private string errorCode;
        /// <summary>
        /// error code from server
        /// </summary>
        public string ErrorCode
        {
            get
            {
                return errorCode;
            }
        }
        /// <summary>
        /// default constructor
        /// </summary>
        public LicensingException()
        { }
        /// <summary>
        /// constructor with message 
        /// </summary>
        /// <param name="message"></param>
        public LicensingException(string message)
            : base(message)
        { }
        /// <summary>
        /// constructor with inner exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public LicensingException(string message, System.Exception inner)
            : base(message, inner)
        { }
        /// <summary>
        /// constructor with message and error code
        /// </summary>
        /// <param name="message"></param>
        /// <param name="errorCode"></param>
        public LicensingException(string message, string errorCode)
            : base(message)
        {
            // For example, ProcessServiceResult uses the code "CheckoutFailed" when no results are
            // returned.
            this.errorCode = errorCode;
        }
        /// <summary>
        /// constructor with message, inner exception and error codes
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        /// <param name="errorCode"></param>
        public LicensingException(string message, System.Exception innerException, string errorCode)
            : base(message, innerException)
        {
            this.errorCode = errorCode;
        }
    }
}
