// Stand-in for an EMR system's integration module, written from the EMR contract: the EMR is a
// folder. Each measurement sent is written there as a text file, and the patient file that the
// EMR puts there is handed to the program.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Quaratro.EmrContract;
using Quaratro.EmrContract.Measurements;

namespace FolderExchange
{
    /// <summary>
    /// Exchanges with the EMR through text files of "Key=Value" lines in the exchange folder:
    /// measurement-yyyyMMdd-HHmmss-fff.txt (then -1, -2, ... on a clash) for each measurement sent
    /// (Id, Surname, FirstName, DateOfBirth as yyyy-MM-dd, Gender as Male or Female, Weight and
    /// Height as the contract writes them, such as "70.50 kg" and "1.753 m"; empty when unknown),
    /// and patient.txt, the EMR's current patient (the same patient lines).
    /// </summary>
    [EmrModule("Folder exchange", "Protocol: Folder exchange | Version 1 | Vendor: Stand-in", ConfigurationLinkType = typeof(FolderExchangeConfiguration))]
    public class FolderExchangeModule : IModule
    {
        public const string PatientFileName = "patient.txt";

        private readonly object patientLock = new object();
        private string folder;
        private FileSystemWatcher watcher;
        private DateTime lastPatientWrite;

        public event EventHandler<MessageFromModuleEventArgs> MessageFromModule;

        public event EventHandler<PatientEventArgs> PatientFromEmr;

        public bool SupportsRequestCurrentPatient
        {
            get { return true; }
        }

        private string PatientFilePath
        {
            get { return Path.Combine(folder, PatientFileName); }
        }

        /// <summary>
        /// Reads the exchange folder from the settings, creates it and watches it for the patient
        /// file.
        /// </summary>
        public void Start()
        {
            folder = new FolderExchangeConfiguration().Data.ExchangeFolder;
            Directory.CreateDirectory(folder);
            watcher = new FileSystemWatcher(folder, PatientFileName)
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName
            };
            watcher.Created += patientFileChanged;
            watcher.Changed += patientFileChanged;
            watcher.Renamed += patientFileChanged;
            watcher.EnableRaisingEvents = true;
            report("Folder exchange started.", "Folder exchange watches " + folder + ".", TraceEventType.Information);
        }

        public void Stop()
        {
            if (watcher != null)
            {
                watcher.Dispose();
                watcher = null;
            }
            report("Folder exchange stopped.", "Folder exchange stopped watching " + folder + ".", TraceEventType.Information);
        }

        /// <summary>
        /// Writes the measurement as a new file in the exchange folder.
        /// </summary>
        public void SendMeasurement(Measurement measurement)
        {
            var text = patientText(measurement.Patient ?? new Patient())
                + "Weight=" + measurement.WeightMeasurement + Environment.NewLine
                + "Height=" + measurement.HeightMeasurement + Environment.NewLine;
            var name = Path.Combine(folder, "measurement-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture));
            var path = name + ".txt";
            for (int i = 1; File.Exists(path); i++)
            {
                path = name + "-" + i + ".txt";
            }
            File.WriteAllText(path, text);
            report("Measurement sent.", "Measurement written to " + path + ": " + measurement, TraceEventType.Information);
        }

        /// <summary>
        /// Hands on the patient in the patient file, or reports that there is none.
        /// </summary>
        public void RequestCurrentPatient()
        {
            if (!File.Exists(PatientFilePath))
            {
                report("The EMR has no current patient.", "Folder exchange found no " + PatientFilePath + ".", TraceEventType.Warning);
                return;
            }
            raisePatient(readPatient(PatientFilePath), PatientFilePath);
        }

        /// <summary>
        /// A write raises several events, and the first may come while the file is still empty:
        /// the patient is handed on once for each write that leaves content.
        /// </summary>
        private void patientFileChanged(object sender, FileSystemEventArgs e)
        {
            Patient patient;
            lock (patientLock)
            {
                try
                {
                    var written = File.GetLastWriteTimeUtc(e.FullPath);
                    if (written == lastPatientWrite || new FileInfo(e.FullPath).Length == 0)
                    {
                        return;
                    }
                    patient = readPatient(e.FullPath);
                    lastPatientWrite = written;
                }
                catch (Exception ex)
                {
                    report("The patient file could not be read.", "Folder exchange could not read " + e.FullPath + ": " + ex.Message, TraceEventType.Warning);
                    return;
                }
            }
            raisePatient(patient, e.FullPath);
        }

        private void raisePatient(Patient patient, string path)
        {
            report("Patient received from the EMR.", "Folder exchange read " + path + ": " + patient, TraceEventType.Information);
            var handler = PatientFromEmr;
            if (handler != null)
            {
                handler(this, new PatientEventArgs(patient));
            }
        }

        private void report(string userMessage, string systemMessage, TraceEventType severity)
        {
            var handler = MessageFromModule;
            if (handler != null)
            {
                handler(this, new MessageFromModuleEventArgs(userMessage, systemMessage, severity));
            }
        }

        private static string patientText(Patient patient)
        {
            return "Id=" + patient.Id + Environment.NewLine
                + "Surname=" + patient.Surname + Environment.NewLine
                + "FirstName=" + patient.FirstName + Environment.NewLine
                + "DateOfBirth=" + (patient.DateOfBirth.HasValue ? patient.DateOfBirth.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty) + Environment.NewLine
                + "Gender=" + patient.Gender + Environment.NewLine;
        }

        private static Patient readPatient(string path)
        {
            var patient = new Patient();
            foreach (var line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                var value = separator < 0 ? string.Empty : line.Substring(separator + 1).Trim();
                if (value.Length == 0)
                {
                    continue;
                }
                switch (line.Substring(0, separator).Trim())
                {
                    case "Id":
                        patient.Id = value;
                        break;
                    case "Surname":
                        patient.Surname = value;
                        break;
                    case "FirstName":
                        patient.FirstName = value;
                        break;
                    case "DateOfBirth":
                        patient.DateOfBirth = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;
                    case "Gender":
                        patient.Gender = (Gender)Enum.Parse(typeof(Gender), value, true);
                        break;
                }
            }
            return patient;
        }
    }
}
