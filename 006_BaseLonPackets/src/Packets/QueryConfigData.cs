/*
 * Builds network-management query requests and recognises their replies: configuration reads,
 * domain queries, status queries and ID queries to selected nodes. Each addressed constructor
 * fills data with the request payload and sets the message code and service. It then sizes command
 * as data plus a 9-byte header when the target's node address is 0 (Neuron ID addressing), or data
 * plus a 4-byte header otherwise (subnet/node addressing). The parameterless and index-only
 * constructors instead put the raw bytes of a local command straight into command. After sending,
 * IsReply decides whether an incoming packet answers this request, and GetReplyData, GetOutParam
 * or GetReplyAddres read fields out of an accepted reply at fixed positions.
 */
using System;
using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    public class QueryConfigData : BaseCommand, IRequest
    {
        /// <summary>
        /// Local form with no address and an empty command, so IsReply accepts only a reply of
        /// exactly 0x19 bytes and GetReplyData returns that reply whole.
        /// </summary>
        public QueryConfigData()
            : base(null, false)
        {
            commandType = CommandType.QueryConfigData;
            command = new byte[0];
        }

        /// <summary>
        /// Requests 0x19 bytes of type 2 from offset 0; the length in data[3] is the same value
        /// that IsReply uses to check the reply and GetReplyData uses to cut it.
        /// </summary>
        public QueryConfigData(IAddres addres, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.NM_query_cnfg;
            data = new byte[4];
            data[0] = 2; //NM - nvtype
            data[1] = 0; //NM -NVindex u8 ( nvindex must be fourth byte for 32bit LE processor)
            data[2] = 0; //NM - NVoffset
            data[3] = 0x19; //NM - NVlength
            // Node address 0 selects Neuron ID addressing with a 9-byte header, and any other node
            // selects subnet/node with a 4-byte header; every addressed constructor below repeats
            // this rule.
            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                command = new byte[data.Length + 9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                command = new byte[data.Length + 4];
            }
        }

        /// <summary>
        /// Reads a single byte at the given offset; only the low 8 bits of offset are sent, so
        /// offset 0x105 requests byte 0x05.
        /// </summary>
        public QueryConfigData(IAddres addres, int offset, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.NM_query_cnfg;
            data = new byte[4];
            data[0] = 2; //NM - nvtype
            data[1] = 0; //NM -NVindex u8 ( nvindex must be fourth byte for 32bit LE processor)
            data[2] = (byte)offset; //NM - NVoffset
            data[3] = 1; //NM - NVlength
            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                command = new byte[data.Length + 9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                command = new byte[data.Length + 4];
            }
        }

        /// <summary>
        /// With an address, a reply must have the success bit 0x80 set, message code 0x2d in byte 1
        /// and the requested bytes after its five-byte header. Without an address, only a reply of
        /// exactly 0x19 bytes is accepted.
        /// </summary>
        public bool IsReply(byte[] reply)
        {
            if (Addres != null)
            {
                if (reply == null || reply.Length == 0)
                    return false;

                // A lone byte 16 is turned away before any header byte is examined.
                if (reply.Length == 1 && reply[0] == 16)
                    return false;

                // Short-circuit order matters here: the length test runs before reply[1] is read,
                // and since data[3] is at least 1 a reply must already have 6 bytes before byte 1
                // is indexed.
                if ((((reply[0] & 0x80) == 0) || (reply.Length < 5 + data[3]) || (reply[1] != 0x2d)))
                    return false;
            }
            else
            {
                if(reply == null || reply.Length != 0x19)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the requested bytes after the five-byte reply header; a local reply has no
        /// header and is returned whole.
        /// </summary>
        public byte[] GetReplyData(byte[] reply)
        {
            if (reply == null)
                return null;
            // With an address the copy starts at byte 5 and takes data[3] bytes, so the reply
            // needs at least 5 + data[3] bytes, the same minimum IsReply enforces; for the
            // one-byte offset form only reply[5] is returned.
            byte[] arr = new byte[Addres != null ? data[3] : reply.Length];

            Array.Copy(reply, Addres != null ? 5 : 0, arr, 0, arr.Length);

            return arr;
        }
    }
    /// <summary>
    /// Посылка любому NID запроса на состояние домена.
    /// </summary>
    public class QueryDomain : BaseServiceCommand, IRequest
    {
        /// <summary>
        /// Expected reply length: 20 bytes for Neuron ID addressing and 9 for subnet/node; the
        /// local constructor never assigns it, so it stays 0 there.
        /// </summary>
        int replySize;
        public int ReplySize
        {
            get { return replySize; }
        }
        /// <summary>
        /// Only bit 0 of index reaches the command, moved into bit 7: index 1 gives 0x80, while
        /// index 2 gives 0x00 because 2 &lt;&lt; 7 = 256 does not fit in a byte.
        /// </summary>
        public QueryDomain(byte index)
            : base(null, CommandType.QueryDomain, false)
        {
            messageCode = MessageCode.NM_query_domain;

            command = new byte[1];
            command[0] |= (byte)(index << 7);
        }

        public QueryDomain(IAddres addres, byte index, bool authMode)
            : base(addres, CommandType.SendPacket, authMode)
        {
            messageCode = MessageCode.NM_query_domain;

            data = new byte[1];
            data[0] = index;

            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                typeService = ServiceType.REQUEST;
                command = new byte[data.Length + 9];
                replySize = 20;
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                typeService = ServiceType.REQUEST;
                command = new byte[data.Length + 4];
                replySize = 9;
            }
        }
        /// <summary>
        /// Проверка ответного пакета.
        /// </summary>
        /// <returns>Возвращает true, если ответный пакет является "своим". </returns>
        public bool IsReply(byte[] reply)
        {
            // Without an address every reply is accepted, null included, and GetOutParam then
            // reads its fields from offset 0.
            if (Addres == null)
                return true;

            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length < 2)
                return false;

            // The success bit and message code 0x2a must both match.
            if (((reply[0] & 0x80) == 0) || (reply[1] != 0x2a))
                return false;
            return true;
        }
        /// <summary>
        /// Получение результата.
        /// </summary>
        /// <param name="reply">Результат ответного пакета.</param>
        /// <returns>Возвращает IAddres, только если IsReply вернет true.</returns>
        public IAddres GetOutParam(byte[] reply)
        {
            if (reply == null)
                return null;

            // Fields start at byte 0 in a local reply and after the five-byte header in an
            // addressed one.
            int offset = 0;
            if (Addres != null)
            {
                if (reply.Length == 1 && reply[0] == 16)
                    return null;

                if (((reply[0] & 0x80) == 0) || (reply[1] != 0x2a))
                    return null;
                offset = 5;
            }
            // Fields read from offset are six neuronID bytes, then bytes 6, 7 and 8 for subnetID,
            // subnet and node, then six domain bytes at 9. The reply must therefore hold at least
            // offset + 15 bytes, which is 20 for an addressed reply.
            byte[] neuronID = new byte[6];
            Array.Copy(reply, 0 + offset, neuronID, 0, 6);

            int subnetID = reply[6 + offset];
            // Bit 7 is masked off, so a byte of 0x85 gives subnet 5.
            int subnet = reply[7 + offset] & 0x7F;
            int node = reply[8 + offset];

            byte[] domain = new byte[6];
            Array.Copy(reply, 9 + offset, domain, 0, 6);

            return new LonAddress(neuronID, node, subnetID, subnet, domain);
        }
    }
    /// <summary>
    /// Считывание байта статуса минимального блока.
    /// </summary>
    public class QueryStatus : BaseCommand, IRequest
    {
        /// <summary>
        /// Status query with no payload, so command is just the 9- or 4-byte header.
        /// </summary>
        public QueryStatus(IAddres addres, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.NM_query_status;

            data = new byte[0];
            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                command = new byte[data.Length + 9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                command = new byte[data.Length + 4];
            }
        }
        /// <summary>
        /// Accepts any non-empty reply except a single byte 16; neither the success bit nor the
        /// message code is examined.
        /// </summary>
        public bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length == 1 && reply[0] == 16)
                return false;

            return true;
        }
    }
    /// <summary>
    /// Посылка широковещательного запроса для получения ответов с ID выбранных.
    /// </summary>
    public class QueryToSelected : BaseCommand, IRequest
    {
        public QueryToSelected(IAddres addres, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            messageCode = MessageCode.NM_query_id;

            data = new byte[1];
            data[0] = 1; //nv_output_status;

            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                typeService = ServiceType.REQUEST;
                command = new byte[data.Length + 9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                typeService = ServiceType.REQUEST;
                command = new byte[data.Length + 4];
            }
        }
        /// <summary>
        /// Проверка ответного пакета.
        /// </summary>
        /// <returns>Возвращает true, если ответный пакет является "своим". </returns>
        public bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length < 2)
                return false;

            // A reply needs the success bit and message code 33 before CheckAddres compares
            // addresses.
            if (((reply[0] & 0x80) == 0) || (reply[1] != 33))
                return false;

            return CheckAddres(reply);
        }
        /// <summary>
        /// Получение результата.
        /// </summary>
        /// <param name="reply">Результат ответного пакета.</param>
        /// <returns>Возвращает IAddres, только если IsReply вернет true.</returns>
        public IAddres GetReplyAddres(byte[] reply)
        {
            if (reply == null || (reply.Length == 1 && reply[0] == 16))
                return null;
            if (((reply[0] & 0x80) == 0) || (reply[1] != 33))
                return null;
            if (!CheckAddres(reply))
                return null;

            // Reads segment at byte 3, node at 4, six NID bytes at 5–10 and eight PID bytes from
            // 0x0b to 18, so the reply must hold at least 19 bytes; both addressing kinds fill the
            // address identically.
            IAddres address = new BaseAdapter.Address.ComAddress();
            byte[] id = new byte[6];
            byte[] pid = new byte[8];
            switch (typeAddres)
            {
                case AddresType.NeuronID:
                    address.SegmentAddres = reply[3];
                    address.NodeAddres = reply[4];
                    for (int i = 0; i < 6; i++)
                        id[i] = reply[i + 5];
                    address.SetNID(id);
                    for (int i = 0; i < 8; i++)
                        pid[i] = reply[i + 0x0b];
                    address.SetPID(pid);
                    return address;

                case AddresType.SubnetNode:
                    address.SegmentAddres = reply[3];
                    address.NodeAddres = reply[4];
                    for (int i = 0; i < 6; i++)
                        id[i] = reply[i + 5];
                    address.SetNID(id);
                    for (int i = 0; i < 8; i++)
                        pid[i] = reply[i + 0x0b];
                    address.SetPID(pid);
                    return address;

                // For Tag and BroadcastGroup the new address is returned with none of these fields
                // set.
                case AddresType.Tag:
                case AddresType.BroadcastGroup:
                    return address;
            }
            return null;

        }

        /// <summary>
        /// For Neuron ID addressing, the six command bytes from index 3 must equal reply bytes
        /// 5–10, so the reply must hold at least 11 bytes. Subnet/node, tag and broadcast targets
        /// always match, and any other address type never does.
        /// </summary>
        private bool CheckAddres(byte[] arr)
        {
            switch (typeAddres)
            {
                case AddresType.NeuronID:
                    {
                        for (int i = 0; i < 6; i++)
                            if (command[i + 3] != arr[i + 5])
                                return false;
                        break;
                    }
                case AddresType.SubnetNode:
                case AddresType.Tag:
                case AddresType.BroadcastGroup:
                    {
                        return true;
                    }
                default:
                    return false;
            }
            return true;
        }
    }
}
