// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
using System;
using System.Diagnostics;

namespace Quaratro.EmrContract
{
    /// <summary>
    /// A message from a module: a text for the user, a text for the log and its severity.
    /// </summary>
    public class MessageFromModuleEventArgs : EventArgs
    {
        /// <summary>
        /// Builds a message from a module.
        /// </summary>
        /// <param name="userMessage">The text shown to the user.</param>
        /// <param name="systemMessage">The text written to the log.</param>
        /// <param name="severity">The severity the log entry gets.</param>
        public MessageFromModuleEventArgs(string userMessage, string systemMessage, TraceEventType severity)
        {
            UserMessage = userMessage;
            SystemMessage = systemMessage;
            Severity = severity;
        }

        /// <summary>
        /// The text shown to the user.
        /// </summary>
        public string UserMessage { get; }

        /// <summary>
        /// The text written to the log.
        /// </summary>
        public string SystemMessage { get; }

        /// <summary>
        /// The severity the log entry gets.
        /// </summary>
        public TraceEventType Severity { get; }
    }
}
