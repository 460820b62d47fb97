/*
 * Holds tag and key names used to classify reward items.
 */
namespace War
{
    public sealed class RewardIdentifiers
    {
        public const string k_card = "Card";
        public const string k_cover = "Cover";
    }
}
