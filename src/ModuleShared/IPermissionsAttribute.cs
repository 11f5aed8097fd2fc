/*
 * Attribute contract that lists permission node names alongside a set of enum types.
 */
using System;
using System.Collections.Generic;

namespace ModuleShared
{
    public interface IPermissionsAttribute
    {
        IEnumerable<Type> EnumTypes { get; }
        IEnumerable<string> Nodes { get; }
    }
}
