// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
using System;
using System.Globalization;

namespace Quaratro.EmrContract.Measurements
{
    /// <summary>
    /// Number reading and writing shared by <see cref="Mass"/> and <see cref="Length"/>. Numbers
    /// are read with '.' or ',' as the decimal mark and written invariantly, with the caller's
    /// separator put in place of '.'.
    /// </summary>
    internal static class QuantityText
    {
        /// <summary>
        /// Regex for an unsigned decimal number with '.' or ',' as the decimal mark: "70", "70.5",
        /// "7,125", "70." or ".5".
        /// </summary>
        internal const string NumberPattern = @"(?:[0-9]+(?:[.,][0-9]*)?|[.,][0-9]+)";

        /// <summary>
        /// Reads a text matched by <see cref="NumberPattern"/>.
        /// </summary>
        internal static decimal ReadNumber(string text)
        {
            return decimal.Parse(text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rounds half away from zero, as a person would.
        /// </summary>
        internal static decimal Round(decimal value, int decimals)
        {
            return decimal.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Writes <paramref name="value"/> with an invariant custom format (which must have no
        /// group separators) and puts <paramref name="decimalSeparator"/> in place of '.'.
        /// </summary>
        internal static string Write(decimal value, string format, string decimalSeparator)
        {
            return value.ToString(format, CultureInfo.InvariantCulture).Replace(".", decimalSeparator);
        }
    }
}
