/*
 * String constants used as localised text keys, grouped by the screens that use them. Most values
 * repeat the constant name without its prefix, but a few differ. The gallery, for example, builds
 * its popup for finding a missing card from three of these keys.
 */
namespace War
{
    public sealed class GameTextIdentifiers
    {
        public const string k_categoryNames = "Names";
        /// <summary>
        /// A composite format string, not a key: formatting it with 3 gives x3.
        /// </summary>
        public const string k_amountFormat = "x{0}";
        
        // ---------------------------------
        // Gameplay
        public const string k_creditDisplay = "CreditDisplay";
        public const string k_placedCardSuccess = "PlacedCardSuccess";
        public const string k_placedCardFail = "PlacedCardFail";
        public const string k_newCard = "NewCard";
        
        public const string k_cannotAffordHeader = "CannotAffordHeader";
        public const string k_cannotAffordBodyFormat = "CannotAffordBodyFormat";
        public const string k_noPossibleRewardHeader = "NoPossibleRewardHeader";
        public const string k_noPossibleRewardBody = "NoPossibleRewardBody";
        public const string k_confirmPurchaseHeader = "ConfirmPurchaseHeader";
        public const string k_confirmPurchaseBody = "ConfirmPurchaseBody";
        public const string k_purchaseHeader = "PurchaseHeader";
        public const string k_purchaseBody = "PurchaseBody";

        public const string k_newCity = "NewCity";
        public const string k_newCountry = "NewCountry";
        public const string k_newTerritory = "NewTerritory";
        public const string k_newCurrency = "NewCurrency";
        
        public const string k_confirmButton = "ConfirmButton";
        public const string k_nextButton = "NextButton";

        /// <summary>
        /// Plain words rather than key-style values.
        /// </summary>
        public const string k_purchaseTypeCover = "Cover";
        public const string k_purchaseTypeBooster = "Booster";
        /// <summary>
        /// Header of the popup shown when a placeholder card is tapped in the gallery.
        /// </summary>
        public const string k_getCardHeader = "GetCardHeader";
        /// <summary>
        /// Body used when no level lists the card as a reward.
        /// </summary>
        public const string k_getCardInBooster = "GetCardInBooster";
        /// <summary>
        /// Body given the one-based number of the first level that rewards the card.
        /// </summary>
        public const string k_getCardInLevel = "GetCardInLevel";
        
        public const string k_outOfPowerupHeader = "OutOfPowerupHeader";
        public const string k_cancelPowerupButton = "CancelPowerupButton";
        public const string k_watchPowerupVideoBody = "WatchPowerupVideoBody";
        public const string k_watchButton = "WatchButton";
        public const string k_purchasePowerupBody = "PurchasePowerupBody";
        public const string k_purchasePowerupButton = "PurchasePowerupButton";
        
        public const string k_forfeitHeader = "ForfeitHeader";
        public const string k_forfeitBody = "ForfeitBody";
        public const string k_forfeitConfirmButton = "ForfeitConfirmButton";
        public const string k_forfeitCancelButton = "ForfeitCancelButton";

        /// <summary>
        /// These values drop the lobby part of the constant name, e.g. ChallengeSearch, so search
        /// for the value when tracing a key.
        /// </summary>
        public const string k_lobbyChallengeSearch = "ChallengeSearch";
        public const string k_lobbyFriendSearch = "FriendSearch";
        public const string k_lobbyFriendFound = "FriendFound";
        public const string k_lobbySearch = "LobbySearch";
        public const string k_lobbyFound = "LobbyFound";
        
        public const string k_noChallengeHeader = "NoChallengeHeader";
        public const string k_noChallengeBody = "NoChallengeBody";
        
        public const string k_boosterInfoHeader = "BoosterInfoHeader";
        
        public const string k_levelSelectionHintUnlock = "LevelSelectionHintUnlock";
        public const string k_levelSelectionHintPlay = "LevelSelectionHintPlay";
        public const string k_levelSelectionHintReplay = "LevelSelectionHintReplay";
        public const string k_notEnoughCardsHeader = "NotEnoughCardsHeader";
        public const string k_notEnoughCardsBodyFormat = "NotEnoughCardsBodyFormat";

        public const string k_mpWaitFor = "MPWaitFor";
        public const string k_mpLastChanceOpponent = "MPLastChanceOpponent";
        public const string k_mpYourTurn = "MPYourTurn";
        public const string k_mpLastChance = "MPLastChance";
        public const string k_mpTimeOut = "MPTimeOut";
        public const string k_mpDisconnected = "MPDisconnected";
        public const string k_mpOpponentDisconnected = "MPOpponentDisconnected";

        public const string k_lastCardPlaced = "LastCardPlaced";
        public const string k_lastOpponentCardPlaced = "LastOpponentCardPlaced";

        public const string k_equipCoverBody = "EquipCoverBody";
        public const string k_equipCoverHeader = "EquipCoverHeader";

        public const string k_videoRewardHeader = "VideoRewardHeader";
        public const string k_videoRewardBodyFormat = "VideoRewardBodyFormat";
    }
}
