/*
 * Sets up the rewards scene by registering the reward item factory and starting a
 * RewardsController once the connection service reports a connection. The rewards, exit scene and
 * ad flag come from public static fields, which are reset after use. If no rewards were preset,
 * the inspector list is used instead.
 */
using CoreFramework;
using FrameworkOverlay;
using System.Collections.Generic;
using UnityEngine;

namespace War
{
    public sealed class RewardsLocalDirector : LocalDirector
    {
        [SerializeField]
        private RewardsView m_rewardsView;

        [SerializeField]
        private string m_rewardTag = "Card";

        [SerializeField]
        private List<InventoryItem> m_rewards = new List<InventoryItem>();
        
        public static RewardsContainer s_rewards = null;
        public static bool s_showAd = false;
        public static string s_exitSceneID = string.Empty;

        private ConnectionService m_connectionService;

        protected override void OnRegisteringLocalServices()
        {
            m_factorySupplier.RegisterFactory<RewardItemFactory>();
        }

        protected override void StartInitialisedState()
        {
            // With no preset rewards, the inspector list becomes the only group, and each item is
            // tagged with the group key (Card by default).
            if (s_rewards == null)
            {
                s_rewards = new RewardsContainer();
                s_rewards.m_items = new Dictionary<string, List<InventoryItem>>();
                s_rewards.m_items.Add(m_rewardTag, m_rewards);
                foreach (var rewardType in s_rewards.m_items)
                {
                    foreach (var reward in rewardType.Value)
                    {
                        reward.AddTag(m_rewardTag);
                    }
                }
            }

            m_connectionService = GlobalDirector.Service<ConnectionService>();
            m_connectionService.CallWhenConnected(() =>
            {
                new RewardsController(this, m_rewardsView, s_rewards, s_exitSceneID, s_showAd);
                // These are reset so a later visit does not reuse this visit's rewards or exit
                // settings.
                s_rewards = null;
                s_exitSceneID = string.Empty;
                s_showAd = false;
            });
        }
    }
}
