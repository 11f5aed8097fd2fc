/*
 * Marker attribute for methods or classes; it carries no data.
 */
using System;

namespace ModuleShared
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public sealed class RequiresAdminAccessAttribute: Attribute
    {
    }
}
