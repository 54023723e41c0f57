using BlackBoxReborn.UI;
using HarmonyLib;

namespace BlackBoxReborn.Patches
{
    /// <summary>Escape cierra el panel antes de que GameDirector abra el menú.</summary>
    [HarmonyPatch(typeof(GameDirector), "Update")]
    internal static class EscClosesPanel
    {
        /// <summary>
        /// This runs before GameDirector.Update, so the key is handled before the menu reads it.
        /// </summary>
        private static void Prefix(GameDirector __instance)
        {
            var panel = Controller.Instance ? Controller.Instance.Panel : null;
            if (!panel || !panel.IsOpen)
                return;

            // While chat is open, Escape belongs to chat.
            if (ChatManager.instance && ChatManager.instance.chatActive)
                return;

            if (!SemiFunc.InputDown(InputKey.Back))
                return;

            panel.Close();
            // Evita que el mismo Escape abra también el menú.
            __instance.disableEscMenuTimer = 0.2f;
        }
    }
}
