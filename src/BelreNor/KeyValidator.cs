/*
 * Reads the hardware addresses of Ethernet network adapters, and offers helpers that scramble each
 * address and render a list of addresses as strings. The private helpers take and return lists, so
 * each one's output can be passed to the next: adapters to addresses, addresses to scrambled
 * addresses, and addresses to text.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace BelreNor
{
    public static class KeyValidator
    {
        private static readonly List<string>      __  = new List<string>();

        public static void Validate()
        {
        }

        private static List<string> render_to_strings(List<PhysicalAddress> addresses)
        {
            List<string>                    buffer;

            buffer  = new List<string>();
            foreach (var address in addresses)  buffer.Add(address.ToString());
            return buffer;
        }

        private static List<PhysicalAddress> get_list_of_mac_addresses()
        {
            var buffer                      = new List<PhysicalAddress> (); 
            var network_adapters            = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var adapter in network_adapters)
            {
                // Only adapters whose type is Ethernet are kept, and every other interface type is
                // skipped.
                if (adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet) continue;
                buffer.Add(adapter.GetPhysicalAddress());
            }

            return buffer;
        }

        private static List<PhysicalAddress> transpose_addresses(List<PhysicalAddress> addresses)
        {
            List<PhysicalAddress>           buffer;

            buffer   = new List<PhysicalAddress>();
            foreach (var address in addresses)
            {
                var new_address             = transpose_address(address);
                // An address with no bytes comes back as null and is left out of the result.
                if (new_address == null)    continue;
                buffer.Add(new_address);
            }
            return buffer;
        }

        private static PhysicalAddress transpose_address(PhysicalAddress address)
        {
            var bytes                       = address.GetAddressBytes();
            if (bytes.Length == 0) return null;
            
            var oBytes                      = new List<byte>();
            foreach (var aByte in bytes)
            {
                // Swaps the two nibbles and then inverts every bit. For example, 0x12 becomes
                // 0x21, then 0xDE.
                var new_bit                 = (byte) ~(((aByte & 0xF0) >> 4) + ((aByte & 0x0F) << 4));
                oBytes.Add(new_bit);
            }

            // For six bytes b0 to b5, the three reversals give b5 b4 b0 b1 b3 b2. Reverse(2, 4)
            // needs at least six bytes; with fewer, List.Reverse throws ArgumentException.
            oBytes.Reverse();
            oBytes.Reverse(2, 4);
            oBytes.Reverse(4, 2);
            return new PhysicalAddress(oBytes.ToArray());
        }
    }
}
