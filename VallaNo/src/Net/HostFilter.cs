/*
 * Collects the local machine's MAC and unicast IP addresses so that a given MAC or IP can be
 * tested for belonging to this host, optionally narrowed to a set of ports. Instances come only
 * from Create, which fills the address sets from every network interface. The three sets are
 * created lazily on first access. An empty FilterPorts set means that any port passes the
 * port-aware checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace VallaNo.Net {
    /// <summary>
    /// Defines a coarse host filter.
    /// </summary>
    public class HostFilter {
        HashSet<string> _PhysicalAddresses;
        HashSet<IPAddress> _Addresses;
        HashSet<int> _FilterPorts;

        private HostFilter() {
        }

        public HashSet<string> PhysicalAddresses {
            get {
                if(_PhysicalAddresses == null) {
                    _PhysicalAddresses = new HashSet<string>();
                }
                return _PhysicalAddresses;
            }
        }

        public HashSet<IPAddress> Addresses {
            get {
                if(_Addresses == null) {
                    _Addresses = new HashSet<IPAddress>();
                }
                return _Addresses;
            }
        }

        public HashSet<int> FilterPorts {
            get {
                if(_FilterPorts == null) {
                    _FilterPorts = new HashSet<int>();
                }
                return _FilterPorts;
            }
        }

        /// <summary>
        /// Create a filter with current machine's operating system's network layer details.
        /// </summary>
        public static HostFilter Create() {
            HostFilter filter = new HostFilter();
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach(var networkInterface in interfaces) {
                var physical = networkInterface.GetPhysicalAddress();
                // Bytes become uppercase hex pairs joined by colons, such as "00:1A:2B:3C:4D:5E".
                // An interface whose physical address has no bytes gives an empty string and is
                // skipped.
                string address = String.Join(":", physical.GetAddressBytes().Select(z => z.ToString("X2")).ToArray());
                if (!String.IsNullOrEmpty(address)) {
                    if (!filter.PhysicalAddresses.Contains(address)) {
                        filter.PhysicalAddresses.Add(address);
                    }
                }

                var properties = networkInterface.GetIPProperties();
                foreach (var unicast in properties.UnicastAddresses) {
                    if (!filter.Addresses.Contains(unicast.Address)) {
                        filter.Addresses.Add(unicast.Address);
                    }
                }
            }
            return filter;
        }

        public bool IsSource(string macAddress) {
            // Exact, case-sensitive match, so callers must pass the uppercase colon form built in
            // Create.
            return this.PhysicalAddresses.Contains(macAddress);
        }

        public bool IsSource(IPAddress ipv4Address) {
            // Matches on address family plus text form rather than on IPAddress equality; despite
            // the parameter name, IPv6 addresses are compared the same way.
            return Addresses.Where(
                    addr => addr.AddressFamily == ipv4Address.AddressFamily &&
                    addr.ToString() == ipv4Address.ToString()).FirstOrDefault() != null;
        }

        public bool IsSourceByPort(IPAddress ipv4Address, int port) {
            return IsSource(ipv4Address) && (FilterPorts.Count == 0 || FilterPorts.Contains(port));
        }

        public bool IsSourceByPorts(string macAddress, int? port) {
            // When ports are configured, a null port never matches; when none are configured, any
            // port passes, null included.
            return IsSource(macAddress) && (FilterPorts.Count == 0 || port.HasValue && FilterPorts.Contains(port.Value));
        }

        /// <summary>
        /// Returns false when the port is already present, leaving the set unchanged.
        /// </summary>
        public bool AddFilterPort(int port) {
            if(!FilterPorts.Contains(port)) {
                FilterPorts.Add(port);
                return true;
            }
            return false;
        }
    }

}
