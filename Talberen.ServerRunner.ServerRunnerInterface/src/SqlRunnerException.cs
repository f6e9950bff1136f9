/*
 * Defines a serializable exception built either from a message or by wrapping another exception
 * and reusing its message.
 */
using System;

namespace Talberen.ServerRunner.ServerRunnerInterface
{
    // A custom excpetion class for only exceptions in SqlRunner. 
    [Serializable]
    public class SqlRunnerException : Exception
    {

        public SqlRunnerException(string msg)
            : base(msg)
        {

        }

        public SqlRunnerException(Exception ex)
            : base(ex.Message, ex)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data during deserialization.
        /// </summary>
        protected SqlRunnerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

    }
}
