// Stand-in for the LON bus adapter device with a few LON devices on its bus. The adapter answers
// each "webi" frame [D9][n][command type][n bytes][XOR] with [D9][n][type | 0x80][n bytes][XOR], and
// each USB-scheme frame [0x80 | n + 1][command type][n bytes] with [0x80 | n + 1][type | 0x80][n bytes];
// bit 6 of the type byte tells that its encrypted mode is on. It keeps its RAM (type and version at 0, the
// S2 key at 0x4FE0, its identity block at 0xF000), configuration, domain and address tables and
// status counters, passes network packets to the devices, and queues the devices' service-pin
// messages until the client fetches them (type 4).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace LonAdapterDevice
{
    public class LonAdapterEmulator : AdapterDeviceEmulator
    {
        /// <summary>The adapter type byte at RAM offset 0.</summary>
        public const byte AdapterType = 0x57;

        private readonly object sync = new object();
        private readonly byte[] ram = new byte[0x10000];
        private readonly byte[][] domains = new byte[2][];
        private readonly byte[][] addressTable = new byte[15][];
        private readonly byte[] status = new byte[29];
        private readonly ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();

        public LonAdapterEmulator(string password, byte[] nid, byte version)
            : base(password)
        {
            ram[0] = AdapterType;
            ram[1] = version;
            Array.Copy(nid, 0, ram, 0xF000, 6);
            domains[0] = Record(new byte[] { 0x21 }, 1, 126);
            domains[1] = Record(new byte[0], 0, 0);
            for (var i = 0; i < addressTable.Length; i++)
                addressTable[i] = new byte[5];
        }

        public List<LonDevice> Devices { get; } = new List<LonDevice>();

        /// <summary>Configuration block; byte 24 bit 3 switches the encrypted mode on at reset.</summary>
        private byte[] Config { get; } = new byte[25];

        /// <summary>The encrypted mode in force: the configuration bit as the last reset found it.</summary>
        public bool CryptoActive { get; private set; }

        /// <summary>The adapter's own domain record [domain id 6, subnet, node | 0x80, length, key 6].</summary>
        public byte[] Domain(int index)
        {
            lock (sync)
                return domains[index].ToArray();
        }

        /// <summary>The device sends its service-pin message: NID and program ID.</summary>
        public void PressServicePin(LonDevice device)
        {
            Count();
            received.Enqueue(new byte[] { 0x82, 0x7F, 0x00, device.Subnet, device.Node }
                                 .Concat(device.Nid).Concat(device.Pid).ToArray());
        }

        protected override void OnFrame(DeviceSession session, byte[] frame)
        {
            var usb = session.UsbScheme;
            if (usb ? frame.Length < 2 || frame[0] != (0x80 | (frame.Length - 1))
                    : frame.Length < 4 || frame[0] != 0xD9 || frame[1] != frame.Length - 4 ||
                      frame[frame.Length - 1] != SessionCipher.Xor(frame, frame.Length - 1))
                return;
            var start = usb ? 1 : 2;
            var type = frame[start];
            var body = frame.Skip(start + 1).Take(usb ? frame.Length - 2 : frame[1]).ToArray();
            byte[] answer;
            lock (sync)
                answer = Execute(type, body);
            var length = answer?.Length ?? 0;
            var reply = new byte[length + (usb ? 2 : 4)];
            if (usb)
            {
                reply[0] = (byte)(0x80 | (length + 1));
            }
            else
            {
                reply[0] = 0xD9;
                reply[1] = (byte)length;
            }
            reply[start] = (byte)(type | (answer != null ? 0x80 : 0) | (CryptoActive ? 0x40 : 0));
            answer?.CopyTo(reply, start + 1);
            if (!usb)
                reply[reply.Length - 1] = SessionCipher.Xor(reply, reply.Length - 1);
            session.Send(reply);
        }

        /// <summary>Returns the answer's payload, or null to refuse the frame.</summary>
        private byte[] Execute(byte type, byte[] body)
        {
            switch (type)
            {
                case 1: // read RAM [offset 2, count]
                    return ram.Skip((body[0] << 8) | body[1]).Take(body[2] & 0x7F).ToArray();
                case 2: // write RAM [offset 2, bytes]
                    Array.Copy(body, 2, ram, (body[0] << 8) | body[1], body.Length - 2);
                    return new byte[0];
                case 3: // LON packet
                    return Send(body);
                case 4: // next frame from the bus
                    return received.TryDequeue(out var frame) ? frame : new byte[0];
                case 5: // reset
                    CryptoActive = (Config[24] & 0x08) != 0;
                    return new byte[0];
                case 0x10: // update domain: the index rides in bit 7 of the length
                {
                    var record = body.Take(15).ToArray();
                    var index = (record[8] & 0x80) != 0 ? 1 : 0;
                    record[8] &= 0x7F;
                    domains[index] = record;
                    return new byte[0];
                }
                case 0x11: // query domain [index in bit 7]
                    return domains[(body[0] & 0x80) != 0 ? 1 : 0].ToArray();
                case 0x12: // update configuration
                    Array.Copy(body, Config, Math.Min(body.Length, Config.Length));
                    return new byte[0];
                case 0x13: // query configuration
                    return Config.ToArray();
                case 0x14: // status
                    return status.ToArray();
                case 0x15: // clear status
                    Array.Clear(status, 0, status.Length);
                    return new byte[0];
                case 0x16: // update address [index, entry 5]
                    addressTable[body[0]] = body.Skip(1).Take(5).ToArray();
                    return new byte[0];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sends a LON packet [code, service | auth | address form, address, data] in the domain of
        /// the adapter's record 0 and returns the reply frame of a request ([10] when nobody
        /// answers), or an empty answer for other services.
        /// </summary>
        private byte[] Send(byte[] packet)
        {
            var code = packet[0];
            var service = packet[1] & 3;
            var form = (packet[1] >> 3) & 3;
            var authenticated = (packet[1] & 0x80) != 0 && CryptoActive;
            var start = form == 3 ? 9 : 4;
            var data = packet.Skip(start).ToArray();

            IEnumerable<LonDevice> targets;
            if (form == 3)
                targets = Devices.Where(d => d.Nid.SequenceEqual(packet.Skip(3).Take(6)));
            else if (form == 2)
                targets = Devices.Where(d => d.InDomain(domains[0]) && d.Subnet == packet[2]);
            else
                targets = Devices.Where(d => d.InDomain(domains[0]) && d.Subnet == packet[2] && d.Node == packet[3]);

            byte[] reply = null;
            foreach (var device in targets.Where(d => Accepts(d, authenticated)).ToList())
            {
                var answer = code == 31 ? Tunnel(device, data, authenticated) : device.Handle(code, data);
                if (answer == null || reply != null)
                    continue;
                Count();
                reply = new byte[] { (byte)(0x80 | service), answer.Item1, 0x00, device.Subnet, device.Node }
                    .Concat(answer.Item2).ToArray();
            }
            if (service != 3)
                return new byte[0];
            return reply ?? new byte[] { 0x10 };
        }

        /// <summary>
        /// A gateway device passes [subnet, node, code, data] on to the device at subnet/node in
        /// its domain and answers with that device's reply.
        /// </summary>
        private Tuple<byte, byte[]> Tunnel(LonDevice gateway, byte[] data, bool authenticated)
        {
            var target = Devices.FirstOrDefault(d => d.InDomain(gateway.Domains[0]) && d.Subnet == data[0] && d.Node == data[1]);
            if (target == null || data.Length < 3 || !Accepts(target, authenticated))
                return null;
            return target.Handle(data[2], data.Skip(3).ToArray());
        }

        /// <summary>
        /// A device that asks for authentication takes only authenticated packets sent with its
        /// domain key and its S2 key.
        /// </summary>
        private bool Accepts(LonDevice device, bool authenticated)
        {
            if (!device.AuthActive)
                return true;
            return authenticated &&
                   domains[0].Skip(9).Take(6).SequenceEqual(device.DomainKey) &&
                   ram.Skip(0x4FE0).Take(32).SequenceEqual(device.S2Key);
        }

        /// <summary>Counts a packet received from the bus (status bytes 15-16).</summary>
        private void Count()
        {
            lock (status)
            {
                var n = ((status[15] << 8) | status[16]) + 1;
                status[15] = (byte)(n >> 8);
                status[16] = (byte)n;
            }
        }

        private static byte[] Record(byte[] domain, byte subnet, byte node)
        {
            var record = new byte[] { 0, 0, 0, 0, 0, 0, subnet, (byte)(node | 0x80), (byte)domain.Length, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            Array.Copy(domain, record, domain.Length);
            return record;
        }
    }
}
