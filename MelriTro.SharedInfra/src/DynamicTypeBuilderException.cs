/*
 * DynamicTypeBuilder.BuildType throws this exception type, built from a message, from a message
 * plus an inner exception, or from an inner exception alone.
 */
using System;

namespace MelriTro.SharedInfra
{
    /// <summary>
    /// Exposing exception as DynamicTypeBuilderException always
    /// </summary>
    public class DynamicTypeBuilderException : Exception
    {
        public DynamicTypeBuilderException(string errorMessage, Exception exception) : base(errorMessage, exception) { }

        public DynamicTypeBuilderException(string errorMessage) : base(errorMessage) { }

        /// <summary>
        /// Copies the inner exception's message and keeps it as InnerException.
        /// </summary>
        public DynamicTypeBuilderException(Exception exception) : base(exception.Message, exception) { }
    }
}
