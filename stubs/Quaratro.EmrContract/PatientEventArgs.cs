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
        /// <exception cref="ArgumentNullException"><paramref name="patient"/> is null.</exception>
        public PatientEventArgs(Patient patient)
        {
            if (patient == null)
            {
                throw new ArgumentNullException(nameof(patient));
            }

            Patient = patient;
        }

        /// <summary>
        /// The patient; never null.
        /// </summary>
        public Patient Patient { get; }
    }
}
