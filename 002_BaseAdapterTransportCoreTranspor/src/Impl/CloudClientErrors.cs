/*
 * Defines numbered result codes for cloud client operations, pairing each with a localization key
 * through DescriptionLocAttribute so a translated description can be looked up for any code.
 */
using Localization.Attributes;

namespace BaseAdapterTransport.Core.Transport.Impl
{
    /// <summary>
    /// Values are set explicitly from 0 to 11 without gaps, so each code keeps its number if
    /// members are reordered.
    /// </summary>
    public enum CloudClientErrors
    {
        /// <summary>
        /// Ok is 0, the enum's default value, so an unassigned field reads as Ok.
        /// </summary>
        [DescriptionLocAttribute("@+TR.CloudErr.Ok")]
        Ok = 0,
        [DescriptionLocAttribute("@+TR.CloudErr.ConnectBefore")]
        ConnectBefore = 1,
        [DescriptionLocAttribute("@+TR.CloudErr.CloseProxyBefore")]
        CloseProxyBefore = 2,
        [DescriptionLocAttribute("@+TR.CloudErr.CreateProxyBefore")]
        CreateProxyBefore = 3,
        [DescriptionLocAttribute("@+TR.CloudErr.ClientOffline")]
        ClientOffline = 4,
        [DescriptionLocAttribute("@+TR.CloudErr.Timeout")]
        Timeout = 5,
        [DescriptionLocAttribute("@+TR.CloudErr.Busy")]
        Busy = 6,
        [DescriptionLocAttribute("@+TR.CloudErr.SendProxyDataError")]
        SendProxyDataError = 7,
        [DescriptionLocAttribute("@+TR.CloudErr.HandlerError")]
        HandlerError = 8,
        [DescriptionLocAttribute("@+TR.CloudErr.InternalError")]
        InternalError = 9,
        [DescriptionLocAttribute("@+TR.CloudErr.Closed")]
        Closed = 10,
        [DescriptionLocAttribute("@+TR.CloudErr.UnknownError")]
        UnknownError = 11,
    }
}
