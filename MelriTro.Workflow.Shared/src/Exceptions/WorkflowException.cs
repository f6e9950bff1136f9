/*
 * Exception that carries a list of error code and message pairs, so one failure can report several
 * errors.
 */
using System;
using System.Collections.Generic;
using MelriTro.SharedInfra;

namespace MelriTro.Workflow.Shared.Exceptions
{
    public class WorkflowException : Exception
    {
        public List<ErrorModel> Errors { get; set; }

        /// <summary>
        /// Both single-error constructors seed Errors with one entry built from the same code and
        /// message passed to the base exception.
        /// </summary>
        public WorkflowException(string errorCode, string errorMessage, Exception exception) : base(errorMessage, exception) =>
            Errors = new List<ErrorModel> { new ErrorModel { ErrorCode = errorCode, Message = errorMessage } };

        public WorkflowException(string errorCode, string errorMessage) : base(errorMessage) =>
            Errors = new List<ErrorModel> { new ErrorModel { ErrorCode = errorCode, Message = errorMessage } };

        public WorkflowException(List<ErrorModel> errors) => Errors = errors;

        public void AddError(string errorCode, string errorMessage)
        {
            Errors.Add(new ErrorModel { ErrorCode = errorCode, Message = errorMessage });
        }
    }
}
