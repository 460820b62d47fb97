/*
 * Holds the keys of first-encounter tutorial moments. Each key is a "Tutorial_" string tied to a
 * screen opening or a game event. Names and values do not always match word for word, for example
 * `k_cardDetailsOpened` maps to "Tutorial_TapCard".
 */
using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class FirstEncountersIdentifiers
    {
        public static readonly string k_levelSelectionOpened = "Tutorial_LevelSelection";
        public static readonly string k_gameStarted = "Tutorial_StartGame";
        public static readonly string k_wellPlacedCard = "Tutorial_WellPlaced";
        public static readonly string k_wronglyPlacedCard = "Tutorial_WronglyPlaced";
        public static readonly string k_loseLife = "Tutorial_LoseLife";
        public static readonly string k_gameFinished = "Tutorial_LevelFinished";
        public static readonly string k_galleryOpened = "Tutorial_GalleryOpened";
        public static readonly string k_shopOpened = "Tutorial_ShopOpened";
        public static readonly string k_cardDetailsOpened = "Tutorial_TapCard";
        public static readonly string k_practiceOpened = "Tutorial_Practice";
    }
}
