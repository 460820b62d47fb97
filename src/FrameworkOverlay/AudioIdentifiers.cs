/*
 * Holds fixed string ids for the audio the game plays, grouped as music tracks, card sounds,
 * powerup and game-result cues, audio categories and the button click. Other code passes these ids
 * to the audio service, for example `PlaySFX(AudioIdentifiers.k_buttonPressed)`, so each string
 * must match the name of a clip the audio setup knows.
 */
using UnityEngine;
using UnityEngine.Audio;

using CoreFramework;

namespace FrameworkOverlay
{
    public class AudioIdentifiers
    {
        /// <summary>
        /// Several screens share one track. The menu, lobby, level selection and gallery all map to
        /// "MenuTheme", and both play modes map to "BattleTheme".
        /// </summary>
        public static readonly string k_musicMainMenu = "MenuTheme";
        public static readonly string k_musicLobby = "MenuTheme";
        public static readonly string k_musicLevelSelection = "MenuTheme";
        public static readonly string k_musicSinglePlayer = "BattleTheme";
        public static readonly string k_musicMultiPlayer = "BattleTheme";
        public static readonly string k_musicGallery = "MenuTheme";

		/// <summary>
		/// This is a `string.Format` pattern. For example, `string.Format(k_cardWinFormat, 3)`
		/// gives "Correct+3".
		/// </summary>
		public static readonly string k_cardWinFormat = "Correct+{0}";
		public static readonly string k_cardPlayedSuccess = "Correct";
		public static readonly string k_cardPlayedFail = "Incorrect";
		public static readonly string k_cardGrab = "CardGrab";
		public static readonly string k_cardDrop = "DropCardHand";
		public static readonly string k_cardFlips = "CardFlipOver";
		public static readonly string k_cardDraw = "Next";
		public static readonly string k_cardDitch = "CardDitch";
        public static readonly string k_cardSave = "CardIn";
        public static readonly string k_cardTease = "CardTease";
        public static readonly string k_cardReveal = "ValueRevealed";

		public static readonly string k_powerupUse = "PowerupUse";

		public static readonly string k_loseLife = "LoseLife";
		public static readonly string k_gameLost = "GameLost";
		public static readonly string k_gameWon = "YouWin";
		public static readonly string k_gameDraw = "Draw";
		public static readonly string k_newReward = "RewardReveal";
		public static readonly string k_revealReward = "RewardRevealCurrencyTurn";
		public static readonly string k_unlockLevel = "LevelUnlock";
        public static readonly string k_saveOrLose = "SaveOrLoseLife";

        /// <summary>
        /// These are category names, not clip ids. They separate music from sound effects.
        /// </summary>
        public static readonly string k_typeMusic = "Music";
        public static readonly string k_typeSFX = "SFX";
        
        public static readonly string k_buttonPressed = "ButtonPressed";
    }
}
