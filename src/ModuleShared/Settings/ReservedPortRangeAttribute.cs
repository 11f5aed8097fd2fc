/*
 * Attribute that tags a field with one integer Range, stored as given with no bounds check.
 */
using System;

namespace ModuleShared
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReservedPortRangeAttribute : Attribute
    {
        public int Range { get; private set; }
        public ReservedPortRangeAttribute(int Range)
        {
            this.Range = Range;
        }
    }
}
