// Part of the stand-in for Enterprise Library Logging, written from its callers.
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// Configuration data of a listener that writes to a text file and archives it when it rolls.
    /// </summary>
    public class RollingFlatFileTraceListenerData : TraceListenerData
    {
        public RollingFlatFileTraceListenerData()
        {
            RollFileExistsBehavior = RollFileExistsBehavior.Overwrite;
            RollInterval = RollInterval.None;
        }

        /// <summary>
        /// The log file; a relative name is taken from the application's base folder.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The size in KB at which the file rolls; 0 means no size roll.
        /// </summary>
        public int RollSizeKB { get; set; }

        /// <summary>
        /// How many archives are kept; 0 means all.
        /// </summary>
        public int MaxArchivedFiles { get; set; }

        public RollFileExistsBehavior RollFileExistsBehavior { get; set; }

        public RollInterval RollInterval { get; set; }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
