using System;

namespace Torlara
{
  /// <summary>
  /// Dictates the Action taken after a video ad
  /// </summary>
  [Obsolete]
  internal enum VideoViewResult
  {
    /// <summary>
    /// No instruction to be performed
    /// </summary>
    SKIPPED = 0,

    /// <summary>
    /// The Success and only Success case
    /// Request a random redeemable incentive to be granted to the player
    /// </summary>
    COMPLETED = 1,

    /// <summary>
    /// If Error, Play Next Ad if any OR process any Server Ads if any
    /// </summary>
    ERROR = 2,

    /// <summary>
    /// If no video ad is available, Play Next Ad if any
    /// </summary>
    VIDEO_AD_NOT_READY = 3,

    /// <summary>
    /// If Platform is not supported (currently All) for using the video interface, Play Server Ads
    /// </summary>
    VIDEO_AD_NOT_SUPPORTED = 4
  }
}
