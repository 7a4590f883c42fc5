/*
 * Loads a cloned copy of the Enterprise Library logging section, makes sure it holds a rolling
 * flat file trace listener that the General trace source references, and exposes that listener's
 * settings as properties. Each setter passes its change to SetProperty from PropertyBag with the
 * names of the affected properties. The FileName setter also checks that the folder of the new
 * path is absolute, exists and is writable, throwing QuaratroException otherwise. The
 * configuration source is only changed when Save replaces its stored section with the edited
 * clone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using Quaratro.Framework.Core;
using Quaratro.Flash.Properties;
using Quaratro.Framework.Logging;

namespace Quaratro.Flash
{
    public class LoggingConfiguration : PropertyBag
    {
        private const String loggingConfigurationName = "loggingConfiguration";
        internal const string RollingFlatFileTraceListenerName = "Rolling Flat File Trace Listener";

        private readonly IConfigurationSource configSource;
        private readonly LoggingSettings configSection;

        private readonly RollingFlatFileTraceListenerData roflData;

        public LoggingConfiguration()
            : this(new SystemConfigurationSource())
        {
        }

        internal LoggingConfiguration(IConfigurationSource configSource)
        {
            this.configSource = configSource;

            var section = configSource.GetSection(loggingConfigurationName) ?? new LoggingSettings(loggingConfigurationName);
            // Working on a clone keeps edits out of the section held by the source until Save
            // writes the clone back.
            this.configSection = new ConfigurationSectionCloner().Clone(section) as LoggingSettings;

            roflData = this.configSection.TraceListeners.FirstOrDefault(d => d.Name == RollingFlatFileTraceListenerName)
                as RollingFlatFileTraceListenerData;

            if (roflData == null)
            {
                roflData = new RollingFlatFileTraceListenerData { Name = LoggingConfiguration.RollingFlatFileTraceListenerName };

                // A listener with this name but of another type fails the cast above, and would
                // clash with the new entry, so it is removed first.
                if (configSection.TraceListeners.Contains(LoggingConfiguration.RollingFlatFileTraceListenerName))
                {
                    configSection.TraceListeners.Remove(LoggingConfiguration.RollingFlatFileTraceListenerName);
                }
                configSection.TraceListeners.Add(roflData);
            }

            // When no "General" source exists, a new one is added to the section, so the
            // reference added below is saved with it.
            var generalSource = configSection.TraceSources.Get("General");
            if (generalSource == null)
            {
                configSection.TraceSources.Add(generalSource = new TraceSourceData("General", SourceLevels.All));
            }
            if (!generalSource.TraceListeners.Contains(RollingFlatFileTraceListenerName))
            {
                generalSource.TraceListeners.Add(new TraceListenerReferenceData(RollingFlatFileTraceListenerName));
            }
        }

        public void Save()
        {
            // Removing before adding replaces the stored section as a whole instead of adding a
            // second one under the same name.
            configSource.Remove(loggingConfigurationName);
            configSource.Add(loggingConfigurationName, configSection);
        }

        public SourceLevels MinimumSeverity
        {
            get { return roflData.Filter; }
            set { SetProperty(() => { roflData.Filter=value; }, "MinimumSeverity"); }
        }

        public string FileName
        {
            get { return roflData.FileName; }
            set { SetProperty(()=>     { roflData.FileName = value; checkFileName(); }, "FileName"); }
        }

        private void checkFileName()
        {
            // For a bare name such as log.txt the directory part is empty, which the check rejects
            // with the must-specify-a-folder message.
            String folder = Path.GetDirectoryName(FileName);
            folderReadWriteCheck(folder);
        }

        /// <summary>
        /// Rejects empty, relative or missing folders, then tests access by creating a probe file
        /// and reopening it for append. The finally block deletes the probe whether the append test
        /// passes or fails; each failure is rethrown with a message naming the folder and the cause
        /// as inner exception.
        /// </summary>
        private static void folderReadWriteCheck(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                throw new QuaratroException(Resources.LoggingConfiguration_folderReadWriteCheck_You_must_specify_a_folder_, true);
            }
            if (!Path.IsPathRooted(folder))
            {
                throw new QuaratroException(String.Format(CultureInfo.InvariantCulture, Resources.LoggingConfiguration_folderReadWriteCheck___0___is_not_an_absolute_path_, folder), true);
            }
            if (!Directory.Exists(folder))
            {
                throw new QuaratroException(String.Format(CultureInfo.InvariantCulture, Resources.LoggingConfiguration_folderReadWriteCheck___0___is_not_an_existing_folder_, folder), true);
            }
            var testFile = folder + "\\TestFile98765Random.xxx";
            try
            {
                using (File.CreateText(testFile))
                {
                }
            }
            catch (Exception ex)
            {
                throw new QuaratroException(String.Format(CultureInfo.InvariantCulture, Resources.LoggingConfiguration_folderReadWriteCheck_You_are_not_allowed_to_create_a_file_in_the_folder___0___, folder), true, ex);
            }
            try
            {
                try
                {
                    using (File.Open(testFile, FileMode.Append))
                    {
                    }
                }
                catch (Exception ex)
                {
                    throw new QuaratroException(String.Format(CultureInfo.InvariantCulture, Resources.LoggingConfiguration_folderReadWriteCheck_You_are_not_allowed_to_read_and_write_a_file_in_the_folder___0___, folder), true, ex);
                }
            }
            finally 
            {
                File.Delete(testFile);
            }
        }

        public string RollSize
        {
            get
            {
                // Zero is shown as an empty string, which the setter maps back to zero.
                if (roflData.RollSizeKB == 0)
                    return "";
                // Example: 512 gives "512 KB"; 1536 reaches the MB branch and gives "1.5 MB", with
                // a dot because the invariant culture is used.
                if (roflData.RollSizeKB < 1024)
                    return String.Format(CultureInfo.InvariantCulture, "{0} KB",
                        roflData.RollSizeKB);
                return String.Format(CultureInfo.InvariantCulture, "{0} MB",
                    ((double) roflData.RollSizeKB)/1024);
            }
            set
            {
                SetProperty(()=>
                {
                    try
                    {
                        if (value == null || value.Trim().Length == 0)
                        {
                            roflData.RollSizeKB = 0;
                        }
                        else
                        {

                            // The last two characters are the unit, upper-cased so case does not
                            // matter; "1,5 mb" gives unit MB and value 1.5 once the comma becomes
                            // a dot, stored as 1536 KB. Input shorter than two characters makes
                            // Substring throw, which the catch below reports as an invalid size.
                            String unit = value.Substring(value.Length - 2).ToUpper();
                            String val = value.Substring(0, value.Length - 2).Replace(',', '.');
                            var size = Double.Parse(val, CultureInfo.InvariantCulture);
                            switch (unit)
                            {
                                case "KB": 
                                    // Fractions are cut off, so "1.9 KB" stores 1.
                                    roflData.RollSizeKB = (int) size;
                                    break;
                                case "MB":
                                    roflData.RollSizeKB = (int) (size*1024);
                                    break;
                                default:
                                    throw new QuaratroException(String.Format(Resources.LoggingConfiguration_RollSize_Unknown_unit, unit));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new QuaratroException(String.Format(CultureInfo.InvariantCulture, Resources.LoggingConfiguration_RollSize___0___is_not_a_valid_file_size_string, value), e);
                    }
                }, 
                "RollSize");
            }
        }

        public Int32 MaxArchivedFiles
        {
            get { return roflData.MaxArchivedFiles; }
            set { SetProperty(()=> {roflData.MaxArchivedFiles = value;}, "MaxArchivedFiles"); }
        }

        public Boolean IsOverwriting
        {
            // Both flags read the same behaviour field, so each setter names both properties;
            // setting either one to false selects the other behaviour. Any other behaviour value
            // makes both flags false.
            get { return roflData.RollFileExistsBehavior == RollFileExistsBehavior.Overwrite; }
            set 
            { 
                SetProperty(() =>
                roflData.RollFileExistsBehavior = value ? RollFileExistsBehavior.Overwrite : RollFileExistsBehavior.Increment, 
                    "IsOverwriting", "IsIncrementing"); 
            }
        }

        public Boolean IsIncrementing
        {
            get { return roflData.RollFileExistsBehavior == RollFileExistsBehavior.Increment; }
            set
            {
                SetProperty(() =>
                    roflData.RollFileExistsBehavior = value ? RollFileExistsBehavior.Increment : RollFileExistsBehavior.Overwrite,
                    "IsIncrementing", "IsOverwriting");
            }
        }

        /// <summary>
        /// Passes the interval straight through to the listener data.
        /// </summary>
        public RollInterval RollInterval
        {
            get { return roflData.RollInterval; }
            set { SetProperty(()=>roflData.RollInterval = value, "RollInterval"); }
        }
    }
}
