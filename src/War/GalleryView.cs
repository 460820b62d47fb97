/*
 * Shows a scrollable card gallery. Containers are parented under the scroll content and kept in
 * insertion order. Card views are then attached to the container whose name matches the view's
 * name, keyed by that container's RectTransform. The snap component reports snaps and visibility
 * changes with that RectTransform, and the view uses it to show, hide or report the focused card,
 * while taps are forwarded as events. Containers must be added before their cards, and card fronts
 * are shown on visibility only after EnableShowCards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CoreFramework;


namespace War
{
    public class GalleryView : SceneView
    {
        /// <summary>
        /// Filled with progress then total, e.g. 12 and 40 give "12 / 40".
        /// </summary>
        private const string k_progressTextFormat = "{0} / {1}";
        
        [SerializeField]
        private ScrollRect m_cardsHolder;
        [SerializeField]
        protected  ScrollSnap m_scrollSnap;
        [SerializeField]
        protected  GameObject m_loadingPanel;
        [SerializeField]
        protected  TMPro.TextMeshProUGUI m_progressText;

        public event Action<CardView> OnFocused;
        public event Action<CardView> OnTapped;

        /// <summary>
        /// List order is the snap index order that SnapToCard relies on.
        /// </summary>
        protected System.Collections.Generic.List<GameObject> m_cardContainers = new System.Collections.Generic.List<GameObject>();
        protected System.Collections.Generic.Dictionary<RectTransform, CardView> m_cardViews = new System.Collections.Generic.Dictionary<RectTransform, CardView>();
        private bool m_showCards;

        
        /// <summary>
        /// Subscriptions made here are removed in OnDestroy.
        /// </summary>
        private void Start()
        {
            m_scrollSnap.OnSnapped += OnCardFocused;
            m_scrollSnap.OnChildVisible += OnCardVisible;
            m_scrollSnap.OnChildInvisible += OnCardInvisible;
        }
        
        private void OnDestroy()
        {
            m_scrollSnap.OnSnapped -= OnCardFocused;
            m_scrollSnap.OnChildVisible -= OnCardVisible;
            m_scrollSnap.OnChildInvisible -= OnCardInvisible;
        }
        
        public void AddCardContainer(GameObject cardContainer)
        {
            // Passing false keeps the container's local layout instead of preserving its world
            // position.
            cardContainer.transform.SetParent(m_cardsHolder.content, false);
            m_cardContainers.Add(cardContainer);
        }

        public bool HasCard(string cardID)
        {
            // Containers are matched by GameObject name, which is compared against card IDs.
            return m_cardContainers.Find(delegate (GameObject container) { return container.name == cardID; }) != null;
        }
        
        public void AddCard(CardView cardView)
        {
            // Requires AddCardContainer to have added a container with the card view's name first.
            // Adding a second view for the same container makes Dictionary.Add throw.
            GameObject cardContainer = m_cardContainers.Find(delegate (GameObject container) { return container.name == cardView.name; });
                
            m_cardViews.Add(cardContainer.transform as RectTransform, cardView);

            cardView.transform.SetParent(cardContainer.transform, false);

            cardView.OnCardTapped += OnCardTapped;
        }
        
        
        public void SnapToFirst(Action callback = null)
        {
            m_scrollSnap.RequestSnap(0, callback);
        }
        
        public void SnapToCard(string cardID, Action callback = null)
        {
            // If no container matches, index ends at the container count, one past the last. For
            // example, with 5 containers an unknown ID requests snap index 5.
            int index = 0;
            foreach (GameObject cardContainer in m_cardContainers)
            {
                if (cardContainer.name == cardID)
                {
                    break;
                }
                index++;
            }
            
            m_scrollSnap.RequestSnap(index, callback);
        }
       
        
        public void ShowLoading()
        {
            m_loadingPanel.SafeSetActive(true);
        }
        
        public void HideLoading()
        {
            m_loadingPanel.SafeSetActive(false);
        }
        
        /// <summary>
        /// No member here sets the flag back to false.
        /// </summary>
        public void EnableShowCards()
        {
            m_showCards = true;
        }
        
        public void SetProgress(int progress, int total)
        {
            m_progressText.SafeText(k_progressTextFormat, progress, total);
        }
        

        private void OnCardFocused(RectTransform rectTransform)
        {
            // Snaps onto containers that have no registered card view are ignored.
            if (m_cardViews.ContainsKey(rectTransform))
            {
                OnFocused.SafeInvoke(m_cardViews[rectTransform]);
            }
        }

        private void OnCardTapped(CardView cardView)
        {
            OnTapped.SafeInvoke(cardView);
        }
        
        private void OnCardVisible(RectTransform rectTransform)
        {
            if (m_cardViews.ContainsKey(rectTransform))
            {
                // Show card in all cases.
                m_cardViews[rectTransform].Show();
                
                // Show front of card if the enable show cards request has been set.
                if (m_showCards)
                {
                    m_cardViews[rectTransform].ShowFrontImmediate();
                }
            }
        }

        private void OnCardInvisible(RectTransform rectTransform)
        {
            if (m_cardViews.ContainsKey(rectTransform))
            {
                // Mirrors OnCardVisible, so only cards near the viewport stay shown.
                m_cardViews[rectTransform].Hide();
            }
        }
    }
}
