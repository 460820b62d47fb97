/*
 * Boots to the main menu, then checks two things. First, the overlay opens on a chosen page,
 * switches pages through the navigation bar, and on exit returns to the main menu and runs its
 * close callback. Second, the achievement service lists achievements in a fixed order and tracks
 * progress as events are logged.
 */
using System.Linq;
using CoreFramework;
using FrameworkOverlay;
using Xunit;

namespace Tests
{
	/// <summary>The overlay's pages and the achievements.</summary>
	public sealed class OverlayTests : GameTest
	{
		[Fact]
		public void OverlayShowsOnePageAtATimeAndHidesTheSpinnerWhenItIsReady()
		{
			Boot();
			bool closed = false;
			// The callback only flips the flag; the last assertion checks that leaving the overlay
			// ran it.
			OverlayLocalDirector.ShowOverlay(() => closed = true, PageType.Achievements);
			RunUntil(() => ActiveScene == "FrameworkOverlay");
			Run(2f);

			Assert.True(Find<AchievementsPageView>().gameObject.activeSelf);
			Assert.False(IsShown("GamesPage"));
			Assert.False(IsShown("loadingObject"));

			Press("NavigationBar.OnPageTapped", "Games");
			Assert.True(IsShown("GamesPage"));
			Assert.False(IsShown("AchievementsPage"));
			// The leaderboard is not displayed, so its icon ignores taps.
			Press("NavigationBar.OnPageTapped", "Leaderboard");
			Assert.True(IsShown("GamesPage"));

			Press("OverlayLocalDirector.OnExitOverlay");
			RunUntil(() => ActiveScene == "MainMenu");
			Assert.True(closed);
		}

		[Fact]
		public void AchievementsSortByGameThenIndexAndShowProgress()
		{
			Boot();
			var models = Service<AchievementService>().GetAchievements();
			Assert.Equal(new[] { "Tiles_FirstWin", "War_UnlockCard", "War_PerfectGame", "War_WinVersus" }, models.Select(m => m.m_achievementData.m_id));

			Service<AchievementService>().LogEvent("WinVersus");
			AchievementModel winVersus = Service<AchievementService>().GetAchievement(2);
			// One WinVersus event gives a third of the progress, so three events are needed; the
			// comparison uses three decimal places.
			Assert.Equal(1f / 3f, winVersus.GetProgressPercentage(), 3);
			// Logging five more goes past the target, yet the count stops at three, and progress
			// stops at full.
			Service<AchievementService>().LogEvent("WinVersus", 5);
			Assert.True(winVersus.m_unlocked);
			Assert.Equal(3, winVersus.m_currentRepetitions);
			Assert.Equal(1f, winVersus.GetProgressPercentage());
		}
	}
}
