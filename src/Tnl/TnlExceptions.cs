/*
 * Defines the exceptions raised by the Tnl query language, all deriving from DataTreeTnlException
 * and so from DataTreeException, which lets one catch of the base type handle any Tnl failure. The
 * lexer and index-list exceptions build multi-line messages that echo the source text with a caret
 * placed under the offending position. The other exceptions compose a single-line message from an
 * operation name, a child index and arity, or a pair of type enums. Every type keeps a
 * serialization constructor that passes info and context straight to its base.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Intel.DAL.Common.DataTree.Tnl
{
    /// <summary>
    /// Base exception class for the Tnl language.  When coding, if you want to use a general exception to throw for problems with your tnl code, use some existing Tnl exception, and only derive from this class if you believe nothing other than your derived class should or would catch it.
    /// </summary>
    [Serializable]
    public class DataTreeTnlException : DataTreeException
    {
        /// <summary>
        /// Construct the Exception
        /// </summary>
        /// <param name="message">Info string to put in Message property.</param>
        public DataTreeTnlException(string message) : base(message)
        {
        }
        /// <summary>
        /// Construct the Exception
        /// </summary>
        /// <param name="inner">Inner exception object</param>
        public DataTreeTnlException(Exception inner) : base(inner.Message, inner) { }
        /// <summary>
        /// Construct the Exception
        /// </summary>
        /// <param name="message">Info string to put in Message property.</param>
        /// <param name="inner">Inner exception object</param>
        public DataTreeTnlException(string message, Exception inner) : base(message, inner) { }
        // ReSharper disable UnusedMember.Global
        /// <summary>
        /// Construct the Exception
        /// </summary>
        /// <param name="info">Standard serialization info</param>
        /// <param name="context">Standard serialization context</param>
        public DataTreeTnlException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        // ReSharper restore UnusedMember.Global
    }

    /// <summary>
    /// Reports a lexing failure by quoting the lexer's input and marking where the lexer stopped.
    /// </summary>
    [Serializable]
    public class TnlLexerException : DataTreeTnlException
    {
        /// <summary>
        /// The message is built by a static helper because the base(...) call cannot run instance
        /// code; the lexer must be non-null and its str field set.
        /// </summary>
        public TnlLexerException(TnlLexer lexer, string exMessage) : base(CreateMessage(lexer, exMessage)) { }
        /// <summary>
        /// Reads the lexer's index and str fields directly, so the message reflects the lexer's
        /// state at the moment of construction.
        /// </summary>
        private static string CreateMessage(TnlLexer lexer, string exMessage)
        {
            // Clamps a position that has run past the end onto the last character; for input "a<"
            // of length 2 with index 2, i becomes 1 and the caret marks '<'.
            int i = lexer.index < lexer.str.Length ? lexer.index:lexer.str.Length - 1;
            // The lines are accumulated in order: header, source text, caret line, then the
            // caller's message.
            var ret = new StringBuilder();
            // The header names the offending character and its zero-based position i.
            ret.Append("TnlLexerException at character '").Append(lexer.str[i]).AppendLine("', at position ").Append(i).AppendLine(")");
            // Echoes the whole input on its own line so the caret below can line up with it.
            ret.AppendLine(lexer.str);
            // Prints i spaces and then a caret, so i = 3 puts the caret under the fourth character
            // of the echoed input.
            ret.Append(new string(' ', i)).AppendLine("^");
            // The caller's explanation comes last, after the pointer lines.
            ret.AppendLine(exMessage);
            return ret.ToString();
        }
        /// <summary>
        /// Serialization constructor, protected here while the other exception types expose theirs
        /// publicly.
        /// </summary>
        protected TnlLexerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Raised when a compare operation receives a null operand, meaning its operands were never
    /// cast to comparable types; the message includes the operation name passed in.
    /// </summary>
    [Serializable]
    public class TnlOpCompareBadTypesForCompareException : DataTreeTnlException
    {
        /// <summary>
        /// Construct the exception.
        /// </summary>
        /// <param name="opType">The type of compare operation that encountered the problem.</param>
        /// <remarks>This exception should not occur at runtime, but represent problems in the parser.</remarks>
        public TnlOpCompareBadTypesForCompareException(string opType) : base("Internal Compiler error for Compare Operations --" + opType + " received a null operand which mean the operand types were not appropriately cast or handled.") { }
        // ReSharper disable UnusedMember.Global
        /// <summary>
        /// Construct the Exception
        /// </summary>
        /// <param name="info">Standard serialization info</param>
        /// <param name="context">Standard serialization context</param>
        public TnlOpCompareBadTypesForCompareException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        // ReSharper restore UnusedMember.Global
    }
    /// <summary>
    /// The message names the operation's runtime type, or "(null!)" when op is null, so building
    /// the message never dereferences a null operation; for example, index 2 with arity 2 reads
    /// "Cannot access child with index 2 because operation X has Arity=2".
    /// </summary>
    [Serializable]
    public class TnlBadGetChildIndexException : DataTreeTnlException
    {
        /// <summary>
        /// Construct the exception.
        /// </summary>
        /// <param name="op">The operand that index was passed to.</param>
        /// <remarks>This exception should not occur at runtime, but represent problems in the parser.</remarks>
        public TnlBadGetChildIndexException(TnlOperation op, int index, int arity)
            : base("Cannot access child with index " + index + " because operation " +
                (op != null ? op.GetType().ToString() : "(null!)") + " has Arity=" + arity) { }
        // ReSharper disable UnusedMember.Global
        /// <summary>
        /// Construct the Exception
        /// </summary>
        /// <param name="info">Standard serialization info</param>
        /// <param name="context">Standard serialization context</param>
        public TnlBadGetChildIndexException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        // ReSharper restore UnusedMember.Global
    }

    /// <summary>
    /// Thrown when an index list string cannot be parsed.
    /// </summary>
    [Serializable]
    public class TnlBadIndexListStringException : DataTreeTnlException
    {
        /// <summary>
        /// Internal, so only code in this assembly can raise it. It uses "\n" rather than
        /// Environment.NewLine; for strIndices "1,,3" and i = 2, the message is the header line,
        /// then "1,,3", then "  ^ (position 2)", then the caller's message.
        /// </summary>
        internal TnlBadIndexListStringException(string message,
            string strIndices, int i) : base(
            "Bad IndexList string:\n" + strIndices + "\n"
            + new string(' ', i) + "^ (position " + i + ")\n" + message) { }
        // ReSharper disable UnusedMember.Global
        /// <summary>
        /// Construct the Exception
        /// </summary>
        /// <param name="info">Standard serialization info</param>
        /// <param name="context">Standard serialization context</param>
        public TnlBadIndexListStringException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        // ReSharper restore UnusedMember.Global
    }

    /// <summary>
    /// Thrown when a cast cannot operate on the given input
    /// </summary>
    [Serializable]
    public class TnlCastBadInputException : DataTreeTnlException
    {
        /// <summary>
        /// expectedType is the type the cast needs to find on the stack and toType is its target;
        /// both enum values appear in the message by name.
        /// </summary>
        public TnlCastBadInputException(ETnlType expectedType, ETnlType toType)
            : base("Expected object on stack to be of type " + expectedType + " for the cast operation to " + toType) { }
        // ReSharper disable UnusedMember.Global
        /// <summary>
        /// Construct the Exception
        /// </summary>
        /// <param name="info">Standard serialization info</param>
        /// <param name="context">Standard serialization context</param>
        public TnlCastBadInputException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        // ReSharper restore UnusedMember.Global
    }

    /// <summary>
    /// Exception indicating an attempt to Cast from an object of one type to another where the underlying object does not support the cast.
    /// </summary>
    [Serializable]
    public class TnlBadResultCastException : DataTreeTnlException
    {
        /// <summary>
        /// Construct The exception
        /// </summary>
        /// <param name="resultType">Source type of conversion.</param>
        /// <param name="failedCastType">Destination type of conversion.</param>
        public TnlBadResultCastException(ETnlType resultType, ETnlType failedCastType)
            : base("Can not cast TnlResult type " + resultType + " to a " + failedCastType) { }
        // ReSharper disable UnusedMember.Global
        /// <summary>
        /// Construct the Exception
        /// </summary>
        /// <param name="info">Standard serialization info</param>
        /// <param name="context">Standard serialization context</param>
        public TnlBadResultCastException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        // ReSharper restore UnusedMember.Global
    }
}
