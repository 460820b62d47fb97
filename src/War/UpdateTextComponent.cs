using CoreFramework;
using TMPro;
using UnityEngine;

namespace War
{
    /// <summary>A text that animates while active: one to three dots follow it, a dot every k_dotInterval.</summary>
    public sealed class UpdateTextComponent : MonoBehaviour
    {
        private const float k_dotInterval = 0.5f;
        private const int k_maxDots = 3;

        [SerializeField] private TextMeshProUGUI m_text = null;

        private string m_baseText = string.Empty;
        private float m_elapsed;

        public void SafeText(string text)
        {
            m_baseText = text;
            m_elapsed = 0f;
            m_text.SafeText(text);
        }

        /// <summary>Starts or stops the dots; the text stays as it was last set.</summary>
        public void SetActive(bool active)
        {
            enabled = active;
        }

        private void Update()
        {
            m_elapsed += Time.deltaTime;
            int dots = (int)(m_elapsed / k_dotInterval) % k_maxDots + 1;
            m_text.SafeText(m_baseText + new string('.', dots));
        }
    }
}
