/*
 * Resets the world rotation to identity every frame, so the object stays upright even while its
 * parents rotate.
 */
using UnityEngine;

namespace War
{
    public sealed class LoadingDotComponent : MonoBehaviour
    {
        private RectTransform m_rectTransform;

        private void Awake()
        {
            m_rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            m_rectTransform.rotation = Quaternion.identity;
        }
    }
}
