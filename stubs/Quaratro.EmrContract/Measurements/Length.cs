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
    /// or a number with an optional symbol "m". A plain number is in metres, or in feet when the
    /// unit given is <see cref="LengthUnit.FootInches"/>.
    /// </remarks>
    public class Length : IQuantity
    {
        private const decimal MetresPerInch = 0.0254m;
        private const int InchesPerFoot = 12;
        private const int EighthsPerInch = 8;

        // One eighth to seven eighths of an inch: ⅛ ¼ ⅜ ½ ⅝ ¾ ⅞
        private const string EighthGlyphs = "\u215B\u00BC\u215C\u00BD\u215D\u00BE\u215E";

        /// <summary>
        /// Inches and an optional fraction: "10", "10.0", "10 3/8", "10 ⅜", "10⅜".
        /// </summary>
        private const string InchesPattern =
            @"(?<inches>" + QuantityText.NumberPattern + @")"
            + @"(?:\s*(?<glyph>[" + EighthGlyphs + @"])|\s+(?<numerator>[0-9]+)\s*/\s*(?<denominator>[0-9]+))?";

        private static readonly Regex FeetPattern = new Regex(
            @"^\s*(?<feet>[0-9]+)\s*'\s*(?:" + InchesPattern + @"\s*""?)?\s*$",
            RegexOptions.CultureInvariant);

        private static readonly Regex InchesOnlyPattern = new Regex(
            @"^\s*" + InchesPattern + @"\s*""\s*$",
            RegexOptions.CultureInvariant);

        private static readonly Regex PlainPattern = new Regex(
            @"^\s*(?<number>" + QuantityText.NumberPattern + @")\s*(?<metres>m)?\s*$",
            RegexOptions.CultureInvariant);

        private readonly decimal metres;

        /// <summary>
        /// Reads a height; a plain number without a symbol is in <paramref name="unit"/>'s major
        /// unit (metres or feet).
        /// </summary>
        /// <exception cref="FormatException"><paramref name="text"/> cannot be read as a height.</exception>
        public Length(string text, LengthUnit unit)
        {
            metres = Read(text, unit);
        }

        /// <summary>
        /// A height of <paramref name="metres"/> metres.
        /// </summary>
        public Length(double metres)
        {
            this.metres = (decimal)metres;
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
        public string ToString<TUnit>(string decimalSeparator, TUnit unit)
        {
            return Write((LengthUnit)(object)unit, decimalSeparator);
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
                return unit == LengthUnit.FootInches && !match.Groups["metres"].Success ? number * InchesPerFoot * MetresPerInch : number;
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
