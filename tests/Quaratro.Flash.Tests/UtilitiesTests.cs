/*
 * Checks two helpers using files made in a scratch folder and using inline cases. The help lookup
 * must pick Prefix-xx.pdf for the UI language, then English, then any two-letter language.
 * Otherwise it must throw a QuaratroException naming the -??.pdf pattern. The byte helpers must
 * read whitespace-separated hex tokens and write lowercase pairs.
 */
using System;
using System.Globalization;
using System.IO;
using Quaratro.Flash.Helpers;
using Quaratro.Flash.Properties;
using Quaratro.Framework.Core;
using Xunit;

namespace Quaratro.Flash.Tests
{
    /// <summary>
    /// The help lookup and the hexadecimal byte strings.
    /// </summary>
    public class UtilitiesTests
    {
        /// <summary>
        /// With a German UI, the first three rows test each fallback in turn. The last row has a
        /// three-letter code, a bare name and another prefix, so nothing matches.
        /// </summary>
        [Theory]
        [InlineData("User-de.pdf User-en.pdf User-fr.pdf", "User-de.pdf")]
        [InlineData("User-en.pdf User-fr.pdf Admin-de.pdf", "User-en.pdf")]
        [InlineData("User-fr.pdf Admin-de.pdf Admin-en.pdf", "User-fr.pdf")]
        [InlineData("User-deu.pdf User.pdf Admin-de.pdf", null)]
        public void HelpIsTheUiLanguageThenEnglishThenAnyLanguage(string files, string expected)
        {
            var folder = TestFolder.Create();
            foreach (var file in files.Split(' '))
            {
                File.WriteAllText(Path.Combine(folder, file), "");
            }
            var uiCulture = CultureInfo.CurrentUICulture;
            // German makes the -de file the first choice. The finally block restores the culture
            // so later tests on this thread see the original.
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                if (expected == null)
                {
                    var ex = Assert.Throws<QuaratroException>(() => Utilities.GetHelpFullName(folder, "User"));
                    Assert.Equal(string.Format(Resources.Utilities_GetHelpFullName_CantFind, Path.Combine(folder, "User") + "-??.pdf"), ex.Message);
                }
                else
                {
                    Assert.Equal(Path.Combine(folder, expected), Utilities.GetHelpFullName(folder, "User"));
                }
            }
            finally
            {
                CultureInfo.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void HelpInAMissingFolderIsNotFound()
        {
            var folder = Path.Combine(TestFolder.Create(), "missing");

            var ex = Assert.Throws<QuaratroException>(() => Utilities.GetHelpFullName(folder, "Admin"));

            Assert.Equal(string.Format(Resources.Utilities_GetHelpFullName_CantFind, Path.Combine(folder, "Admin") + "-??.pdf"), ex.Message);
            // Even without a folder, the same not-found message is used, with the directory error
            // kept inside.
            Assert.IsType<DirectoryNotFoundException>(ex.InnerException);
        }

        /// <summary>
        /// A token that is not exactly two hex digits still yields a byte, zero. In the third row,
        /// a, 0ab and zz each give 0.
        /// </summary>
        [Theory]
        [InlineData("0a ff", new byte[] { 0x0a, 0xff })]
        [InlineData(" 0A\t 7f\n00 ", new byte[] { 0x0a, 0x7f, 0x00 })]
        [InlineData("0a a 0ab zz ff", new byte[] { 0x0a, 0, 0, 0, 0xff })]
        [InlineData("", new byte[0])]
        public void HexTextIsReadTwoDigitsAToken(string text, byte[] bytes)
        {
            Assert.Equal(bytes, text.ToByteArray());
        }

        /// <summary>
        /// Null is written as an empty string, like an empty array.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x0a, 0xff, 0x00 }, "0a ff 00")]
        [InlineData(new byte[0], "")]
        [InlineData(null, "")]
        public void BytesAreWrittenAsLowercaseHexPairs(byte[] bytes, string text)
        {
            Assert.Equal(text, bytes.ToHexString());
        }
    }
}
