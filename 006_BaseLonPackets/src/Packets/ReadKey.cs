/*
 * Builds a fixed local memory read of 32 bytes. Without an address IsReply accepts only a reply of
 * exactly that length; with an address it accepts any non-empty reply other than a single byte 16.
 */
using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    public class ReadKey : BaseCommand, IRequest
    {
        const byte size = 32;

        public ReadKey() : base(null, false)
        {
            commandType = CommandType.ReadMem;
            command = new byte[3];
            command[0] = 0x4f;
            command[1] = 0xe0;
            command[2] = size;
        }

        public bool IsReply(byte[] reply)
        {
            if (Addres == null)
            {
                if (reply == null || reply.Length != size)
                    return false;
            }
            else
            {

                if (reply == null || reply.Length == 0)
                    return false;

                if (reply.Length == 1 && reply[0] == 16)
                    return false;
            }
            return true;
        }
    }
}
