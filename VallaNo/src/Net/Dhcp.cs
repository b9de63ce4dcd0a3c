/*
 * Reads the lease clients of one subnet from a Windows DHCP server through the dhcpsapi
 * DhcpEnumSubnetClients call. Each native record becomes a LeaseClient holding the host name, the
 * dotted IP text and a formatted MAC. EnumerateClients pages through the results with a resume
 * handle and walks each batch's pointer array. It uses the two helpers to convert between dotted
 * text and the packed UInt32 form the API takes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace VallaNo.Net {
    /// <summary>
    /// Plain result record filled by EnumerateClients; MacAddress holds the dotted four-digit group
    /// form built there.
    /// </summary>
    public class LeaseClient {
        public string HostName { get; set; }
        public string IPAddress { get; set; }
        public string MacAddress { get; set; }
    }

    public class Dhcp {
        private const UInt32 ERROR_SUCCESS = 0;
        private const UInt32 ERROR_MORE_DATA = 234;
        private const UInt32 ERROR_NO_MORE_ITEMS = 259;

        [DllImport("dhcpsapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern UInt32 DhcpEnumSubnetClients(string ServerIpAddress, UInt32 SubnetAddress, ref UInt32 ResumeHandle, UInt32 PreferredMaximum, out IntPtr ClientInfo, ref UInt32 ElementsRead, ref UInt32 ElementsTotal);
        public static List<LeaseClient> EnumerateClients(string server, string subnet) {
            List<LeaseClient> clientList = new List<LeaseClient>();

            UInt32 subnetAddress = Dhcp.StringIPAddressToUInt32(subnet);
            UInt32 resumeHandle = 0;
            UInt32 ElementsRead = 0;
            UInt32 ElementsTotal = 0;
            IntPtr ClientInfo;

            // 65536 is the preferred maximum size, in bytes, of the buffer returned through
            // ClientInfo. ERROR_MORE_DATA means that more batches follow from resumeHandle;
            // ERROR_NO_MORE_ITEMS means that none is left.
            UInt32 result;
            // resumeHandle is passed by ref, so each call continues where the previous batch
            // ended.
            do {
                result = DhcpEnumSubnetClients(server, subnetAddress, ref resumeHandle, 65536, out ClientInfo, ref ElementsRead, ref ElementsTotal);
                // Tested before the error check so that no ClientInfo buffer is read once the
                // server reports nothing left.
                if (result == ERROR_NO_MORE_ITEMS)
                    break;
                if (result != ERROR_SUCCESS && result != ERROR_MORE_DATA)
                    throw new Win32Exception((int)result);

                DHCP_CLIENT_INFO_ARRAY clientArray = (DHCP_CLIENT_INFO_ARRAY)Marshal.PtrToStructure(ClientInfo, typeof(DHCP_CLIENT_INFO_ARRAY));
                IntPtr clients = clientArray.Clients;

                for(int i = 0; i < clientArray.NumElements; i++) {
                    // Clients points at an array of pointers, so each entry is read as a pointer
                    // first and then dereferenced into a DHCP_CLIENT_INFO.
                    DHCP_CLIENT_INFO clientInfo = (DHCP_CLIENT_INFO)Marshal.PtrToStructure(Marshal.ReadIntPtr(clients), typeof(DHCP_CLIENT_INFO));

                    // The six MAC bytes become lowercase hex in three dotted groups, so bytes 00
                    // 1A 2B 3C 4D 5E give "001a.2b3c.4d5e".
                    LeaseClient client = new LeaseClient {
                        IPAddress = Dhcp.UInt32IPAddressToString(clientInfo.ip),
                        HostName = clientInfo.ClientName,
                        MacAddress = String.Format("{0:x2}{1:x2}.{2:x2}{3:x2}.{4:x2}{5:x2}",
                            Marshal.ReadByte(clientInfo.mac.Data, 0),
                            Marshal.ReadByte(clientInfo.mac.Data, 1),
                            Marshal.ReadByte(clientInfo.mac.Data, 2),
                            Marshal.ReadByte(clientInfo.mac.Data, 3),
                            Marshal.ReadByte(clientInfo.mac.Data, 4),
                            Marshal.ReadByte(clientInfo.mac.Data, 5))
                    };
                    clientList.Add(client);

                    // Steps by the pointer size of the running process, 4 or 8 bytes, to reach the
                    // next entry.
                    clients = (IntPtr)((long)clients + Marshal.SizeOf(typeof(IntPtr)));
                }
            } while (result == ERROR_MORE_DATA);

            return clientList;
        }

        public static UInt32 StringIPAddressToUInt32(string ip) {
            byte[] addressbytes = IPAddress.Parse(ip).GetAddressBytes();
            return ((UInt32)addressbytes[0] << 24) +
                ((UInt32)addressbytes[1] << 16) +
                ((UInt32)addressbytes[2] << 8) +
                ((UInt32)addressbytes[3]);
        }

        public static string UInt32IPAddressToString(UInt32 ip) {
            string[] addressStrings = new IPAddress(ip).ToString().Split('.');
            return addressStrings[3] + "." + addressStrings[2] + "." + addressStrings[1] + "." + addressStrings[0];
        }

    }
}
