// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.

namespace Quaratro.EmrContract.Measurements
{
    /// <summary>
    /// Unit symbols, as the program's unit text box knows them.
    /// </summary>
    public static class UnitExtensions
    {
        /// <summary>
        /// "kg" for kilograms, "lbs" for pounds and "sts" for both stone units.
        /// </summary>
        public static string GetSymbol(this MassUnit unit)
        {
            return unit == MassUnit.Kg ? "kg" : unit == MassUnit.Lbs ? "lbs" : "sts";
        }

        /// <summary>
        /// "m" for metres and "ft" for feet and inches.
        /// </summary>
        public static string GetSymbol(this LengthUnit unit)
        {
            return unit == LengthUnit.Meter ? "m" : "ft";
        }
    }
}
