namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Reply codes that answer a request under another code: network management requests
    /// (0x60-0x7F) are answered with 0x20 | (code &amp; 0x1F), network diagnostics (0x50-0x5F) with
    /// 0x30 | (code &amp; 0x0F). A reply that echoes the request code is not covered here.
    /// </summary>
    public static class MessageCodeRange
    {
        public static bool Includes(byte requestCode, byte replyCode)
        {
            if (requestCode >= 0x60 && requestCode <= 0x7F)
                return replyCode == (byte)(0x20 | (requestCode & 0x1F));
            if (requestCode >= 0x50 && requestCode <= 0x5F)
                return replyCode == (byte)(0x30 | (requestCode & 0x0F));
            return false;
        }

        /// <summary>
        /// A successful reply with a code that answers the request.
        /// </summary>
        internal static bool IsSuccessReply(byte requestCode, byte[] reply)
        {
            if (reply == null || reply.Length < 2)
                return false;
            return (reply[0] & 0x80) != 0 && Includes(requestCode, reply[1]);
        }
    }
}
