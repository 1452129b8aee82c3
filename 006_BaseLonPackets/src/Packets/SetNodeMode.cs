/*
 * Builds a set-node-mode command whose payload and service depend on the mode, and overrides
 * SetAddres to write the addressing header itself. That header puts an address-type flag into byte
 * 1 and the target into the following bytes, and records in dataOffset where the payload starts, 4
 * or 9. IsReply is loose: it rejects only short replies and those whose byte 1 is 0x0c.
 */
using System;
using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    public class SetNodeMode : BaseCommand, IRequest
    {
        /// <summary>
        /// Kept so that SetAddres can decide whether the Neuron ID header carries the segment.
        /// </summary>
        byte mode;
        public SetNodeMode(IAddres addres, byte mode, byte state, bool authMode)
            : base(addres, authMode)
        {
            this.mode = mode;
            commandType = CommandType.SendPacket;
            messageCode = MessageCode.NM_set_node_mode;
            // Modes 0 and 1 are acknowledged and modes 2 and 4 unacknowledged, each with the mode
            // as the only byte; any other mode is a request that also carries state, so mode 3
            // with state 5 sends 3, 5.
            switch (mode)
            {
                case 0:
                case 1:
                    typeService = ServiceType.ACKN;
                    data = new byte[1];
                    data[0] = mode;
                    break;
                case 2: //переход в состояние OFF-LINE
                case 4: //переход в состояние APPLICATION-LESS
                    typeService = ServiceType.UNACKD;
                    data = new byte[1];
                    data[0] = mode;
                    break;
                default:
                    typeService = ServiceType.REQUEST;
                    data = new byte[2];
                    data[0] = mode;

                    data[1] = state;
                    break;
            }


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
        /// Установка типа переданного адреса
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        protected override bool SetAddres(AddresType type)
        {
            // Without an address nothing is written and false is returned; an address type outside
            // the four handled also returns false and leaves command untouched.
            if (Addres == null)
                return false;
            byte addrByte;
            switch (type)
            {
                case AddresType.SubnetNode:
                    addrByte = 0x00;
                    // Bytes 2 and 3 hold segment and node, and the payload starts at 4.
                    command[2] = Addres.SegmentAddres;
                    command[3] = Addres.NodeAddres;
                    dataOffset = 4;
                    break;
                case AddresType.Tag:
                    addrByte = 0x08;
                    command[2] = Addres.SegmentAddres;
                    command[3] = 0;
                    dataOffset = 4;
                    break;
                case AddresType.BroadcastGroup:
                    addrByte = 0x10;
                    command[2] = Addres.SegmentAddres;
                    // Broadcast keeps the segment in byte 2 and puts 0x80 in byte 3.
                    command[3] = 0x80;
                    dataOffset = 4;
                    break;
                case AddresType.NeuronID:
                    addrByte = 0x18;
                    // Only mode 2 puts the segment in byte 2. The NID is copied from byte 3 at its
                    // full length, so it must fit inside the 9-byte header that fixes dataOffset
                    // at 9.
                    command[2] = (mode == 2) ? Addres.SegmentAddres : (byte)0;
                    Array.Copy(Addres.Nid, 0, command, 3, Addres.Nid.Length);
                    dataOffset = 9;
                    break;
                default:
                    return false;
            }
            // The type flag (0x00, 0x08, 0x10 or 0x18) is OR'ed in, so byte 1 keeps any bits it
            // already held.
            command[1] |= addrByte;
            return true;
        }

        public bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length < 2)
                return false;
            // A reply with byte 1 equal to 0x0c is rejected. Any other reply of two bytes or more is
            // accepted.
            if (reply[1] == 0x0c)
                return false;
            return true;
        }
    }
}
