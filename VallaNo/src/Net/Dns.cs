/*
 * Wraps System.Net.Dns lookups so that callers mostly get a HostMoniker (name, entry, Resolved
 * flag) or a host-name string instead of exceptions. The singleton offers an event-style forward
 * lookup: BeginResolve starts it, and OnCompleteResolve raises HostResolved with the outcome. The
 * static members do reverse lookups, either synchronously or as tasks, and substitute HOST_UNKNOWN
 * or an empty unresolved moniker on failure. IsValidAddress checks whether text is an IP literal
 * or a resolvable name.
 */
using System;
using System.Net;

using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace VallaNo.Net {
    public class Dns {
        public const string HOST_UNKNOWN = "UNKNOWN";

        #region Singleton pattern
        static Dns _Instance = null;

        Dns() {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static Dns Instance {
            // Created lazily on first access and kept afterwards.
            get {
                if(_Instance == null) {
                    _Instance = new Dns();
                }
                return _Instance;
            }
        }
        #endregion

        /// <summary>
        /// Occurs when host is resolved.
        /// </summary>
        public event EventHandler<EventArgs<HostMoniker>> HostResolved;

        public void BeginResolve(string hostName) {
            HostMoniker state = new HostMoniker(hostName);
            // The moniker travels as the async state, so the callback knows which name it is
            // completing and fills that moniker in place.
            System.Net.Dns.BeginGetHostEntry(hostName, OnCompleteResolve, state);
        }

        /// <summary>
        /// Runs when the lookup completes, possibly on another thread. Any failure from
        /// EndGetHostEntry leaves HostEntry null and Resolved false. The event is raised either
        /// way, so handlers must check Resolved.
        /// </summary>
        void OnCompleteResolve(IAsyncResult result) {
            var state = (HostMoniker)result.AsyncState;
            try {
                state.HostEntry = System.Net.Dns.EndGetHostEntry(result);
                state.Resolved = true;
            }
            catch(Exception) {
                state.Resolved = false;
            }

            if(HostResolved != null) {
                HostResolved(this, new EventArgs<HostMoniker>(state));
            }
        }


        /// <summary>
        /// Gets the host information for a specific IP address.
        /// </summary>
        /// <param name="address">The IP address to look up.</param>
        public static HostMoniker GetHost(IPAddress address) {
            // Starts with an empty name and Resolved false, which is exactly what the caller gets
            // back when the lookup throws.
            HostMoniker host = new HostMoniker(String.Empty);
            try {
                IPHostEntry entry = System.Net.Dns.GetHostEntry(address);
                host.Host = entry.HostName;
                host.HostEntry = entry;
                host.Resolved = true;
            }
            catch(Exception) {
            }

            return host;
        }

        public static HostMoniker GetHost(string address) {
            // Unlike GetHostAsync(string), unparsable text is not caught here, because
            // IPAddress.Parse throws FormatException.
            return GetHost(IPAddress.Parse(address));
        }

        public static string GetHostName(IPAddress address) {
            var host = GetHost(address);
            return host.Resolved ? host.Host : HOST_UNKNOWN;
        }

        public static string GetHostName(string address) {
            var host = Dns.GetHost(IPAddress.Parse(address));
            return host.Resolved ? host.Host : HOST_UNKNOWN;
        }

        public static async Task<string> GetHostNameAsync(string ipv4) {
            // HOST_UNKNOWN is kept only when moniker is null; otherwise the moniker's Host is
            // returned, and GetHostAsync sets that to String.Empty after a failed lookup.
            string host = HOST_UNKNOWN;
            HostMoniker moniker = await Dns.GetHostAsync(ipv4);
            if (moniker != null) {
                host = moniker.Host;
            }
            return host;
        }

        public static async Task<string> GetHostNameAsync(IPAddress address) {
            string host = HOST_UNKNOWN;
            HostMoniker moniker = await Dns.GetHostAsync(address);
            if (moniker != null) {
                host = moniker.Host;
            }
            return host;
        }

        public static async Task<HostMoniker> GetHostAsync(string ipv4) {
            IPAddress address = IPAddress.None;
            // Text that is not an IP address yields an empty, unresolved moniker rather than an
            // exception.
            if(IPAddress.TryParse(ipv4, out address)) {
                return await GetHostAsync(address);
            }
            return new HostMoniker(String.Empty);
        }

        public static async Task<HostMoniker> GetHostAsync(IPAddress address) {
            try {
                IPHostEntry entry = await System.Net.Dns.GetHostEntryAsync(address);
                // A lookup that returns no host name counts as a failure and falls through to the
                // empty moniker.
                if(entry != null && !String.IsNullOrEmpty(entry.HostName)) {
                    return new HostMoniker(entry.HostName) {
                        HostEntry = entry,
                        Resolved = true
                    };
                }
            }
            catch(System.Net.Sockets.SocketException) { /* squelch */ }
            catch(Exception ex) {
                // A SocketException is dropped silently above, and any other exception goes to
                // Error.PublishQuietly; both cases fall through to the empty moniker.
                Error.PublishQuietly(ex);
            }
            return new HostMoniker(String.Empty);
        }

        public static bool IsValidAddress(string nameOrAddress) {
            bool result = true;
            try {
                IPAddress address = null;
                // An IP literal is accepted without any network call. Only names are
                // forward-resolved, and any lookup exception makes the result false.
                if(!IPAddress.TryParse(nameOrAddress, out address)) {
                    IPHostEntry entry = System.Net.Dns.GetHostEntry(nameOrAddress);
                    if(entry == null) {
                        result = false;
                    }
                }
            }
            catch(Exception) {
                result = false;
            }

            return result;
        }
    }

    /// <summary>
    /// Mutable result holder used by every lookup in Dns; Resolved stays false and HostEntry null
    /// until a successful lookup sets them.
    /// </summary>
    public class HostMoniker {
        string _HostName;
        IPHostEntry _HostEntry = null;
        bool _Resolved = false;

        public HostMoniker(string host) {
            _HostName = host;
        }

        public IPHostEntry HostEntry {
            get { return _HostEntry; }
            set { _HostEntry = value; }
        }

        public string Host {
            get { return _HostName; }
            set { _HostName = value; }
        }

        public bool Resolved {
            get { return _Resolved; }
            set { _Resolved = value; }
        }
    }
}
