/*
 * An exception that carries a list of coded errors, either as ErrorModel entries or as
 * ErrorModelWithData entries with extra data strings. Each constructor assigns only one of the two
 * lists and leaves the other null. FinxExceptionFilterAttribute serializes whichever list is set
 * into a 400 response.
 */
using System;
using System.Collections.Generic;

namespace MelriTro.SharedInfra
{
    public class FinxException : Exception
    {
        public List<ErrorModel> Errors { get; set; }
        public List<ErrorModelWithData> ErrorsWithData { get; set; }

        public FinxException(string errorCode, string errorMessage, Exception exception) : base(errorMessage, exception)
        {
            this.Errors = new List<ErrorModel> { new ErrorModel { ErrorCode = errorCode, Message = errorMessage } };
        }
        public FinxException(string errorCode, string errorMessage, string[] errorData, Exception exception) : base(errorMessage, exception)
        {
            this.ErrorsWithData = new List<ErrorModelWithData> { new ErrorModelWithData { ErrorCode = errorCode, Message = errorMessage, ErrorData = errorData } };
        }

        public FinxException(string errorCode, string errorMessage) : base(errorMessage)
        {
            this.Errors = new List<ErrorModel> { new ErrorModel { ErrorCode = errorCode, Message = errorMessage } };
        }

        /// <summary>
        /// When built from a list, the base Message stays the default exception text and does not
        /// take any error's message.
        /// </summary>
        public FinxException(List<ErrorModel> errors)
        {
            Errors = errors;
        }
        
          public FinxException(List<ErrorModelWithData> errorsWithData)
        {
            ErrorsWithData = errorsWithData;
        }

        /// <summary>
        /// Appends to Errors, so Errors must be non-null, as it is after the string constructors or
        /// the ErrorModel-list constructor with a list.
        /// </summary>
        public void AddError(string errorCode, string errorMessage)
        {
            Errors.Add(new ErrorModel { ErrorCode = errorCode, Message = errorMessage });
        }

        /// <summary>
        /// For example, code INVALID_PARAMETER with message "Name missing" gives "INVALID_PARAMETER
        /// : Name missing"; with no Errors, only the message is returned.
        /// </summary>
        public override string ToString()
        {
            if (Errors != null && Errors.Count > 0)
            {
                return Errors[0].ErrorCode + " : " + this.Message;
            }
            return this.Message;
        }
    }

}
