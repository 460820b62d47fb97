namespace FrameworkOverlay
{
using System.Collections.Generic;
using CoreFramework;

/// <summary>
/// Hands rewarded items to the handlers registered for their tags; a handler registered for two of
/// an item's tags gets it once.
/// </summary>
public class InventoryService : Service
{
    readonly Dictionary<string, IRewardHandler> m_handlers = new Dictionary<string, IRewardHandler>();

    public void RegisterRewardHandler(string tag, IRewardHandler handler)
    {
        m_handlers[tag] = handler;
    }

    public void Reward(InventoryItem item)
    {
        var rewarded = new HashSet<IRewardHandler>();
        foreach (KeyValuePair<string, IRewardHandler> pair in m_handlers)
        {
            if (item.HasTag(pair.Key) && rewarded.Add(pair.Value))
            {
                pair.Value.Reward(item);
            }
        }
    }
} // End of class InventoryService.
}
