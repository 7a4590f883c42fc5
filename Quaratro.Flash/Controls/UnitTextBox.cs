/*
 * Formats weight and height entries in a WPF text box while the user types. Each text change with
 * nothing selected runs the text through regex-based Formatter instances. The text is rewritten to
 * a fixed layout such as "1.000 m" or "5' 00 0/8\"", and the auto-completed tail is selected so
 * the next keystroke overwrites it. OnTextChanged calls morph, which picks formatters by Unit and
 * by units typed explicitly. The first formatter that matches calls back into match, which stores
 * the rendered text and selection in the morph fields that OnTextChanged writes back.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
// ReSharper disable CompareOfFloatsByEqualityOperator
// ReSharper disable RedundantAssignment

namespace Quaratro.Flash.Controls
{
    /// <summary>
    /// The template may supply an Image named PART_WarningImage; without it a warning appears only
    /// as the tooltip.
    /// </summary>
    [TemplatePart(Name = "PART_WarningImage", Type = typeof(Image))]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1117:ParametersMustBeOnSameLineOrSeparateLines", Justification = "Reviewed. Suppression is OK here.")]
    public class UnitTextBox : TextBox
    {
        /// <summary>
        /// Unit selects the rules: "kg", "lbs" and "sts" use the weight formatters, "m" and "ft"
        /// use the height formatters, and any other non-empty value uses the default formatter that
        /// appends it as a suffix. The comparisons are exact and case-sensitive.
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(string), typeof(UnitTextBox));
        /// <summary>
        /// When true, eighths in feet entries render as single characters such as ⅛ or ½ instead of
        /// "1/8".
        /// </summary>
        public static readonly DependencyProperty UseSingleCharacterFractionProperty =
            DependencyProperty.Register("UseSingleCharacterFraction", typeof(bool), typeof(UnitTextBox));
        public static readonly DependencyProperty WarningTextProperty =
            DependencyProperty.Register("WarningText", typeof(string), typeof(UnitTextBox), new UIPropertyMetadata(onWarningTextPropertyChanged));
        /// <summary>
        /// Each Formatter pairs a regex with one format per capture group. Format i renders group
        /// i+1: "" copies the group, "{...}" formats its numeric value, "." writes the culture
        /// decimal separator, and any other string is a literal. For meters, "1" renders "1.000 m"
        /// with ".000 m" selected, and "1.5" renders "1.500 m" with "00 m" selected.
        /// </summary>
        private static readonly Formatter fmtrMeterNative =
            new Formatter(@"^(\d*)((?:[.,])(?:\d*))?( m?)?$",
                            "", "{.000}", " m");
        /// <summary>
        /// Matches only when the digits are followed by a separator or by spaces and "m", so a bare
        /// number falls through to the Unit-based formatter. Because morph tries it for either
        /// height Unit, typing "1.8" in a feet box switches to meters: "1.800 m".
        /// </summary>
        private static readonly Formatter fmtrMeterExplicit =
            new Formatter(@"^(\d*)(?:(?:(?:(?=[.,]\d*)|(?= *m)))((?:[.,])(?:\d*))?( *)(m)?)$",
                            "", "{.000}", " ", "m");
        /// <summary>
        /// Plain digits in a feet box: the whole remainder is one literal, so "5" becomes "5' 00
        /// 0/8\"" with everything after the 5 selected.
        /// </summary>
        private static readonly Formatter fmtrFeetNative =
            new Formatter(@"^(\d*)$", "", "' 00 0/8\"");
        /// <summary>
        /// Applies once a foot mark is typed. The groups are feet, the foot mark with an optional
        /// space, inches, the eighths fraction and the closing quote. Typing "'" after "5" gives
        /// "5' 00 0/8\"" with the 8 characters " 00 0/8\"" selected.
        /// </summary>
        private static readonly Formatter fmtrFeetExplicit =
            new Formatter(@"^(\d*)('(?: ?))(?:(\d+)((?: (?:(?:(?:\d|⅛|¼|⅜|½|⅝|¾|⅞)/?)\d?)?)?)?(\x22?))?$",
                            "", "' ", "{00}", "{ 0/8}", "\"");
        /// <summary>
        /// Matches only a zero fraction, and its last format is the bare quote. So "5' 07 0/8\""
        /// renders as "5' 07\"". Used on lost focus.
        /// </summary>
        private static readonly Formatter fmtrFeetFinalFormat =
            new Formatter(@"^(\d*)('(?: ?))(?:(\d+)( 0/8\x22))$", "", "' ", "{00}", "\"");
        /// <summary>
        /// The fraction uses the special {.00C} case: three decimals when the whole-number group is
        /// below 20, two from 20 up. So "12,5" gives "12.500 kg" and "25,5" gives "25.50 kg", each
        /// written with the current culture's separator.
        /// </summary>
        private static readonly Formatter fmtrKgNative =
            new Formatter(@"^(\d*)(?:([.,]\d*))?( *)(kg?)?$",
                            "", "{.00C}", " ", "kg");
        /// <summary>
        /// Requires a separator or a "k" after the digits. The sts and lbs explicit formatters
        /// tried before it need their unit letters, so typing "12.5" in an lbs or sts box switches
        /// the entry to kilograms.
        /// </summary>
        private static readonly Formatter fmtrKgExplicit =
            new Formatter(@"^(\d*)(?:(?=[.,]| *k)(?:([.,]\d*))?( *)(kg?)?)$",
                            "", "{.00C}", " ", "kg");
        /// <summary>
        /// Groups are digits, a colon, a second number padded to two digits, the separator, one
        /// digit, spaces and a prefix of "lbs". "10:5" renders "10:05.0 lbs" with ".0 lbs"
        /// selected; the padding zero sits in front of the typed 5 and is not counted in the
        /// selection.
        /// </summary>
        private static readonly Formatter fmtrLbsNative =
            new Formatter(@"^(\d*)(?:(:)(\d*)(?:(?:([.,])(\d*))( *)(l(?:bs?)?)?)?)?$",
                            "", ":", "{00}", ".", "{0}", " ", "lbs");
        /// <summary>
        /// Same layout as the native lbs formatter, but the unit letters are required, so typing
        /// "l" selects it from any weight box.
        /// </summary>
        private static readonly Formatter fmtrLbsExplicit =
            new Formatter(@"^(\d*)(?:(:)(\d*)(?:(?:([.,])(\d*)))?)?( *)((l(?:bs?)?))$",
                            "", ":", "{00}", ".", "{0}", " ", "lbs");
        /// <summary>
        /// Same colon layout as the lbs formatter, with "sts" as suffix.
        /// </summary>
        private static readonly Formatter fmtrStsNative =
            new Formatter(@"^(\d*)(?:(:)(\d*)(?:(?:([.,])(\d*))( *)(s(?:ts?)?)?)?)?$",
                            "", ":", "{00}", ".", "{0}", " ", "sts");
        /// <summary>
        /// Needs a prefix of "sts" at the end and is the first formatter tried for weight units.
        /// </summary>
        private static readonly Formatter fmtrStsExplicit =
            new Formatter(@"^(\d*)(?:(:)(\d*)(?:(?:([.,])(\d*)))?)?( *)((s(?:ts?)?))$",
                            "", ":", "{00}", ".", "{0}", " ", "sts");

        /// <summary>
        /// These CLR wrappers are bypassed when bindings or styles set the dependency properties
        /// directly.
        /// </summary>
        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public bool UseSingleCharacterFraction
        {
            get { return (bool)GetValue(UseSingleCharacterFractionProperty); }
            set { SetValue(UseSingleCharacterFractionProperty, value); }
        }

        public string WarningText
        {
            get { return (string)GetValue(WarningTextProperty); }
            set { SetValue(WarningTextProperty, value); }
        }

        private static void onWarningTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback reads WarningText from the control rather than from e, so
            // OnApplyTemplate can call it with empty args.
            var utb = d as UnitTextBox;
            if (utb != null)
            {
                // An empty or null WarningText clears the image, its visibility and the tooltip
                // back to the values set by the template or style. Before the template is applied
                // there is no image yet; OnApplyTemplate shows the warning then.
                utb.warningImage?.SetValue(Image.SourceProperty, string.IsNullOrEmpty(utb.WarningText) ?
                    DependencyProperty.UnsetValue : new BitmapImage(new Uri("/Quaratro.Flash;component/Resources/ICO_warnung_schwarz.png", UriKind.Relative)));
                utb.warningImage?.SetValue(VisibilityProperty, string.IsNullOrEmpty(utb.WarningText) ? DependencyProperty.UnsetValue : Visibility.Visible);
                utb.SetValue(ToolTipProperty, string.IsNullOrEmpty(utb.WarningText) ? DependencyProperty.UnsetValue : utb.WarningText);
            }
        }

        /// <summary>
        /// Set in OnApplyTemplate; null before the template is applied or when the template has no
        /// matching Image.
        /// </summary>
        private Image warningImage;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            warningImage = GetTemplateChild("PART_WarningImage") as Image;
            if (!string.IsNullOrEmpty(WarningText))
            {
                // Replays an already set warning onto the new template part.
                onWarningTextPropertyChanged(this, new DependencyPropertyChangedEventArgs());
            }
        }

        /// <summary>
        /// The morph fields pass state from morph and match to OnTextChanged: the text and
        /// selection to write back. morphCursorAtEnd records whether the caret was at the end
        /// before formatting.
        /// </summary>
        private int morphSelectionStart;
        private int morphSelectionLength;
        private string morphText;
        private bool morphCursorAtEnd;
        /// <summary>
        /// Guards against re-entry, because writing Text back in OnTextChanged raises TextChanged
        /// again.
        /// </summary>
        private bool inTextChange;

        private void morph()
        {
            // When no formatter matches, morphText stays the original and the selection is
            // unchanged, so the text is written back as typed.
            string original = morphText = Text;
            morphSelectionStart = SelectionStart;
            morphSelectionLength = SelectionLength;
            morphCursorAtEnd = morphSelectionStart == original.Length;

            // Selected text is never morphed.
            if (SelectionLength == 0)
            {
                if (!string.IsNullOrEmpty(original))
                {
                    // Explicit formatters come first so a typed unit, colon or separator overrides
                    // Unit; && stops at the first match. Only a plain entry falls back to the
                    // native formatter for Unit.
                    if (IsWeight)
                    {
                        if (!fmtrStsExplicit.DoFormat(this, original) &&
                            !fmtrLbsExplicit.DoFormat(this, original) &&
                            !fmtrKgExplicit.DoFormat(this, original))
                        {
                            switch (Unit)
                            {
                                case "sts":
                                    fmtrStsNative.DoFormat(this, original);
                                    break;
                                case "lbs":
                                    fmtrLbsNative.DoFormat(this, original);
                                    break;
                                case "kg":
                                    fmtrKgNative.DoFormat(this, original);
                                    break;
                            }
                        }
                    }
                    else if (IsHeight)
                    {
                        // Feet explicit needs a foot mark and meter explicit needs a separator or
                        // "m"; anything else goes to the native formatter for Unit.
                        if (!fmtrFeetExplicit.DoFormat(this, original) &&
                            !fmtrMeterExplicit.DoFormat(this, original))
                        {
                            switch (Unit)
                            {
                                case "ft":
                                    fmtrFeetNative.DoFormat(this, original);
                                    break;
                                case "m":
                                    fmtrMeterNative.DoFormat(this, original);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // If no valid unit is specified, the default rules are applied.
                        doDefaultFormat(original);
                    }
                }
            }
        }

        /// <summary>
        /// Built lazily by doDefaultFormat.
        /// </summary>
        private Formatter fmtrDefault;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!inTextChange && !DesignerProperties.GetIsInDesignMode(this))
            {
                try
                {
                    // Set before Text is written so the nested TextChanged goes straight to the
                    // base handler.
                    inTextChange = true;
                    morph();
                    // The write-back runs inside one change block. Text is assigned, cleared and
                    // refilled through SelectedText, then the selection computed by match is
                    // restored.
                    BeginChange();
                    Text = morphText;
                    Clear();
                    SelectedText = morphText;
                    SelectionStart = morphSelectionStart;
                    SelectionLength = morphSelectionLength;
                    EndChange();
                }
                finally
                {
                    inTextChange = false;
                }
            }
            base.OnTextChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Only heights get final formatting, which drops a zero fraction from a complete feet
            // entry. Assigning Text re-runs OnTextChanged, and the feet formatter does not add the
            // fraction back because the closing quote is already present.
            if (IsHeight && fmtrFeetFinalFormat.DoFormat(this, Text))
            {
                Text = morphText;
            }
            base.OnLostFocus(e);
        }

        /// <summary>
        /// The default formatter is built once from Unit on first use. A later change to Unit is
        /// not picked up. Without a unit the text is left as typed.
        /// </summary>
        private bool doDefaultFormat(string s)
        {
            if (string.IsNullOrEmpty(Unit))
            {
                return false;
            }
            if (fmtrDefault == null)
            {
                // For a Unit such as "cm", "12" renders "12 cm" with " cm" selected. "12 c"
                // renders "12 cm" with "m" selected. Typed spaces collapse to one.
                fmtrDefault = new Formatter(Unit);
            }
            return fmtrDefault.DoFormat(this, s);
        }

        /// <summary>
        /// Called back by Formatter.DoFormat.
        /// </summary>
        private void match(Match m, Formatter formatter)
        {
            string result;
            int postSelectionLength;
            morphText = result = formatter.Render(m, out postSelectionLength, UseSingleCharacterFraction);

            // The selection is moved only when something was completed or the caret was at the
            // end; otherwise the old offsets are kept. For "1.000 m" with 6 completed characters,
            // start becomes 7-6=1 and length becomes 6.
            if (postSelectionLength != 0 || morphCursorAtEnd)
            {
                morphSelectionStart = result.Length - postSelectionLength;
                morphSelectionLength = postSelectionLength;
            }
        }

        /// <summary>
        /// Returns the group as a float. An empty group or a bare "." or "," gives 0, and a
        /// comma is read as a decimal point.
        /// </summary>
        private static float groupToFloat(string g)
        {
            if (g.Length != 0)
            {
                switch (g.Replace(',', '.'))
                {
                    case ".":
                        break;
                    default:
                        // Invariant parsing after the comma swap makes ",5" and ".5" both give
                        // 0.5.
                        return float.Parse(g.Replace(',', '.'), CultureInfo.InvariantCulture);
                }
            }
            return 0;
        }

        private bool IsHeight
        {
            get { return Unit == "m" || Unit == "ft"; }
        }

        private bool IsWeight
        {
            get { return new[] { "kg", "lbs", "sts" }.Contains(Unit); }
        }

        /// <summary>
        /// Allows the backspace key to delete morph-inserted characters.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With the completed tail selected, a plain backspace would delete only the tail,
            // which morph adds back. Widening the selection one character to the left also deletes
            // the last typed character. For example, "12.000 m" with ".000 m" selected becomes
            // "1", which morph renders as "1.000 m".
            if (e.Key == Key.Back && SelectionStart > 0 && SelectionLength > 0)
            {
                --SelectionStart;
                ++SelectionLength;
                SelectedText = "";
                // Marking the key handled stops the TextBox from deleting a second time.
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        private enum RenderCase
        {
            /// <summary>
            /// Output as-is.
            /// </summary>
            Unmodified,
            /// <summary>
            /// Convert to decimal output format.
            /// </summary>
            DecimalDelimiter,
            /// <summary>
            /// Output as a decimal delimiter unless empty.
            /// </summary>
            OptionalDecimalDelimiter,
            /// <summary>
            /// Integer to be output using integer format, then subject to shifting
            /// due to insertions.
            /// </summary>
            Integer,
            /// <summary>
            /// Fraction to be output using fraction format, then subject to shifting
            /// due to insertions.
            /// </summary>
            Fraction,
            /// <summary>
            /// String to be output as-is.
            /// </summary>
            Literal,
            /// <summary>
            /// Handled specially.
            /// </summary>
            Special,
        }

        /// <summary>
        /// Holds per-group formats and render cases, prepared right to left in the constructor and
        /// consumed right to left by Render.
        /// </summary>
        private class Formatter
        {
            private readonly string[] formats;
            private readonly Regex regex;
            /// <summary>
            /// completionWidths[i] sums the widths of the literal, decimal-point and numeric
            /// formats from i to the last one; special and copied groups add nothing.
            /// </summary>
            private readonly int[] completionWidths;
            private readonly RenderCase[] renderCases;

            public Formatter(string regex, params string[] formats)
            {
                this.formats = formats;
                // A regex without $ gets a tail matching spaces and any prefix of the last format.
                // For "kg" that tail is ( *)(|k(?:|g))?$, so "", "k" or "kg" all match and a
                // partly typed unit still formats.
                if (!regex.EndsWith("$"))
                {
                    var endFormat = formats[formats.Length - 1];
                    regex = regex + @"( *)(" + endFormat.ToCharArray().Aggregate("", (a, c) => a + (a == "" ? "|" : "(?:|") + c) + new string(')', endFormat.Length) + "?$";
                }
                this.regex = new Regex(regex);
                completionWidths = new int[this.formats.Length];
                renderCases = new RenderCase[this.formats.Length];
                int completedLength = 0;
                // Numeric formats are rewritten into composite form: "{00}" becomes "{0:00}"
                // (Integer), and "{.000}" becomes "{0:.000}" (Fraction, because of the leading
                // dot).
                for (int i = this.formats.Length - 1; i >= 0; --i)
                {
                    var format = formats[i];
                    RenderCase renderCase;
                    switch (format)
                    {
                        // Writes the culture separator only when a separator was typed.
                        case "{.}":
                            format = "{0}";
                            renderCase = RenderCase.OptionalDecimalDelimiter;
                            break;
                        // Special formats are resolved per match in Render.
                        case "{.00C}":
                        case "{ 0/8}":
                            renderCase = RenderCase.Special;
                            break;
                        default:
                            if (format.StartsWith("{"))
                            {
                                renderCase = format[1] == '.' ? RenderCase.Fraction : RenderCase.Integer;
                                format = new StringBuilder(format).Insert(1, "0:").ToString();
                                // Adds the width of the value 0 in this format, e.g. 2 for
                                // "{0:00}".
                                completedLength += string.Format(format, 0).Length;
                            }
                            else if (format == ".")
                            {
                                format = "{0}";
                                renderCase = RenderCase.DecimalDelimiter;
                                ++completedLength;
                            }
                            else if (format == "")
                            {
                                format = "{0}";
                                renderCase = RenderCase.Unmodified;
                            }
                            else
                            {
                                renderCase = RenderCase.Literal;
                                completedLength += format.Length;
                            }
                            break;
                    }
                    this.formats[i] = format;
                    completionWidths[i] = completedLength;
                    renderCases[i] = renderCase;
                }
            }

            /// <summary>
            /// Calls the primary form of Formatter constructor to make a default formatter 
            /// with the specified unit type.  This formatter is the least advanced.  It makes
            /// assumptions about decimal placement that are true for metric values but not for
            /// any other type.
            /// </summary>
            /// <param name="unit">Unit type: "m", "kg", "lbs" etc.</param>
            public Formatter(string unit)
                : this(@"^(\d*)(?:([.,])(\d*))?", "", "{.}", "", " ", unit)
            {
            }

            /// <summary>
            /// Builds the text from the last group back to the first. Everything rendered before
            /// reaching the last group that holds typed text counts as completion. selected returns
            /// how many trailing characters were inserted rather than typed.
            /// </summary>
            public string Render(Match m, out int selected, bool useSingleCharacterFraction)
            {
                var rendered = "";
                selected = 0;
                bool adding = true;      // allow insertion at end
                for (int i = formats.Length - 1; i >= 0; --i)
                {
                    string format = formats[i];
                    object oResult;
                    // A group that did not take part in the match yields "".
                    string g = m.Groups[i + 1].Value;
                    var renderCase = renderCases[i];
                    // optSelected is how many rendered characters came from the user; anything
                    // beyond it in concat was inserted.
                    int optSelected = g.Length;
                    switch (renderCase)
                    {
                        case RenderCase.Unmodified:
                            oResult = g;
                            break;
                        case RenderCase.DecimalDelimiter:
                            oResult = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                            break;
                        case RenderCase.OptionalDecimalDelimiter:
                            oResult = g.Length == 0 ? "" : CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                            break;
                        case RenderCase.Special:
                            switch (format)
                            {
                                case "{.00C}":
                                    // The whole-number group decides the precision; the value
                                    // formatted is only the fraction group.
                                    format = groupToFloat(m.Groups[1].Value) < 20 ? "{0:.000}" : "{0:.00}";
                                    oResult = groupToFloat(g);
                                    break;
                                default:
                                    oResult = g;
                                    format = "{0}";
                                    // Eighths fraction of a feet entry; g includes its leading
                                    // space.
                                    switch (g)
                                    {
                                        case "":
                                        case " ":
                                            // With nothing typed, the group shows " 0/8" while
                                            // still completing at the end. Once a later group
                                            // holds typed text, it renders empty and adds one to
                                            // selected.
                                            if (adding)
                                            {
                                                format = " 0/8";
                                            }
                                            else
                                            {
                                                format = "";
                                                ++selected;
                                            }
                                            break;
                                        case " 0/":
                                            format = " 0/8";
                                            break;
                                        // A lone " 0" is removed, and optSelected 0 means it
                                        // counts as nothing typed.
                                        case " 0":
                                            oResult = "";
                                            optSelected = 0;
                                            break;
                                        // A single digit is completed to eighths: " 1" becomes "
                                        // 1/8" with "/8" selected, or " ⅛" when the flag is set. A
                                        // full " 1/8" with the flag set becomes " ⅛", and its 2
                                        // characters count as typed.
                                        case " 1/8":
                                            if (useSingleCharacterFraction)
                                                optSelected = 2;
                                            oResult = useSingleCharacterFraction ? " ⅛" : " 1/8";
                                            break;
                                        case " 1":
                                            oResult = useSingleCharacterFraction ? " ⅛" : " 1/8";
                                            break;
                                        // These spellings are replaced only when the flag is set;
                                        // otherwise they keep the "{0}" format and stay as typed,
                                        // e.g. " 2/4".
                                        case " 2/8":
                                        case " 1/4":
                                            if (useSingleCharacterFraction)
                                            {
                                                optSelected = 2;
                                                oResult = " ¼";
                                            }
                                            break;
                                        case " 2":
                                            oResult = useSingleCharacterFraction ? " ¼" : " 2/8";
                                            break;
                                        case " 3/8":
                                            if (useSingleCharacterFraction)
                                                optSelected = 2;
                                            oResult = useSingleCharacterFraction ? " ⅜" : " 3/8";
                                            break;
                                        case " 3":
                                            oResult = useSingleCharacterFraction ? " ⅜" : " 3/8";
                                            break;
                                        case " 4/8":
                                        case " 2/4":
                                        case " 1/2":
                                            if (useSingleCharacterFraction)
                                            {
                                                optSelected = 2;
                                                oResult = " ½";
                                            }
                                            break;
                                        case " 4":
                                            oResult = useSingleCharacterFraction ? " ½" : " 4/8";
                                            break;
                                        case " 5/8":
                                            if (useSingleCharacterFraction)
                                                optSelected = 2;
                                            oResult = useSingleCharacterFraction ? " ⅝" : " 5/8";
                                            break;
                                        case " 5":
                                            oResult = useSingleCharacterFraction ? " ⅝" : " 5/8";
                                            break;
                                        case " 6/8":
                                        case " 3/4":
                                            if (useSingleCharacterFraction)
                                            {
                                                optSelected = 2;
                                                oResult = " ¾";
                                            }
                                            break;
                                        case " 6":
                                            oResult = useSingleCharacterFraction ? " ¾" : " 6/8";
                                            break;
                                        case " 7/8":
                                            if (useSingleCharacterFraction)
                                                optSelected = 2;
                                            oResult = useSingleCharacterFraction ? " ⅞" : " 7/8";
                                            break;
                                        case " 7":
                                            oResult = useSingleCharacterFraction ? " ⅞" : " 7/8";
                                            break;
                                        // A digit or fraction character followed by a slash
                                        // completes to the digit form, e.g. " ⅜/" or " 3/" gives "
                                        // 3/8" with the "8" selected.
                                        case " ⅛/":
                                        case " 1/":
                                            format = " 1/8";
                                            break;
                                        case " ¼/":
                                        case " 2/":
                                            format = " 2/8";
                                            break;
                                        case " ⅜/":
                                        case " 3/":
                                            format = " 3/8";
                                            break;
                                        case " ½/":
                                        case " 4/":
                                            format = " 4/8";
                                            break;
                                        case " ⅝/":
                                        case " 5/":
                                            format = " 5/8";
                                            break;
                                        case " ¾/":
                                        case " 6/":
                                            format = " 6/8";
                                            break;
                                        case " ⅞/":
                                        case " 7/":
                                            format = " 7/8";
                                            break;
                                    }
                                    break;
                            }
                            break;
                        case RenderCase.Integer:
                        case RenderCase.Fraction:
                            oResult = groupToFloat(g);
                            break;
                        case RenderCase.Literal:
                            oResult = null;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // Literal formats ignore oResult; numeric formats use the current culture.
                    string concat = string.Format(format, oResult);
                    if (adding)
                    {
                        if (optSelected > 0)
                        {
                            adding = false;
                        }
                        // A padded Integer does not add to the selection because its padding goes
                        // in front of the typed digits ("5" becomes "05"); a typed "0" is the
                        // exception.
                        if (adding || renderCase != RenderCase.Integer || g == "0")
                        {
                            if (concat.Length > optSelected)
                            {
                                selected += concat.Length - optSelected;
                            }
                        }
                    }
                    rendered = concat + rendered;
                }
                return rendered;
            }

            /// <summary>
            /// Returns whether the regex matched so morph can chain formatters with &amp;&amp;; on
            /// a match, utb.match updates the box's morph fields.
            /// </summary>
            public bool DoFormat(UnitTextBox utb, string s)
            {
                bool success;
                Match m;
                if ((success = (m = regex.Match(s)).Success))
                {
                    utb.match(m, this);
                }
                return success;
            }
        }
    }
}
