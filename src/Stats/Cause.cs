namespace BlackBoxReborn.Stats;

/// <summary>What destroyed a valuable. The default value means no known cause.</summary>
internal struct Cause
{
    public CauseKind Kind;
    /// <summary>The enemy, item or trap named in the feed.</summary>
    public string Name;
    /// <summary>The holder of the item that did it.</summary>
    public PlayerAvatar Player;
}

internal enum CauseKind
{
    None,
    Fall,
    Hazard,
    Enemy,
    PlayerItem,
}

internal enum FeedKind
{
    Break,
    Destroy,
    Fall,
    Extract,
    Death,
}
