// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>
    /// Stands for a configured listener across reconfigurations; each reconfiguration gives it a
    /// new inner listener that does the writing.
    /// </summary>
    public class ReconfigurableTraceListenerWrapper : TraceListener
    {
        private volatile TraceListener innerTraceListener;

        internal ReconfigurableTraceListenerWrapper(TraceListener innerTraceListener)
            : base(innerTraceListener.Name)
        {
            this.innerTraceListener = innerTraceListener;
        }

        public TraceListener InnerTraceListener
        {
            get { return innerTraceListener; }
        }

        public override bool IsThreadSafe
        {
            get { return true; }
        }

        /// <summary>
        /// Puts the new listener in place and disposes the old one.
        /// </summary>
        internal void ReplaceInnerTraceListener(TraceListener newInnerTraceListener)
        {
            var old = innerTraceListener;
            innerTraceListener = newInnerTraceListener;
            old.Dispose();
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            innerTraceListener.TraceEvent(eventCache, source, eventType, id, message);
        }

        public override void Write(string message)
        {
            innerTraceListener.Write(message);
        }

        public override void WriteLine(string message)
        {
            innerTraceListener.WriteLine(message);
        }

        public override void Flush()
        {
            innerTraceListener.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                innerTraceListener.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
