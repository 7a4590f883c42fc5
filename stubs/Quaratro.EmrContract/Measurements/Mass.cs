// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
using System;
using System.Text.RegularExpressions;

namespace Quaratro.EmrContract.Measurements
{
    /// <summary>
    /// A weight, kept in kilograms.
    /// </summary>
    /// <remarks>
    /// Texts read: a number, or a whole number, ':' and a number, then an optional unit symbol
    /// or a prefix of it ("k", "kg", "l", "lb", "lbs", "s", "st", "sts"). '.' and ',' are both
    /// decimal marks. Without a colon the number is in the major unit (kg, lb or stone); with a
    /// colon it is pounds:ounces for pounds and stones:pounds for stones, and kilograms take no
    /// colon. A symbol in the text decides the unit; without one the unit given (or kg) does.
    /// </remarks>
    public class Mass : IQuantity
    {
        private const decimal KilogramsPerPound = 0.45359237m;
        private const int OuncesPerPound = 16;
        private const int PoundsPerStone = 14;

        private static readonly Regex Pattern = new Regex(
            @"^\s*(?:(?<major>[0-9]+)\s*:\s*(?<minor>" + QuantityText.NumberPattern + @")|(?<number>" + QuantityText.NumberPattern + @"))"
            + @"\s*(?<symbol>kg|k|lbs|lb|l|sts|st|s)?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private readonly decimal kilograms;

        /// <summary>
        /// Reads a weight; a text without a unit symbol is in kilograms.
        /// </summary>
        /// <exception cref="FormatException"><paramref name="text"/> cannot be read as a weight.</exception>
        public Mass(string text)
            : this(text, MassUnit.Kg)
        {
        }

        /// <summary>
        /// Reads a weight; a text without a unit symbol is in <paramref name="unit"/>.
        /// </summary>
        /// <exception cref="FormatException"><paramref name="text"/> cannot be read as a weight.</exception>
        public Mass(string text, MassUnit unit)
        {
            kilograms = Read(text, unit);
        }

        /// <summary>
        /// Reads a weight typed or shown in the weight text box: null for null, empty or blank
        /// text, otherwise as <see cref="Mass(string)"/>.
        /// </summary>
        /// <exception cref="FormatException"><paramref name="text"/> cannot be read as a weight.</exception>
        public static Mass Parse(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : new Mass(text);
        }

        /// <summary>
        /// The weight as the weight text box shows it in <paramref name="unit"/>:
        /// "70.50 kg" (three decimals under 20 kg), "154:05.3 lbs", "11:02 sts" or "11:02.5 sts",
        /// with <paramref name="decimalSeparator"/> as the decimal mark.
        /// </summary>
        /// <typeparam name="TUnit">Must be <see cref="MassUnit"/>.</typeparam>
        public string ToString<TUnit>(string decimalSeparator, TUnit unit)
        {
            return Write((MassUnit)(object)unit, decimalSeparator);
        }

        /// <summary>
        /// The weight in kilograms, invariant, for example "70.50 kg" or "7.125 kg".
        /// </summary>
        public override string ToString()
        {
            return Write(MassUnit.Kg, ".");
        }

        private static decimal Read(string text, MassUnit unit)
        {
            var match = Pattern.Match(text);
            if (!match.Success)
            {
                throw NotReadable(
                    text,
                    "expected a number with an optional unit such as \"70.50 kg\", pounds:ounces such as "
                    + "\"154:05.3 lbs\" or stones:pounds such as \"11:02.5 sts\"");
            }

            var symbol = match.Groups["symbol"];
            if (symbol.Success)
            {
                switch (char.ToLowerInvariant(symbol.Value[0]))
                {
                    case 'k':
                        unit = MassUnit.Kg;
                        break;
                    case 'l':
                        unit = MassUnit.Lbs;
                        break;
                    default:
                        unit = MassUnit.Stone;
                        break;
                }
            }

            if (match.Groups["major"].Success)
            {
                decimal major = QuantityText.ReadNumber(match.Groups["major"].Value);
                decimal minor = QuantityText.ReadNumber(match.Groups["minor"].Value);
                switch (unit)
                {
                    case MassUnit.Kg:
                        throw NotReadable(text, "kilograms are written as a decimal number, without a colon");
                    case MassUnit.Lbs:
                        if (minor >= OuncesPerPound)
                        {
                            throw NotReadable(text, "the ounces after the colon must be less than 16");
                        }

                        return (major + minor / OuncesPerPound) * KilogramsPerPound;
                    default:
                        if (minor >= PoundsPerStone)
                        {
                            throw NotReadable(text, "the pounds after the colon must be less than 14");
                        }

                        return (major * PoundsPerStone + minor) * KilogramsPerPound;
                }
            }

            decimal number = QuantityText.ReadNumber(match.Groups["number"].Value);
            switch (unit)
            {
                case MassUnit.Kg:
                    return number;
                case MassUnit.Lbs:
                    return number * KilogramsPerPound;
                default:
                    return number * PoundsPerStone * KilogramsPerPound;
            }
        }

        private static FormatException NotReadable(string text, string reason)
        {
            return new FormatException("\"" + text + "\" is not a readable weight: " + reason + ".");
        }

        private string Write(MassUnit unit, string decimalSeparator)
        {
            switch (unit)
            {
                case MassUnit.Kg:
                {
                    decimal thousandths = QuantityText.Round(kilograms, 3);
                    return thousandths < 20
                        ? QuantityText.Write(thousandths, "0.000", decimalSeparator) + " kg"
                        : QuantityText.Write(QuantityText.Round(kilograms, 2), "0.00", decimalSeparator) + " kg";
                }

                case MassUnit.Lbs:
                {
                    // Counted in tenths of an ounce, so rounding up to 16 ounces carries into
                    // the pounds.
                    decimal tenths = QuantityText.Round(kilograms / KilogramsPerPound * OuncesPerPound * 10, 0);
                    decimal pounds = decimal.Floor(tenths / (OuncesPerPound * 10));
                    decimal ounces = (tenths - pounds * OuncesPerPound * 10) / 10;
                    return QuantityText.Write(pounds, "0", decimalSeparator) + ":"
                        + QuantityText.Write(ounces, "00.0", decimalSeparator) + " lbs";
                }

                case MassUnit.Stone:
                {
                    decimal totalPounds = QuantityText.Round(kilograms / KilogramsPerPound, 0);
                    decimal stones = decimal.Floor(totalPounds / PoundsPerStone);
                    decimal pounds = totalPounds - stones * PoundsPerStone;
                    return QuantityText.Write(stones, "0", decimalSeparator) + ":"
                        + QuantityText.Write(pounds, "00", decimalSeparator) + " sts";
                }

                default:
                {
                    // StoneFraction, counted in tenths of a pound.
                    decimal tenths = QuantityText.Round(kilograms / KilogramsPerPound * 10, 0);
                    decimal stones = decimal.Floor(tenths / (PoundsPerStone * 10));
                    decimal pounds = (tenths - stones * PoundsPerStone * 10) / 10;
                    return QuantityText.Write(stones, "0", decimalSeparator) + ":"
                        + QuantityText.Write(pounds, "00.0", decimalSeparator) + " sts";
                }
            }
        }
    }
}
