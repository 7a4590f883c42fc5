// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
using System;
using System.Text.RegularExpressions;

namespace Quaratro.EmrContract.Measurements
{
    /// <summary>
    /// A height, kept in metres.
    /// </summary>
    /// <remarks>
    /// Texts read ('.' and ',' are both decimal marks, spaces are optional):
    /// feet and inches such as 5' 10 3/8", 5' 10 ⅜", 5'10.0", 5' 10" or 5'
    /// (inches under 12, the closing mark optional); inches alone such as 70.25";
    /// or a number with an optional symbol "m" or "ft" (or "f"). A plain number is in metres,
    /// or in feet when the unit given is <see cref="LengthUnit.FootInches"/>.
    /// </remarks>
    public class Length : IQuantity
    {
        private const decimal MetresPerInch = 0.0254m;
        private const int InchesPerFoot = 12;
        private const int EighthsPerInch = 8;

        // Foot marks: ' ’ ‘ ′
        private const string FootMarks = "'\u2019\u2018\u2032";

        // Inch marks: " ” “ ″
        private const string InchMarks = "\"\u201D\u201C\u2033";

        // One eighth to seven eighths of an inch: ⅛ ¼ ⅜ ½ ⅝ ¾ ⅞
        private const string EighthGlyphs = "\u215B\u00BC\u215C\u00BD\u215D\u00BE\u215E";

        /// <summary>
        /// Inches and an optional fraction: "10", "10.0", "10 3/8", "10 ⅜", "10⅜".
        /// </summary>
        private const string InchesPattern =
            @"(?<inches>" + QuantityText.NumberPattern + @")"
            + @"(?:\s*(?<glyph>[" + EighthGlyphs + @"])|\s+(?<numerator>[0-9]+)\s*/\s*(?<denominator>[0-9]+))?";

        private static readonly Regex FeetPattern = new Regex(
            @"^\s*(?<feet>[0-9]+)\s*[" + FootMarks + @"]\s*(?:" + InchesPattern + @"\s*[" + InchMarks + @"]?)?\s*$",
            RegexOptions.CultureInvariant);

        private static readonly Regex InchesOnlyPattern = new Regex(
            @"^\s*" + InchesPattern + @"\s*[" + InchMarks + @"]\s*$",
            RegexOptions.CultureInvariant);

        private static readonly Regex PlainPattern = new Regex(
            @"^\s*(?<number>" + QuantityText.NumberPattern + @")\s*(?<symbol>m|ft|f)?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private readonly decimal metres;

        /// <summary>
        /// Reads a height; a plain number without a symbol is in <paramref name="unit"/>'s major
        /// unit (metres or feet).
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="unit"/> is not a defined value.</exception>
        /// <exception cref="FormatException"><paramref name="text"/> cannot be read as a height.</exception>
        public Length(string text, LengthUnit unit)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            if (!Enum.IsDefined(typeof(LengthUnit), unit))
            {
                throw new ArgumentOutOfRangeException(nameof(unit), unit, "Unknown length unit.");
            }

            metres = Read(text, unit);
        }

        /// <summary>
        /// A height of <paramref name="metres"/> metres.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="metres"/> is negative,
        /// not a number, infinite or too large.</exception>
        public Length(double metres)
        {
            if (!(metres >= 0) || double.IsInfinity(metres))
            {
                throw new ArgumentOutOfRangeException(nameof(metres), metres, "A length must be a finite number of metres, zero or more.");
            }

            try
            {
                this.metres = (decimal)metres;
            }
            catch (OverflowException)
            {
                throw new ArgumentOutOfRangeException(nameof(metres), metres, "The length is too large.");
            }
        }

        /// <summary>
        /// Reads a height typed or shown in the height text box: null for null, empty or blank
        /// text, otherwise as <see cref="Length(string, LengthUnit)"/> with metres for a plain
        /// number.
        /// </summary>
        /// <exception cref="FormatException"><paramref name="text"/> cannot be read as a height.</exception>
        public static Length Parse(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : new Length(text, LengthUnit.Meter);
        }

        /// <summary>
        /// The height as the height text box shows it in <paramref name="unit"/>: "1.753 m"
        /// (with <paramref name="decimalSeparator"/> as the decimal mark) or 5' 10 3/8"
        /// (rounded to the nearest eighth of an inch).
        /// </summary>
        /// <typeparam name="TUnit">Must be <see cref="LengthUnit"/>.</typeparam>
        /// <exception cref="ArgumentException"><typeparamref name="TUnit"/> is not <see cref="LengthUnit"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="decimalSeparator"/> is null.</exception>
        public string ToString<TUnit>(string decimalSeparator, TUnit unit)
        {
            var lengthUnit = QuantityText.CheckUnit<TUnit, LengthUnit>(decimalSeparator, unit, "length");
            return Write(lengthUnit, decimalSeparator);
        }

        /// <summary>
        /// The height in metres, invariant, for example "1.753 m".
        /// </summary>
        public override string ToString()
        {
            return Write(LengthUnit.Meter, ".");
        }

        private static decimal Read(string text, LengthUnit unit)
        {
            try
            {
                var match = FeetPattern.Match(text);
                if (match.Success)
                {
                    decimal inches = ReadInches(text, match);
                    if (inches >= InchesPerFoot)
                    {
                        throw NotReadable(text, "the inches after the feet must be less than 12");
                    }

                    return (QuantityText.ReadNumber(match.Groups["feet"].Value) * InchesPerFoot + inches) * MetresPerInch;
                }

                match = InchesOnlyPattern.Match(text);
                if (match.Success)
                {
                    return ReadInches(text, match) * MetresPerInch;
                }

                match = PlainPattern.Match(text);
                if (match.Success)
                {
                    decimal number = QuantityText.ReadNumber(match.Groups["number"].Value);
                    var symbol = match.Groups["symbol"];
                    bool inFeet = symbol.Success
                        ? char.ToLowerInvariant(symbol.Value[0]) == 'f'
                        : unit == LengthUnit.FootInches;
                    return inFeet ? number * InchesPerFoot * MetresPerInch : number;
                }
            }
            catch (OverflowException)
            {
                throw NotReadable(text, "the number is too large");
            }

            throw NotReadable(
                text,
                "expected metres such as \"1.753 m\" or feet and inches such as 5' 10 3/8\"");
        }

        /// <summary>
        /// The inches and their fraction in a match of <see cref="InchesPattern"/>; zero when the
        /// inches are absent.
        /// </summary>
        private static decimal ReadInches(string text, Match match)
        {
            var inchesGroup = match.Groups["inches"];
            if (!inchesGroup.Success)
            {
                return 0;
            }

            decimal inches = QuantityText.ReadNumber(inchesGroup.Value);
            var glyph = match.Groups["glyph"];
            if (glyph.Success)
            {
                return inches + (decimal)(EighthGlyphs.IndexOf(glyph.Value[0]) + 1) / EighthsPerInch;
            }

            if (match.Groups["numerator"].Success)
            {
                decimal numerator = QuantityText.ReadNumber(match.Groups["numerator"].Value);
                decimal denominator = QuantityText.ReadNumber(match.Groups["denominator"].Value);
                if (denominator == 0 || numerator >= denominator)
                {
                    throw NotReadable(text, "the fraction of an inch must be less than one, such as 3/8");
                }

                return inches + numerator / denominator;
            }

            return inches;
        }

        private static FormatException NotReadable(string text, string reason)
        {
            return new FormatException("\"" + text + "\" is not a readable height: " + reason + ".");
        }

        private string Write(LengthUnit unit, string decimalSeparator)
        {
            if (unit == LengthUnit.Meter)
            {
                return QuantityText.Write(QuantityText.Round(metres, 3), "0.000", decimalSeparator) + " m";
            }

            // Counted in eighths of an inch, so rounding up to 12 inches carries into the feet.
            decimal eighths = QuantityText.Round(metres / MetresPerInch * EighthsPerInch, 0);
            decimal feet = decimal.Floor(eighths / (InchesPerFoot * EighthsPerInch));
            decimal rest = eighths - feet * InchesPerFoot * EighthsPerInch;
            decimal inches = decimal.Floor(rest / EighthsPerInch);
            decimal fraction = rest - inches * EighthsPerInch;
            return QuantityText.Write(feet, "0", decimalSeparator) + "' "
                + QuantityText.Write(inches, "00", decimalSeparator)
                + (fraction == 0 ? string.Empty : " " + QuantityText.Write(fraction, "0", decimalSeparator) + "/8")
                + "\"";
        }
    }
}
