namespace BaseLonPackets
{
    /// <summary>
    /// Values are the protocol's service codes and are sent as-is.
    /// </summary>
    public enum ServiceType
    {
        ACKN = 0x00, // Service code ACKD - Service code for acknowledged
        UNACKD_RPT = 0x01,  // Service code UNACKD_RTP for unacknowledged repeated
        UNACKD = 0x02,      // Service code UNACKD for unacknowledged
        REQUEST = 0x03          // Service code REQUEST for challenge/response 
    };
}
