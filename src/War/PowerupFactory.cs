/*
 * Builds a PowerupController for a type by instantiating the prefab named after the enum value,
 * such as "Prefabs/Powerups/{0}" filled with the type name.
 */
using CoreFramework;
using FrameworkOverlay;

using UnityEngine;

namespace War
{
    public sealed class PowerupFactory : Factory
    {
        private const string k_powerupPrefabPath = "Prefabs/Powerups/{0}";

        protected override void OnCompleteInitialisation()
        {
        }

        public PowerupController CreatePowerup(PowerupType powerupType)
        {
            string path = string.Format(k_powerupPrefabPath, powerupType.ToString());
            GameObject powerupGO = ResourceUtils.LoadAndInstantiateGameObject(path);
            PowerupView powerupView = powerupGO.GetComponent<PowerupView>();

            return new PowerupController(m_ownerDirector, powerupView, powerupType);
        }
    }
}
