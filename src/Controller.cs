/*
 * Drives the mod each frame from one persistent component. Awake exposes itself through the static
 * Instance and attaches a StatsPanel to the same object. Update then runs tracking, keyboard
 * handling and monitor upkeep in that order, each through Guard, so one failing step does not skip
 * the others. The truck monitor is built only while the configured conditions hold and is torn
 * down as soon as they stop.
 */
using BlackBoxReborn.Stats;
using BlackBoxReborn.UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BlackBoxReborn;

internal sealed class Controller : MonoBehaviour
{
    internal static Controller Instance;

    public StatsPanel Panel => panel;
    public TruckMonitor Monitor => monitor;

    private StatsPanel panel;
    private TruckMonitor monitor;
    private int errors;

    private void Awake()
    {
        Instance = this;
        panel = gameObject.AddComponent<StatsPanel>();
    }

    private void Update()
    {
        Guard(Tracker.Tick, "Tick");
        Guard(HandleInput, "Input");
        Guard(UpdateMonitor, "Monitor");
    }

    /// <summary>
    /// Swallows any exception so Update keeps running; only the first 20 failures across all three
    /// steps are logged, and later errors are dropped silently.
    /// </summary>
    private void Guard(System.Action action, string where)
    {
        try
        {
            action();
        }
        catch (System.Exception ex)
        {
            // A stats mod must never break the level
            if (errors++ < 20)
                Plugin.Log.LogError($"{where}: {ex}");
        }
    }

    private void HandleInput()
    {
        var keyboard = Keyboard.current;
        if (keyboard == null)
            return;

        // Don't open the panel while typing in chat
        if (ChatManager.instance && ChatManager.instance.chatActive)
            return;

        // Key.None turns the toggle off; the toggle is checked before IsOpen, so arrows pressed in
        // the frame that opens the panel already act.
        var key = Settings.PanelKey.Value;
        if (key != Key.None && keyboard[key].wasPressedThisFrame)
            panel.Toggle();

        if (!panel.IsOpen)
            return;

        if (keyboard.leftArrowKey.wasPressedThisFrame)
            panel.ChangeTab(-1);
        if (keyboard.rightArrowKey.wasPressedThisFrame)
            panel.ChangeTab(1);
        if (keyboard.upArrowKey.wasPressedThisFrame)
            panel.ChangeSelection(-1);
        if (keyboard.downArrowKey.wasPressedThisFrame)
            panel.ChangeSelection(1);
        // Digits 1-3 pick the tab with that number on its pill.
        for (var i = 0; i < 3; i++)
            if (keyboard[Key.Digit1 + i].wasPressedThisFrame)
                panel.SetTab(i);
    }

    private void UpdateMonitor()
    {
        var inLevel = SemiFunc.RunIsLevel();
        // The lobby is treated like the shop, and this flag is what TruckMonitor.Create receives
        // to pick its mode.
        var inShop = SemiFunc.RunIsShop() || SemiFunc.RunIsLobby();
        var source = TruckScreenText.instance;

        var shouldShow = Settings.MonitorEnabled.Value
            && (inLevel || inShop)
            && source
            && LevelGenerator.Instance
            && LevelGenerator.Instance.Generated;

        if (!shouldShow)
        {
            if (monitor)
                Destroy(monitor.gameObject);
            monitor = null;
            return;
        }

        // Destroyed with the scene, rebuilt on the next one
        if (!monitor)
            monitor = TruckMonitor.Create(
                source.transform.parent ? source.transform.parent : source.transform,
                inShop);
    }
}
