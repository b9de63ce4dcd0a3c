/*
 * Holds an IPv4 address and mask as 32-bit integers parsed from dotted strings, and derives the
 * network, broadcast and host range from them arithmetically. Results become IPAddress objects by
 * formatting a dotted string and parsing it again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace VallaNo.Net {
    public class IPV4Segment {
        /// <summary>
        /// Address and mask are held with the first octet as the most significant byte.
        /// </summary>
        private uint _ip;
        private uint _mask;

        public IPV4Segment(string ip, string mask) {
            _ip = IPV4Segment.ParseIPV4Address(ip);
            _mask = IPV4Segment.ParseIPV4Address(mask);
        }

        public uint NumberOfHosts {
            get {
                return (~_mask) + 1;
            }
        }

        public IPAddress NetworkAddress {
            get {
                return ToIPV4Address(_ip & _mask);
            }
        }

        public IPAddress BroadcastAddress {
            get {
                return ToIPV4Address((_ip & _mask)+(~_mask));
            }
        }

        public IEnumerable<IPAddress> Hosts() {
            uint network = _ip & _mask;
            uint broadcastAddr = network + (~_mask);
            uint host = network + 1;
            // Yields only addresses strictly between network and broadcast, so a /24 gives 254 and
            // a /31 or /32 gives none.
            while(host < broadcastAddr) {
                yield return ToIPV4Address(host);
                host++;
            }
        }

        public static IPAddress ToIPV4Address(uint value) {
            return IPAddress.Parse(ToIPV4AddressString(value));
        }

        public static string ToIPV4AddressString(uint value) {
            uint mask = 0xFF000000;
            var parts = new string[4];
            for(int i = 0; i < 4; i++) {
                // The shift moves the masked byte down to the low eight bits, by 24 for i = 0 and
                // by 0 for i = 3, so the first octet comes out first.
                uint result = (value & mask) >> (3 - i) * 8;
                mask >>= 8;
                parts[i] = result.ToString(CultureInfo.InvariantCulture);
            }
            return string.Join(".", parts);
        }

        public static uint ParseIPV4Address(IPAddress ipAddress) {
            return ParseIPV4Address(ipAddress.ToString());
        }

        public static uint ParseIPV4Address(string ipAddress) {
            string[] parts = ipAddress.Split('.');
            uint result = 0;
            for(int i = 0; i < 4; ++i) {
                result = (result << 8) + UInt32.Parse(parts[i]);
            }
            return result;
        }
    }

}
