// Stand-in for the maker's framework (Quaratro.Framework), written from the calls that the Flash
// program makes.
using System;
using System.Runtime.Serialization;

namespace Quaratro.Framework.Core
{
    /// <summary>
    /// An error whose message is meant for the user.
    /// </summary>
    [Serializable]
    public class QuaratroException : ApplicationException
    {
        public QuaratroException(string message)
            : base(message)
        {
        }

        public QuaratroException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <param name="isPlainText">true when the message is already the text to show; every
        /// message of this stand-in is.</param>
        public QuaratroException(string message, bool isPlainText)
            : this(message, isPlainText, null)
        {
        }

        public QuaratroException(string message, bool isPlainText, Exception innerException)
            : base(message, innerException)
        {
        }

        protected QuaratroException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The message as it is shown to the user.
        /// </summary>
        public string MessageDecoded
        {
            get { return Message; }
        }
    }
}
