using BlackBoxReborn.Stats;
using HarmonyLib;

namespace BlackBoxReborn.Patches
{
    /// <summary>A valuable placed in the level joins the loot.</summary>
    [HarmonyPatch(typeof(ValuableObject), "Start")]
    internal static class ValuableSpawned
    {
        private static void Postfix(ValuableObject __instance) => Tracker.OnValuableSpawned(__instance);
    }

    /// <summary>Runs before the game sets discovered, because only the first discovery counts.</summary>
    [HarmonyPatch(typeof(ValuableObject), "Discover")]
    internal static class ValuableDiscovered
    {
        private static void Prefix(ValuableObject __instance) => Tracker.OnDiscovered(__instance);
    }

    /// <summary>
    /// Runs before the hit lowers the value: the cause is captured first, then the loss is read.
    /// </summary>
    [HarmonyPatch(typeof(PhysGrabObjectImpactDetector), "Break")]
    internal static class ImpactBreak
    {
        private static void Prefix(PhysGrabObjectImpactDetector __instance, float valueLost)
        {
            DestroyCauses.Record(__instance);
            Tracker.OnBreak(__instance, valueLost);
        }
    }

    [HarmonyPatch(typeof(PhysGrabObjectImpactDetector), "DestroyObject")]
    internal static class ImpactDestroy
    {
        private static void Prefix(PhysGrabObjectImpactDetector __instance) => Tracker.OnDestroyedByImpactDetector(__instance);
    }

    /// <summary>The hurting collider is the active cause only while its hurt runs, even if it throws.</summary>
    [HarmonyPatch(typeof(HurtCollider), "PhysObjectHurt")]
    internal static class HurtCause
    {
        private static void Prefix(HurtCollider __instance) => DestroyCauses.ActiveHurt = __instance;

        private static void Finalizer() => DestroyCauses.ActiveHurt = null;
    }

    [HarmonyPatch(typeof(ItemValuableBox), "Absorb")]
    internal static class BoxAbsorb
    {
        private static void Prefix(ItemValuableBox __instance, PhysGrabObject target) => Tracker.OnAbsorbed(__instance, target);
    }

    [HarmonyPatch(typeof(PlayerAvatar), "PlayerDeath")]
    internal static class PlayerDeath
    {
        private static void Prefix(PlayerAvatar __instance, int enemyIndex) => Tracker.OnPlayerDeath(__instance, enemyIndex);
    }
}
