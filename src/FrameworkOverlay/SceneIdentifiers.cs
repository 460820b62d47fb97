/*
 * Gathers the scene name strings the game passes around, so every caller shares one spelling of
 * each name instead of repeating the literals.
 */
namespace FrameworkOverlay
{
    public class SceneIdentifiers
    {
		/// <summary>
		/// These are static readonly rather than const, so other assemblies read each value at run
		/// time instead of baking the literal in when they compile.
		/// </summary>
		public static readonly string k_mainMenu = "MainMenu";
		public static readonly string k_levelSP = "Level_SP";
		public static readonly string k_levelMP = "Level_MP";
        public static readonly string k_lobby = "MP_Lobby";
        public static readonly string k_cardDetails = "CardDetails";
        public static readonly string k_levelSelection = "Level_Selection";
        public static readonly string k_gallery = "Gallery";
        public static readonly string k_galleryDetails = "GalleryDetails";
        public static readonly string k_customise = "Customise";
        public static readonly string k_rewards = "Rewards";
        public static readonly string k_shop = "Shop";
        public static readonly string k_overlay = "FrameworkOverlay";
        public static readonly string k_startup = "Startup";
    }
}
