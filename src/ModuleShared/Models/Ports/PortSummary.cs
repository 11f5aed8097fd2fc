/*
 * Provides a reduced view of a port: protocol, number, name and two flags. It is built either from
 * a provisioning setting, using the same field-type-to-protocol mapping and port fallback as
 * PortRequirement, or from a PortRequirement, dropping its offset, range, children and descriptive
 * fields. ListeningPortSummary adds a listening flag that its copy method always sets to false.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace ModuleShared;

public class PortSummary
{
    public PortProtocol Protocol { get; set; } = PortProtocol.Both;
    public int Port { get; set; } = 27015;
    public string Name { get; set; } = "";
    public bool IsDelayedOpen { get; set; }
    public bool Required { get; set; }

    /// <summary>
    /// IsDelayedOpen and Required are left false by this path.
    /// </summary>
    public static PortSummary FromProvisionSetting(ProvisionSettingInfo p) => new()
    {
        Protocol = p.CustomFieldType == "TCPUDPPort" ? PortProtocol.Both : p.CustomFieldType == "TCPPort" ? PortProtocol.TCP : p.CustomFieldType == "UDPPort" ? PortProtocol.UDP : PortProtocol.Both,
        Name = p.Node,
        Port = p.DefaultValue as int? ?? 0
    };

    public static PortSummary FromRequirement(PortRequirement p) => new()
    {
        Protocol = p.Protocol,
        Port = p.Port,
        Name = p.Name,
        IsDelayedOpen = p.IsDelayedOpen,
        Required = p.Required
    };
}

public class ListeningPortSummary : PortSummary
{
    public bool Listening { get; set; }
    /// <summary>
    /// Copies every PortSummary field and sets Listening to false.
    /// </summary>
    public static ListeningPortSummary FromPortSummary(PortSummary portSummary) => new()
    {
        Protocol = portSummary.Protocol,
        Port = portSummary.Port,
        Name = portSummary.Name,
        Listening = false,
        IsDelayedOpen = portSummary.IsDelayedOpen,
        Required = portSummary.Required
    };
}
