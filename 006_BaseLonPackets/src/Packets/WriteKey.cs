using System;

using Core;
using Core.Commands;
using Core.Commands.Adapters;


namespace BaseLonPackets.Packets
{
    /// <summary>
    /// 0. Запись ключа. Номер 60
    /// </summary>
    public class WriteKey : BaseCommand, IRequest
    {
        /// <summary>
        /// Without an address, the command is a WriteMem whose bytes are 0x4F, 0xE0 and then the
        /// key.
        /// </summary>
        public WriteKey(byte[] key)
            : base(null, false)
		{
            // Create command
            commandType = Packets.CommandType.WriteMem;
            command = new byte[key.Length + 2];
			command[0] = 0x4F;
			command[1] = 0xE0;
			Array.Copy(key, 0, command, 2, key.Length);
        }


		public WriteKey(IAddres addres, byte[] key) : base(addres, false)
		{
			commandType = CommandType.SendPacket;
			typeService = ServiceType.REQUEST;
			messageCode = MessageCode.NM_write_memory;

			data = new byte[key.Length + 5];

			data[0] = 0;
			data[1] = 0x4F;
			data[2] = 0xE0;
			data[3] = (byte)(key.Length);
			data[4] = 0;
			// The PID must hold at least 6 bytes, because indexes 0 to 5 are read. When byte 0 is
			// 0x91 and byte 5 is 0xDA, PID bytes 3 and 4 replace 0x4F and 0xE0 in the header.
			byte[] pid = addres.GetPID();
			if (pid[0] == 0x91 && pid[5] == 0xDA)
			{
				data[1] = pid[3];
				data[2] = pid[4];
			}
			Array.Copy(key, 0, data, 5, key.Length);
			// Node address 0 selects Neuron ID addressing with 9 extra command bytes; any other
			// address uses subnet/node addressing with 4.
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

		public bool IsReply(byte[] reply)
		{
			// A command built without an address accepts every reply, including null.
			if (Addres != null)
			{
				if (reply == null || reply.Length == 0) return false;
				if (reply.Length == 1 && reply[0] == 16) return false;
			}
			return true;
		}

    }
}
