/*
 * Factory subclass whose initialisation step does nothing and whose CreatePlayerHand returns null.
 */
using UnityEngine;
using CoreFramework;
using TMPro;

namespace War
{
    public sealed class PlayerHandFactory : Factory
    {
        protected override void OnCompleteInitialisation()
        {

        }

        public PlayerHandController CreatePlayerHand()
        {
            return null;
        }
    }
}
