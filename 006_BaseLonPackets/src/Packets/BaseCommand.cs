using System;
using Core;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// A packet for the adapter. GetData() gives the frame for the port: the CommandType byte, then
    /// the command. A local command (anything but SendPacket) is sent as its constructor built it.
    /// A network packet is filled in place, so that IsReply can compare the reply with what was
    /// sent: [0] message code, [1] service (bits 0-1), authentication (bit 7) and address form
    /// (bits 3-4, set by SetAddres), then the address (subnet/node 2 bytes, or subnet and the
    /// 6-byte NID), then data from dataOffset.
    /// </summary>
    public abstract class BaseCommand
    {
        protected CommandType commandType;
        protected MessageCode messageCode;
        protected ServiceType typeService;
        protected AddresType typeAddres;
        protected byte[] data;
        protected byte[] command;
        protected int dataOffset;
        protected byte cmd;

        private readonly bool authMode;

        protected BaseCommand(IAddres addres, bool authMode)
        {
            Addres = addres;
            this.authMode = authMode;
        }

        /// <summary>
        /// The device the packet goes to; null for a command to the adapter itself.
        /// </summary>
        public IAddres Addres { get; }

        public ServiceType TypeService => typeService;

        public byte Command => (byte)messageCode;

        /// <summary>
        /// Writes the address of the given form into the header and sets dataOffset.
        /// </summary>
        protected virtual bool SetAddres(AddresType type)
        {
            if (Addres == null)
                return false;
            byte addrByte;
            switch (type)
            {
                case AddresType.SubnetNode:
                    addrByte = 0x00;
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
                    command[3] = 0x80;
                    dataOffset = 4;
                    break;
                case AddresType.NeuronID:
                    addrByte = 0x18;
                    command[2] = 0;
                    Array.Copy(Addres.Nid, 0, command, 3, Addres.Nid.Length);
                    dataOffset = 9;
                    break;
                default:
                    return false;
            }
            command[1] |= addrByte;
            return true;
        }

        /// <summary>
        /// Makes this a network REQUEST with the given code and data, to the NID when the node is 0,
        /// else to subnet/node.
        /// </summary>
        protected void SetRequest(MessageCode code, byte[] requestData)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = code;
            data = requestData;
            typeAddres = Addres.NodeAddres == 0 ? AddresType.NeuronID : AddresType.SubnetNode;
            command = new byte[(data?.Length ?? 0) + (typeAddres == AddresType.NeuronID ? 9 : 4)];
        }

        private bool IsNetwork => commandType == CommandType.SendPacket;

        private void Fill()
        {
            if (!IsNetwork)
                return;
            command[0] = (byte)messageCode;
            command[1] = (byte)((byte)typeService | (authMode ? 0x80 : 0));
            SetAddres(typeAddres);
            if (data != null)
                Array.Copy(data, 0, command, dataOffset, data.Length);
        }

        /// <summary>
        /// The frame for the port: [CommandType][command].
        /// </summary>
        public byte[] GetData()
        {
            Fill();
            var frame = new byte[command.Length + 1];
            frame[0] = (byte)commandType;
            Array.Copy(command, 0, frame, 1, command.Length);
            return frame;
        }

        /// <summary>
        /// The packet without address: [message code][data] for a network packet, the port frame
        /// for a local command. A tunnel carries it inside its own data.
        /// </summary>
        public byte[] GetRawData()
        {
            if (!IsNetwork)
                return GetData();
            Fill();
            var raw = new byte[(data?.Length ?? 0) + 1];
            raw[0] = (byte)messageCode;
            if (data != null)
                Array.Copy(data, 0, raw, 1, data.Length);
            return raw;
        }
    }

    /// <summary>
    /// A packet whose CommandType is given by the constructor.
    /// </summary>
    public abstract class BaseServiceCommand : BaseCommand
    {
        protected BaseServiceCommand(IAddres addres, CommandType type, bool authMode)
            : base(addres, authMode)
        {
            commandType = type;
        }
    }
}
