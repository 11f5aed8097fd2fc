/*
 * Attribute that attaches a display name, optional help text and a category to an enum or enum
 * member. Help text and category that are left out become empty strings, not null.
 */
using System;

namespace ModuleShared
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Enum)]
    public sealed class EnumDisplayNameAttribute : Attribute
    {
        public string DisplayName { get; private set; }
        public string HelpText { get; private set; }
        public string Category { get; private set; }
        public EnumDisplayNameAttribute(string DisplayName, string HelpText = "", string Category = "")
        {
            this.DisplayName = DisplayName;
            this.HelpText = HelpText;
            this.Category = Category;
        }
    }
}
