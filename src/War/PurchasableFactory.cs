/*
 * Builds a purchasable's on-screen object by loading and instantiating the prefab named in its
 * data, then initialising its PurchasableView from that same data. Also holds the Powerups type
 * key.
 */
using CoreFramework;
using UnityEngine;

namespace War
{
    public sealed class PurchasableFactory : Factory
    {
        protected override void OnCompleteInitialisation()
        {
        }

        public PurchasableView CreatePurchasable(PurchasableData data)
        {
            var instance = ResourceUtils.LoadAndInstantiateGameObject(data.m_prefab, data.m_id);
            var view = instance.GetComponent<PurchasableView>();
            view.Initialise(data);
            return view;
        }
    }

    public static class PurchasableIdentifiers
    {
        public static readonly string k_powerups = "Powerups";
    }
}
