/*
 * BepInEx entry point that sets up logging, configuration, Harmony patches and a hidden persistent
 * object carrying the Controller.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BlackBoxReborn;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "pelrivo.BlackBoxReborn";
    public const string Name = "Black Box Reborn";
    public const string Version = "1.0.0";

    internal static ManualLogSource Log;

    private void Awake()
    {
        Log = Logger;
        // Settings must be bound before the Controller exists, since its Update reads them.
        Settings.Bind(Config);

        var harmony = new Harmony(Guid);
        harmony.PatchAll(typeof(Plugin).Assembly);

        var go = new GameObject("BlackBoxReborn");
        go.hideFlags = HideFlags.HideAndDontSave;
        // Survives scene changes, so the Controller lives for the whole session.
        DontDestroyOnLoad(go);
        go.AddComponent<Controller>();

        Log.LogInfo($"Black Box Reborn {Version} cargado");
    }
}
