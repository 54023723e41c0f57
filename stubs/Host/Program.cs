// Stand-in for the game's executable (the game, BepInEx and Unity can't be had here): it loads the
// plugin as BepInEx's chain loader does, runs Unity's frames at 60 a second of game time and acts
// the game out from commands read line by line from standard input. Run it in the game folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

internal static class Program
{
    const float Frame = 1f / 60f;

    static readonly Dictionary<string, GameObject> Things = new(StringComparer.OrdinalIgnoreCase);
    static readonly Dictionary<string, PlayerAvatar> Players = new(StringComparer.OrdinalIgnoreCase);
    static readonly TMP_FontAsset GameFont = new() { name = "GameFont" };
    static HurtCollider trap;

    static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Kept("RunManager", typeof(RunManager));
        Kept("StatsManager", typeof(StatsManager));
        LoadPlugins();

        string line;
        for (var number = 1; (line = Console.ReadLine()) != null; number++)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith('#'))
                continue;
            try
            {
                Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
            }
            catch (Exception ex)
            {
                Console.WriteLine($"error: line {number}: {line.Trim()}: {ex.Message}");
            }
        }
    }

    /// <summary>Every [BepInPlugin] class of the plugin's assembly, on the kept manager object.</summary>
    static void LoadPlugins()
    {
        var manager = Kept("BepInEx_Manager");
        // Unlike BepInEx's chain loader, which scans the plugins folder, checks dependencies,
        // incompatibilities and process filters and orders plugins by their dependencies, this
        // loads every [BepInPlugin] type of one named assembly in the order GetTypes gives, with
        // no checks.
        foreach (var type in Assembly.Load("BlackBoxReborn").GetTypes())
        {
            var info = type.GetCustomAttribute<BepInPlugin>();
            if (info == null)
                continue;
            Console.WriteLine($"[Info   : BepInEx] Loading [{info.Name} {info.Version}]");
            manager.AddComponent(type);
        }
    }

    static GameObject Kept(string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        UnityEngine.Object.DontDestroyOnLoad(go);
        return go;
    }

    static void Run(string command, string[] a)
    {
        switch (command)
        {
            case "player": AddPlayer(a[0], a.ElementAtOrDefault(1)); break;
            case "newrun":
                RunManager.instance.levelsCompleted = 0;
                StatsManager.instance.saveFileCurrent = a.ElementAtOrDefault(0);
                break;
            case "level": LoadScene(new Level { name = "Level - " + a[0] }, a.Length > 1 ? int.Parse(a[1]) : 0); break;
            case "tutorial": LoadScene(RunManager.instance.levelTutorial, 0); break;
            case "lobby": LoadScene(RunManager.instance.levelLobby, 0); break;
            case "shop":
                if (SemiFunc.RunIsLevel() && !SemiFunc.RunIsTutorial())
                    RunManager.instance.levelsCompleted++;
                LoadScene(RunManager.instance.levelShop, 0);
                break;
            case "spawn":
                Thing(a[0], typeof(PhysGrabObject), typeof(ValuableObject), typeof(PhysGrabObjectImpactDetector))
                    .GetComponent<ValuableObject>().dollarValueOriginal = float.Parse(a[1]);
                break;
            case "cart": Thing(a[0], typeof(PhysGrabObject), typeof(PhysGrabCart)); break;
            case "box": Thing(a[0], typeof(PhysGrabObject), typeof(ItemValuableBox), typeof(PhysGrabObjectImpactDetector)); break;
            case "enemy":
                var enemy = Thing(a[0], typeof(EnemyParent), typeof(EnemyRigidbody), typeof(Enemy), typeof(HurtCollider));
                enemy.GetComponent<EnemyParent>().enemyName = a[1];
                enemy.GetComponent<HurtCollider>().enemyHost = enemy.GetComponent<Enemy>();
                LevelGenerator.Instance.Enemies.Add(enemy.GetComponent<Enemy>());
                break;
            case "item":
                var item = Thing(a[0], typeof(PhysGrabObject), typeof(ItemAttributes));
                item.GetComponent<ItemAttributes>().item = new Item { itemName = a[1], name = a[1] };
                new GameObject("Hurt", typeof(HurtCollider)).transform.SetParent(item.transform, false);
                break;
            case "move":
                var target = Players.TryGetValue(a[0], out var mover) ? mover.gameObject : Find(a[0]);
                target.transform.position = new Vector3(float.Parse(a[1]), float.Parse(a[2]), float.Parse(a[3]));
                break;
            case "discover": Get<ValuableObject>(a[0]).Discover(); break;
            case "grab":
                var held = Get<PhysGrabObject>(a[1]);
                held.playerGrabbing.Add(Player(a[0]).GetComponent<PhysGrabber>());
                held.lastPlayerGrabbing = Player(a[0]);
                break;
            case "drop": Get<PhysGrabObject>(a[1]).playerGrabbing.Remove(Player(a[0]).GetComponent<PhysGrabber>()); break;
            case "load":
            case "unload":
                var rider = Get<PhysGrabObjectImpactDetector>(a[0]);
                rider.currentCart = command == "load" ? Get<PhysGrabCart>(a[1]) : null;
                rider.inCart = rider.currentCart;
                break;
            case "absorb": Get<ItemValuableBox>(a[0]).Absorb(Get<PhysGrabObject>(a[1])); break;
            case "hit": Get<PhysGrabObjectImpactDetector>(a[0]).Break(float.Parse(a[1]), Find(a[0]).transform.position, 1); break;
            case "hurt": Hurter(a[0]).PhysObjectHurt(Get<PhysGrabObject>(a[1]), float.Parse(a[2])); break;
            case "fall": Find(a[0]).transform.position = new Vector3(0f, -60f, 0f); break;
            case "extract":
                var thing = Find(a[0]);
                var box = thing.GetComponent<ItemValuableBox>();
                var valuable = thing.GetComponent<ValuableObject>();
                HaulUI.instance.haul += Mathf.RoundToInt(box ? box.CurrentValue : valuable ? valuable.dollarValueCurrent : 0f);
                UnityEngine.Object.Destroy(thing);
                break;
            case "damage": Player(a[0]).playerHealth.Hurt(int.Parse(a[1])); break;
            case "kill":
                var killer = a.Length > 1 ? Get<Enemy>(a[1]) : null;
                Player(a[0]).PlayerDeath(killer ? LevelGenerator.Instance.Enemies.IndexOf(killer) : -1);
                break;
            case "key":
                Keyboard.current.Press(Enum.Parse<Key>(a[0], true));
                Engine.Step(Frame);
                break;
            case "chat": ChatManager.instance.chatActive = OnOff(a[0]); break;
            case "truck": PlayerAvatar.instance.RoomVolumeCheck.inTruck = OnOff(a[0]); break;
            case "locale": LocalizationSettings.SelectedLocale = a[0] == "none" ? null : Locale.CreateLocale(a[0]); break;
            case "wait":
                // Unity's frame times vary, but here a wait is cut into fixed 1/60 s Steps with
                // the count rounded, so wait 0.5 runs 30 Steps and wait 0.001 runs none.
                for (var frames = Mathf.RoundToInt(float.Parse(a[0]) / Frame); frames > 0; frames--)
                    Engine.Step(Frame);
                break;
            case "screen": Screen(); break;
            default: throw new ArgumentException("unknown command");
        }
    }

    static bool OnOff(string word) => word == "on" ? true : word == "off" ? false : throw new ArgumentException("on or off");

    /// <summary>The local player is the first to join; a player without a steam id has only its name.</summary>
    static void AddPlayer(string name, string steamId)
    {
        var go = Kept(name, typeof(PlayerHealth), typeof(RoomVolumeCheck), typeof(PlayerAvatar), typeof(PhysGrabber));
        var avatar = go.GetComponent<PlayerAvatar>();
        avatar.playerName = name;
        avatar.steamID = steamId;
        if (!PlayerAvatar.instance)
            PlayerAvatar.instance = avatar;
        Players[name] = avatar;
        if (GameDirector.instance)
            GameDirector.instance.PlayerList.Add(avatar);
    }

    /// <summary>A scene load: the level's generator, director, chat, truck and HUD, generated at once.</summary>
    static void LoadScene(Level level, int goal)
    {
        Engine.LoadScene();
        Things.Clear();
        trap = null;
        RunManager.instance.levelCurrent = level;

        var generator = new GameObject("Level Generator", typeof(LevelGenerator)).GetComponent<LevelGenerator>();
        new GameObject("Game Director", typeof(GameDirector)).GetComponent<GameDirector>().PlayerList.AddRange(Players.Values);
        new GameObject("Chat Manager", typeof(ChatManager));
        var truck = new GameObject("Truck");
        new GameObject("Truck Screen", typeof(TruckScreenText)).transform.SetParent(truck.transform, false);

        var hud = new GameObject("HUD", typeof(RectTransform), typeof(Canvas));
        var haul = new GameObject("Haul Goal", typeof(RectTransform), typeof(TextMeshProUGUI));
        haul.GetComponent<TextMeshProUGUI>().font = GameFont;
        haul.AddComponent<HaulUI>().goal = goal;
        haul.transform.SetParent(hud.transform, false);
        generator.Generated = true;
    }

    static GameObject Thing(string id, params Type[] components)
    {
        if (!LevelGenerator.Instance)
            throw new InvalidOperationException("no scene loaded");
        return Things[id] = new GameObject(id, components);
    }

    static GameObject Find(string id) =>
        Things.TryGetValue(id, out var go) && go ? go : throw new ArgumentException($"no thing '{id}'");

    static T Get<T>(string id) where T : Component =>
        Find(id).GetComponent<T>() ?? throw new ArgumentException($"'{id}' is no {typeof(T).Name}");

    static PlayerAvatar Player(string name) =>
        Players.TryGetValue(name, out var avatar) ? avatar : throw new ArgumentException($"no player '{name}'");

    /// <summary>An enemy's hurt collider, an item's (on its child), or the level's trap.</summary>
    static HurtCollider Hurter(string source)
    {
        if (source == "trap")
            return trap ? trap : trap = new GameObject("Trap", typeof(HurtCollider)).GetComponent<HurtCollider>();
        var go = Find(source);
        return go.GetComponent<HurtCollider>() ?? go.transform.GetChild(0).GetComponent<HurtCollider>();
    }

    /// <summary>
    /// Every active canvas at the top of its hierarchy: its name, its canvas groups' alpha and
    /// scale, and its active texts in drawing order with rich-text tags removed.
    /// </summary>
    static void Screen()
    {
        foreach (var go in Engine.Objects.Where(o => o.activeInHierarchy && o.GetComponent<Canvas>()
                     && !(o.transform.parent && o.transform.parent.GetComponentInParent<Canvas>())))
        {
            Console.WriteLine("canvas " + go.name);
            Print(go.transform);
        }
        Console.WriteLine("pause menu " + (GameDirector.instance && GameDirector.instance.PauseMenuOpen ? "open" : "closed"));
    }

    static void Print(Transform t)
    {
        if (!t.gameObject.activeSelf)
            return;
        var group = t.GetComponent<CanvasGroup>();
        if (group)
            Console.WriteLine($"  group alpha {group.alpha:0.##} scale {t.localScale.x:0.##}");
        var text = t.GetComponent<TextMeshProUGUI>();
        var shown = text && text.enabled ? text.GetParsedText().Replace('\n', ' ').Trim() : "";
        if (shown != "")
            Console.WriteLine("  " + shown);
        for (var i = 0; i < t.childCount; i++)
            Print(t.GetChild(i));
    }
}
