/*
 * Shows the player's hand. Each card view sits in one of a fixed set of holder transforms, tracked
 * by holder index, plus one separate top card that is revealed face up and can be dragged. A
 * card's drag callbacks are subscribed when it is added or promoted, then forwarded as
 * OnCardStartMoving, OnCardMoved and OnCardDropped. m_draggedCard lets only one card drive those
 * events at a time. Returning cards are tweened to zero local position and rotation. The reveal
 * steps are animator clips or a staggered coroutine that ends in a callback.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using CoreFramework;
using DG.Tweening;

namespace War
{
    public sealed class PlayerHandView : MonoBehaviour
    {
        public event System.Action<CardView> OnCardStartMoving = null;
        public event System.Action<CardView> OnCardMoved = null;
        public event System.Action<CardView> OnCardDropped = null;

        private const string k_showTextAnimation = "ShowText";
        private const string k_hideTextAnimation = "HideText";
        private const string k_animationDisplayHand = "DisplayHand";
        private const string k_lastCardAnimation = "Reveal";

        [SerializeField]
        private Transform m_topCardHolder = null;

        [SerializeField]
        private List<Transform> m_cardHolders = null;

        [SerializeField]
        private RectTransform m_dropArea = null;

        [SerializeField]
        private Animator m_adviceText = null;

        [SerializeField]
        private TriviaView m_triviaView = null;

        [SerializeField]
        private Animator m_animator = null;

        [SerializeField]
        private Animator m_lastCardAnimator = null;

        [SerializeField]
        private float k_cardMoveTime = 0.5f;

        [SerializeField]
        private Ease k_cardMoveEase = Ease.OutBack;

        /// <summary>
        /// Maps holder index to the card view parented under that holder. The top card is kept out
        /// of this map.
        /// </summary>
        private Dictionary<int, CardView> m_cardViews = new Dictionary<int, CardView>();
        
        private CardView m_topCard = null;
        private CardView m_draggedCard = null;

        private Sequence m_returnCardSequence = null;

        private Coroutine m_revealHandCoroutine = null;

        public RectTransform DropArea { get { return m_dropArea; } }
        public TriviaView TriviaView { get { return m_triviaView; } }
        public CardView TopCard { get { return m_topCard; } }
        public Dictionary<int, CardView> CardViews { get { return m_cardViews; } }

        private void OnDestroy()
        {
            m_revealHandCoroutine.Stop();
            // Detaching the top card also removes this view's handlers from it.
            DetachTopCard();
        }

        public void Initialise()
        {
            if (m_topCardHolder != null)
            {
                // Clears anything left under the top card holder before play starts.
                m_topCardHolder.DestroyChildren();
            }
        }

        public void PlayDisplayHand(System.Action callback = null)
        {
            m_animator.PlayAnimation(k_animationDisplayHand, callback);
        }

        public void PlayLastCard(System.Action callback = null)
        {
            m_lastCardAnimator.PlayAnimation(k_lastCardAnimation, callback);
        }

        public void AddCard(CardView cardView, System.Action callback)
        {
            cardView.ShowCoverImmediate();
            // The cover is shown before the add-to-hand animation, so the card enters face down.
            AddCardImmediate(cardView);
            cardView.PlayAddToHand(callback);
        }

        public void AddCardImmediate(CardView cardView)
        {
            // If every holder is taken, the card is neither stored nor reparented, but its
            // handlers are still subscribed.
            AddCardToHolder(cardView);
            cardView.RefreshScale();

            cardView.OnStartMoving += OnStartMoved;
            cardView.OnMoving += OnMoved;
            cardView.OnEndMoving += OnDropped;
        }

        public void DetachCard(CardView cardView)
        {
            if (cardView != null)
            {
                cardView.OnStartMoving -= OnStartMoved;
                cardView.OnMoving -= OnMoved;
                cardView.OnEndMoving -= OnDropped;

                cardView.AllowDrag(false);

                foreach (var pair in m_cardViews)
                {
                    if (pair.Value == cardView)
                    {
                        m_cardViews.Remove(pair.Key);
                        // The loop stops right after the removal, because continuing to enumerate
                        // a dictionary after changing it would throw.
                        break;
                    }
                }
            }

            // The top card is not in m_cardViews, so this check is what detaches it.
            if (cardView == m_topCard)
            {
                m_topCard = null;
            }
        }

        public void DetachTopCard()
        {
            DetachCard(m_topCard);
        }

        public CardView GetFirstCard()
        {
            CardView cardView = null;

            // Scans holder indices from 0 upward and returns the first occupied one, or null when
            // no holder has a card.
            for (int i = 0; i < m_cardHolders.Count; ++i)
            {
                if (m_cardViews.ContainsKey(i))
                {
                    cardView = m_cardViews[i];
                    break;
                }
            }

            return cardView;
        }

        /// <summary>
        /// Drag on the new top card stays off until its reveal has finished.
        /// </summary>
        public void SetTopCard(CardView cardView, System.Action callback)
        {
            // 1) Remove from list
            foreach (var pair in m_cardViews)
            {
                if (pair.Value == cardView)
                {
                    m_cardViews.Remove(pair.Key);
                    break;
                }
            }

            // 2) Set as top card
            m_topCard = cardView;
            // SetParent without a second argument keeps the world position, so the later return
            // tween moves the card visibly from its old holder into the top holder.
            m_topCard.transform.SetParent(m_topCardHolder);

            // Cards added through AddCardImmediate already have these handlers, so they are removed
            // first to keep one subscription.
            m_topCard.OnStartMoving -= OnStartMoved;
            m_topCard.OnMoving -= OnMoved;
            m_topCard.OnEndMoving -= OnDropped;
            m_topCard.OnStartMoving += OnStartMoved;
            m_topCard.OnMoving += OnMoved;
            m_topCard.OnEndMoving += OnDropped;

            cardView.RefreshScale();

            // 3) Reveal
            RevealTopCard(() =>
            {
                m_topCard.AllowDrag(true);
                callback.SafeInvoke();
            });
        }

        public void SetNextTopCard(CardView cardView, System.Action callback)
        {
            // The old top card loses its handlers and drag before the new one is promoted.
            DetachTopCard();
            SetTopCard(cardView, callback);
        }

        public void ReturnDraggedCard(System.Action callback = null)
        {
            ReturnCard(m_draggedCard, callback);
            // Clearing the dragged card lets OnStartMoved accept the next drag.
            m_draggedCard = null;
        }

        public void ReturnCard(CardView cardView, System.Action callback = null)
        {
            if (cardView != null)
            {
                m_returnCardSequence = DOTween.Sequence();
                // Both tweens start at time 0 of the sequence, so position and rotation settle
                // together. With the default fields this takes 0.5 seconds with an OutBack ease.
                m_returnCardSequence.Append(cardView.transform.DOLocalMove(Vector3.zero, k_cardMoveTime).SetEase(k_cardMoveEase));
                m_returnCardSequence.Insert(0, cardView.transform.DORotate(Vector3.zero, k_cardMoveTime).SetEase(k_cardMoveEase));
                m_returnCardSequence.OnComplete(() =>
                {
                    // Cards can come back to us late, so be safe
                    if (cardView == m_topCard)
                    {
                        cardView.PlayDragIdle();
                    }
                    callback.SafeInvoke();
                });
                m_returnCardSequence.Play();
            }
            else
            {
                // A null card still lets the caller's flow continue.
                callback.SafeInvoke();
            }
        }

        public void RevealHand(System.Action callback)
        {
            m_revealHandCoroutine = GlobalDirector.ExecuteCoroutine(
            StaggerRevealHand(() =>
            {
                callback.SafeInvoke();
            }));
        }

        /// <summary>
        /// The card is turned face up only after its return tween, so callback runs after both the
        /// tween and ShowFront finish.
        /// </summary>
        private void RevealTopCard(System.Action callback)
        {
            if (m_adviceText != null)
            {
                m_adviceText.gameObject.SetActive(true);
                m_adviceText.PlayAnimation(k_showTextAnimation);
            }

            if (m_topCard != null)
            {
                ReturnCard(m_topCard, () =>
                {
                    m_topCard.ShowFront(callback);
                });
            }
            else
            {
                callback.SafeInvoke();
            }
        }

        private IEnumerator<WaitForSeconds> StaggerRevealHand(System.Action callback)
        {
            foreach(var cardView in m_cardViews)
            {
                cardView.Value.ShowFront();
                // Each card is turned face up 0.2 seconds after the previous one, and callback
                // runs after the last wait.
                yield return new WaitForSeconds(0.2f);
            }

            callback.SafeInvoke();
        }

        /// <summary>
        /// Uses the lowest free holder index, so holders emptied by detaching are refilled first.
        /// </summary>
        private void AddCardToHolder(CardView cardView)
        {
            // Just find the next empty holder
            for (int i = 0; i < m_cardHolders.Count; ++i)
            {
                if (!m_cardViews.ContainsKey(i))
                {
                    m_cardViews.Add(i, cardView);
                    cardView.transform.SetParent(m_cardHolders[i], false);
                    break;
                }
            }
        }

        /// <summary>
        /// A start from another card while one is already being dragged is ignored, so only one
        /// OnCardStartMoving is raised per drag.
        /// </summary>
        private void OnStartMoved(CardView cardView)
        {
            // Only one card at a time can be dragged
            if (m_draggedCard == null)
            {
                m_draggedCard = cardView;
                
                // You might start moving a new card before the previous one has settled
                foreach (var pair in m_cardViews)
                {
                    pair.Value.AllowDrag(false);
                }
                // The dragged card may be the top card, which is outside m_cardViews, so its drag
                // is re-enabled separately.
                m_draggedCard.AllowDrag(true);

                cardView.PlayIdle();
                OnCardStartMoving.SafeInvoke(cardView);
            }
        }

        private void OnMoved(CardView cardView)
        {
            // Moves and drops from any card other than the dragged one are ignored.
            if (cardView == m_draggedCard)
            {
                if (m_adviceText != null)
                {
                    m_adviceText.gameObject.SetActive(false);
                }
                OnCardMoved.SafeInvoke(cardView);
            }
        }

        private void OnDropped(CardView cardView)
        {
            if (cardView == m_draggedCard)
            {
                m_draggedCard = null;
                foreach (var pair in m_cardViews)
                {
                    // After a drop, drag is restored only on holder cards that are already
                    // revealed; face-down cards stay locked.
                    pair.Value.AllowDrag(pair.Value.IsRevealed());
                }
                OnCardDropped.SafeInvoke(cardView);
            }
        }
    }
}
