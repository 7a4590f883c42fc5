using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Quaratro.Flash.Devices;
using Quaratro.Flash.Properties;
using Quaratro.Framework.Core;

namespace Quaratro.Flash.Helpers
{
	/// <summary>
	/// This static class provides some exetension methods
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// Returns the result of the function, or the default value if it throws
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="func"></param>
		/// <returns></returns>
		public static T ValueOrDefault<T>(Func<T> func)
		{
			try
			{
				return func();
			}
			catch
			{
				return default(T);
			}
		}

		/// <summary>
		/// Invariant converse of nullable date
		/// </summary>
		/// <param name="dateTime"></param>
		/// <param name="format"></param>
		/// <returns></returns>
		public static string ToString(this DateTime? dateTime, string format)
		{
			return dateTime.HasValue ? dateTime.Value.ToString(format, CultureInfo.InvariantCulture) : "";
		}

		/// <summary>
		/// get string
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		public static string ToStringReadable(this System.Collections.Generic.IEnumerable<byte> list)
		{
			// With an empty list the seed stays null, so the result is just "}" with no opening
			// brace; {1, 2} gives "{1, 2}".
			return list.Aggregate((string) null, (ret, next) => (ret == null ? "{" : ret + ", ") + next.ToString(CultureInfo.InvariantCulture)) + "}";
		}

		/// <summary>
		/// Converts a string containing space-separated hexadecimal numbers to an array of bytes
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static byte[] ToByteArray(this string s)
		{
			// A null separator array splits on any whitespace, and empty entries are dropped, so
			// "0a  ff" yields {0x0a, 0xff}.
			return s.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries).Select(
				byteAsHexString => Utilities.ValueOrDefault(delegate
				{
					byte byteValue;
					// Only exactly two hex digits are accepted, so "a" or "0ab" is rejected; the
					// QuaratroException thrown here is caught by ValueOrDefault, so a bad token
					// becomes 0 rather than failing the whole conversion.
					if (byteAsHexString.Length != 2 || !byte.TryParse(byteAsHexString, System.Globalization.NumberStyles.AllowHexSpecifier, null, out byteValue))
					{
						throw new QuaratroException(string.Format(CultureInfo.InvariantCulture, Resources.Utilities_ToByteArray_, byteAsHexString, s));
					}
					return byteValue;
				})).ToArray();
		}

		/// <summary>
		/// Converts array of bytes to a string that contains space-separated hexadecimal values
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public static string ToHexString(this System.Collections.Generic.IEnumerable<byte> bytes)
		{
			// Each byte is two lowercase digits, space-separated: {10, 255} gives "0a ff". Null or
			// empty input gives "".
			return bytes == null ? "" : bytes.Aggregate("", (accu, b) => accu + (String.IsNullOrEmpty(accu) ? "" : " ") + b.ToString("x2", CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Converts a string into a C#-compatible string literal
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public static string ToLiteralString(this System.Collections.Generic.IEnumerable<char> input)
		{
			// Only characters from space through underscore are kept literally; lowercase letters
			// and everything else become \x plus four hex digits, so 'a' gives "\x0061".
			return input.Aggregate("", (s, c) => s + (c >= ' ' && c <= '_' ? c.ToString() : string.Format(@"\x{0:x4}", (int) c)));
		}

		/// <summary>
		/// Recalculates column widths for Star-Sized (AutoWidth for XP) columns
		/// </summary>
		/// <param name="lv"></param>
		public static void RecalculateColumnWidths(this ListView lv)
		{
			var columns = lv.View as GridView;

			if (columns != null)
			{
				// A test in the loop, not a lambda: the lambda would be kept in the class that holds
				// all lambdas of Utilities, which then fails to load where WPF is missing (Mono).
				foreach (var column in columns.Columns)
				{
					if (!Double.IsNaN(column.Width))
						continue;
					// Assigning the measured width and then NaN again makes WPF re-measure
					// auto-sized columns; setting NaN alone would not change the value and so
					// would not trigger a new layout.
					column.Width = column.ActualWidth;
					column.Width = Double.NaN;
				}
			}
		}

		/// <summary>
		/// Discover the string from an array returned from <see cref="IScaleController"/>
		/// </summary>
		/// <param name="stringArray"></param>
		/// <returns></returns>
		public static string GetString(this string[] stringArray)
		{
			return stringArray != null && stringArray.Length == 2 ? stringArray[0] : null;
		}

		/// <summary>
		/// Discover the <see cref="DeviceTypeEnum"/> from an array returned from <see cref="IScaleController"/>
		/// </summary>
		/// <param name="stringArray"></param>
		/// <returns></returns>
		public static DeviceTypeEnum GetDeviceType(this string[] stringArray)
		{
			// Throws if the second element is not a byte number; a null or wrong-length array maps
			// to NoDevice.
			return stringArray != null && stringArray.Length == 2
				? (DeviceTypeEnum) byte.Parse(stringArray[1], CultureInfo.InvariantCulture)
				: DeviceTypeEnum.NoDevice;
		}

		/// <summary>
		/// Convert an array returned from <see cref="IScaleController"/> to a readable string
		/// </summary>
		/// <param name="stringArray"></param>
		/// <returns></returns>
		public static string ToStringReadable(this string[] stringArray)
		{
			return stringArray != null && stringArray.Length == 2 ? stringArray[0] + "/" + stringArray[1] : "no response";
		}

		/// <summary>
		/// Extension method for <see cref="Exception"/>
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static string GetMessage(this Exception ex)
		{
			return ex is QuaratroException ? ((QuaratroException) ex).MessageDecoded : ex.Message;
		}

		/// <summary>
		/// Adds string as a new line to target
		/// </summary>
		/// <param name="stringToAdd"></param>
		/// <param name="target"></param>
		public static void AddAsLineTo(this string stringToAdd, ref string target)
		{
			target = target + stringToAdd + "\n";
		}

		/// <summary>
		/// Adds a string as new line if target is not empty, otherwise simply adds
		/// </summary>
		/// <param name="stringToAdd"></param>
		/// <param name="target"></param>
		/// <param name="delimiter"></param>
		public static void AddDelimitedTo(this string stringToAdd, ref string target, string delimiter)
		{
			// The delimiter is left out only while target is null or empty, so "a" then "b" with
			// ", " gives "a, b".
			target = target + (String.IsNullOrEmpty(target) ? null : delimiter) + stringToAdd;
		}

		public static void ShowHelp(string folder, string baseName)
		{
			Process.Start(GetHelpFullName(folder, baseName));
		}

		internal static string GetHelpFullName(string folder, string baseName)
		{
			try
			{
				// Lookup order is the current UI language, then English, then any file whose
				// language part is two characters, since '?' is a single-character wildcard for
				// Directory.GetFiles.
				foreach (var language in new[] { CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, "en", "??" })
				{
					var fileName = string.Format("{0}-{1}.pdf", baseName, language);

					if ((fileName = Directory.GetFiles(folder, fileName).FirstOrDefault()) != null)
					{
						return fileName;
					}
				}

				throw new ApplicationException("Directory exists, but file not found.");
			}
			catch (Exception ex)
			{
				// A missing folder or missing file both end here, with the original exception kept
				// as the inner exception.
				throw new QuaratroException(string.Format(Resources.Utilities_GetHelpFullName_CantFind, string.Format("{0}-{1}.pdf", Path.Combine(folder, baseName), "??")), ex);
			}
		}
	}
}
