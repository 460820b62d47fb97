/*
 * Builds the customise scene. It registers the card factory and then creates the controller with
 * the serialized view. The factory is registered first, in `OnRegisteringLocalServices`, because
 * the controller's constructor fetches it with `GetFactory`.
 */
using UnityEngine;
using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class CustomiseLocalDirector : LocalDirector
    {
        [SerializeField]
        private CustomiseView m_customiseView;

        protected override void OnRegisteringLocalServices()
        {
            m_factorySupplier.RegisterFactory<CardFactory>();
        }

        protected override void StartInitialisedState()
        {
            new CustomiseController(this, m_customiseView);
        }
    }
}
