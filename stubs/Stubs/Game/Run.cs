// Stand-in for the game's run, scene and HUD classes (the game can't be had here): the members the
// plugin reads, holding what the host program sets, with the game's few rules that the plugin meets.
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public enum InputKey { Back }

public static class SemiFunc
{
    /// <summary>The tutorial counts as a level; the shop and the lobby don't.</summary>
    public static bool RunIsLevel() => RunManager.instance && RunManager.instance.levelCurrent
        && !RunIsShop() && !RunIsLobby();

    public static bool RunIsShop() => Is(r => r.levelShop);
    public static bool RunIsLobby() => Is(r => r.levelLobby);
    public static bool RunIsTutorial() => Is(r => r.levelTutorial);

    static bool Is(System.Func<RunManager, Level> level) =>
        RunManager.instance && RunManager.instance.levelCurrent == level(RunManager.instance);

    public static bool InputDown(InputKey key) => Keyboard.current[Key.Escape].wasPressedThisFrame;

    /// <summary>The level's i-th enemy; an index outside the list throws.</summary>
    public static Enemy EnemyGetFromIndex(int index) => LevelGenerator.Instance.Enemies[index];

    public static string DollarGetString(int value) => value.ToString("#,0", CultureInfo.InvariantCulture);
}

public sealed class Level : Object
{
    public string NarrativeName;
}

public sealed class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public int levelsCompleted;
    public Level levelCurrent;
    public Level levelShop = new() { name = "Level - Shop" };
    public Level levelLobby = new() { name = "Level - Lobby" };
    public Level levelTutorial = new() { name = "Level - Tutorial" };

    void Awake() => instance = this;
}

public sealed class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public string saveFileCurrent;

    void Awake() => instance = this;
}

public sealed class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    public readonly List<Enemy> Enemies = new();

    void Awake() => Instance = this;
}

public sealed class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public List<PlayerAvatar> PlayerList = new();
    public float disableEscMenuTimer;
    public bool PauseMenuOpen;

    void Awake() => instance = this;

    /// <summary>Escape opens the pause menu once the timer that blocks it has run out.</summary>
    void Update()
    {
        if (disableEscMenuTimer > 0f)
            disableEscMenuTimer -= Time.deltaTime;
        else if (SemiFunc.InputDown(InputKey.Back))
            PauseMenuOpen = true;
    }
}

public sealed class ChatManager : MonoBehaviour
{
    public static ChatManager instance;
    public bool chatActive;

    void Awake() => instance = this;
}

public sealed class TruckScreenText : MonoBehaviour
{
    public static TruckScreenText instance;

    void Awake() => instance = this;
}

/// <summary>The haul-goal text on the HUD: the haul so far and the goal, written every frame.</summary>
public sealed class HaulUI : MonoBehaviour
{
    public static HaulUI instance;
    public TextMeshProUGUI Text;
    public int haul;
    public int goal;

    void Awake()
    {
        instance = this;
        Text = GetComponent<TextMeshProUGUI>();
    }

    void Update() => Text.text = "$" + SemiFunc.DollarGetString(haul) + " / $" + SemiFunc.DollarGetString(goal);
}
