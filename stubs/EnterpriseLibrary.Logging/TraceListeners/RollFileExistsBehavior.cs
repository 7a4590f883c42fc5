// Part of the stand-in for Enterprise Library Logging, written from its callers.
namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>
    /// What a roll does about archive names.
    /// </summary>
    public enum RollFileExistsBehavior
    {
        /// <summary>
        /// The archive name carries the date only; an archive of that name is overwritten.
        /// </summary>
        Overwrite,

        /// <summary>
        /// The archive name carries the date and the next free number.
        /// </summary>
        Increment
    }
}
