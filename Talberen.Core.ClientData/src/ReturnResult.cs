using System.Collections.Generic;

namespace Talberen.Core.ClientData
{
    /// <summary>
    /// Object for giving the result of any operation. 
    /// It also provides the way to return the error/warning information.
    /// </summary>
    public class ReturnResult<T>
    {
        #region Member Variables
        List<string> errors = new List<string>();
        Dictionary<string, object> resultOutput = new Dictionary<string, object>();
        bool isGuiWindowClosed = false;
        #endregion

        #region Properties

        /// <summary>
        /// This property stores the result data but can be used to store extra data depends on implementation 
        /// </summary>
        public T Data
        {
            get;
            set;
        }
        /// <summary>
        /// List of errors and warngings produced while performing an operation, The functions should use this list to return error/warning information
        /// </summary>
        public List<string> Errors
        {
            get { return errors; }
        }

        /// <summary>
        /// Dictionary of key value pair with returned output from implementation
        /// </summary>
        public Dictionary<string, object> Output
        {
            get { return resultOutput; }
        }

        /// <summary>
        /// Returns false if there is any error otherwise true
        /// The success flag does not affected by Warnings
        /// </summary>
        public bool Success
        {
            get
            {
                // Success is true only when Errors is empty; warnings put in Errors also make it
                // false.
                if (Errors != null && Errors.Count > 0)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsGuiWindowClosed
        {
            get { return isGuiWindowClosed; }
            // Plain flag; the comparison only avoids assigning an equal value.
            set
            {
                if (isGuiWindowClosed != value)
                    isGuiWindowClosed = value;
            }
        }
        #endregion

    }
}
