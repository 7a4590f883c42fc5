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
        /// <exception cref="OverflowException">The number does not fit in a decimal.</exception>
        internal static decimal ReadNumber(string text)
        {
            decimal value;
            if (!decimal.TryParse(text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
            {
                // The pattern only lets through digits with at most one decimal mark, so the
                // only way left to fail is a number too large.
                throw new OverflowException("The number " + text + " is too large.");
            }

            return value;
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

        /// <summary>
        /// Checks the arguments common to every IQuantity.ToString&lt;TUnit&gt; and gives the unit
        /// as <typeparamref name="TExpected"/>.
        /// </summary>
        internal static TExpected CheckUnit<TUnit, TExpected>(string decimalSeparator, TUnit unit, string quantityName)
        {
            if (decimalSeparator == null)
            {
                throw new ArgumentNullException(nameof(decimalSeparator));
            }

            if (typeof(TUnit) != typeof(TExpected))
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "A {0} is shown in a {1}, not in a {2}.",
                        quantityName,
                        typeof(TExpected).Name,
                        typeof(TUnit).Name),
                    nameof(unit));
            }

            var expected = (TExpected)(object)unit;
            if (!Enum.IsDefined(typeof(TExpected), expected))
            {
                throw new ArgumentOutOfRangeException(nameof(unit), expected, "Unknown " + typeof(TExpected).Name + ".");
            }

            return expected;
        }
    }
}
