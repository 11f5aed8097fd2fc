/*
 * Defines string identifiers for kinds of custom field, plus three internal delegate shapes that
 * produce selectable values from a context object and an application wrapper.
 */
using System.Collections.Generic;

namespace ModuleShared
{
    public static class CustomFieldTypes
    {
        public const string SpecificIPAddress = "SpecificIPAddress";
        public const string IPAddress = "IPAddress";
        public const string TCPPort = "TCPPort";
        public const string UDPPort = "UDPPort";
        public const string TCPUDPPort = "TCPUDPPort";
        public const string PortList = "PortList";
        public const string Combo = "Combo";
        public const string CheckboxList = "CheckboxList";
        public const string Password = "Password";
        public const string UserPassword = "UserPassword";
        public const string RandomPassword = "RandomPassword";
        public const string Radio = "Radio";
        public const string Textarea = "Textarea";
        public const string URL = "URL";
        /// <summary>
        /// The only constant whose value differs from its name, being upper case; ordinal string
        /// comparisons against it are case-sensitive.
        /// </summary>
        public const string Hidden = "HIDDEN";
    }

    /// <summary>
    /// The three delegates take the same arguments and differ only in what they return: a key/value
    /// dictionary, a lazy sequence or a concrete List.
    /// </summary>
    internal delegate IDictionary<string, string> DictionarySelectionSource(object context, IApplicationWrapper app);

    internal delegate IEnumerable<string> EnumerableSelectionSource(object context, IApplicationWrapper app);

    internal delegate List<string> ListSelectionSource(object context, IApplicationWrapper app);
}
