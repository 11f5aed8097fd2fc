/*
 * Describes a network port an application needs, defaulting to TCP and UDP on port 27015 with a
 * range of one. FromProvisionSetting builds one from a provisioning setting, maps its field type
 * to a protocol, and uses the setting's node as its node, reference and name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace ModuleShared;

public class PortRequirement
{
    public PortProtocol Protocol { get; set; } = PortProtocol.Both;
    public int Port { get; set; } = 27015;
    public int Offset { get; set; }
    public int Range { get; set; } = 1;
    public string Description { get; set; } = string.Empty;
    public string Ref { get; set; }
    public string Name { get; set; }
    public bool IsDelayedOpen { get; set; }
    public bool Hidden { get; set; }
    public List<PortRequirement> ChildPorts { get; set; }
    /// <summary>
    /// Not written to or read from JSON, so it is lost when the requirement is serialized.
    /// </summary>
    [JsonIgnore]
    public string Node { get; set; }
    public bool Required { get; set; }

    public static PortRequirement FromProvisionSetting(ProvisionSettingInfo p) => new()
    {
        Description = p.Description,
        Node = p.Node,
        Protocol = p.CustomFieldType == "TCPUDPPort" ? PortProtocol.Both : p.CustomFieldType == "TCPPort" ? PortProtocol.TCP : p.CustomFieldType == "UDPPort" ? PortProtocol.UDP : PortProtocol.Both,
        Ref = p.Node,
        Name = p.Node,
        Port = p.DefaultValue as int? ?? 0
    };
}
