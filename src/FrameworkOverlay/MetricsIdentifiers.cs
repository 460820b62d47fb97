/*
 * Holds fixed string names used for metrics. They cover event names, format patterns that take a
 * level number or shop item, source labels, event type categories and acquisition channel labels.
 */
namespace FrameworkOverlay
{
	public class MetricsIdentifiers
	{
		/// <summary>
		/// The `{0}` placeholder is filled with `string.Format`. For example, level 4 gives
		/// "UnlockedLevel4".
		/// </summary>
		public static readonly string k_unlockedLevelFormat = "UnlockedLevel{0}";
		public static readonly string k_finishedLevelFormat = "FinishedLevel{0}";
		public static readonly string k_playedMP = "PlayedMP";
		public static readonly string k_powerupSave = "PowerupSave";
		public static readonly string k_shopBoughtFormat = "ShopBuy{0}";
        public static readonly string k_saveCard = "Save";
		public static readonly string k_multiplayer = "Multiplayer";
		public static readonly string k_singlePlayer = "Singleplayer";
		public static readonly string k_video = "Video";
        public static readonly string k_shopAd = "ShopAd";
		public static readonly string k_typeAchievement = "Achievement";
		public static readonly string k_typeConversion = "Conversion";
		public static readonly string k_typeGameplay = "Gameplay";
		public static readonly string k_typePurchase = "Purchase";
		public static readonly string k_typeReward = "Reward";
		public static readonly string k_playerCrossPromoPlay = "player_crossPromo_play";
		public static readonly string k_finishedTutorial = "TutorialDone";
		public static readonly string k_acquisitionAdWords = "AdWords";
		public static readonly string k_acquisitionAppLike = "AppLike";
		public static readonly string k_acquisitionFacebook = "Facebook";
	}
}
