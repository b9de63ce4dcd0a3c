using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Linq;
using System;

namespace VallaNo.Net {



	// ******************************************************************
    /// <summary>
    /// Provides a helper utility for commonly used tasks when dealing
    /// with netowrked operations.
    /// </summary>
	public class NetUtility {


		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the local address for this instance.
		/// </summary>
		public static IPAddress GetLocalAddress() {
			
			// Takes the first IPv4 entry in the order the resolver returns. If the host name
			// resolves only to IPv6 or other families, this returns null.
			IPHostEntry host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
			foreach (IPAddress address in host.AddressList) {
				if (address.AddressFamily == AddressFamily.InterNetwork) {
					return address;
				}
			}
			// Returns null rather than IPAddress.Any, unlike the adapter lookups below, so callers
			// must check for null.
			return null;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the IPv4 address of the specified device.
		/// </summary>
		public static IPAddress GetAddressOf(NetworkInterface device) {

			return GetAddressOf(device, AddressFamily.InterNetwork);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the IPv6 address of the specified device.
		/// </summary>
		public static IPAddress GetIPV6AddressOf(NetworkInterface device) {

			return GetAddressOf(device, AddressFamily.InterNetworkV6);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the address of the specified family of the specified device.
		/// </summary>
		public static IPAddress GetAddressOf(NetworkInterface device, AddressFamily family) {

			// Candidates are the unicast addresses of the requested family, in the order the
			// adapter reports them.
			var match = device.GetIPProperties().UnicastAddresses
				.Where(address => address.Address.AddressFamily == family);

			var result = match.FirstOrDefault();
			if (result == null) {
				return IPAddress.Any;
			}
			return result.Address;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the ipv4 subnet mask of the first IPV4 device (lan or pan) found.
		/// </summary>
		public static IPAddress GetSubnetMask() {
			return GetSubnetMask(IPAddress.Any, AddressFamily.InterNetwork);
		}
		public static IPAddress GetSubnetMask(AddressFamily family) {
			return GetSubnetMask(IPAddress.Any, family);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the ipv4 subnet mask of the specified device.
		/// </summary>
		public static IPAddress GetSubnetMask(NetworkInterface device) {
			var mask = IPAddress.Any;
			foreach (var info in device.GetIPProperties().UnicastAddresses) {
				if (info.IPv4Mask != IPAddress.Any) {
					mask = info.IPv4Mask;
				}
			}
			return mask;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the ipv4 subnet mask of the adapter that has the specified address.
		/// </summary>
		public static IPAddress GetSubnetMask(IPAddress address, AddressFamily family) {
			var subnet = IPAddress.Any;
			var adapters = NetworkInterface.GetAllNetworkInterfaces();
			if (adapters != null) {
				foreach (NetworkInterface device in adapters) {
					var result = device.GetIPProperties().UnicastAddresses
						.Where(match => match.Address.AddressFamily == family 
							&& (match.Address.ToString() == address.ToString() || address == IPAddress.Any))
						.FirstOrDefault();
					// The first matching adapter wins, in the order GetAllNetworkInterfaces
					// returns them.
					if (result != null) {
						subnet = result.IPv4Mask;
						break;
					}
				}
			}
			return subnet;
		}
		public static string GetSubnetMask(string ipaddress, AddressFamily family) {
			return GetSubnetMask(IPAddress.Parse(ipaddress), family).ToString();
		}

		
		// ------------------------------------------------------------------
		/// <summary>
		/// Parses the specified ip address and returns the
		/// octet value in the specified location.
		/// </summary>
		public static uint GetOctet(string ipAddress, int which) {
			return GetOctet(IPAddress.Parse(ipAddress), which);
		}
		// ------------------------------------------------------------------
		/// <summary>
		/// Gets the specified octet of the ip address.
		/// </summary>
		public static uint GetOctet(IPAddress ipAddress, int which) {

			which = Math.Max(0, Math.Min(3, which));
			return ipAddress.GetAddressBytes()[which];
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the address of the connected interface.
		/// </summary>
		public static IPAddress GetFirstGateway() {
			return GetFirstGateway(AddressFamily.InterNetwork);
		}
		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the address of the connected interface.
		/// </summary>
		public static IPAddress GetFirstGateway(AddressFamily family) {
			var address = IPAddress.Any;

			var devices = NetworkInterface.GetAllNetworkInterfaces();
			if (devices != null) {
				foreach (var device in devices) {
					var info = device.GetIPProperties();
					// An adapter qualifies by having a unicast address of the family. The gateway
					// taken is its first one of any family.
					var unicast = info.UnicastAddresses.Where(match => match.Address.AddressFamily == family).FirstOrDefault();
					if (unicast != null) {
						var gateway = info.GatewayAddresses.FirstOrDefault();
						// Adapters without a gateway are skipped. IPAddress.Any is returned when
						// none has one.
						if (gateway != null) {
							address = gateway.Address;
							break;
						}
					}
				}
			}
			return address;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Finds the default gateway address of the device.
		/// </summary>
		public static IPAddress GetDefaultGateway(NetworkInterface device) {
			return GetDefaultGateway(device, AddressFamily.InterNetwork);
		}
		public static IPAddress GetDefaultGateway(NetworkInterface device, AddressFamily family) {
			// Unlike GetFirstGateway, the gateway itself must be of the requested family.
			foreach (GatewayIPAddressInformation info in device.GetIPProperties().GatewayAddresses) {
				if (info.Address.AddressFamily == family) {
					return info.Address;
				}
			}
			return IPAddress.Any;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the first device that corresponds to the specified network
		/// addressing family.
		/// </summary>
		public static NetworkInterface GetFirstInterfaceOfFamily(AddressFamily family) {
			var devices = NetworkInterface.GetAllNetworkInterfaces();
			if (devices != null) {
				foreach (var device in devices) {
					// Only adapters that are up count. Loopback is not excluded, so it is returned
					// if it comes first.
					var found = device.GetIPProperties().UnicastAddresses
						.Where(match => match.Address.AddressFamily == family && device.OperationalStatus == OperationalStatus.Up).FirstOrDefault();
					if (found != null) {
						return device;
					}
				}
			}
			return null;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the first address of the specified network family.
		/// </summary>
		public static IPAddress GetFirstAddressOfFamily(AddressFamily family) {
			var devices = NetworkInterface.GetAllNetworkInterfaces();
			if (devices != null) {
				foreach (var device in devices) {
					var found = device.GetIPProperties().UnicastAddresses
						.Where(match => match.Address.AddressFamily == family && device.OperationalStatus == OperationalStatus.Up).FirstOrDefault();
					if (found != null) {
						return found.Address;
					}
				}
			}
			// The fallback is GetLocalAddress, which is IPv4 only and may be null, whatever family
			// was asked for.
			return NetUtility.GetLocalAddress();
		}
		
	} // class
} // ns
