using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Clears the status counters: locally those of the adapter (empty body), over the network
    /// those of a device.
    /// </summary>
    public class ClearStatus : BaseCommand, IRequest
    {
        public ClearStatus()
            : base(null, false)
        {
            commandType = CommandType.ClearStatus;
            command = new byte[0];
        }

        public ClearStatus(IAddres addres, bool authMode)
            : base(addres, authMode)
        {
            SetRequest(MessageCode.NM_clear_status, null);
        }

        public bool IsReply(byte[] reply)
        {
            // Locally any reply counts.
            if (Addres == null)
                return reply != null;
            return MessageCodeRange.IsSuccessReply((byte)messageCode, reply);
        }
    }
}
