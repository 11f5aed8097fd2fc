/*
 * Marks a method with a CORS origin string, which defaults to the wildcard "*".
 */
using System;

namespace ModuleShared {
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AllowCORSAttribute : Attribute {
        public string Origin { get; private set; }

        public AllowCORSAttribute(string Origin = "*") {
            this.Origin = Origin;
        }
    }
}
