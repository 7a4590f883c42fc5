// Part of the stand-in for Enterprise Library Logging, written from its callers.
namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>
    /// How long after a log file was started it rolls; Midnight rolls at the next midnight.
    /// </summary>
    public enum RollInterval
    {
        None,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year,
        Midnight
    }
}
