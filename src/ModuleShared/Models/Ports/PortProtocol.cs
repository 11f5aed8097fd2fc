// ReSharper disable once CheckNamespace
namespace ModuleShared;

public enum PortProtocol
{
    TCP,
    UDP,
    Both
}
