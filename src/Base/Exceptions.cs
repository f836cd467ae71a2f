using System;

namespace Tlumach.Base
{
    /// <summary>
    /// The base of the exceptions that the parsers, the configuration and the text formatting
    /// throw.
    /// </summary>
    public class TlumachException : Exception
    {
        /// <summary>Creates the exception with a message and an optional inner exception.</summary>
        public TlumachException(string message, Exception? innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A syntax error in a translation file or a configuration, at a known place.
    /// </summary>
    public class TextParseException : TlumachException
    {
        /// <summary>Creates the exception for a fault at a 1-based line and column.</summary>
        public TextParseException(string message, int lineNumber, int columnNumber)
            : base($"{message} (line {lineNumber}, column {columnNumber})")
        {
            LineNumber = lineNumber;
            ColumnNumber = columnNumber;
        }

        /// <summary>The 1-based line of the fault.</summary>
        public int LineNumber { get; }

        /// <summary>The 1-based column of the fault.</summary>
        public int ColumnNumber { get; }
    }

    /// <summary>
    /// The configuration is wrong: it lacks required content or names what cannot be used.
    /// </summary>
    public class ParserConfigException : TlumachException
    {
        /// <summary>Creates the exception with a message.</summary>
        public ParserConfigException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A file that the configuration names cannot be loaded.
    /// </summary>
    public class ParserLoadException : TlumachException
    {
        /// <summary>Creates the exception with a message and an optional inner exception.</summary>
        public ParserLoadException(string message, Exception? innerException = null)
            : base(message, innerException)
        {
        }
    }
}
