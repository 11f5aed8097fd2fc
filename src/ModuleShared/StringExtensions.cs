using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace ModuleShared
{
    /// <summary>
    /// The matching helpers treat a null input as the empty string, so they never throw on null and
    /// a pattern like ^$ matches it.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Check if the specified RegEx pattern is a match for this string instance.
        /// </summary>
        /// <param name="check">The string to check against</param>
        /// <param name="pattern">The Regex pattern to use.</param>
        /// <param name="options">A bitwise combination of the enumeration values that provide options for matching.</param>
        /// <returns>true if the Regular Expression finds a match; otherwise, false.</returns>
        public static bool IsMatch(this string check, string pattern, RegexOptions options = RegexOptions.None) =>
            Regex.IsMatch(check ?? "", pattern, options);


        /// <summary>
        /// Indicates whether the regular expression finds a match in this instance of <see cref="String"/>.
        /// </summary>
        /// <param name="check">The string to check against</param>
        /// <param name="regex">The regular expression pattern to match.</param>
        /// <returns>true if the Regular Expression finds a match; otherwise, false.</returns>
        public static bool IsMatch(this string check, Regex regex) =>
            regex.IsMatch(check ?? "");


        /// <summary>
        /// Gets the first substring that matches the regular expression.
        /// </summary>
        /// <param name="check">The string to check against</param>
        /// <param name="pattern">The regular expression pattern to match.</param>
        /// <param name="match">A <see cref="Match"/> object.</param>
        /// <returns>true if the Regular Expression has a match; otherwise, false.</returns>
        public static bool Match(this string check, string pattern, out Match match)
        {
            Match m = Regex.Match(check ?? "", pattern);
            match = m;
            return m.Success;
        }

        /// <summary>
        /// Gets the first substring that matches the regular expression.
        /// </summary>
        /// <param name="check">The string to check against</param>
        /// <param name="regex">The <see cref="Regex"/> object to use for pattern matching</param>
        /// <param name="match">A <see cref="Match"/> object.</param>
        /// <returns>true if the Regular Expression has a match; otherwise, false.</returns>
        public static bool Match(this string check, Regex regex, out Match match)
        {
            Match m = regex.Match(check ?? "");
            match = m;
            return m.Success;
        }

        /// <summary>
        /// Converts a GamePlayerName to "Game Player Name"
        /// </summary>
        /// <param name="original">The string to convert</param>
        /// <returns>The converted string</returns>
        public static String DeCamelCase(this String original) =>
            original.RegexReplace("([a-z])([A-Z]+$)|([A-Z]+)([A-Z])|([a-z])([A-Z])", "$1$3$5 $2$4$6");

        /// <summary>
        /// Perform regex string replace on the input String.
        /// </summary>
        /// <param name="original">The String on which to base the replacement operation.</param>
        /// <param name="pattern">The regular expression pattern to match.</param>
        /// <param name="replacement">The replacement string.</param>
        /// <param name="options">An bitwise combination of the enumeration values that provide options for matching.</param>
        /// <returns>The resulting string.</returns>
        public static string RegexReplace(this String original, String pattern, String replacement, RegexOptions options = RegexOptions.None) =>
            Regex.Replace(original, pattern, replacement, options);

        /// <summary>
        /// Does <paramref name="original"/> have <paramref name="value"/> in it?
        /// </summary>
        /// <param name="original">The string to be searched for <paramref name="value"/></param>
        /// <param name="value">The string to search <paramref name="original"/> for</param>
        /// <param name="comparisonType">The <see cref="StringComparison">comparison type</see> to use</param>
        /// <returns><code>true</code> if contained, <code>false</code> if not</returns>
        public static bool Contains(this String original, String value, StringComparison comparisonType) =>
           original.IndexOf(value, 0, comparisonType) > -1;


        /// <summary>
        /// Split a string into substrings that are based on the provided string separator.
        /// </summary>
        /// <param name="original"></param>
        /// <param name="separator">The string separator that delimits the substrings</param>
        /// <param name="options">An bitwise combination of the enumeration values that specifies whether to trim
        /// substrings and include empty substrings</param>
        /// <returns>An array whose elements contain the substrings from this instance that are delimited by separator</returns>
        public static string[] Split(this String original, String separator, StringSplitOptions options = StringSplitOptions.None) =>
            original.Split(new[] { separator }, options);

        /// <summary>
        ///     Strip out ANSI when we probably shouldn't have it anyway
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static string StripANSI(this string original)
            => original.RegexReplace(@"\e\[(\d+;)*(\d+)?[ABCDHJKfmsu]|\e\[[?\>\=\d;]*[a-z]|\e[?\>\=\d]", string.Empty);

        /// <summary>
        /// Convert the string to a bool; will try booleannish things first ("yes" == "on" == "true" == "y" => true, "no" == "off" == "false" == "n" => false)
        /// otherwise uses <see cref="bool.TryParse(string, out bool)"/>
        /// </summary>
        /// <param name="Value">String to convert to bool</param>
        /// <returns>A booler.</returns>
        public static bool GetBool(this string Value)
        {
            // Null, empty or whitespace-only input is false rather than an error.
            if (string.IsNullOrWhiteSpace(Value))
                return false;

            // Compared case-insensitively. "1" and "0" count as well as the words.
            switch (Value.ToLowerInvariant())
            {
                case "on":
                case "yes":
                case "true":
                case "1":
                case "y":
                    return true;
                case "no":
                case "off":
                case "false":
                case "0":
                case "n":
                    return false;
            }

            // Only reached for text outside both lists. For example " True " with surrounding
            // spaces is accepted by TryParse, and any other text leaves ret false.
            bool.TryParse(Value, out bool ret);

            return ret;
        }

        /// <summary>
        /// Coerces a string into something conveniently convertible to structures T or S.
        /// Valid T types are: primitives & value types, Version, DateTime, Enum, Guid, Uri
        /// Valid S types are T,IList, Arrays (where the underlying array type is a valid T).
        /// </summary>
        /// <typeparam name="T">The T to coerce into</typeparam>
        /// <returns></returns>
        public static T CoerceInto<T>(this string source) => (T)CoerceInto(source, typeof(T));

        /// <summary>
        /// Type specified version of <see cref="CoerceInto{T}(string)"/>
        /// </summary>
        /// <param name="source"></param>
        /// <param name="intoType"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Convert.ChangeType(System.Object,System.Type)"), SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        public static object CoerceInto(this string source, Type intoType)
        {
            Type innerType = intoType;
            bool isEnum = false;

            object value = null;

            // Generic and array types go through JSON, for example "[1,2,3]" into int[] or
            // List<int>. Nullable<T> is generic too, so "5" into int? also goes this way.
            // Malformed JSON gives null instead of an exception.
            if (intoType.IsGenericType || intoType.IsArray) // test for generic types, they need to do this
            {
                try
                {
                    value = JsonConvert.DeserializeObject(source, intoType);
                }
                catch
                {
                    value = null;
                }
            }
            else
            {
                // string and bool return early, before the enum and special-type handling below.
                if (intoType == typeof(string))
                    return source;

                if (intoType == typeof(bool))
                    return source.GetBool();

                // For an enum, numeric text is converted through its underlying integral type
                // further down.
                if (innerType.BaseType == typeof(Enum))
                {
                    innerType = Enum.GetUnderlyingType(innerType);
                    isEnum = true;
                }

                // The source is Unix seconds, optionally wrapped as "Date(...)". For example
                // "Date(60)" becomes the epoch plus 60 seconds, read as UTC and returned in local
                // time.
                if (innerType == typeof(DateTime))
                {
                    long unixTicks;
                    if (long.TryParse(Regex.Replace(source, @"([dD]ate\()?(\d+)(\))?", "$2"), out unixTicks))
                    {
                        DateTime date = new DateTime(1970, 1, 1, 0, 0, 0);
                        date = date.AddSeconds(unixTicks);
                        value = date.ToLocalTime();
                    }
                    else
                        throw new ArgumentException(source + " is not a valid DateTime");
                }
                else if (innerType == typeof(Version))
                {
                    if (String.IsNullOrWhiteSpace(source))
                        value = new Version(0, 0, 0, 0);
                    else
                    {
                        Version temp;
                        if (Version.TryParse(source, out temp))
                            value = temp;
                        else
                            throw new ArgumentException(source + " is not a valid Version");
                    }
                }
                else if (innerType == typeof(Guid))
                {
                    // Blank input gives Guid.Empty rather than an exception.
                    if (String.IsNullOrWhiteSpace(source))
                        value = Guid.Empty;
                    else
                    {
                        Guid temp;
                        if (Guid.TryParse(source, out temp))
                            value = temp;
                        else
                            throw new ArgumentException(source + " is not a valid Guid");
                    }
                }
                else if (innerType == typeof(Uri))
                {
                    // RelativeOrAbsolute accepts relative references such as "a/b" as well as
                    // absolute URIs.
                    if (!Uri.TryCreate(source, UriKind.RelativeOrAbsolute, out Uri temp))
                        throw new ArgumentException(source + " is not a valid Uri");
                    value = temp;
                }
                else if (innerType == typeof(IPAddress))
                {
                    // Null or empty input returns IPAddress.Any directly.
                    if (string.IsNullOrEmpty(source))
                        return IPAddress.Any;

                    if (!IPAddress.TryParse(source, out IPAddress temp))
                        throw new ArgumentException(source + " is not a valid IPAddress");

                    value = temp;
                }
                else if (!String.IsNullOrEmpty(source))
                {
                    // Enum names are matched ignoring case, and an unknown name makes Enum.Parse
                    // throw ArgumentException.
                    if (isEnum)
                    {
                        // In case the enum is specified by int
                        if (source.IsMatch("^\\d+$"))
                        {
                            // The number is converted to the underlying type and then to the enum.
                            // It does not have to be a defined member.
                            value = Convert.ChangeType(source, innerType);
                            value = Enum.ToObject(intoType, value);
                        }
                        else
                            value = Enum.Parse(intoType, source, true);
                    }
                    else
                        value = Convert.ChangeType(source, innerType);
                }
            }

            return value;
        }
    }
}
