using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Makes a device leave the domain of the given domain table index.
    /// </summary>
    public class LeaveDomain : BaseCommand, IRequest
    {
        public LeaveDomain(IAddres addres, byte index, bool authMode)
            : base(addres, authMode)
        {
            SetRequest(MessageCode.NM_leave_domain, new byte[] { index });
        }

        public bool IsReply(byte[] reply)
        {
            return MessageCodeRange.IsSuccessReply((byte)messageCode, reply);
        }
    }
}
