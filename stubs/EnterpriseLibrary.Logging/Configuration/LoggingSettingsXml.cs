// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// Reads and writes the logging section's XML:
    /// loggingConfiguration (name, tracingEnabled, defaultCategory) holding listeners/add (name,
    /// fileName, filter, rollSizeKB, maxArchivedFiles, rollFileExistsBehavior, rollInterval) and
    /// categorySources/add (switchValue, name) with listeners/add (name). Every listener is read
    /// as a rolling flat file listener; attributes not listed here are ignored.
    /// </summary>
    internal static class LoggingSettingsXml
    {
        public static LoggingSettings Read(XElement section, string fileName)
        {
            var settings = new LoggingSettings(Optional(section, "name"));
            settings.TracingEnabled = ParseBool(section, "tracingEnabled", true, fileName);
            settings.DefaultCategory = Optional(section, "defaultCategory");

            foreach (var add in Adds(section, "listeners"))
            {
                // Each listener becomes a RollingFlatFileTraceListenerData, and its type and
                // listenerDataType attributes are not read. Enterprise Library instead picks the
                // listener class from those attributes.
                var data = new RollingFlatFileTraceListenerData
                {
                    Name = Required(add, "name", fileName),
                    FileName = Optional(add, "fileName"),
                    Filter = ParseEnum(add, "filter", SourceLevels.All, fileName),
                    RollSizeKB = ParseInt(add, "rollSizeKB", fileName),
                    MaxArchivedFiles = ParseInt(add, "maxArchivedFiles", fileName),
                    RollFileExistsBehavior = ParseEnum(add, "rollFileExistsBehavior", RollFileExistsBehavior.Overwrite, fileName),
                    RollInterval = ParseEnum(add, "rollInterval", RollInterval.None, fileName)
                };
                if (settings.TraceListeners.Contains(data.Name))
                {
                    throw Duplicate(add, fileName);
                }
                settings.TraceListeners.Add(data);
            }

            foreach (var add in Adds(section, "categorySources"))
            {
                var source = new TraceSourceData(Required(add, "name", fileName),
                    ParseEnum(add, "switchValue", SourceLevels.All, fileName));
                foreach (var reference in Adds(add, "listeners"))
                {
                    var referenceData = new TraceListenerReferenceData(Required(reference, "name", fileName));
                    if (source.TraceListeners.Contains(referenceData.Name))
                    {
                        throw Duplicate(reference, fileName);
                    }
                    source.TraceListeners.Add(referenceData);
                }
                if (settings.TraceSources.Contains(source.Name))
                {
                    throw Duplicate(add, fileName);
                }
                settings.TraceSources.Add(source);
            }

            return settings;
        }

        public static XElement Write(LoggingSettings settings, string elementName)
        {
            var section = new XElement(elementName);
            if (settings.Name != null)
            {
                section.Add(new XAttribute("name", settings.Name));
            }
            section.Add(new XAttribute("tracingEnabled", settings.TracingEnabled ? "true" : "false"));
            if (settings.DefaultCategory != null)
            {
                section.Add(new XAttribute("defaultCategory", settings.DefaultCategory));
            }

            var listeners = new XElement("listeners");
            foreach (RollingFlatFileTraceListenerData data in settings.TraceListeners)
            {
                // No type or listenerDataType attribute is written, unlike Enterprise Library,
                // which stores both for each listener.
                var add = new XElement("add", new XAttribute("name", data.Name));
                if (data.FileName != null)
                {
                    add.Add(new XAttribute("fileName", data.FileName));
                }
                add.Add(
                    new XAttribute("filter", data.Filter.ToString()),
                    new XAttribute("rollSizeKB", data.RollSizeKB.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("maxArchivedFiles", data.MaxArchivedFiles.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("rollFileExistsBehavior", data.RollFileExistsBehavior.ToString()),
                    new XAttribute("rollInterval", data.RollInterval.ToString()));
                listeners.Add(add);
            }
            section.Add(listeners);

            var sources = new XElement("categorySources");
            foreach (var source in settings.TraceSources)
            {
                var references = new XElement("listeners",
                    source.TraceListeners.Select(r => new XElement("add", new XAttribute("name", r.Name))));
                sources.Add(new XElement("add",
                    new XAttribute("switchValue", source.DefaultLevel.ToString()),
                    new XAttribute("name", source.Name),
                    references));
            }
            section.Add(sources);

            return section;
        }

        private static IEnumerable<XElement> Adds(XElement parent, string listName)
        {
            return parent.Elements()
                .Where(e => e.Name.LocalName == listName)
                .SelectMany(e => e.Elements())
                .Where(e => e.Name.LocalName == "add");
        }

        private static string Optional(XElement element, string attributeName)
        {
            var attribute = element.Attribute(attributeName);
            return attribute == null ? null : attribute.Value;
        }

        private static string Required(XElement element, string attributeName, string fileName)
        {
            var value = Optional(element, attributeName);
            if (string.IsNullOrEmpty(value))
            {
                throw Error("The attribute '" + attributeName + "' is missing.", element, fileName);
            }
            return value;
        }

        private static int ParseInt(XElement element, string attributeName, string fileName)
        {
            var value = Optional(element, attributeName);
            if (value == null)
            {
                return 0;
            }
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) || result < 0)
            {
                throw Error("The attribute '" + attributeName + "' must be a whole number of 0 or more.", element, fileName);
            }
            return result;
        }

        private static bool ParseBool(XElement element, string attributeName, bool defaultValue, string fileName)
        {
            var value = Optional(element, attributeName);
            if (value == null)
            {
                return defaultValue;
            }
            bool result;
            if (!bool.TryParse(value, out result))
            {
                throw Error("The attribute '" + attributeName + "' must be true or false.", element, fileName);
            }
            return result;
        }

        private static T ParseEnum<T>(XElement element, string attributeName, T defaultValue, string fileName)
            where T : struct
        {
            var value = Optional(element, attributeName);
            if (value == null)
            {
                return defaultValue;
            }
            T result;
            // Flags (SourceLevels) may combine names; the other enums take one defined name only.
            bool isFlags = typeof(T).IsDefined(typeof(FlagsAttribute), false);
            if (!Enum.TryParse(value, true, out result) || (!isFlags && !Enum.IsDefined(typeof(T), result)))
            {
                throw Error("The attribute '" + attributeName + "' has the value '" + value + "', which is not one of: "
                    + string.Join(", ", Enum.GetNames(typeof(T))) + ".", element, fileName);
            }
            return result;
        }

        private static ConfigurationErrorsException Duplicate(XElement element, string fileName)
        {
            return Error("The name '" + Optional(element, "name") + "' appears twice.", element, fileName);
        }

        private static ConfigurationErrorsException Error(string message, XElement element, string fileName)
        {
            var lineInfo = (IXmlLineInfo)element;
            int line = lineInfo.HasLineInfo() ? lineInfo.LineNumber : 0;
            return new ConfigurationErrorsException(message, fileName, line);
        }
    }
}
