/*
 * Builds a shop booster view from BoosterData: it instantiates the booster's prefab, resolves the
 * localised name, description and credit price, hands them to the view and refreshes its
 * completion state. The localisation service is fetched in OnCompleteInitialisation, so boosters
 * can only be created after that step.
 */
using UnityEngine;

using CoreFramework;
using FrameworkOverlay;

namespace War
{
    public sealed class BoosterFactory : Factory
    {
        private const string k_defaultBooster = "Prefabs/Boosters/BoosterTier1";
        private const string k_boosterPrefabPathFormat = "Prefabs/Boosters/{0}";
        private const string k_boosterDescriptionFormat = "{0}_Description";
        private LocalisationService m_localisationService;
        
		public BoosterFactory()
		{
        }

        protected override void OnCompleteInitialisation()
        {
            m_localisationService = GlobalDirector.Service<LocalisationService>();
        }

        public BoosterView CreateShopBooster(BoosterData boosterData)
        {
            return CreateBooster(boosterData);
        }

        private BoosterView CreateBooster(BoosterData boosterData)
        {
            GameObject go = ResourceUtils.LoadAndInstantiateGameObject(string.Format(k_boosterPrefabPathFormat, boosterData.m_id));
            // A booster without its own prefab under Prefabs/Boosters/<id> falls back to the tier
            // one prefab.
            if (go == null)
            {
                go = ResourceUtils.LoadAndInstantiateGameObject(k_defaultBooster);
            }

            go.name = boosterData.m_id;

            BoosterView boosterView = go.GetComponentInChildren<BoosterView>();
            string boosterName = m_localisationService.GetGameText(boosterData.m_id);

            // The description key is the id plus a suffix, e.g. id BoosterTier2 gives the key
            // BoosterTier2_Description.
            string description = m_localisationService.GetGameText(string.Format(k_boosterDescriptionFormat, boosterData.m_id));

            int boosterCost = boosterData.m_costs.GetCostAmount("credits");
            // CreditDisplay is a format template, and the credits cost fills its {0} slot.
            string creditString = string.Format(m_localisationService.GetGameText("CreditDisplay"), boosterCost);
            
            boosterView.Initialise(boosterData, boosterName, description, creditString);
            boosterView.UpdateProgress();
            
            return boosterView;
        }
        
    }
}
