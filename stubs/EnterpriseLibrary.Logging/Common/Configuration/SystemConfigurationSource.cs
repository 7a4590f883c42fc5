// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// The application's own configuration file (AppDomain's ConfigurationFile, e.g.
    /// Quaratro.Flash.exe.config), read and written as XML. A section element that has a
    /// configSource attribute is kept in that file (relative to the configuration file's folder);
    /// otherwise it is kept inline. Only the logging section (loggingConfiguration) can be read.
    /// Adding the logging section makes the Logger reconfigure from the file at once.
    /// </summary>
    public class SystemConfigurationSource : IConfigurationSource
    {
        private const string IgnoreSectionType =
            "System.Configuration.IgnoreSection, System.Configuration, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

        // Serialises this process's reads and writes of the files.
        private static readonly object FileLock = new object();

        private readonly string configurationFile;

        public SystemConfigurationSource()
        {
            configurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        }

        public ConfigurationSectionData GetSection(string sectionName)
        {
            if (sectionName != LoggingSettings.SectionName)
            {
                return null;
            }
            lock (FileLock)
            {
                var element = FindSection(LoadConfiguration(), sectionName);
                if (element == null)
                {
                    return null;
                }
                string fileName = configurationFile;
                string sourceFile = ConfigSourcePath(element);
                if (sourceFile != null)
                {
                    if (!File.Exists(sourceFile))
                    {
                        return null;
                    }
                    string text = File.ReadAllText(sourceFile);
                    if (text.Trim().Length == 0)
                    {
                        return null;
                    }
                    fileName = sourceFile;
                    element = XDocument.Parse(text).Root;
                }
                return LoggingSettingsXml.Read(element, fileName);
            }
        }

        public void Add(string sectionName, ConfigurationSectionData configurationSection)
        {
            var sectionXml = configurationSection.ToXml(sectionName);
            lock (FileLock)
            {
                var document = LoadConfiguration() ?? new XDocument(new XElement("configuration"));
                var element = FindSection(document, sectionName);
                string sourceFile = element == null ? null : ConfigSourcePath(element);
                if (sourceFile != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(sourceFile));
                    Save(new XDocument(sectionXml), sourceFile, true);
                }
                else
                {
                    if (element != null)
                    {
                        element.ReplaceWith(sectionXml);
                    }
                    else
                    {
                        Declare(document, sectionName);
                        document.Root.Add(sectionXml);
                    }
                    Save(document, configurationFile, false);
                }
            }
            if (sectionName == LoggingSettings.SectionName)
            {
                Logger.Reconfigure();
            }
        }

        public void Remove(string sectionName)
        {
            lock (FileLock)
            {
                var document = LoadConfiguration();
                var element = FindSection(document, sectionName);
                if (element == null)
                {
                    return;
                }
                string sourceFile = ConfigSourcePath(element);
                if (sourceFile != null)
                {
                    if (File.Exists(sourceFile))
                    {
                        // Emptied in place, as the file may be the only thing here we may write.
                        using (new FileStream(sourceFile, FileMode.Truncate, FileAccess.Write))
                        {
                        }
                    }
                }
                else
                {
                    element.Remove();
                    Save(document, configurationFile, false);
                }
            }
            // The Logger is not told here: a Remove is followed by an Add, and entries logged in
            // between would be lost. The writer goes on with what it runs on until the next Add.
        }

        private XDocument LoadConfiguration()
        {
            if (!File.Exists(configurationFile))
            {
                return null;
            }
            return XDocument.Parse(File.ReadAllText(configurationFile), LoadOptions.PreserveWhitespace);
        }

        private static XElement FindSection(XDocument document, string sectionName)
        {
            if (document == null || document.Root == null)
            {
                return null;
            }
            return document.Root.Elements().FirstOrDefault(e => e.Name.LocalName == sectionName);
        }

        private string ConfigSourcePath(XElement element)
        {
            var attribute = element.Attribute("configSource");
            if (attribute == null || attribute.Value.Trim().Length == 0)
            {
                return null;
            }
            // The path is written Windows style; elsewhere the backslash must become the local separator.
            string relative = attribute.Value.Trim().Replace('\\', Path.DirectorySeparatorChar);
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(configurationFile)), relative));
        }

        /// <summary>
        /// Declares the section in configSections, so that .NET's configuration system accepts
        /// the element.
        /// </summary>
        private static void Declare(XDocument document, string sectionName)
        {
            var sections = document.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "configSections");
            if (sections == null)
            {
                // configSections must be the first element of the file.
                sections = new XElement("configSections");
                document.Root.AddFirst(sections);
            }
            bool declared = sections.Elements().Any(e => e.Name.LocalName == "section"
                && (string)e.Attribute("name") == sectionName);
            if (!declared)
            {
                sections.Add(new XElement("section",
                    new XAttribute("name", sectionName),
                    new XAttribute("type", IgnoreSectionType)));
            }
        }

        /// <summary>
        /// Writes the file in place (no temporary file), as only the file itself may be writable.
        /// </summary>
        private static void Save(XDocument document, string fileName, bool indent)
        {
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = indent
            };
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (var writer = XmlWriter.Create(stream, settings))
            {
                document.Save(writer);
            }
        }
    }
}
