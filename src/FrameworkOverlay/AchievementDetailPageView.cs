using CoreFramework;
using TMPro;
using UnityEngine;

namespace FrameworkOverlay
{
  /// <summary>
  /// One achievement: its title as its row on the achievements page shows it, the points it gives
  /// and the player's progress (100% once unlocked).
  /// </summary>
  public sealed class AchievementDetailPageView : PageView
  {
    private const string k_progressFormat = "{0}%";

    [SerializeField] private TextMeshProUGUI m_titleText = null;
    [SerializeField] private TextMeshProUGUI m_pointsText = null;
    [SerializeField] private TextMeshProUGUI m_progressText = null;

    public void ShowAchievement(AchievementModel achievement)
    {
      m_titleText.SafeText(GlobalDirector.Service<LocalisationService>().GetText("Achievements", achievement.m_achievementData.m_id));
      m_pointsText.SafeText(achievement.m_achievementData.m_rewardAmount.ToString());
      m_progressText.SafeText(string.Format(k_progressFormat, Mathf.FloorToInt(achievement.GetProgressPercentage() * 100f)));
    }
  }
}
