/*
 * Parses a frame received from the adapter into a service type, an address type, an optional
 * subnet/node address and a data payload. The second constructor keeps the whole frame as data
 * instead. Parsing does not throw on a malformed or too-short frame: the exception is logged and
 * Data is left null.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using BaseAdapter.Address;
using BaseLonPackets.Packets;
using Core;
using Core.Utils;
using log4net;

namespace BaseLonPackets
{
    public class Message : BaseMessage
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        private ServiceType typeService;

        public ServiceType TypeService
        {
            get => this.typeService;
            set => this.typeService = value;
        }

        public AddresType TypeAddres
        {
            get => this.typeAddres;
            set => this.typeAddres = value;
        }

        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        private AddresType typeAddres;

        /// <summary>
        /// Frame layout read here: byte 0 bit 7 must be set and bits 0–1 give the service, byte 2
        /// bits 3–4 give the address type, and bytes 3 and 4 hold the subnet and node for
        /// subnet/node addressing. Null, empty and a lone 0x10 leave both the address and the data
        /// unset.
        /// </summary>
        public Message (byte[] array)
        {
            try
            {
                if (array == null)
                {
                    return;
                }

                if ((array.Length == 0) ||
                    ((array.Length == 1) && (array[0] == 0x10)))
                    return;
                address = new ComAddress ();

                // With bit 7 clear, the address stays an empty ComAddress and no data is taken.
                if ((array [0] & 0x80) == 0) return;
                // Example: array[2] = 0x18 gives (0x18 >> 3) & 3 = 3, which selects NeuronID. Only
                // case 0 fills the address.
                byte sFlags = (byte)((array [2] >> 3) & 3);
                int offset = 8;
                switch (sFlags)
                {
                    case 0:
                        {
                            TypeAddres = AddresType.SubnetNode;
                            address = new ComAddress (new byte[] { }, array [3], array [4]);
                            break;
                        }
                    case 1:
                        {
                            TypeAddres = AddresType.Tag;
                            break;
                        }
                    case 2:
                        {
                            TypeAddres = AddresType.BroadcastGroup;
                            break;
                        }
                    case 3:
                        {
                            TypeAddres = AddresType.NeuronID;
                            break;
                        }
                }

                switch ((byte)(array [0] & 3))
                {
                    case 0:
                        TypeService = ServiceType.ACKN;
                        break;
                    case 1:
                        TypeService = ServiceType.UNACKD_RPT;
                        break;
                    case 2:
                        TypeService = ServiceType.UNACKD;
                        break;
                    case 3:
                        TypeService = ServiceType.REQUEST;
                        break;
                }

                // When byte 1 is 0x09, the payload length is byte 8 plus one, copied from byte 9;
                // for example, array[8] = 2 copies bytes 9 to 11. Any other value takes everything
                // from byte 5 to the end.
                if (array [1] == 0x09)
                {
                    int count = array [offset++] + 1;
                    this.data = new byte[count];
                    Array.Copy (array, offset, this.data, 0, count);
                }
                else
                {
                    offset = 5;
                    this.data = new byte[array.Length - offset];
                    Array.Copy (array, offset, this.data, 0, this.data.Length);
                }
            }
            catch (Exception)
            {
                log.DebugFormat("Ошибка разбора сообщения: {0}", array.ArrayToString());
                this.data = null;
            }
        }

        /// <summary>
        /// Copies the frame into Data without parsing, so the type fields and the address keep
        /// their defaults.
        /// </summary>
        public Message (byte[] array, bool raw)
        {
            this.data = new byte[array.Length];
            Array.Copy (array, this.data, array.Length);
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    }
}
