// Byte order, local addresses and the length-prefixed message packing of the transfer protocol.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace BRILERO.CYREVOUtilities
{
    public static class CYREVONetworkUtilities
    {
        /// <summary>
        /// 4 bytes, most significant first.
        /// </summary>
        public static byte[] Pack32ToNetworkOrder(this int value)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
        }

        public static int Unpack32ToHostOrder(this byte[] buffer, int offset)
        {
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, offset));
        }

        /// <summary>
        /// 8 bytes, most significant first.
        /// </summary>
        public static byte[] Pack64ToNetworkOrder(this long value)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
        }

        public static long Unpack64ToHostOrder(this byte[] buffer)
        {
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt64(buffer, 0));
        }

        /// <summary>
        /// The IPv4 addresses of the interfaces that are up, loopback included.
        /// </summary>
        public static List<string> GetNetworkIPs()
        {
            List<string> ips = new List<string>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork && !ips.Contains(address.Address.ToString()))
                    {
                        ips.Add(address.Address.ToString());
                    }
                }
            }
            return ips;
        }
    }

    /// <summary>
    /// Packs messages as items, each its own 32-bit length in network order followed by its bytes.
    /// </summary>
    public static class CYREVOMessageUtilities
    {
        public const int ITEM_LENGTH = 4;

        /// <summary>
        /// Packs a list of strings, one item each.
        /// </summary>
        public static byte[] MakeObject(List<string> messageList)
        {
            List<byte> packet = new List<byte>();
            foreach (string message in messageList)
            {
                AddItem(packet, Encoding.UTF8.GetBytes(message));
            }
            return packet.ToArray();
        }

        /// <summary>
        /// Unpacks the strings of the first length bytes of the buffer.
        /// </summary>
        public static List<string> UndoObject(byte[] buffer, int length)
        {
            List<string> messageList = new List<string>();
            int offset = 0;
            while (offset < length)
            {
                messageList.Add(Encoding.UTF8.GetString(NextItem(buffer, ref offset)));
            }
            return messageList;
        }

        /// <summary>
        /// Packs a text prefix and a binary payload as two items.
        /// </summary>
        public static byte[] MakeDataPacket(string prefix, byte[] data)
        {
            List<byte> packet = new List<byte>();
            AddItem(packet, Encoding.UTF8.GetBytes(prefix));
            AddItem(packet, data);
            return packet.ToArray();
        }

        /// <summary>
        /// Returns the prefix and gives the payload; a packet of one item (such as ["EOF"]) gives a null payload.
        /// </summary>
        public static string UndoDataPacket(byte[] packet, out byte[] data)
        {
            int offset = 0;
            string prefix = Encoding.UTF8.GetString(NextItem(packet, ref offset));
            data = offset < packet.Length ? NextItem(packet, ref offset) : null;
            return prefix;
        }

        private static void AddItem(List<byte> packet, byte[] item)
        {
            packet.AddRange(item.Length.Pack32ToNetworkOrder());
            packet.AddRange(item);
        }

        private static byte[] NextItem(byte[] buffer, ref int offset)
        {
            int length = buffer.Unpack32ToHostOrder(offset);
            byte[] item = new byte[length];
            Buffer.BlockCopy(buffer, offset + ITEM_LENGTH, item, 0, length);
            offset += ITEM_LENGTH + length;
            return item;
        }
    }
}
