/*
 * A response envelope for service calls: a typed Result plus an identifier, tenant code, status
 * and a list of coded errors. The ErrorModel shapes are the same ones FinxException uses.
 */
using System.Collections.Generic;



namespace MelriTro.SharedInfra
{
    public struct ErrorModel
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
    }

    public struct ErrorModelWithData
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public string PropertyName { get; set; }
        public string[] ErrorData { get; set; }
    }
    public class ServiceResponse<T>
    {
        public ServiceResponse()
        {
            // Errors starts as an empty list so AddError can append without a null check.
            Errors = new List<ErrorModel>();
        }

        public T Result { get; set; }
        public string Identifier { get; set; }
        public string TenantCode { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public List<ErrorModel> Errors { get; set; }

        public ServiceResponse<T> AddError(string errorCode, string errorMessage)
        {
            Errors.Add(new ErrorModel
            {
                ErrorCode = errorCode,
                Message = errorMessage
            });
            // Returning the instance lets calls chain; for example, AddError(a, x).AddError(b, y)
            // leaves two entries.
            return this;
        }
    }
}
