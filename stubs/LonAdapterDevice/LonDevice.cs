// Stand-in for a LON device on the adapter's bus (a fire/security device). It keeps its memory,
// configuration, domain and address tables and answers the network packets the adapter passes on.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LonAdapterDevice
{
    public class LonDevice
    {
        private readonly Dictionary<int, byte> memory = new Dictionary<int, byte>();

        public LonDevice(byte[] nid, byte[] pid)
        {
            Nid = nid;
            Pid = pid;
            for (var i = 0; i < Domains.Length; i++)
                Domains[i] = EmptyDomain();
            for (var i = 0; i < AddressTable.Length; i++)
                AddressTable[i] = new byte[5];
        }

        /// <summary>Neuron ID (6 bytes) and program ID (8 bytes).</summary>
        public byte[] Nid { get; }

        public byte[] Pid { get; }

        /// <summary>
        /// Domain table: 2 records [domain id 6, subnet, node | 0x80, length, key 6].
        /// </summary>
        public byte[][] Domains { get; } = new byte[2][];

        /// <summary>Address table: 15 entries of 5 bytes.</summary>
        private byte[][] AddressTable { get; } = new byte[15][];

        /// <summary>Configuration block; byte 24 bit 3 asks for authentication.</summary>
        private byte[] Config { get; } = new byte[25];

        /// <summary>Authentication in force: the configuration bit as the last reset found it.</summary>
        public bool AuthActive { get; private set; }

        private bool RespondsToQuery { get; set; }

        public int Resets { get; private set; }

        public byte Subnet => Domains[0][6];

        public byte Node => (byte)(Domains[0][7] & 0x7F);

        public byte[] DomainKey => Domains[0].Skip(9).Take(6).ToArray();

        /// <summary>Puts the device in a domain with the given subnet/node (no key).</summary>
        public void Configure(byte[] domain, byte subnet, byte node)
        {
            var record = EmptyDomain();
            Array.Copy(domain, record, Math.Min(domain.Length, 6));
            record[6] = subnet;
            record[7] = (byte)(node | 0x80);
            record[8] = (byte)domain.Length;
            Domains[0] = record;
        }

        /// <summary>
        /// Memory by 24-bit address: the memory kind bits (as Read/Write send them in the first
        /// address byte) and the offset.
        /// </summary>
        public byte[] ReadMemory(int address, int count)
        {
            var result = new byte[count];
            for (var i = 0; i < count; i++)
                result[i] = memory.TryGetValue(address + i, out var b) ? b : (byte)0;
            return result;
        }

        public void WriteMemory(int address, byte[] source, int start, int count)
        {
            for (var i = 0; i < count; i++)
                memory[address + i] = source[start + i];
        }

        /// <summary>The S2 key the device keeps at 0x4FE0.</summary>
        public byte[] S2Key => ReadMemory(0x4FE0, 32);

        public bool InDomain(byte[] record)
        {
            var length = record[8] & 0x7F;
            var own = Domains[0];
            return length == (own[8] & 0x7F) && own.Take(length).SequenceEqual(record.Take(length));
        }

        /// <summary>
        /// Handles one network packet. Returns the reply code and payload for a request, or null
        /// when the device does not answer (unknown code, or not selected).
        /// </summary>
        public Tuple<byte, byte[]> Handle(byte code, byte[] data)
        {
            switch (code)
            {
                case 8: // reset: the stored configuration comes into force
                    Resets++;
                    AuthActive = (Config[24] & 0x08) != 0;
                    RespondsToQuery = false;
                    return Reply(code, new byte[0]);
                case 9: // read [address 3, count - 1]
                {
                    var address = Address(data);
                    var count = data[3] + 1;
                    return Reply(code, data.Take(4).Concat(ReadMemory(address, count)).ToArray());
                }
                case 10: // write [address 3, bytes]
                    WriteMemory(Address(data), data, 3, data.Length - 3);
                    return Reply(code, data.Take(3).Concat(new byte[] { 0 }).ToArray());
                case 13: // wink
                    return Reply(code, new byte[0]);
                case 0x23: // cc_memread [offset 2, count]
                    return Reply(code, ReadMemory((data[0] << 8) | data[1], data[2]));
                case 0x25: // uc_eepromwt [offset 2, bytes]
                    WriteMemory((data[0] << 8) | data[1], data, 2, data.Length - 2);
                    return Reply(code, new byte[0]);
                case 46: // memset [address 3, size 2, mask]
                {
                    var size = (data[3] << 8) | data[4];
                    WriteMemory(Address(data), Enumerable.Repeat(data[5], size).ToArray(), 0, size);
                    return Reply(code, new byte[0]);
                }
                case 0x51: // query status
                    return Reply(0x31, new byte[15]);
                case 0x53: // clear status
                    return Reply(0x33, new byte[0]);
                case 0x61: // query id of the selected device
                    return RespondsToQuery ? Reply(0x21, Nid.Concat(Pid).ToArray()) : null;
                case 0x62: // respond to query on/off
                    RespondsToQuery = data[0] != 0;
                    return Reply(0x22, new byte[0]);
                case 0x63: // update domain [index, record 15]
                    Domains[data[0] & 1] = data.Skip(1).Take(15).ToArray();
                    return Reply(0x23, new byte[0]);
                case 0x64: // leave domain [index]
                    Domains[data[0] & 1] = EmptyDomain();
                    return Reply(0x24, new byte[0]);
                case 0x66: // update address [index, entry 5]
                    AddressTable[data[0]] = data.Skip(1).Take(5).ToArray();
                    return Reply(0x26, new byte[0]);
                case 0x6A: // query domain [index]
                    return Reply(0x2A, Domains[data[0] & 1].ToArray());
                case 0x6C: // set node mode [mode(, state)]
                    return Reply(0x2C, new byte[0]);
                case 0x6D: // query [kind, index, offset, count]: 1 identity block, 2 configuration
                    return Reply(0x2D, data[0] == 1 ? Identity().Skip(data[2]).Take(data[3]).ToArray()
                                                    : Config.Skip(data[2]).Take(data[3]).ToArray());
                case 0x6E: // write memory [mode, offset 2, count, form, bytes]: mode 2 configuration
                {
                    var offset = (data[1] << 8) | data[2];
                    if (data[0] == 2)
                        Array.Copy(data, 5, Config, offset, data[3]);
                    else
                        WriteMemory(offset, data, 5, data[3]);
                    return Reply(0x2E, new byte[0]);
                }
                case 0x6F: // checksum recalculation
                    return Reply(0x2F, new byte[0]);
                default:
                    return null;
            }
        }

        /// <summary>The 21-byte identity block: NID, 7 reserved bytes, program ID.</summary>
        private byte[] Identity()
        {
            return Nid.Concat(new byte[7]).Concat(Pid).ToArray();
        }

        private static Tuple<byte, byte[]> Reply(byte code, byte[] payload)
        {
            return Tuple.Create(code, payload);
        }

        private static int Address(byte[] data)
        {
            return (data[0] << 16) | (data[1] << 8) | data[2];
        }

        private static byte[] EmptyDomain()
        {
            return new byte[] { 0, 0, 0, 0, 0, 0, 0, 0x80, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        }
    }
}
