/*
 * Lays out placed cards in a horizontal scroll list where every card sits between empty filler
 * slots, so the list always reads filler, card, filler, ..., filler. Adding and removing a card
 * inserts or destroys the fillers around its holder to keep that alternation, so card index n
 * lives at slot 2n+1 and the gap before it at slot 2n. Hover, focus and hint calls work on those
 * slot indices. The auto-scroll methods set the ScrollRect's content velocity directly, and
 * StopAutoScrolling ends a free scroll.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CoreFramework;
using CoreFramework.UI;
using CoreFramework.Localisation;
using DG.Tweening;

namespace War
{
    public sealed class PlacedCardsView : MonoBehaviour
    {
        private const float k_tweenTime = 1.0f;
        /// <summary>
        /// Content velocity in units per second applied by every auto-scroll push.
        /// </summary>
        private const float k_autoScrollSpeed = 1000.0f;

        [SerializeField]
        private ScrollRect m_scrollRect = null;

        [SerializeField]
        private ScrollSnap m_scrollSnap = null;

        [SerializeField]
        private GameObject m_cardFillerPrefab = null;

        [SerializeField]
        private RectTransform m_autoScrollAreaLeft = null;

        [SerializeField]
        private RectTransform m_autoScrollAreaRight = null;

        /// <summary>
        /// Kept in the same order as the holders' sibling indices under the scroll content: even
        /// indices are empty fillers and odd indices hold cards.
        /// </summary>
        private List<CardSlotHolder> m_slots = new List<CardSlotHolder>();
        private Tweener m_scrollTween = null;

        public RectTransform AutoScrollAreaLeft { get { return m_autoScrollAreaLeft; } }
        public RectTransform AutoScrollAreaRight { get { return m_autoScrollAreaRight; } }

        private void OnDestroy()
        {
            TweenUtils.Stop(m_scrollTween, false);
        }

        public void AddPlacedCard(int cardIndex, CardView cardView)
        {
            // Example on an empty list: card 0 gives slot 0. AddCardView creates holder 0 for the
            // card, AddSlot(1) appends a filler, and AddSlot(0) finds the card there and inserts a
            // filler before it, giving [filler, card, filler]. A second card (index 1) reuses the
            // empty filler at slot 2 and ends up at slot 3.
            int slotIndex = GetSlotIndexForCard(cardIndex);
            AddCardView(slotIndex, cardView);
            // The slot after the card is handled first, so slotIndex still points at the card when
            // the filler before it is inserted.
            AddSlot(slotIndex + 1);
            AddSlot(slotIndex);
        }

        public void AllowListDrag(bool allowDrag)
        {
            m_scrollRect.horizontal = allowDrag;
            m_scrollSnap.m_allowDrag = allowDrag;
        }

        /// <summary>
        /// The card's holder stays in the list as an empty slot and the fillers on both sides are
        /// destroyed, so [filler, card, filler] shrinks to one empty slot and the alternation
        /// holds.
        /// </summary>
        public void RemovePlacedCardImmediate(CardView cardView, bool destroyObject = true)
        {
            // Find in current cards and remove
            for (int i = 0; i < m_slots.Count; ++i)
            {
                if (m_slots[i].CardView == cardView)
                {
                    m_slots[i].Detach(destroyObject);
                    m_slots[i].Collapse(null);
                    // The higher index is removed first so that index i - 1 still names the same
                    // slot when it is removed.
                    RemoveSlot(i + 1);
                    RemoveSlot(i - 1);
                    break;
                }
            }
        }

        /// <summary>
        /// Removal from the list and the callback wait until the card's detach animation has
        /// finished.
        /// </summary>
        public void RemovePlacedCard(CardView cardView, System.Action callback)
        {
            cardView.PlayDetach(
            () =>
            {
                RemovePlacedCardImmediate(cardView, true);
                callback.SafeInvoke();
            });
        }

        public void RemovePlacedCardUp(CardView cardView, System.Action callback)
        {
            cardView.PlayDetachOpponent(
            () =>
            {
                RemovePlacedCardImmediate(cardView, true);
                callback.SafeInvoke();
            });
        }

        /// <summary>
        /// Only empty slots change. The gap at slot 2 * cardIndex, where a card inserted at that
        /// index would go, expands, and every other empty slot collapses.
        /// </summary>
        public void TriggerHover(int cardIndex)
        {
            int slotIndex = GetSlotIndexForCard(cardIndex);
            for (int i = 0; i < m_slots.Count; ++i)
            {
                if (IsSlotEmpty(i))
                {
                    if (i == slotIndex)
                    {
                        m_slots[i].Expand();
                    }
                    else
                    {
                        m_slots[i].Collapse();
                    }
                }
            }
        }

        public void FocusOnSlot(int slotIndex, System.Action callback = null)
        {
            StopAutoScrolling();
            m_scrollSnap.RequestSnap(slotIndex, callback);
        }

        public void FocusOnCard(int cardIndex, System.Action callback = null)
        {
            // Cards sit one slot past GetSlotIndexForCard, so card 2 is focused at slot 5.
            int slotIndex = GetSlotIndexForCard(cardIndex) + 1;
            FocusOnSlot(slotIndex, callback);
        }

        public void FocusOnEnd(System.Action callback = null)
        {
            StopAutoScrolling();
            // Passes the slot count, one past the last slot index, to the snap.
            m_scrollSnap.RequestSnap(m_slots.Count, callback);
        }

        public void CollapseAll()
        {
            for (int i = 0; i < m_slots.Count; ++i)
            {
                if (IsSlotEmpty(i))
                {
                    m_slots[i].Collapse();
                }
            }
        }

        public bool StartScrollLeft()
        {
            // Positive x velocity moves the content right, which reveals the left part of the
            // list.
            return SetAutoScrolling(Vector2.right, true);
        }
        
        public bool StartScrollRight()
        {
            return SetAutoScrolling(Vector2.left, true);
        }
        
        /// <summary>
        /// A single push whose velocity then decays under the current deceleration rate.
        /// StartScrollLeft instead keeps the velocity by using a free scroll.
        /// </summary>
        public void OnScrollLeft()
        {
            SetAutoScrolling(Vector2.right, false);
        }
        
        public void OnScrollRight()
        {
            SetAutoScrolling(Vector2.left, false);
        }

        public void StopAutoScrolling()
        {
            m_scrollRect.velocity = Vector2.zero;
            // 0.135 is the ScrollRect default, restored after a free scroll has set the rate to 1.
            m_scrollRect.decelerationRate = 0.135f;
        }

        public void ShowHints()
        {
            foreach (var slot in m_slots)
            {
                slot.ShowHint();
            }
        }

        public void HideHints()
        {
            foreach (var slot in m_slots)
            {
                slot.HideHint();
            }
        }

        private int GetSlotIndexForCard(int cardIndex)
        {
            return cardIndex * 2;
        }

        private void AddCardView(int slotIndex, CardView cardView)
        {
            AddSlot(slotIndex);

            m_slots[slotIndex].Attach(cardView);

            m_slots[slotIndex].Expand();
        }

        private void AddSlot(int index)
        {
            // An empty slot already at this index is reused rather than adding a second filler
            // beside it. A slot holding a card, or an index past the end, gets a new filler.
            // Negative indices become 0.
            bool showFiller = true;

            int safeIndex = Mathf.Max(0, index);
            if (safeIndex < m_slots.Count)
            {
                showFiller = !IsSlotEmpty(safeIndex);
            }

            if (showFiller)
            {
                GameObject filler = GameObject.Instantiate<GameObject>(m_cardFillerPrefab);
                filler.transform.SetParent(m_scrollRect.content, false);
                // Sibling order follows the list index, so the on-screen order matches m_slots.
                filler.transform.SetSiblingIndex(safeIndex);
                CardSlotHolder holder = filler.GetComponent<CardSlotHolder>();
                m_slots.Insert(safeIndex, holder);
            }
        }

        private bool IsSlotEmpty(int index)
        {
            bool isEmpty = true;

            int safeIndex = Mathf.Max(0, index);
            // Indices past the end count as empty.
            if (safeIndex < m_slots.Count && m_slots[safeIndex].CardView != null)
            {
                isEmpty = false;
            }

            return isEmpty;
        }

        private void RemoveSlot(int index)
        {
            int safeIndex = Mathf.Max(0, index);
            if (safeIndex < m_slots.Count)
            {
                Destroy(m_slots[safeIndex].gameObject);
                m_slots.RemoveAt(index);
            }
        }

        /// <summary>
        /// Returns false and leaves the ScrollRect alone when the content is within 5% of the edge
        /// it would move toward. For example, a rightward push at normalized position 0.03 is
        /// refused. Otherwise it nudges the position off the exact ends and sets the velocity. For
        /// a free scroll it also sets deceleration to 1, so the velocity does not decay until
        /// StopAutoScrolling runs.
        /// </summary>
        private bool SetAutoScrolling(Vector2 direction, bool freeScroll)
        {
            bool bSuccess = false;

            if ((direction.x <= 0 || m_scrollRect.horizontalNormalizedPosition > 0.05f) &&
                (direction.x >= 0 || m_scrollRect.horizontalNormalizedPosition < 0.95f))
            {
                m_scrollRect.horizontalNormalizedPosition = Mathf.Clamp(m_scrollRect.horizontalNormalizedPosition, 0.0001f, 0.9999f);

                if (freeScroll)
                {
                    m_scrollRect.decelerationRate = 1.0f;
                }
                m_scrollRect.velocity = direction * k_autoScrollSpeed;
                bSuccess = true;
            }

            return bSuccess;
        }
    }
}
