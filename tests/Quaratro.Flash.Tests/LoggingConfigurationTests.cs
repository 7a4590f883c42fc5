/*
 * Tests the logging settings model. FileName and RollSize validate in their setters: a refused
 * value throws QuaratroException, records the message in Errors under the property name, and
 * leaves the old value. IsOverwriting and IsIncrementing are kept as opposites and announce each
 * other's changes. The Apply test copies the program's configuration and logging.config into a
 * temp folder. LoggingProgram then runs behind a remoting proxy, and its results come back as
 * plain strings, since only those cross the domain boundary. An in-memory IConfigurationSource
 * checks what Save adds to a section without a General source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using Quaratro.Flash.Helpers;
using Quaratro.Flash.Properties;
using Quaratro.Framework.Core;
using Quaratro.Framework.Logging;
using Xunit;

namespace Quaratro.Flash.Tests
{
    /// <summary>
    /// The logging settings page's configuration: its checks, and Save with the log that follows
    /// it. LoggingConfiguration reads the process's configuration file, which here is the test
    /// assembly's (it has no logging section); Save runs in an application domain of its own
    /// whose configuration file is a copy of the program's.
    /// </summary>
    public class LoggingConfigurationTests
    {
        /// <summary>
        /// Each row gives a file name, the resource holding the expected message, and the folder
        /// that message names. {0} becomes a fresh temp folder, so "missing" cannot exist.
        /// </summary>
        [Theory]
        [InlineData("Flash.log", "LoggingConfiguration_folderReadWriteCheck_You_must_specify_a_folder_", "")]
        [InlineData("Log/Flash.log", "LoggingConfiguration_folderReadWriteCheck___0___is_not_an_absolute_path_", "Log")]
        [InlineData("{0}/missing/Flash.log", "LoggingConfiguration_folderReadWriteCheck___0___is_not_an_existing_folder_", "{0}/missing")]
        public void FileNameInAnEmptyRelativeOrMissingFolderIsRefused(string fileName, string resourceName, string folder)
        {
            var temp = TestFolder.Create();
            var configuration = new LoggingConfiguration();

            var ex = Assert.Throws<QuaratroException>(() => configuration.FileName = string.Format(fileName, temp));

            // The message is the resource text formatted with the folder part of the name, for
            // example "Log" for "Log/Flash.log", and "" for a bare name.
            Assert.Equal(string.Format(Resources.ResourceManager.GetString(resourceName), string.Format(folder, temp)), ex.Message);
            Assert.Equal(ex.Message, configuration.Errors["FileName"]);
        }

        [Fact]
        public void FileNameInAWritableFolderIsTakenAndLeavesNoTestFile()
        {
            var temp = TestFolder.Create();
            // A subfolder lets the test see whether the write check leaves anything inside it or
            // beside it.
            var folder = Directory.CreateDirectory(Path.Combine(temp, "logs")).FullName;
            var configuration = new LoggingConfiguration();

            configuration.FileName = Path.Combine(folder, "Flash.log");

            Assert.Equal(Path.Combine(folder, "Flash.log"), configuration.FileName);
            Assert.Empty(configuration.Errors);
            // temp holds only the logs folder and logs is empty, so the check leaves no file
            // behind.
            Assert.Equal(new[] { folder }, Directory.GetFileSystemEntries(temp));
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        /// <summary>
        /// A valid size keeps its text apart from the comma becoming a point. Empty text is taken
        /// as empty. A null expectation marks a unit the setter refuses.
        /// </summary>
        [Theory]
        [InlineData("512 KB", "512 KB")]
        [InlineData("1,5 MB", "1.5 MB")]
        [InlineData("", "")]
        [InlineData("10 XB", null)]
        public void RollSizeIsReadInKbOrMb(string text, string shown)
        {
            // Starting from 2 KB shows that a refused value leaves the previous one in place.
            var configuration = new LoggingConfiguration { RollSize = "2 KB" };

            if (shown == null)
            {
                var ex = Assert.Throws<QuaratroException>(() => configuration.RollSize = text);
                Assert.Equal(string.Format(Resources.LoggingConfiguration_RollSize___0___is_not_a_valid_file_size_string, text), ex.Message);
                shown = "2 KB";
            }
            else
            {
                configuration.RollSize = text;
            }

            Assert.Equal(shown, configuration.RollSize);
        }

        [Fact]
        public void OverwritingAndIncrementingAreOppositeViewsOfOneSetting()
        {
            var configuration = new LoggingConfiguration();
            var changed = new List<string>();
            // Records every PropertyChanged, so the order of notifications can be checked.
            configuration.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            configuration.IsIncrementing = true;
            Assert.False(configuration.IsOverwriting);
            configuration.IsOverwriting = true;
            Assert.False(configuration.IsIncrementing);
            configuration.IsIncrementing = false;
            Assert.True(configuration.IsOverwriting);

            // Each set raises two notifications, the property set first and its opposite second:
            // three sets give six names.
            Assert.Equal(new[] { "IsIncrementing", "IsOverwriting", "IsOverwriting", "IsIncrementing", "IsIncrementing", "IsOverwriting" }, changed);
        }

        [Fact]
        public void AppliedSettingsAreSavedReadAgainAndTheLogGoesToTheNewFile()
        {
            var temp = TestFolder.Create();
            var baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            // Save and the later checks work on these copies, with logging.config in a Log
            // subfolder as the program expects it.
            File.Copy(Path.Combine(baseFolder, "Quaratro.Flash.exe.config"), Path.Combine(temp, "Quaratro.Flash.exe.config"));
            Directory.CreateDirectory(Path.Combine(temp, "Log"));
            File.Copy(Path.Combine(baseFolder, "Log", "logging.config"), Path.Combine(temp, "Log", "logging.config"));
            var logFolder = Directory.CreateDirectory(Path.Combine(temp, "new")).FullName;
            // ApplicationBase stays the test output folder so the program's assemblies load; only
            // the configuration file points to the copy.
            var domain = AppDomain.CreateDomain("Logging", null, new AppDomainSetup
            {
                ApplicationBase = baseFolder,
                ConfigurationFile = Path.Combine(temp, "Quaratro.Flash.exe.config")
            });
            string[] result;
            try
            {
                // LoggingProgram derives from MarshalByRefObject, so this is a proxy and
                // ApplyAndLog runs inside the new domain.
                var program = (LoggingProgram)domain.CreateInstanceAndUnwrap(typeof(LoggingProgram).Assembly.FullName, typeof(LoggingProgram).FullName);
                result = program.ApplyAndLog(Path.Combine(logFolder, "Flash.log"));
            }
            finally
            {
                // The domain, with the logger set up in it, is unloaded even when ApplyAndLog
                // throws.
                AppDomain.Unload(domain);
            }

            // The first six values are read back from the saved configuration. The last shows that
            // Apply swapped the running listener.
            Assert.Equal(new[] { Path.Combine(logFolder, "Flash.log"), "Warning", "1 KB", "1", "True", "Day", "listener replaced" }, result);
            Assert.Contains(Path.Combine(logFolder, "Flash.log"), File.ReadAllText(Path.Combine(temp, "Log", "logging.config")));
            // 1 KB holds eight entries: the twenty rolled twice, the older archive was deleted.
            var files = Directory.GetFiles(logFolder).Select(Path.GetFileName).OrderBy(f => f).ToList();
            // Twenty entries against a 1 KB roll size, with one archive kept, leave the live file
            // and one archive named with the date and increment 2.
            Assert.Equal(2, files.Count);
            Assert.Matches(@"^Flash\.\d{4}-\d{2}-\d{2}\.2\.log$", files[0]);
            Assert.Equal("Flash.log", files[1]);
            var lines = File.ReadAllLines(Path.Combine(logFolder, "Flash.log"));
            // The live file stays within the roll size. It holds only Error entries, because the
            // Info entry is below the Warning minimum.
            Assert.True(new FileInfo(Path.Combine(logFolder, "Flash.log")).Length <= 1024);
            Assert.All(lines, line => Assert.Contains("Error      : kept ", line));
            // The last kept entry is number 19, so the newest entry sits at the end of the live
            // file.
            Assert.EndsWith("kept 19 " + new string('x', 80), lines.Last());
        }

        [Fact]
        public void SavedSectionWithoutAGeneralSourceGetsOneThatWritesToTheFile()
        {
            var source = new MemorySource();

            // Save on an empty source has to create the logging section itself.
            new LoggingConfiguration(source).Save();

            var general = ((LoggingSettings)source.GetSection("loggingConfiguration")).TraceSources.Get("General");
            Assert.True(general.TraceListeners.Contains(LoggingConfiguration.RollingFlatFileTraceListenerName));
        }

        /// <summary>
        /// Keeps sections in a dictionary: Add replaces a section of the same name, and GetSection
        /// returns null for an absent one.
        /// </summary>
        private sealed class MemorySource : IConfigurationSource
        {
            private readonly Dictionary<string, ConfigurationSectionData> sections = new Dictionary<string, ConfigurationSectionData>();

            public ConfigurationSectionData GetSection(string sectionName)
            {
                ConfigurationSectionData section;
                return sections.TryGetValue(sectionName, out section) ? section : null;
            }

            public void Add(string sectionName, ConfigurationSectionData configurationSection) { sections[sectionName] = configurationSection; }

            public void Remove(string sectionName) { sections.Remove(sectionName); }
        }

        /// <summary>
        /// What the logging settings page does on Apply, run where the process's configuration
        /// file is the program's.
        /// </summary>
        public sealed class LoggingProgram : MarshalByRefObject
        {
            /// <summary>
            /// Sets every logging field through ObjectEditor, applies and saves, writes twenty
            /// Error entries and one Info entry, then reads a fresh configuration and returns its
            /// values as strings.
            /// </summary>
            public string[] ApplyAndLog(string fileName)
            {
                // Taken before Apply so it can be compared by reference afterwards.
                var before = CurrentListener();
                var editor = new ObjectEditor<LoggingConfiguration>(new LoggingConfiguration());
                editor.Current.FileName = fileName;
                editor.Current.MinimumSeverity = SourceLevels.Warning;
                editor.Current.RollSize = "1 KB";
                editor.Current.MaxArchivedFiles = 1;
                editor.Current.IsIncrementing = true;
                editor.Current.RollInterval = RollInterval.Day;
                editor.Apply();
                // Save runs on Original, which holds the edited values only after Apply.
                editor.Original.Save();
                var replaced = CurrentListener() != before ? "listener replaced" : "same listener";

                for (var i = 0; i < 20; i++)
                {
                    // Each entry carries 80 x characters, so twenty of them run well past the 1 KB
                    // roll size and force rolling.
                    Log.Error("kept {0} {1}", i, new string('x', 80));
                }
                Log.Info("dropped");

                // A new LoggingConfiguration reads what Save wrote, not the edited object.
                var saved = new LoggingConfiguration();
                return new[]
                {
                    saved.FileName, saved.MinimumSeverity.ToString(), saved.RollSize, saved.MaxArchivedFiles.ToString(),
                    saved.IsIncrementing.ToString(), saved.RollInterval.ToString(), replaced
                };
            }

            /// <summary>
            /// The listener that LoggingViewModel waits to see replaced.
            /// </summary>
            private static TraceListener CurrentListener()
            {
                // Single throws unless the General source has exactly one listener of that name.
                // The wrapper's inner listener is the one compared across Apply.
                var listener = Logger.Writer.TraceSources["General"].Listeners.Single(l => l.Name == LoggingConfiguration.RollingFlatFileTraceListenerName);
                return ((ReconfigurableTraceListenerWrapper)listener).InnerTraceListener;
            }
        }
    }
}
