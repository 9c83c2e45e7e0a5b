/*
 * Defines the exception types for data tree errors, all derived from DataTreeException so that one
 * catch of the base handles every kind. The XML parser variant can carry the line and column of
 * the failing input, and the two vertex variants build their message from the name of the property
 * that could not be set. Each type offers a message-only constructor, a message-with-inner
 * constructor, and the protected serialization constructor that a [Serializable] exception needs
 * to be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Intel.DAL.Common.DataTree
{
    [Serializable]
    public class DataTreeException : Exception
    {
        public DataTreeException(string message) : base(message)
        {
        }

        public DataTreeException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DataTreeException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class DataTreeXmlParserException : DataTreeException
    {
        /// <summary>
        /// Set only by the four-argument constructor; the other constructors leave both fields at
        /// zero.
        /// </summary>
        public readonly int LineNumber;
        public readonly int LinePosition;

        public DataTreeXmlParserException(string message) : base(message)
        {
        }

        public DataTreeXmlParserException(string message, Exception inner)
          : base(message, inner)
        {
        }

        /// <summary>
        /// Keeps the parse position alongside the message and the inner exception.
        /// </summary>
        public DataTreeXmlParserException(string message, Exception inner,
          int lineNumber, int linePosition)
          : base(message, inner)
        {
            this.LineNumber = lineNumber;
            this.LinePosition = linePosition;
        }

        protected DataTreeXmlParserException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class DataTreeVertexPropertyException : DataTreeException
    {
        /// <summary>
        /// Both constructors use this format, and {0} receives the property name, so "Name" yields
        /// "Setting 'Name' on this borrowed vertex is not allowed; ...".
        /// </summary>
        internal const string MessageFormat = "Setting '{0}' on this borrowed vertex is not allowed; try changing the call to the Factory that created this vertex";
        public DataTreeVertexPropertyException(string property) : base(String.Format(MessageFormat, property))
        {
        }

        public DataTreeVertexPropertyException(string property, Exception inner) : base(String.Format(MessageFormat, property), inner)
        {
        }

        protected DataTreeVertexPropertyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class DataTreePetrifiedException : DataTreeException
    {
        private const string MessageFormat = "Cannot modify the '{0}' property on vertex because it is petrified";

        /// <summary>
        /// Formats the property name into the message, so "Value" gives "Cannot modify the 'Value'
        /// property on vertex because it is petrified".
        /// </summary>
        public DataTreePetrifiedException(string property) : base(String.Format(MessageFormat, property))
        {
        }
 
        public DataTreePetrifiedException(string property, Exception inner) : base(String.Format(MessageFormat, property), inner)
        {
        }

        protected DataTreePetrifiedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
