/*
 * Scales a RectTransform uniformly so that its starting aspect ratio fits inside its parent's
 * rect, then multiplies that scale by a filling percentage. Awake records the starting size and
 * ratio, sets the scale to zero and schedules a fit. The fit runs inside a callback from
 * GlobalDirector.WaitForFrame rather than immediately. If that callback finds no parent, a
 * zero-sized parent or a zero result, it sets m_requestScale so that Update schedules another
 * attempt. SetFillingPercentage and RequestScale also work only through that flag, so every refit
 * is deferred to the next Update.
 */
using CoreFramework;
using UnityEngine;
using UnityEngine.UI;

namespace War
{
    public sealed class ContentScaleFitter : MonoBehaviour
    {
        #region Private variables

        /// <summary>
        /// Multiplier on the fitted scale: 1 fills the parent along its limiting axis and 0.5 fills
        /// half of it.
        /// </summary>
        [SerializeField]
        private float m_fillingPercentage = 1f;

        private RectTransform m_rectTransform;

        /// <summary>
        /// Captured once in Awake, so later changes to the rect's own size are not taken into
        /// account by the fit.
        /// </summary>
        private Vector2 m_originalSize = Vector2.one;

        private float m_aspectRatio = 1;

        private Coroutine m_coroutine;

        /// <summary>
        /// Consumed and cleared by Update, which then calls UpdateScale; it is set by the public
        /// methods and by any failed fit.
        /// </summary>
        private bool m_requestScale;

        #endregion Private variables

        #region Unity API

        private void Awake()
        {
            m_rectTransform = (RectTransform)transform;
            m_originalSize = m_rectTransform.rect.size;
            m_aspectRatio = m_originalSize.x / m_originalSize.y;

            // Set scale to 0 first to avoid scale popping.
            m_rectTransform.localScale = Vector2.zero;

            UpdateScale();
        }

        private void Update()
        {
            if (m_requestScale)
            {
                m_requestScale = false;
                UpdateScale();
            }
        }

        private void OnDestroy()
        {
            // Stops the pending fit started by UpdateScale so that its callback does not run after
            // this object is destroyed.
            m_coroutine.Stop();
        }

        #endregion Unity API

        #region Public Methods

        public void SetFillingPercentage(float percentage)
        {
            m_fillingPercentage = percentage;
            RequestScale();
        }

        public void RequestScale()
        {
            m_requestScale = true;
        }

        #endregion Public Methods

        #region Private Methods

        private void UpdateScale()
        {
            // Stopping the previous coroutine first means only the most recent request's callback
            // is left pending.
            m_coroutine.Stop();
            m_coroutine = GlobalDirector.WaitForFrame(() =>
            {
                bool success = false;

                if (transform.parent != null)
                {
                    RectTransform parent = (RectTransform)transform.parent;
                    Vector2 fittedSize = m_originalSize;

                    Vector2 parentSize = parent.rect.size;

                    if (parentSize != Vector2.zero)
                    {
                        // Fits to the parent's height first; for example, original 200x100 (ratio
                        // 2) in a 300x300 parent gives 600x300, which is too wide, so the width
                        // branch yields 300x150.
                        fittedSize = new Vector2(parentSize.y * m_aspectRatio, parentSize.y);
                        if (fittedSize.x > parentSize.x)
                        {
                            fittedSize = new Vector2(parentSize.x, parentSize.y / m_aspectRatio);
                        }

                        // Continuing the example, 300x150 divided by 200x100 gives 1.5 on both
                        // axes; with a filling of 1, the local scale becomes 1.5.
                        Vector2 scale = fittedSize / m_originalSize;
                        float scaleFactor = Mathf.Min(scale.x, scale.y) * m_fillingPercentage;

                        m_rectTransform.localScale = Vector2.one * scaleFactor;
                        // A zero factor counts as failure, so a filling percentage of 0 makes the
                        // fit retry on every frame.
                        success = scaleFactor != 0;
                    }
                }

                if (!success)
                {
                    // Try again if transform.parent is not set. This might happen in the first couple
                    // of frames after instantiation.
                    m_requestScale = true;
                }
            });
        }

        #endregion Private Methods
    }
}
