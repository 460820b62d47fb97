using System;

namespace War
{
    /// <summary>
    /// The card stats a row can be sorted by. Unspecified is no stat; the names are the "SortData"
    /// keys of the card metadata.
    /// </summary>
    [Serializable]
    public enum SortDataType
    {
        Unspecified,
        Speed,
        Weight,
        Year,
        Cost
    }

    /// <summary>The kind of place a card shows; the name is its text key.</summary>
    public enum CardType
    {
        Undefined,
        City,
        Country,
        Territory
    }

    /// <summary>The names double as bank currency IDs and prefab names.</summary>
    public enum PowerupType
    {
        Undo
    }

    public enum CardAnimationState
    {
        Front,
        Stats
    }

    /// <summary>The lower-cased names are the tile's visual states.</summary>
    public enum LevelState
    {
        Locked,
        Unlocked,
        Completed
    }
}
