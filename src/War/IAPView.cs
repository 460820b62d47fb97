/*
 * A tappable row of three text labels that raises OnSelected with itself when tapped, so a
 * listener knows which entry was chosen.
 */
using System;
using CoreFramework;
using TMPro;
using UnityEngine;

namespace War
{
    public sealed class IAPView : MonoBehaviour
    {
        public event Action<IAPView> OnSelected;

        public TextMeshProUGUI m_name;
        public TextMeshProUGUI m_description;
        public TextMeshProUGUI m_cost;

        public void OnTapped()
        {
            OnSelected.SafeInvoke(this);
        }
    }
}
