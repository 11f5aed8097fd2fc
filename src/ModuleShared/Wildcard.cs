using System;
using System.Text.RegularExpressions;

#pragma warning disable CS0642
namespace ModuleShared
{
    /// <summary>
    /// Provides a wrapper around <see cref="System.Text.RegularExpressions"/> to match text to a wildcard search.
    /// </summary>
    /// <example>
    /// <code>
    /// Wildcard.ToRegex("Hello?").IsMatch("Hello1"); // true
    /// Wildcard.ToRegex("Hello?").IsMatch("Hello"); // false
    /// Wildcard.ToRegex("Hell*").IsMatch("Hello World!!"); // true
    /// Wildcard.ToRegex("Hell*orld").IsMatch("Hello World"); // false
    /// </code>
    /// </example>
    public static class Wildcard
    {

        /// <summary>
        /// Converts the wildcard into a matching <see cref="System.Text.RegularExpressions.Regex"/>
        /// </summary>
        /// <param name="pattern">The wildcard pattern with ? meaning any character and * being any text.</param>
        /// <param name="starMatchesEmpty">Decides if a star should be able to match empty string.</param>
        /// <param name="options">The <see cref="System.Text.RegularExpressions.RegexOptions"/>.</param>
        /// <returns>The Regex object.</returns>
        public static Regex ToRegex(string pattern, bool starMatchesEmpty = false, RegexOptions options = RegexOptions.None)
        {
            // After Regex.Escape each wildcard is preceded by an odd run of backslashes. Half the
            // run, rounded down, is the number of backslashes the user wrote. An even count leaves
            // the wildcard active and an odd count makes it literal, and each user pair becomes
            // one literal backslash. For example, "a\*b" matches only "a*b".
            string EscapeReplace(string data, string original, string replacement)
            {
                return Regex.Replace(data, @"\\+\" + original, m => {
                    var length = m.Value.Length - original.Length;
                    return new string('\\', length / 2) + ((length / 2) % 2 == 0 ? replacement : original);
                });
            }
            
            // The pattern is anchored, so the whole input must match and "Hell*" does not match
            // "Say Hello".
            pattern =
                $"^{Regex.Escape(pattern)}$";
            // ? matches exactly one character. * is lazy and needs at least one character unless
            // starMatchesEmpty is set, so by default "Core.*" does not match "Core.".
            var interpreted = EscapeReplace(EscapeReplace(pattern, "?", @"(.)"), "*", starMatchesEmpty ? @"(.*?)" : @"(.+?)");
            return new Regex(interpreted, options);
        }
        /// <summary>
        /// Converts the wildcard into a matching <see cref="System.Text.RegularExpressions.Regex"/>
        /// </summary>
        /// <param name="pattern">The wildcard pattern with ? meaning any character and * being any text.</param>
        /// <returns>The Regex object.</returns>
        public static Regex ToRegex(string pattern)
        {
            return ToRegex(pattern, false, RegexOptions.None);
        }

    }
}
#pragma warning restore CS0642
