/*
 * An in-raid overlay window for statistics. Awake builds a screen-space canvas holding a centred
 * fixed-size panel, and the panel stays hidden until Toggle opens it. Every frame, Update eases
 * alpha and scale toward the open or closed state and deactivates the panel once it has fully
 * faded. While the panel is visible, Update rebuilds it when it is marked dirty, when the Tracker
 * revision changes, or once a second. Rebuild clears the content rect and redraws header, tab
 * strip, the active tab's body and the footer. The tab and selection methods only set state and
 * mark dirty, and their effect shows on the next rebuild.
 */
using System.Linq;
using BlackBoxReborn.Stats;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BlackBoxReborn.UI;

/// <summary>The in-raid window that holds statistics.</summary>
internal sealed class StatsPanel : MonoBehaviour
{
    public const float Width = 1180f;
    public const float Height = 700f;
    const float HeaderH = 82f;
    const float FooterH = 40f;

    static readonly string[] Tabs = { "tab.level", "tab.players", "tab.run" };

    RectTransform root = null!;
    RectTransform content = null!;
    CanvasGroup group = null!;

    /// <summary>
    /// open is the target state. visibility is the eased 0–1 progress toward it.
    /// </summary>
    bool open;
    float visibility;
    int tab;
    /// <summary>
    /// May drift out of range through ChangeSelection. DrawPlayers clamps it before use.
    /// </summary>
    int selected;
    float nextRebuild;
    /// <summary>
    /// -1 never matches a real revision, so the first visible frame always rebuilds.
    /// </summary>
    int builtRevision = -1;
    bool dirty;

    public bool IsOpen => open;

    void Awake()
    {
        var canvasGo = new GameObject("BlackBoxPanel", typeof(RectTransform));
        canvasGo.transform.SetParent(transform, false);
        canvasGo.layer = 5; // UI

        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order draws this overlay above canvases with lower orders.
        canvas.sortingOrder = 900;

        var scaler = canvasGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // 0.5 blends width and height matching when the screen aspect differs from 1920x1080.
        scaler.matchWidthOrHeight = 0.5f;

        root = Ui.Rect("Panel", canvasGo.transform);
        root.anchorMin = root.anchorMax = root.pivot = new Vector2(0.5f, 0.5f);
        root.sizeDelta = new Vector2(Width, Height);

        group = root.gameObject.AddComponent<CanvasGroup>();
        // The panel starts transparent and takes no input or raycasts. Update only changes alpha,
        // so it never blocks clicks.
        group.alpha = 0;
        group.interactable = false;
        group.blocksRaycasts = false;

        // The border is inset by -1, so it sticks out one unit past the backdrop drawn over it and
        // leaves a 1-unit outline.
        Ui.Fill(Ui.Box(root, Theme.Border, "Border", alpha: 0.9f).rectTransform, -1, -1, -1, -1);
        Ui.Fill(Ui.Box(root, Theme.Backdrop, "Backdrop", alpha: 0.9f).rectTransform, 0, 0, 0, 0);

        // Top accent line.
        Ui.Place(Ui.Box(root, Theme.Accent, "TopLine", false, 1f).rectTransform, 28, 0, 120, 3);

        // Only this child is cleared on rebuild. Border, backdrop and top line persist.
        content = Ui.Fill(Ui.Rect("Content", root), 0, 0, 0, 0);
        root.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opening reactivates the panel and forces a rebuild. Closing only clears open, and Update
    /// fades the panel out and deactivates it.
    /// </summary>
    public void Toggle()
    {
        open = !open;
        if (open)
        {
            root.gameObject.SetActive(true);
            dirty = true;
        }
    }

    public void Close() => open = false;

    public void ChangeTab(int delta)
    {
        // Adding Tabs.Length keeps a step back from the first tab non-negative: (0 - 1 + 3) % 3 =
        // 2, the last tab.
        tab = (tab + delta + Tabs.Length) % Tabs.Length;
        dirty = true;
    }

    public void SetTab(int index)
    {
        tab = Mathf.Clamp(index, 0, Tabs.Length - 1);
        dirty = true;
    }

    public void ChangeSelection(int delta)
    {
        if (tab != 1) return; // only the players tab has a selection
        selected += delta;
        dirty = true;
    }

    void Update()
    {
        // Ease in/out.
        var target = open ? 1f : 0f;
        // At 7 per second a full fade takes about 0.14 s.
        visibility = Mathf.MoveTowards(visibility, target, Time.unscaledDeltaTime * 7f);
        // Ease-out cubic: visibility 0.5 gives t = 1 - 0.5³ = 0.875.
        var t = 1f - Mathf.Pow(1f - visibility, 3);
        group.alpha = t;
        // The user's PanelScale setting is multiplied by a small grow from 96% to 100% while
        // fading in.
        root.localScale = Vector3.one * (Settings.PanelScale.Value * Mathf.Lerp(0.96f, 1f, t));

        // Fully hidden, so the panel is deactivated and no rebuild runs.
        if (!open && visibility <= 0f)
        {
            if (root.gameObject.activeSelf) root.gameObject.SetActive(false);
            return;
        }

        if (dirty || Tracker.Revision != builtRevision || Time.unscaledTime >= nextRebuild)
            Rebuild();
    }

    // ------------------------------------------------------------------

    void Rebuild()
    {
        // The bookkeeping is reset before drawing, so the next rebuild waits a second unless dirty
        // or the revision changes.
        dirty = false;
        builtRevision = Tracker.Revision;
        nextRebuild = Time.unscaledTime + 1f;
        Ui.Clear(content);

        var run = Tracker.Run;
        var level = run.Current;

        Views.Header(content, Width, level);
        DrawTabs();

        // The body sits 28 in from each side and between header and footer: 1124 by 700 - 82 - 40
        // - 16 = 562.
        var body = Ui.Place(Ui.Rect("Body", content), 28, HeaderH + 8, Width - 56, Height - HeaderH - FooterH - 16);
        var w = body.rect.width;
        var h = body.rect.height;

        switch (tab)
        {
            case 0: DrawLevel(body, w, h, level); break;
            case 1: DrawPlayers(body, w, h, level); break;
            default: DrawRun(body, w, h, run); break;
        }

        var hotkey = Settings.PanelKey.Value.ToString();
        Ui.Place(Ui.Box(content, Theme.Border, "FooterRule", false, 1f).rectTransform, 28, Height - FooterH, Width - 56, 1);
        Ui.Place(Ui.Label(content, Loc.T("hint.panel", hotkey), 13, Theme.Faint, TextAlignmentOptions.Left, false).rectTransform,
            28, Height - FooterH + 2, Height, FooterH - 4);
        Ui.Place(Ui.Label(content, "v" + Plugin.Version, 13, Theme.Faint, TextAlignmentOptions.Right, false).rectTransform,
            Width - 220, Height - FooterH + 2, 192, FooterH - 4);
    }

    // Tabs are right-aligned, and each names its section.
    void DrawTabs()
    {
        // Tabs are laid out right to left from 28 units inside the right edge. Each is its text
        // width plus 32, with an 8-unit gap.
        var x = Width - 28f;
        var order = Enumerable.Range(0, Tabs.Length).Reverse(); // right-aligned
        foreach (var i in order)
        {
            var active = i == tab;
            var t = Ui.Label(content,
                $"<size=75%><color={Theme.Rich(active ? Theme.Hex("5A2A08") : Theme.Faint)}>{i + 1}</color></size>  {Loc.T(Tabs[i])}",
                15, active ? Theme.Hex("141518") : Theme.Muted, TextAlignmentOptions.Center, true, "Tab");
            var width = t.GetPreferredValues(t.text).x + 32;
            x -= width;
            var pill = Ui.Box(content, active ? Theme.Accent : Theme.SurfaceHi, "TabBg", alpha: 0.45f);
            Ui.Place(pill.rectTransform, x, HeaderH - 58, width, 36);
            // Moving the pill to the label's sibling index pushes the label after it, so the pill
            // draws behind the text.
            pill.transform.SetSiblingIndex(t.transform.GetSiblingIndex());
            Ui.Place(t.rectTransform, x, HeaderH - 58, width, 36);
            x -= 8;
        }
    }

    static void DrawEmpty(RectTransform body, float w, float h)
    {
        Views.Logo(body, w / 2 - 32, h / 2 - 90, 64);
        Ui.Place(Ui.Label(body, Loc.T("level.none"), 22, Theme.Text, TextAlignmentOptions.Center).rectTransform,
            0, h / 2 - 10, w, 30);
        Ui.Place(Ui.Label(body, Loc.T("level.none.sub"), 15, Theme.Muted, TextAlignmentOptions.Center, false).rectTransform,
            0, h / 2 + 24, w, 24);
    }

    // --- Tabs ------------------------------------------------------------

    static void DrawLevel(RectTransform body, float w, float h, LevelStats level)
    {
        if (level == null) { DrawEmpty(body, w, h); return; }

        Views.LevelKpis(body, 0, 0, w, 116, level);
        Views.ValueBar(body, 0, 134, w, level);

        var half = (w - 14) / 2;
        Views.DamageRanking(body, 0, 196, half, h - 196, level);
        Views.Feed(body, half + 14, 196, half, h - 196, level);
    }

    void DrawPlayers(RectTransform body, float w, float h, LevelStats level)
    {
        if (level == null) { DrawEmpty(body, w, h); return; }

        var ranked = level.RankedPlayers.ToList();
        // With no ranked players the body is left blank.
        if (ranked.Count == 0) return;

        selected = Mathf.Clamp(selected, 0, ranked.Count - 1);
        var pick = ranked[selected];

        // The table gets the upper 62% and returns where it ended. The detail view fills the rest
        // after a 14-unit gap.
        var bottom = Views.PlayerTable(body, 0, 0, w, h * 0.62f, ranked, pick.Id, false, 0, int.MaxValue);
        Views.ItemDetail(body, 0, bottom + 14, w, h - bottom - 14, pick);
    }

    static void DrawRun(RectTransform body, float w, float h, RunStats run)
    {
        if (run.Levels.Count == 0) { DrawEmpty(body, w, h); return; }

        Views.RunKpis(body, 0, 0, w, 116, run);

        // A 60/40 split with the 14-unit gutter shared as 7 on each side.
        var left = w * 0.60f;
        Views.LevelsTable(body, 0, 132, left - 7, h - 132, run);
        Views.RunPlayers(body, left + 7, 132, w - left - 7, h - 132, run.Totals());
    }
}
