using System;
using System.Collections.Generic;
using System.Linq;

namespace ModuleShared
{
    public enum LicenceFeatures
    {
        PreviewBuilds,
        DevelopmentBuilds
    }

    /// <summary>
    /// Marks a value as needing the given licence features. It only records them: nothing is granted or checked here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiresFeaturesAttribute : Attribute
    {
        public List<LicenceFeatures> Features { get; private set; }

        public RequiresFeaturesAttribute(params LicenceFeatures[] Features)
        {
            this.Features = Features.ToList();
        }
    }
}
