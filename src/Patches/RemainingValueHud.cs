using BlackBoxReborn.Stats;
using BlackBoxReborn.UI;
using HarmonyLib;

namespace BlackBoxReborn.Patches
{
    /// <summary>
    /// Appends the value still on the map to the haul goal after the game writes it each frame.
    /// </summary>
    [HarmonyPatch(typeof(HaulUI), "Update")]
    internal static class RemainingValueHud
    {
        private static void Postfix(HaulUI __instance)
        {
            var level = Tracker.OpenLevel;
            if (level == null || !__instance.Text)
                return;

            // InTruck shows it only while the local player stands in the truck.
            var mode = Settings.RemainingValue.Value;
            var inTruck = PlayerAvatar.instance && PlayerAvatar.instance.RoomVolumeCheck
                          && PlayerAvatar.instance.RoomVolumeCheck.inTruck;
            if (mode != RemainingValueMode.Always && !(mode == RemainingValueMode.InTruck && inTruck))
                return;

            __instance.Text.text += $" <color={Theme.Rich(Theme.Remaining)}>{Format.Dollars(level.ValueRemaining)} {Loc.T("hud.left")}</color>";
        }
    }
}
