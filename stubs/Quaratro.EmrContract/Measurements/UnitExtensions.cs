// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
using System;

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
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="unit"/> is not a defined value.</exception>
        public static string GetSymbol(this MassUnit unit)
        {
            switch (unit)
            {
                case MassUnit.Kg:
                    return "kg";
                case MassUnit.Lbs:
                    return "lbs";
                case MassUnit.Stone:
                case MassUnit.StoneFraction:
                    return "sts";
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit), unit, "Unknown mass unit.");
            }
        }

        /// <summary>
        /// "m" for metres and "ft" for feet and inches.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="unit"/> is not a defined value.</exception>
        public static string GetSymbol(this LengthUnit unit)
        {
            switch (unit)
            {
                case LengthUnit.Meter:
                    return "m";
                case LengthUnit.FootInches:
                    return "ft";
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit), unit, "Unknown length unit.");
            }
        }
    }
}
