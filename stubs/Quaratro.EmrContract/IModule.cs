// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
using System;
using Quaratro.EmrContract.Measurements;

namespace Quaratro.EmrContract
{
    /// <summary>
    /// An EMR integration module: it is started and stopped by the host, reports messages and
    /// patients coming from the EMR, and takes the measurements the host sends.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Raised when the module has a message for the user and the log.
        /// </summary>
        event EventHandler<MessageFromModuleEventArgs> MessageFromModule;

        /// <summary>
        /// Raised when the EMR hands over a patient.
        /// </summary>
        event EventHandler<PatientEventArgs> PatientFromEmr;

        /// <summary>
        /// Whether <see cref="RequestCurrentPatient"/> can be called on this module.
        /// </summary>
        bool SupportsRequestCurrentPatient { get; }

        /// <summary>
        /// Starts the module.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the module.
        /// </summary>
        void Stop();

        /// <summary>
        /// Asks the EMR for its current patient; the answer arrives through
        /// <see cref="PatientFromEmr"/>.
        /// </summary>
        void RequestCurrentPatient();

        /// <summary>
        /// Sends a measurement to the EMR.
        /// </summary>
        void SendMeasurement(Measurement measurement);
    }
}
