/*
 * Public enums that callers use sit next to internal copies with the same members in the same
 * order, and the native declarations take the internal copies as parameter and return types.
 */
namespace EvleLin
{
    public enum Language { Chinese, English, Korean }
    /// <summary>
    /// The tests expect an out-of-range OSDOperator to reach the native call as 2, while the other
    /// steering enums fall back to 0.
    /// </summary>
    public enum OSDOperator { FollowSEI, FullOn, HalfOn, FullOff }
    public enum ScrewSlantCorrectionType { FollowSEI, On, Off }
    public enum ViewAngleControlType { ViewAngleAdd, ViewAngleSub, ViewAngleStop }
    // how metadata is carried in the stream
    public enum MetaDataAssemblyType { SEI, KLV }
    // where metadata comes from
    public enum MetaDataProviderType { Stream, GroundControl }
    public enum RtspTransport { UDP, TCP }
    public enum CoordDisplayModel { WGS84, CGCS2000 }
    public enum GunTargetDisplayModel { Off, On }
    /// <summary>
    /// Success is 0, so a default ErrorCode reads as success.
    /// </summary>
    public enum ErrorCode { Success, OpenInputFailed, OpenOutputFailed, StreamError }

    // the native SDK's own enums
    internal enum SYDAZOLanguage { Chinese, English, Korean }
    internal enum JAVOSDOperator { FollowSEI, FullOn, HalfOn, FullOff }
    internal enum SYDAZOScrewSlantCorrectionType { FollowSEI, On, Off }
    internal enum SYDAZOViewAngleControlType { ViewAngleAdd, ViewAngleSub, ViewAngleStop }
    internal enum SYDAZOMetaDataAssemblyType { SEI, KLV }
    internal enum SYDAZOMetaDataProviderType { Stream, GroundControl }
}
