/*
 * Attribute holding metadata for a field: a description, an optional custom field type, a default
 * value, and an endpoint name and format.
 */
using System;

namespace ModuleShared
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ProvisionSettingAttribute : Attribute
    {
        public string Description { get; }

        public string CustomFieldType { get; }

        public object DefaultValue { get; }

        public string EndpointName { get; }

        public string EndpointFormat { get; }

        public ProvisionSettingAttribute(string Description = "", string CustomFieldType = null, object DefaultValue = null, string EndpointName = null, string EndpointFormat = null)
        {
            this.Description = Description;
            this.CustomFieldType = CustomFieldType;
            this.DefaultValue = DefaultValue;
            // A null name becomes "Application Address", so EndpointName is never null, while
            // CustomFieldType and EndpointFormat may stay null.
            this.EndpointName = EndpointName ?? "Application Address";
            this.EndpointFormat = EndpointFormat;
        }
    }
}
