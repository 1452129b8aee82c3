using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Asks a device to recalculate its checksums; form 1 covers both the configuration and the
    /// application image.
    /// </summary>
    public class ChecksumRecalculate : BaseCommand, IRequest
    {
        public ChecksumRecalculate(IAddres addres, byte form)
            : base(addres, false)
        {
            SetRequest(MessageCode.NM_checksum_recalc_request, new byte[] { form });
        }

        public bool IsReply(byte[] reply)
        {
            return MessageCodeRange.IsSuccessReply((byte)messageCode, reply);
        }
    }
}
