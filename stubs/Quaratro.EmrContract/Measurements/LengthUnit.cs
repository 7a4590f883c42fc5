// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
namespace Quaratro.EmrContract.Measurements
{
    /// <summary>
    /// The units a height is shown in. <see cref="Meter"/> is the default.
    /// </summary>
    public enum LengthUnit
    {
        /// <summary>
        /// Metres with three decimals, for example "1.753 m".
        /// </summary>
        Meter,

        /// <summary>
        /// Feet, inches and eighths of an inch, for example "5' 10 3/8\"".
        /// </summary>
        FootInches,
    }
}
