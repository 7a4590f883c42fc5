// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
namespace Quaratro.EmrContract.Measurements
{
    /// <summary>
    /// The units a weight is shown in. <see cref="Kg"/> is the default.
    /// </summary>
    public enum MassUnit
    {
        /// <summary>
        /// Kilograms with decimals, for example "70.50 kg".
        /// </summary>
        Kg,

        /// <summary>
        /// Pounds and ounces with a tenth, for example "154:05.3 lbs".
        /// </summary>
        Lbs,

        /// <summary>
        /// Stones and whole pounds, for example "11:02 sts".
        /// </summary>
        Stone,

        /// <summary>
        /// Stones and pounds with a tenth, for example "11:02.5 sts".
        /// </summary>
        StoneFraction,
    }
}
