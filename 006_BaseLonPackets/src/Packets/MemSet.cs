using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Fills size bytes of a device's main RAM from offset with mask. Data: the three address
    /// bytes as Read and Write send them, the size high byte first, then the mask.
    /// </summary>
    public class MemSet : BaseCommand, IRequest
    {
        public MemSet(IAddres addres, int offset, short size, byte mask, bool authMode)
            : base(addres, authMode)
        {
            SetRequest(MessageCode.MemSet, new[]
            {
                (byte)((offset >> 16) & 0x1f),
                (byte)((offset >> 8) & 0xff),
                (byte)(offset & 0xff),
                (byte)(size >> 8),
                (byte)size,
                mask
            });
        }

        /// <summary>
        /// The reply echoes the code with the success bit set.
        /// </summary>
        public bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length < 2)
                return false;
            return (reply[0] & 0x80) != 0 && reply[1] == (byte)messageCode;
        }
    }
}
