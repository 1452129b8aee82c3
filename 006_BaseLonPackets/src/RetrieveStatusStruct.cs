using System;
using Core.Adapters;

namespace BaseLonPackets
{
    /// <summary>
    /// The adapter's 29-byte status. Its layout is not in the files: here the first 15 bytes are
    /// the LonTalk node status (five 16-bit error counters, reset cause, state, version, error
    /// log, model) and bytes 15-16 count the LON packets the adapter received (layer 2), high byte
    /// first.
    /// </summary>
    public class RetrieveStatusStruct : IRetrieveStatus
    {
        private readonly byte[] status;

        public RetrieveStatusStruct(byte[] reply)
        {
            status = new byte[29];
            Array.Copy(reply, status, Math.Min(reply.Length, status.Length));
        }

        public int Layer2Received => (status[15] << 8) | status[16];
    }
}
