// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
using System;
using Quaratro.EmrContract.Measurements;

namespace Quaratro.EmrContract
{
    /// <summary>
    /// A patient handed over by the EMR.
    /// </summary>
    public class PatientEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps a patient from the EMR.
        /// </summary>
        public PatientEventArgs(Patient patient)
        {
            Patient = patient;
        }

        /// <summary>
        /// The patient.
        /// </summary>
        public Patient Patient { get; }
    }
}
