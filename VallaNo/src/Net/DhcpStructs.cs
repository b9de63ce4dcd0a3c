/*
 * Managed copies of native DHCP server API structures, laid out sequentially so marshalling
 * follows the native field order. A client array holds a count and a pointer to its client
 * records.
 */
using System;
using System.Runtime.InteropServices;

namespace VallaNo.Net
{
	// Layouts of the dhcpsapi.dll structures read by Dhcp.EnumerateClients.

	[StructLayout(LayoutKind.Sequential)]
	public struct DHCP_CLIENT_INFO_ARRAY
	{
		public uint NumElements;
		public IntPtr Clients;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DHCP_BINARY_DATA
	{
		public uint DataLength;
		public IntPtr Data;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DHCP_CLIENT_INFO
	{
		public uint ip;
		public uint SubnetMask;
		public DHCP_BINARY_DATA mac;
		public string ClientName;
		public string ClientComment;
		/// <summary>
		/// The lease expiry is a native DATE_TIME split into low and high 32-bit halves. The
		/// owner's address and names that follow are the host-info structure flattened in place.
		/// </summary>
		public uint LeaseExpiresLow;
		public uint LeaseExpiresHigh;
		public uint OwnerIpAddress;
		public string OwnerNetBiosName;
		public string OwnerHostName;
	}
}
