/*
 * Drives one card-sorting round. Subclasses set the question type, the placed row (sorted by the
 * question's sort value and revealed), a shuffled player hand and a shuffled pool of extra cards,
 * then respond to drags and drops. CheckCardPlacement compares a dragged card's x position and
 * sort value with the placed row to find its drop index, the slots that keep the row ordered, and
 * the signed distance to the nearest such slot. The Resolve, Show, Reveal and Ditch steps chain
 * animations through callbacks and share m_placedCard, m_placedCardIndex, m_failDistance and
 * m_gameEnded. Until the game ends, the back button asks the player to confirm a forfeit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using CoreFramework;
using FrameworkOverlay;
using Random = System.Random;
using Math = System.Math;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace War
{
    public abstract class LevelController : SceneController
    {
        protected bool m_firstCard = true;
        protected LocalisationService m_localisationService;
        protected AchievementService m_achievementService;
        protected PopupService m_popupService;
        protected CardFactory m_cardFactory;
        protected CardDataLoader m_cardLoader;
        protected GameProgressService m_gameProgressService;
        protected AttributionService m_attributionService;
        protected MetricsService m_metricsService;
        protected SortDataType m_questionType;
        protected PlacedCardsController m_placedCardsController;
        protected PlayerHandController m_playerHandController;
        protected CardController m_placedCard;
        protected Coroutine m_coroutine;
        /// <summary>
        /// Optional card whose localised name is shown alongside the question.
        /// </summary>
        protected CardData m_referencePoint;
        /// <summary>
        /// Pool that DitchCard deals from one card at a time; InitialiseExtraCards assigns the
        /// caller's list itself, not a copy.
        /// </summary>
        protected List<CardData> m_extraCards = new List<CardData>();
        protected int m_placedCardIndex = 0;
        /// <summary>
        /// Absolute distance from the last misplaced card to its nearest valid slot; ShowMistake
        /// uses it to choose the feedback text.
        /// </summary>
        protected int m_failDistance = 0;
        protected bool m_gameEnded;
        protected bool m_mistaking;

        private LevelView m_levelView;


        public LevelController(LocalDirector localDirector, LevelView levelView) : base(localDirector, levelView)
        {
            m_levelView = levelView;
            m_popupService = GlobalDirector.Service<PopupService>();
            m_achievementService = GlobalDirector.Service<AchievementService>();
            m_localisationService = GlobalDirector.Service<LocalisationService>();
            m_attributionService = GlobalDirector.Service<AttributionService>();
            m_metricsService = GlobalDirector.Service<MetricsService>();
            m_gameProgressService = GlobalDirector.Service<GameProgressService>();
            m_cardFactory = localDirector.GetFactory<CardFactory>();
            m_cardLoader = GlobalDirector.Service<MetadataService>().GetLoader<CardData>() as CardDataLoader;
       }

        public PlacedCardsController PlacedCardsController
        {
            get { return m_placedCardsController; }
        }
        
        public override void OnDispose()
        {
            m_coroutine.Stop();
            
            base.OnDispose();
        }
        

        #region Back Button Handling

        protected override void OnBackButtonRequest()
        {
            // Ignored while any popup is shown. After the game has ended, the base handler runs
            // directly; before that, it runs only if the player confirms the forfeit popup.
            if (!m_popupService.HasPopupDisplayed())
            {
                if (m_gameEnded)
                {
                    base.OnBackButtonRequest();
                }
                else
                {
                    var popupView = m_popupService.QueuePopup(PopupIdentifiers.k_popupQuestion) as PopupYesNoView;
                    popupView.SetLocalisedHeaderText("ForfeitHeader");
                    popupView.SetLocalisedBodyText("ForfeitBody");
                    popupView.SetLocalisedConfirmButtonText("ForfeitConfirmButton");
                    popupView.SetLocalisedCancelButtonText("ForfeitCancelButton");
                    popupView.OnPopupDecided += delegate(bool confirmed)
                    {
                        if (confirmed)
                        {
                            base.OnBackButtonRequest();
                        }
                    };
                }
            }
        }

        #endregion Back Button Handling
        
        
        /// <summary>
        /// Call before InitialisePlacedCards and InitialisePlayerHand, which both read
        /// m_questionType.
        /// </summary>
        protected void SetQuestion(SortDataType questionType)
        {
            m_questionType = questionType;

            // Without a reference card, the question is shown without a name.
            if (m_referencePoint != null)
            {
                string referenceName = m_localisationService.GetText("Names", m_referencePoint.m_id);
                m_levelView.SetQuestion(questionType, referenceName);
            }
            else
            {
                m_levelView.SetQuestion(questionType);
            }
        }
        
        
        protected void InitialisePlayerHand(List<CardData> playerHand)
        {
            List<CardController> cardControllers = new List<CardController>();
            // Shuffles the caller's list in place.
            playerHand.Shuffle();
            foreach (CardData cardData in playerHand)
            {
                CardController cardController = m_cardFactory.CreateGameCard(cardData);
                m_levelView.AddCardListener(cardController.m_cardView);
                cardControllers.Add(cardController);
            }
            m_playerHandController = new PlayerHandController(m_localDirector, m_levelView.m_playerHandView, cardControllers);
            m_playerHandController.SetQuestionType(m_questionType);
        }

        protected void InitialisePlacedCards(List<CardData> placedCards)
        {
            List<CardController> cardControllers = new List<CardController>();
            
            // sort order ensures card is "in the correct position" in relation to other cards in deck.
            placedCards = placedCards.OrderBy(card => card.m_sortData[m_questionType]).ToList();

            foreach (CardData cardData in placedCards)
            {
                CardController cardController = m_cardFactory.CreateGameCard(cardData);
                m_levelView.AddCardListener(cardController.m_cardView);
                cardControllers.Add(cardController);
                // Placed cards start with their value shown, since they form the ordered row the
                // player sorts against.
                cardController.RevealValue(m_questionType);
            }
            m_placedCardsController = new PlacedCardsController(m_localDirector, m_levelView.m_placedCardsView, cardControllers);
        }
        
        protected void InitialiseExtraCards(List<CardData> extraCards)
        {
            m_extraCards = extraCards;
            // Shuffles in place, so the caller's list is reordered too.
            m_extraCards.Shuffle();
        }

        
        
        

        protected void OnCardMoved(CardController cardController, bool inDropArea)
        {
            // While the card hovers, the row is told which index it would take, using the same
            // x-position rule as CheckCardPlacement.
            if (inDropArea)
            {
                CardPlacement cardPlacement = CheckCardPlacement(cardController);
                m_placedCardsController.OnCardHovers(cardPlacement.m_index, cardController.m_cardView.transform.position);
            }
            else
            {
                m_placedCardsController.OnCardDroppedOutside();
            }
        }

        protected void OnCardDropped(CardController cardController, bool inDropArea)
        {
            if (inDropArea)
            {
                // Only records the dropped card; resolving its placement is left to the caller.
                m_placedCard = cardController;
            }
            else
            {
                m_placedCardsController.OnCardDroppedOutside();
            }
        }

        
        /// <summary>
        /// Inserts the card at the computed index and hides it. It then focuses the row on that
        /// slot, plays the appear animation and resolves, passing true to the callback only when
        /// well placed.
        /// </summary>
        protected void ResolveAndAddCard(CardPlacement cardPlacement, Action<bool> callback)
        {
            m_placedCardsController.AddPlacedCard(cardPlacement.m_index, cardPlacement.m_cardController);
            cardPlacement.m_cardController.m_cardView.PlayHidden();
            m_placedCardsController.FocusOnCard(cardPlacement.m_index, delegate
            {
                cardPlacement.m_cardController.m_cardView.PlayAppear(delegate
                {
                    ResolvePlacedCard(cardPlacement, callback);
                });
            }); 
        }
        
        /// <summary>
        /// Like ResolveAndAddCard but without the hide and appear animations. On success it shows
        /// the localised success text before calling back true; on failure it calls back false at
        /// once.
        /// </summary>
        protected void ResolvePlacedCardWithFeedback(CardPlacement cardPlacement, Action<bool> callback)
        {
            m_placedCardsController.AddPlacedCard(cardPlacement.m_index, cardPlacement.m_cardController);
            m_placedCardsController.FocusOnCard(cardPlacement.m_index, delegate
            {
                ResolvePlacedCard(cardPlacement, delegate(bool wellPlaced)
               {
                   if (wellPlaced)
                   {
                       string feedback = m_localisationService.GetGameText("PlacedCardSuccess");
                       m_levelView.ShowFeedbackText(feedback, delegate
                       {
                           callback.SafeInvoke(true);
                       });
                   }
                   else
                   {
                       callback.SafeInvoke(false);
                   }
               });
            });
        }

        protected void ResolvePlacedCard(CardPlacement cardPlacement, Action<bool> callback)
        {
            // The tease animation always plays first. A well-placed card reveals its value, plays
            // the well-placed animation and reports true. Otherwise the absolute distance is
            // stored for ShowMistake and false is reported without revealing the value.
            cardPlacement.m_cardController.TeaseValue(delegate
            {
                if (cardPlacement.m_wellPlaced)
                {
                    cardPlacement.m_cardController.RevealValue(m_questionType, delegate
                    {
                        cardPlacement.m_cardController.TriggerWellPlaced(delegate
                        {
                            callback.SafeInvoke(true);
                        });
                    });
                }
                else
                {
                    m_failDistance = Math.Abs(cardPlacement.m_distance);
                    callback.SafeInvoke(false);
                }
            });
        }

        protected void ShowMistake(Action callback)
        {
            // Marks the mistake as in progress so OnCardSelected stops treating the misplaced card
            // as placed.
            m_mistaking = true;
            m_placedCard.m_cardView.PlayWronglyPlaced(delegate
            {
                // Tries a distance-specific key first, e.g. distance 2 gives "PlacedCardFail2". It
                // falls back to the generic "PlacedCardFail" when the Game table lacks that key.
                string feedback = "PlacedCardFail" + m_failDistance;
                if (m_localisationService.HasText("Game", feedback))
                {
                    feedback = m_localisationService.GetGameText(feedback);
                }
                else
                {
                    feedback = m_localisationService.GetGameText("PlacedCardFail");
                }
             
                m_levelView.ShowFeedbackText(feedback, delegate
                {
                    callback.SafeInvoke();
                });
            });
        }
        
        protected void RevealMistakenValue(Action callback)
        {
            // Focuses the row on the slot at m_placedCardIndex before revealing the misplaced
            // card's true value.
            m_placedCardsController.FocusOnCard(m_placedCardIndex, delegate
            {
                m_placedCard.RevealValue(m_questionType, delegate
                {
                    callback.SafeInvoke();
                });
            });
        }
        
        /// <summary>
        /// Removes the misplaced card from the row. If extra cards remain, it shows "NewCard"
        /// feedback, deals a random extra card into the hand and reports true. Otherwise it reports
        /// false, leaving the caller to decide the outcome.
        /// </summary>
        protected void DitchCard(Action<bool> callback)
        {
            m_placedCardsController.FocusOnCard(m_placedCardIndex, delegate
            {
                m_placedCardsController.RemovePlacedCard(m_placedCard, delegate
                {
                    if (m_extraCards.Count > 0)
                    {
                        string feedback = m_localisationService.GetGameText("NewCard");
                        m_levelView.ShowFeedbackText(feedback, delegate
                        {
                            m_levelView.HideFeedbackText();
                            CardController cardController = m_cardFactory.CreateGameCard(m_extraCards.ExtractRandom());
                            m_levelView.AddCardListener(cardController.m_cardView);
                            m_playerHandController.AddCard(cardController, delegate
                            {
                                callback.SafeInvoke(true);
                            });
                        });
                    }
                    else
                    {
                        callback.SafeInvoke(false);
                    }
                });
            });
        }

        protected void ShowCardTrivia()
        {
            m_playerHandController.ShowTrivia(m_questionType, m_placedCard.m_cardData);
        }
        
        protected void HideCardTrivia()
        {
            m_playerHandController.ClearTrivia();
        }
        
        protected void ShowWinning(Action callback)
        {
            // Set first so the back button stops asking for confirmation during the ending
            // animations.
            m_gameEnded = true;
            m_placedCardsController.OnGameWon(delegate
            {
                m_audioService.PlaySFX(AudioIdentifiers.k_gameWon);
                m_levelView.ShowWinning(delegate
                {
                    callback.SafeInvoke();
                });
            });
        }
        /// <summary>
        /// Same sequence as ShowWinning, ending on the perfect view instead.
        /// </summary>
        protected void ShowPerfect(Action callback)
        {
            m_gameEnded = true;
            m_placedCardsController.OnGameWon(delegate
            {
                m_audioService.PlaySFX(AudioIdentifiers.k_gameWon);
                m_levelView.ShowPerfect(delegate
                {
                    callback.SafeInvoke();
                });
            });
        }
        
        /// <summary>
        /// Detaches the hand cards one at a time, then plays the row's OnGameWon animation (the
        /// same one used for a win), the loss sound and the losing view.
        /// </summary>
        protected void ShowLosing(Action callback)
        {
            m_gameEnded = true;
            GlobalDirector.ExecuteCoroutine(StaggerLoseHand(delegate
            {
                m_placedCardsController.OnGameWon(delegate
                {
                    m_audioService.PlaySFX(AudioIdentifiers.k_gameLost);
                    m_levelView.ShowLosing(delegate
                    {
                        callback.SafeInvoke();
                    });
                });
            }));
        }

        /// <summary>
        /// Unlike ShowLosing, the draw view plays first and the hand is detached afterwards.
        /// </summary>
        protected void ShowDraw(Action callback)
        {
            m_gameEnded = true;

            m_audioService.PlaySFX(AudioIdentifiers.k_gameDraw);
            m_levelView.ShowDraw(delegate
            {
                GlobalDirector.ExecuteCoroutine(StaggerLoseHand(delegate
                {
                    callback.SafeInvoke();
                }));
            });
        }

        protected IEnumerator StaggerLoseHand(Action callback)
        {
            foreach (KeyValuePair<int, CardView> cardView in m_playerHandController.m_playerHandView.CardViews)
            {
                cardView.Value.PlayDetach(null);
                // A 0.2 s gap per card, so a hand of 5 reaches the callback after about 1 s.
                yield return new WaitForSeconds(0.2f);
            }

            callback.SafeInvoke();
        }
        
        protected CardPlacement CheckCardPlacement(CardController cardController)
        {
            // Defaults assume a drop at the end of the row: index and distance both equal the
            // placed count until the loops below refine them.
            CardPlacement cardPlacement = new CardPlacement
            {
                m_cardController = cardController, 
                m_index = m_placedCardsController.PlacedCards.Count,
                m_distance = m_placedCardsController.PlacedCards.Count,
                m_validPlacements = new List<int>(),
                m_wellPlaced = true
            };
            
            float cardX = cardController.m_cardView.transform.position.x;
            long cardValue = cardController.m_cardData.m_sortData[m_questionType];
            
            bool found = false;
            long prevValue = long.MinValue;
            for (int i = 0; i < m_placedCardsController.PlacedCards.Count; i++)
            {
                CardController card = m_placedCardsController.PlacedCards[i];

                float x = card.m_cardView.transform.position.x;
                
                long value = card.m_cardData.m_sortData[m_questionType];
                // Slot i, just before placed card i, is valid when the card's value lies between
                // its left neighbour and card i, inclusive. Because prevValue starts at
                // long.MinValue, slot 0 only needs cardValue <= the first value.
                if (prevValue <= cardValue && cardValue <= value)
                {
                    cardPlacement.m_validPlacements.AddUnique(i);
                }
                prevValue = value;

                // The drop index is the first placed card lying to the right of the dragged card's
                // x position.
                if (!found && cardX < x)
                {
                    cardPlacement.m_index = i;
                    found = true;
                } 
            }
            
            // The end slot is valid when the card is not smaller than the last value. With an
            // empty row, prevValue is still long.MinValue, so slot 0 is valid.
            if (prevValue <= cardValue)
            {
                cardPlacement.m_validPlacements.AddUnique(m_placedCardsController.PlacedCards.Count);
            }
            
            // is the player's intended player location within the valid placements?
            cardPlacement.m_wellPlaced = cardPlacement.m_validPlacements.Contains(cardPlacement.m_index);
            
            // determine distance between best possible placement. good for feedback.
            foreach (int validPlacement in cardPlacement.m_validPlacements)
            {
                // Signed offset, kept only when strictly nearer. For example, values 10, 20, 30
                // and card value 25 dropped at index 0 give valid slots {2}, distance 2 and not
                // well placed. Equal values widen the range: with 10, 20, 20 and card 20, the
                // valid slots are {1, 2, 3}.
                int distance = validPlacement - cardPlacement.m_index;
                if (Math.Abs(distance) < Math.Abs(cardPlacement.m_distance))
                {
                    cardPlacement.m_distance = distance;
                }
            }

            return cardPlacement;
        }
       
        
        /// <summary>
        /// Opens the card details scene additively, passing its settings through static fields on
        /// CardDetailsLocalDirector.
        /// </summary>
        protected void OnCardSelected(CardView cardView)
        {
            // is the picked up card a placed card?
            bool isPlacedCard = false;
            SortDataType sortData = SortDataType.Unspecified;
            // While a mistake is shown, selecting the misplaced card skips the row search, so its
            // details open without stats and with an unspecified sort type.
            if (m_placedCard == null || m_placedCard.m_cardView != cardView || !m_mistaking)
            {
                foreach (CardController placedCard in m_placedCardsController.PlacedCards)
                {
                    if (placedCard.m_cardView == cardView)
                    {
                        isPlacedCard = true;
                        sortData = m_questionType;
                        break;
                    }
                }
            }
            
            // show card details
            CardDetailsLocalDirector.s_showStats = isPlacedCard;
            CardDetailsLocalDirector.s_triviaSortData = sortData;
            CardDetailsLocalDirector.s_cardID = cardView.name;
            m_sceneService.LoadSceneAdditively(SceneIdentifiers.k_cardDetails);
        }
        
        
        /// <summary>
        /// Result of CheckCardPlacement, carrying the card, its drop index and its validity.
        /// </summary>
        protected struct CardPlacement
        {
            public CardController m_cardController;
            public int m_index;
            /// <summary>
            /// Signed offset from m_index to the nearest valid slot; a positive value means the
            /// correct slot lies further right.
            /// </summary>
            public int m_distance;
            public List<int> m_validPlacements;
            public bool m_wellPlaced;
        }

    }
}
