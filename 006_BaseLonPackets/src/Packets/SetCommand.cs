/*
 * Sends an arbitrary message code with a caller-supplied payload, choosing broadcast, Neuron ID or
 * subnet/node addressing from the code and the target's node address. The service, request or
 * acknowledged, is derived from the code. IsReply matches a reply by its success bit and echoed
 * code, and TunnelSetCommand reuses all of this with code 31.
 */
using System;
using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Посылка набора байт в выбраный адрес или широковещательный.
    /// </summary>
    public class SetCommand : BaseCommand, IRequest
    {
        /// <summary>
        /// Bit 7 of reply byte 0 marks a successful reply; subclasses use the same mask.
        /// </summary>
        protected static byte SuccessMask { get { return 0x80; } }

        public SetCommand(IAddres addres, byte cmd, byte[] arr, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            this.cmd = cmd;

            // The payload is copied into a new array, so later changes to arr do not alter the
            // packet.
            data = new byte[arr.Length];
            Array.Copy(arr, data, arr.Length);
            // Code 3 is always sent as a broadcast with a 4-byte header, whatever the node
            // address. Otherwise node 0 selects Neuron ID addressing, node 1 selects broadcast
            // only for the six listed codes, and every other case is subnet/node.
            if (cmd == 3)
            {
                typeAddres = AddresType.BroadcastGroup;
                command = new byte[data.Length + 4];
            }
            else
            {
                if (addres.NodeAddres == 0)
                {
                    typeAddres = AddresType.NeuronID;
                    command = new byte[data.Length + 9];
                }
                else
                {
                    if (addres.NodeAddres == 1)
                    {
                        if (cmd == 0x20 || //nv_output_eeprom
                            cmd == 0x23 || //cc_memread
                            cmd == 0x24 || //nv_update
                            cmd == 0x25 || //uc_eepromwt
                            cmd == 0x2d || //cc_execmem
                            cmd == 0x2e    //cc_offlinest
                            )
                        {
                            typeAddres = AddresType.BroadcastGroup;
                            command = new byte[data.Length + 4];
                        }
                        else
                        {
                            typeAddres = AddresType.SubnetNode;
                            command = new byte[data.Length + 4];
                        }
                    }
                    else
                    {
                        typeAddres = AddresType.SubnetNode;
                        command = new byte[data.Length + 4];
                    }
                }
            }
            // Enum.Parse on the decimal text gives the MessageCode with that numeric value, so 31
            // becomes (MessageCode)31. The test below makes a request of any code from 0x60 to
            // 0x7F and of each listed code: 0x65 and 31 are requests, while 36 is acknowledged.
            messageCode = (MessageCode)Enum.Parse(typeof(MessageCode), cmd.ToString());
            //Если код сообщения попадает в определённый диапазон
            if (((cmd & 240) == 96) || 
                ((cmd & 240) == 112) ||
                (cmd == 21) ||
                (cmd == 17) ||
                (cmd == 32) ||
                (cmd == 33) ||
                (cmd == 34) ||
                (cmd == 35) ||
                (cmd == 2) ||
                (cmd == 3) ||
                (cmd == 12) ||
                (cmd == 31) ||
                (cmd == 47) ||
                (cmd == 11) ||
                (cmd == 10) ||
                (cmd == 9) ||
                (cmd == 8) ||
                (cmd == 14))
                typeService = ServiceType.REQUEST;
            else
                typeService = ServiceType.ACKN;
        }

        /// <summary>
        /// Проверка ответного пакета.
        /// </summary>
        /// <returns>Возвращает true, если ответный пакет является "своим". </returns>
        public virtual bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length < 2)
                return false;

            // A reply matches when its success bit is set and byte 1 equals the code sent.
            if (((reply[0] & SuccessMask) == 0) || (reply[1] != cmd))
                return false;

            return true;
        }
    }
}
