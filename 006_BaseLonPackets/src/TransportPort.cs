using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using BaseAdapterTransport.Core.Transport;
using BaseAdapterTransport.Core.Transport.Impl;
using BaseLonPackets.Packets;
using Core.Adapters;
using Core.SApi;
using Core.Utils;
using log4net;

namespace BaseLonPackets
{
    /// <summary>
    /// The adapter port over the channel that 002's TransportChannelFactory builds for an adapter
    /// name or URI. Every frame gets exactly one answer. On the "webi" channel a packet's GetData()
    /// bytes go out as [D9][n][CommandType][n bytes][XOR] and the adapter answers
    /// [D9][n][CommandType | 0x80][n bytes][XOR], as in CryptoWebPort's handshake. On the USB
    /// channels (HID, the USB scheme over IP, the cloud) they go out as the HID report
    /// [0][0x80 | n + 1][CommandType][n bytes] and come back as [0][0x80 | n + 1][CommandType | 0x80][n bytes],
    /// as in CryptoUsb's handshake. In the answer bit 7 clear means the adapter refused the frame,
    /// bit 6 set that its encrypted mode is on. Frames that arrived from the bus unasked, such as
    /// service-pin messages, wait in the adapter until a GetPacket frame fetches them.
    /// </summary>
    public class TransportPort : IPsAPI
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private const byte FrameStart = 0xD9;
        private const int DefaultTimeout = 3000;

        private readonly object sync = new object();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly ITransportHolder holder;
        private readonly bool usbSchemeOverIp;
        private volatile bool encryptionMode;
        private volatile bool opened;

        public TransportPort(string name, AdapterDescription description)
        {
            holder = new TransportChannelFactory(cancel).CreateTransportChannel(name, description, out _);
            try
            {
                usbSchemeOverIp = new AdapterUrlConverter(new Uri(name)).ConnectionParams.ForceUsbScheme;
            }
            catch (Exception)
            {
                // An old-style USB name: the factory opened it as a HID device.
            }
        }

        /// <summary>
        /// The channel in use is the "webi" one: IP without the USB scheme.
        /// </summary>
        private bool IsWebi => !usbSchemeOverIp && holder.ChannelIdent.StartsWith(WebPort.ID + ":");

        public bool Open()
        {
            return opened = holder.Open(cancel.Token);
        }

        /// <summary>
        /// Open from Open until Close: the holder closes an idle link by itself and each frame
        /// opens it again; the port counts as closed once that reopening fails.
        /// </summary>
        public bool IsOpen => opened;

        public void Close()
        {
            opened = false;
            holder.Close();
        }

        public void CancelIo()
        {
            holder.CancelIo();
        }

        /// <summary>
        /// A network channel has no native handle.
        /// </summary>
        public IntPtr HPort => IntPtr.Zero;

        /// <summary>
        /// The adapter's encrypted mode, as its last answer reported it.
        /// </summary>
        public bool EncryptionMode => encryptionMode;

        public ICollection<ErrorDescription> OpenErrors => holder.OpenErrors;

        public byte[] ReadRAM(int offset, int size, byte type)
        {
            return Exchange(new Read(size, offset, MemType.AdapterRAM).GetData(), DefaultTimeout);
        }

        public byte[] SendQueryAndGetReply(byte[] array)
        {
            return Exchange(array, DefaultTimeout);
        }

        public byte[] ReadFromRS(byte[] array)
        {
            return Exchange(array, DefaultTimeout);
        }

        public bool Write(byte[] array)
        {
            return Write(array, DefaultTimeout);
        }

        public bool Write(byte[] array, int timeout)
        {
            return Exchange(array, timeout) != null;
        }

        public byte[] Read()
        {
            var frame = Exchange(new[] { (byte)CommandType.GetPacket }, DefaultTimeout);
            return frame == null || frame.Length == 0 ? null : frame;
        }

        public void ClearBuff()
        {
            // The adapter's queue is short; the bound only guards against a peer that never empties.
            for (var i = 0; i < 256 && Read() != null; i++)
            {
            }
        }

        public byte[] ReadNID()
        {
            return Read();
        }

        /// <summary>
        /// Sends one frame and returns the payload of its answer, or null when the link failed or
        /// the adapter refused the frame.
        /// </summary>
        private byte[] Exchange(byte[] data, int timeout)
        {
            if (data == null || data.Length == 0)
                return null;
            lock (sync)
            {
                var webi = IsWebi;
                var frame = new byte[data.Length + (webi ? 3 : 2)];
                Array.Copy(data, 0, frame, 2, data.Length);
                if (webi)
                {
                    frame[0] = FrameStart;
                    frame[1] = (byte)(data.Length - 1);
                    frame[frame.Length - 1] = Xor(frame, frame.Length - 1);
                }
                else
                {
                    frame[1] = (byte)(0x80 | data.Length);
                }
                if (!opened || !(opened = holder.Open(cancel.Token)) || !holder.Write(frame, timeout))
                    return null;
                var answer = holder.Read(timeout);
                int count;
                if (answer == null || answer.Length < 3)
                    count = -1;
                else if (webi)
                    count = answer[0] == FrameStart && answer[1] == answer.Length - 4 &&
                            answer[answer.Length - 1] == Xor(answer, answer.Length - 1) ? answer[1] : -1;
                else
                    count = answer[0] == 0 && (answer[1] & 0x80) != 0 && (answer[1] & 0x7F) + 1 <= answer.Length ? (answer[1] & 0x7F) - 1 : -1;
                if (count < 0)
                {
                    Log.ErrorFormat("Неверный ответ адаптера: {0}", answer.ArrayToString());
                    return null;
                }
                encryptionMode = (answer[2] & 0x40) != 0;
                if ((answer[2] & 0x80) == 0 || (answer[2] & 0x3F) != data[0])
                {
                    Log.DebugFormat("Адаптер отклонил {0}: {1}", data.ArrayToString(), answer.ArrayToString());
                    return null;
                }
                var payload = new byte[count];
                Array.Copy(answer, 3, payload, 0, payload.Length);
                return payload;
            }
        }

        private static byte Xor(byte[] frame, int count)
        {
            byte x = 0;
            for (var i = 0; i < count; i++)
                x ^= frame[i];
            return x;
        }
    }
}
