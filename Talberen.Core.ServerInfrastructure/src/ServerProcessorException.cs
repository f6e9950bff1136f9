/*
 * Exception that carries an integer error code alongside its message and optional inner exception.
 * Callers read the code through ErrorCode.
 */
using System;
using System.Runtime.Serialization;
using Talberen.Core.ClientData.Resources;

namespace Talberen.Core.ServerInfrastructure
{
    [Serializable()]
    public class ServerProcessorException : Exception
    {
        /// <summary>
        /// Only the two constructors that take a code set this field. The parameterless constructor
        /// leaves it 0.
        /// </summary>
        private int errorCode;        

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);            
        }

        public ServerProcessorException() : base()
        {

        }

        public ServerProcessorException(String message, int errorCode)
            : base(message)
        {
            this.errorCode = errorCode;
        }

        public ServerProcessorException(String message, Exception ex, int errorCode)
            : base(message, ex)
        {
            this.errorCode = errorCode;
        }

        public int ErrorCode
        {
            get { return errorCode; }
        }
    }

}
