/*
 * Gallery card view that switches between a front display and a stats display through a state
 * component. It builds the stats list lazily the first time it is needed and relays next and
 * previous requests to its controller as events. It also shows a type label and a new marker, and
 * lets the cycling arrows be hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public class CardGalleryView : CardView
    {
        private const string k_questionTextFormat = "Question_{0}";
        private const string k_mapLocationName = "Map_{0}";

        public const string k_animationStatePlace = "place";
        public const string k_animationStateMapLocation = "maplocation";
        public const string k_animationStateStats = "stats";

        public event System.Action OnNextAnimationRequested;
        public event System.Action OnPreviousAnimationRequested;

        /// <summary>
        /// Recorded even for states the view has no display for, so the controller can find its
        /// position in its cycle.
        /// </summary>
        public CardAnimationState m_currentAnimationState { get; private set; }

        [SerializeField]
        private GameObject m_newItemObject;
        [SerializeField]
        private StateComponent m_animationStateComponent;

        [SerializeField]
        private RectTransform m_statsHolder;
        [SerializeField]
        private ScrollRectNested m_statScrollView;
        [SerializeField]
        private GameObject m_statPrefab;

        [SerializeField]
        private TextMeshProUGUI m_typeText;

        [SerializeField]
        private GameObject m_arrows;

        private bool m_statsCreated = false;

        private readonly Vector2 k_statsVelocity = -Vector2.up * 250f;

        /// <summary>
        /// Every gallery card starts without the new marker until SetNew is called.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();
            SetNew(false);
        }

        public void SetNew(bool isNew)
        {
            m_newItemObject.SafeSetActive(isNew);
        }

        public void SetType(CardType type)
        {
            // Optional fields such as the type label, the arrows and the state component are
            // null-checked, so prefabs without them still work.
            if (m_typeText != null)
            {
                // The label is the localised text keyed by the enum name of the type.
                string label = GlobalDirector.Service<LocalisationService>().GetGameText(type.ToString());
                m_typeText.SetText(label);
            }
        }

        public void SetAnimationState(CardAnimationState animationState)
        {
            m_currentAnimationState = animationState;

            // Front maps to the place state. Any state other than Front or Stats is stored but
            // changes nothing on screen.
            if (animationState == CardAnimationState.Front)
            {
                ShowAnimationState(k_animationStatePlace);
            }
            else if (animationState == CardAnimationState.Stats)
            {
                CreateStats();
                ShowAnimationState(k_animationStateStats);
            }
        }

        public void OnNextAnimation()
        {
            OnNextAnimationRequested.SafeInvoke();
        }

        public void OnPreviousAnimation()
        {
            OnPreviousAnimationRequested.SafeInvoke();
        }

        public void DisableArrows()
        {
            if (m_arrows != null)
            {
                m_arrows.SetActive(false);
            }
        }

        private void ShowAnimationState(string state)
        {
            if (m_animationStateComponent != null)
            {
                m_animationStateComponent.SetState(state);
            }
        }

        private void CreateStats()
        {
            // The stats are built only once per view, and later visits to the stats page reuse the
            // rows already created.
            if (!m_statsCreated)
            {
                var localisationService = GlobalDirector.Service<LocalisationService>();

                // Iterating the enum values keeps the rows in SortDataType declaration order.
                // Types the card lacks are skipped, so GetTextValue never misses a key.
                var dataTypes = (SortDataType[])System.Enum.GetValues(typeof(SortDataType));
                foreach (var dataType in dataTypes)
                {
                    if (m_cardData.m_sortData.ContainsKey(dataType))
                    {
                        string value = m_cardData.GetTextValue(dataType);
                        // The header key is Question_ followed by the type name.
                        string headerText = localisationService.GetGameText(string.Format(k_questionTextFormat, dataType.ToString()));

                        var go = ResourceUtils.InstantiateGameObject(m_statPrefab, m_statsHolder);
                        var statText = go.GetComponent<StatText>();
                        statText.SetHeader(headerText);
                        statText.SetValue(value);
                    }
                }

                // Gives the scroll view an initial velocity of (0, -250), since Vector2.up is (0,
                // 1).
                m_statScrollView.velocity = k_statsVelocity;
                m_statsCreated = true;
            }
        }

    }
}
