/*
 * Tracks per-level and per-run statistics and works out what destroyed each valuable. When an
 * impact is recorded, DestroyCauses stores a cause keyed by the valuable's instance ID, using the
 * collider currently in ActiveHurt or the object's height. Take later returns that cause once, or
 * falls back to the last height. LevelStats holds counters, per-player buckets and a feed.
 * RunStats treats its last level as current and merges players across levels by Id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BlackBoxReborn.Stats;

internal static class DestroyCauses
{
    /// <summary>
    /// Record overwrites any earlier entry for the same valuable, so only the latest cause is kept
    /// until Take removes it.
    /// </summary>
    private static readonly Dictionary<int, Cause> Pending = new();

    public const float FallHeight = -50f;
    /// <summary>
    /// Resolve reads this at the moment Record runs, so an impact is blamed on a collider only
    /// while this field holds a live one.
    /// </summary>
    public static HurtCollider? ActiveHurt;

    public static void Clear() => Pending.Clear();

    public static void Record(PhysGrabObjectImpactDetector detector)
    {
        // Uses Unity object truthiness, so a destroyed detector, or one with no valuable, records
        // nothing.
        if (!detector || !detector.valuableObject)
        {
            return;
        }

        Pending[detector.valuableObject.GetInstanceID()] =
            Resolve(detector.transform.position.y);
    }

    /// <summary>
    /// Removes the entry so each recorded cause is returned at most once. With no entry, a lastY of
    /// -60 gives Fall, while -40 gives a default Cause.
    /// </summary>
    public static Cause Take(int valuableId, float lastY)
    {
        if (Pending.TryGetValue(valuableId, out Cause cause))
        {
            Pending.Remove(valuableId);
            return cause;
        }

        return lastY < FallHeight ? new Cause { Kind = CauseKind.Fall } : default;
    }

    /// <summary>
    /// Checks in order: the enemy host, then an item found among the collider's parents, then a
    /// generic hazard. With no active collider, height alone decides.
    /// </summary>
    private static Cause Resolve(float y)
    {
        HurtCollider? hurt = ActiveHurt;
        if (hurt)
        {
            if (hurt.enemyHost)
            {
                return new Cause { Kind = CauseKind.Enemy, Name = Tracker.EnemyName(hurt.enemyHost) };
            }

            ItemAttributes attributes = hurt.GetComponentInParent<ItemAttributes>();
            if (attributes)
            {
                PhysGrabObject obj = attributes.GetComponent<PhysGrabObject>();
                return new Cause
                {
                    Kind = CauseKind.PlayerItem,
                    Name = attributes.item ? attributes.item.itemName : attributes.name,
                    Player = obj ? obj.lastPlayerGrabbing : null,
                };
            }

            return new Cause { Kind = CauseKind.Hazard, Name = Loc.T("cause.hazard") };
        }

        return y < FallHeight ? new Cause { Kind = CauseKind.Fall } : default;
    }
}

internal sealed class ItemDamage
{
    public string ItemName;
    public float ValueLost;
    public bool Destroyed;
}

internal sealed class PlayerStats
{
    /// <summary>
    /// Marks the bucket for activity not tied to a known player.
    /// </summary>
    public const string UnknownId = "?";

    public string Id;
    public string Name;
    public int Order;

    public float ValueHauled;
    public float ItemsHauled;

    public float ValueBroken;
    public int Hits;
    public int ItemsDestroyed;

    public int DamageTaken;
    public int Deaths;

    public readonly Dictionary<int, ItemDamage> Items = new();

    public bool IsUnknown => Id == UnknownId;

    public bool HasActivity =>
        ValueHauled > 0f || ValueBroken > 0f || Hits > 0 || DamageTaken > 0 || Deaths > 0;

    public IEnumerable<ItemDamage> ItemsByLoss => Items.Values.OrderByDescending(i => i.ValueLost);

    /// <summary>
    /// Merges only the counters, leaving Id, Name, Order and Items untouched.
    /// </summary>
    public void AddFrom(PlayerStats other)
    {
        ValueHauled += other.ValueHauled;
        ItemsHauled += other.ItemsHauled;
        ValueBroken += other.ValueBroken;
        Hits += other.Hits;
        ItemsDestroyed += other.ItemsDestroyed;
        DamageTaken += other.DamageTaken;
        Deaths += other.Deaths;
    }
}

internal sealed class FeedEvent
{
    public FeedKind Kind;
    public string Who;
    public string What;
    public float Value;
    public int Count;
    public float Time;
}

internal sealed class LevelStats
{
    public int Number;
    public string LevelName;
    public float StartTime;
    /// <summary>
    /// A negative value means the level is still running, so Duration keeps using Time.time.
    /// </summary>
    public float EndTime = -1f;

    public float ValueSpawned;
    public int ItemsSpawned;
    public float ValueExtracted;
    public int ItemsExtracted;
    public float ValueLost;
    public int ItemsDestroyed;
    public int ItemsDiscovered;
    public int Hits;
    public int Deaths;

    public float ValueRemaining;

    public bool Finished => EndTime >= 0f;
    public float Duration => (Finished ? EndTime : Time.time) - StartTime;

    /// <summary>
    /// For example, 1500 extracted of 1000 spawned gives 100, and zero spawned gives 0 instead of a
    /// division by zero.
    /// </summary>
    public float ExtractedPercent =>
        ValueSpawned > 0f ? Mathf.Clamp01(ValueExtracted / ValueSpawned) * 100f : 0f;

    public readonly Dictionary<string, PlayerStats> Players = new();
    public readonly List<FeedEvent> Feed = new();

    /// <summary>
    /// Drops an idle unknown bucket and sorts it last, since false orders before true. Highest
    /// hauled value comes first, with Order breaking ties.
    /// </summary>
    public IEnumerable<PlayerStats> RankedPlayers =>
        Players.Values
            .Where(p => !p.IsUnknown || p.HasActivity)
            .OrderBy(p => p.IsUnknown)
            .ThenByDescending(p => p.ValueHauled)
            .ThenBy(p => p.Order);
}

internal sealed class RunStats
{
    public readonly List<LevelStats> Levels = new();
    public LevelStats? Current => Levels.Count > 0 ? Levels[^1] : null;

    public float ValueExtracted => Levels.Sum(l => l.ValueExtracted);
    public float ValueLost => Levels.Sum(l => l.ValueLost);
    /// <summary>
    /// An unfinished last level adds its live running time.
    /// </summary>
    public float Duration => Levels.Sum(l => l.Duration);

    public List<PlayerStats> Totals()
    {
        var accumulated = new Dictionary<string, PlayerStats>();

        foreach (LevelStats level in Levels)
        {
            foreach (PlayerStats p in level.Players.Values)
            {
                if (!accumulated.TryGetValue(p.Id, out PlayerStats total))
                {
                    total = new PlayerStats { Id = p.Id, Name = p.Name, Order = p.Order };
                    accumulated[p.Id] = total;
                }

                // The name is overwritten each level, so totals show the latest name, while Order
                // keeps its first-seen value.
                total.Name = p.Name;
                total.AddFrom(p);
            }
        }

        return accumulated.Values
            .Where(p => !p.IsUnknown || p.HasActivity)
            .OrderBy(p => p.IsUnknown)
            .ThenByDescending(p => p.ValueHauled)
            .ThenBy(p => p.Order)
            .ToList();
    }
}
