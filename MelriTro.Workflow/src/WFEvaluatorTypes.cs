using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using MelriTro.DAL;
using MelriTro.SVRemotable;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;

namespace MelriTro.Workflow
{
    /// <summary>
    /// This class represents the EvaluatorException exception.
    /// This class inherits from the parent clase ApplicationException.
    /// </summary>
    public class EvaluatorException : ApplicationException
    {
        /// <summary>
        /// One-based line of the failing input; the tokenizer counts lines from 1.
        /// </summary>
        private int _lineIndex;

        /// <summary>
        /// Column within that line.
        /// </summary>
        private int _position;

        /// <summary>
        /// Constructor of EvaluatorException class
        /// </summary>
        /// <param name="position">GET value for column index</param>
        /// <param name="lineIndex">GET value for line index</param>
        /// <param name="msg">GET value for the message</param>
        public EvaluatorException(int position, int lineIndex, string msg)
            : base(msg)
        {
            _lineIndex = lineIndex;
            _position = position;
        }

        /// <summary>
        /// GETs the value of line index
        /// </summary>
        public int LineIndex
        {
            get
            {
                return _lineIndex;
            }
        }

        /// <summary>
        /// GETs the value for column index
        /// </summary>
        public int Position
        {
            get
            {
                return _position;
            }
        }
    }

    /// <summary>
    /// Represents a field in the dictionary of allowed fields.
    /// </summary>
    public class EvalSPField
    {
        private Type _type;
        private string _internalName;

        /// <summary>
        /// GETs the type of the field.
        /// </summary>
        public Type FieldType
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// GETs the internal name of the field.
        /// </summary>
        public string SPInternalName
        {
            get
            {
                return _internalName;
            }
        }

        /// <summary>
        /// Initializes a new instance of the EvalSPFeild class.
        /// </summary>
        /// <param name="type">The type of the field.</param>
        /// <param name="internalName">The internal name of the field.</param>
        public EvalSPField(Type type, string internalName)
        {
            _type = type;
            _internalName = internalName;
        }
    }

}
