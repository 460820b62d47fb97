/*
 * A serializable holder for four ad identifier strings, each empty by default.
 */
using CoreFramework;
using System;

namespace FrameworkOverlay
{
  [Serializable]
  public sealed class AdsData
  {
    public string m_appID = string.Empty;
    public string m_bannerID = string.Empty;
    public string m_interstitialID = string.Empty;
    public string m_videoID = string.Empty;
  }
}
