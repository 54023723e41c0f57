// Stand-in for the game's players and physical things (the game can't be had here): valuables,
// their impact detectors, carts, boxes, items, enemies and hurt colliders, with the game's side
// of the events the plugin counts done for real.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public string steamID;
    public string playerName;
    public bool deadSet;
    public PlayerHealth playerHealth;
    public RoomVolumeCheck RoomVolumeCheck;

    void Awake()
    {
        playerHealth = GetComponent<PlayerHealth>();
        RoomVolumeCheck = GetComponent<RoomVolumeCheck>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerDeath(int enemyIndex)
    {
        deadSet = true;
        playerHealth.health = 0;
    }
}

public sealed class PlayerHealth : MonoBehaviour
{
    public int health = 100;

    public void Hurt(int damage) => health = Mathf.Max(0, health - damage);
}

public sealed class RoomVolumeCheck : MonoBehaviour
{
    public bool inTruck;
}

public sealed class PhysGrabber : MonoBehaviour
{
    public PlayerAvatar playerAvatar;

    void Awake() => playerAvatar = GetComponent<PlayerAvatar>();
}

public sealed class PhysGrabObject : MonoBehaviour
{
    public readonly List<PhysGrabber> playerGrabbing = new();
    public PlayerAvatar lastPlayerGrabbing;
    public bool dead;
    public PhysGrabObjectImpactDetector impactDetector;

    float releasedAt;

    public Vector3 centerPoint => transform.position;

    /// <summary>
    /// The last grabber is kept while held and for a second after release; a thing that falls
    /// below the map is destroyed.
    /// </summary>
    void Update()
    {
        if (playerGrabbing.Count > 0)
        {
            lastPlayerGrabbing = playerGrabbing[0].playerAvatar;
            releasedAt = Time.time;
        }
        else if (lastPlayerGrabbing && Time.time - releasedAt > 1f)
            lastPlayerGrabbing = null;
        if (!dead && transform.position.y < -50f && impactDetector)
            impactDetector.DestroyObject();
    }
}

public sealed class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public ValuableObject valuableObject;
    public PhysGrabObject physGrabObject;
    public bool inCart;
    public PhysGrabCart currentCart;

    void Awake()
    {
        valuableObject = GetComponent<ValuableObject>();
        physGrabObject = GetComponent<PhysGrabObject>();
        physGrabObject.impactDetector = this;
    }

    /// <summary>
    /// Takes valueLost off the valuable (not below 0) or the box; outside the tutorial a valuable
    /// left under 15% of its original value is destroyed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Break(float valueLost, Vector3 contactPoint, int breakLevel)
    {
        var box = GetComponent<ItemValuableBox>();
        if (box)
            box.CurrentValue = Mathf.Max(0f, box.CurrentValue - valueLost);
        if (!valuableObject)
            return;
        valuableObject.dollarValueCurrent = Mathf.Max(0f, valuableObject.dollarValueCurrent - valueLost);
        if (!SemiFunc.RunIsTutorial() && valuableObject.dollarValueCurrent < valuableObject.dollarValueOriginal * 0.15f)
            DestroyObject();
    }

    /// <summary>Marks the thing dead; it breaks apart and is gone a moment later.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DestroyObject()
    {
        if (physGrabObject.dead)
            return;
        physGrabObject.dead = true;
        Destroy(gameObject, 0.1f);
    }
}

public sealed class PhysGrabCart : MonoBehaviour
{
    public PhysGrabObject physGrabObject;

    void Awake() => physGrabObject = GetComponent<PhysGrabObject>();
}

public sealed class ValuableObject : MonoBehaviour
{
    public float dollarValueOriginal;
    public float dollarValueCurrent;
    public bool discovered;
    public PhysGrabObject physGrabObject;

    void Awake() => physGrabObject = GetComponent<PhysGrabObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() => dollarValueCurrent = dollarValueOriginal;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Discover() => discovered = true;
}

public sealed class ItemValuableBox : MonoBehaviour
{
    public float CurrentValue;

    /// <summary>The valuable's current value goes into the box, and the valuable out of play.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Absorb(PhysGrabObject target)
    {
        CurrentValue += target.GetComponent<ValuableObject>().dollarValueCurrent;
        Destroy(target.gameObject);
    }
}

public sealed class Item : Object
{
    public string itemName;
}

public sealed class ItemAttributes : MonoBehaviour
{
    public Item item;
}

public sealed class HurtCollider : MonoBehaviour
{
    public Enemy enemyHost;

    /// <summary>
    /// Breaks damage off the target through its impact detector; a hurt worth the target's whole
    /// value smashes it outright once the impact is registered.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PhysObjectHurt(PhysGrabObject target, float damage)
    {
        var detector = target.impactDetector;
        var box = target.GetComponent<ItemValuableBox>();
        var value = detector.valuableObject ? detector.valuableObject.dollarValueCurrent : box ? box.CurrentValue : 0f;
        if (damage < value)
        {
            detector.Break(damage, target.centerPoint, 1);
            return;
        }
        detector.Break(0f, target.centerPoint, 3);
        detector.DestroyObject();
    }
}

public sealed class EnemyParent : MonoBehaviour
{
    public string enemyName;
}

public sealed class EnemyRigidbody : MonoBehaviour
{
    public EnemyParent enemyParent;
}

public sealed class Enemy : MonoBehaviour
{
    public bool HasRigidbody;
    public EnemyRigidbody Rigidbody;
    public EnemyParent EnemyParent;

    void Awake()
    {
        EnemyParent = GetComponentInParent<EnemyParent>();
        Rigidbody = GetComponent<EnemyRigidbody>();
        HasRigidbody = Rigidbody;
        if (Rigidbody)
            Rigidbody.enemyParent = EnemyParent;
    }
}
