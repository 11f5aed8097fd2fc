/*
 * Builds dictionaries for address pickers, each keyed by an IP address string and valued by a
 * display label, from the unicast addresses of every local network interface. Addresses starting
 * with 169.254 and IPv6 link-local addresses are skipped. Duplicates across interfaces are grouped
 * by address and only the first label is kept, so ToDictionary never sees a repeated key.
 * IPSelectionSource reuses the IPv4-only list and adds the wildcard entry to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ModuleShared
{
    public static class SelectionSources
    {
        public static IDictionary<string, string> IPSelectionSource(object context, IApplicationWrapper app)
        {
            var ret = SpecificIPSelectionSource(null, null);
            ret[IPAddress.Any.ToString()] = "0.0.0.0 (Any IPv4 Address)";
            return ret;
        }

        /// <summary>
        /// Works like SpecificIPSelectionSource but also keeps IPv6 addresses, and labels loopback
        /// as e.g. "::1 (Loopback (IPv6))" instead of "IPv6 Loopback".
        /// </summary>
        public static IDictionary<string, string> IPSelectionSourcev6(object context, IApplicationWrapper app)
        {
            var ret = (from i in NetworkInterface.GetAllNetworkInterfaces()
                           select i.GetIPProperties().UnicastAddresses.Where(a => (a.Address.AddressFamily == AddressFamily.InterNetwork
                                                                                  || a.Address.AddressFamily == AddressFamily.InterNetworkV6)
                                                                                  && !a.Address.ToString().StartsWith("169.254")
                                                                                  && !a.Address.IsIPv6LinkLocal)
                                                                                 .Select(a => new
                                                                                 {
                                                                                     Address = a.Address.ToString(),
                                                                                     Name = $"{a.Address} ({(IPAddress.IsLoopback(a.Address) ? "Loopback (" + (a.Address.AddressFamily == AddressFamily.InterNetwork ? "IPv4" : "IPv6") + ")" : i.Description)})"
                                                                                 })
                           into interfaceValues
                           where interfaceValues.Any()
                           select interfaceValues).SelectMany(c => c).GroupBy(c => c.Address).Select(c => c.First())
                          .ToDictionary(a => a.Address, a => a.Name);
            // Both wildcard entries are added after the interface scan, so the picker offers them
            // even when no interface has a usable address.
            ret[IPAddress.IPv6Any.ToString()] = ":: (Any IPv6 Address)";
            ret[IPAddress.Any.ToString()] = "0.0.0.0 (Any IPv4 Address)";

            return ret;
        }

        public static IDictionary<string, string> SpecificIPSelectionSource(object context, IApplicationWrapper app) => 
            (from i in NetworkInterface.GetAllNetworkInterfaces()
             select i.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork 
                                                                    && !a.Address.ToString().StartsWith("169.254")     // APIPA
                                                                    && !a.Address.IsIPv6LinkLocal)
                                                        .Select(a => new
                                                        {
                                                            Address = a.Address.ToString(),
                                                            Name = $"{a.Address} ({(IPAddress.IsLoopback(a.Address) ? (a.Address.AddressFamily == AddressFamily.InterNetwork ? "IPv4" : "IPv6") + " Loopback" : i.Description)})"
                                                        })
                 into interfaceValues
                 where interfaceValues.Any()
                 select interfaceValues).SelectMany(c => c).GroupBy(c => c.Address).Select(c => c.First())
                .ToDictionary(a => a.Address, a => a.Name);
    }
}
