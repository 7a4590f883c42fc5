// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
namespace Quaratro.EmrContract.Measurements
{
    /// <summary>
    /// A weight and a height taken of a patient. Either quantity may be missing (null).
    /// </summary>
    public class Measurement
    {
        /// <summary>
        /// Builds a measurement.
        /// </summary>
        /// <param name="weight">The weight, or null when none was taken.</param>
        /// <param name="height">The height, or null when none was taken.</param>
        /// <param name="patient">The patient, or null when unknown.</param>
        public Measurement(Mass weight, Length height, Patient patient)
        {
            WeightMeasurement = weight;
            HeightMeasurement = height;
            Patient = patient;
        }

        /// <summary>
        /// The weight, or null.
        /// </summary>
        public Mass WeightMeasurement { get; }

        /// <summary>
        /// The height, or null.
        /// </summary>
        public Length HeightMeasurement { get; }

        /// <summary>
        /// The patient, or null.
        /// </summary>
        public Patient Patient { get; }

        /// <summary>
        /// A one-line summary, for example
        /// "Weight: 70.50 kg, Height: 1.753 m, Patient: [Id: 42, ...]".
        /// </summary>
        public override string ToString()
        {
            return "Weight: " + (WeightMeasurement == null ? "-" : WeightMeasurement.ToString())
                + ", Height: " + (HeightMeasurement == null ? "-" : HeightMeasurement.ToString())
                + ", Patient: " + (Patient == null ? "-" : "[" + Patient + "]");
        }
    }
}
