/*
 * Builds a world-space canvas parented to a truck anchor, placed and scaled from the static
 * placement fields. It redraws a compact stats screen through MonitorViews about once a second, or
 * sooner when the Tracker revision changes. The mode is fixed at creation: non-shop shows a live
 * timer, value tiles and damage ranking. Shop mode shows a report caption, a discovery tile and
 * player pages that rotate on their own timer.
 */
using System.Linq;
using BlackBoxReborn.Stats;
using UnityEngine;
using UnityEngine.UI;

namespace BlackBoxReborn.UI;

/// <summary>A WorldSpace screen mounted inside the transport truck's cab.</summary>
internal sealed class TruckMonitor : MonoBehaviour
{
    public const float Width = 1180f;
    public const float Height = 664f;

    /// <summary>Cab screen placement.</summary>
    public static Vector3 LocalOffset = new Vector3(-24.10f, 2.95f, 0f);
    /// <summary>
    /// WorldWidth is the screen's target width in world units.
    /// </summary>
    public static Vector3 LocalEuler = new Vector3(0f, 270f, 0f);
    public static float WorldWidth = 2.6f;

    RectTransform content = null!;
    float nextRebuild;
    int builtRevision = -1;
    int page;
    float nextPage;
    bool shop;

    /// <summary>
    /// shop is set before Build, and placement is applied last, once the RectTransform has its
    /// size.
    /// </summary>
    public static TruckMonitor Create(Transform anchor, bool shop)
    {
        var go = new GameObject("BlackBoxMonitor", typeof(RectTransform))
        {
            layer = anchor.gameObject.layer,
        };
        go.transform.SetParent(anchor, false);

        var monitor = go.AddComponent<TruckMonitor>();
        monitor.shop = shop;
        monitor.Build();
        monitor.ApplyPlacement();
        return monitor;
    }

    /// <summary>(Re)applies the cab placement and scale from the static fields.</summary>
    public void ApplyPlacement()
    {
        var rt = (RectTransform)transform;
        rt.localPosition = LocalOffset;
        rt.localRotation = Quaternion.Euler(LocalEuler);

        var parentScale = transform.parent ? transform.parent.lossyScale.x : 1f;
        // WorldWidth / Width gives world units per canvas unit (2.6 / 1180 ≈ 0.0022). Dividing by
        // the parent's x scale cancels it, so a parent scale of 2 gives ≈ 0.0011. The 0.0001 floor
        // prevents division by zero.
        rt.localScale = Vector3.one * (WorldWidth / Width / Mathf.Max(0.0001f, parentScale));
    }

    void Build()
    {
        var canvas = gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;

        var rt = (RectTransform)transform;
        rt.sizeDelta = new Vector2(Width, Height);

        var scaler = gameObject.AddComponent<CanvasScaler>();
        // Renders dynamic text at 3 pixels per unit so it stays sharp on the small world-space
        // screen.
        scaler.dynamicPixelsPerUnit = 3f;

        // The bezel extends 18 units beyond the screen on every side.
        Ui.Fill(Ui.Box(rt, Theme.Hex("050506"), "Bezel").rectTransform, -18, -18, -18, -18);
        Ui.Fill(Ui.Box(rt, Theme.Hex("0B0C0F"), "Screen", alpha: 0.6f).rectTransform, 0, 0, 0, 0);

        content = Ui.Fill(Ui.Rect("Content", rt), 0, 0, 0, 0);
    }

    void Update()
    {
        // Cycle the player page on its own clock rather than per rebuild.
        if (Time.unscaledTime >= nextPage)
        {
            nextPage = Time.unscaledTime + Settings.MonitorPageSeconds.Value;
            page++;
            // Forgetting the built revision forces a rebuild this frame, so the new page appears
            // at once.
            builtRevision = -1;
        }

        if (Tracker.Revision == builtRevision && Time.unscaledTime < nextRebuild) return;
        builtRevision = Tracker.Revision;
        nextRebuild = Time.unscaledTime + 1f;
        Ui.Clear(content);

        var level = Tracker.Run.Current;
        // Without a current level, only the header is drawn.
        if (level == null)
        {
            MonitorViews.Header(content, Width, "", null, false);
            return;
        }

        if (!shop)
        {
            MonitorViews.Header(content, Width, "", level, live: !level.Finished);
            MonitorViews.Stats(content, 118, Width, 210, level, shop: false);
            MonitorViews.Damage(content, 346, Width, 288, level);
        }
        else
        {
            MonitorViews.Header(content, Width, $"{Loc.T("report.short")} · {Loc.T("level.n", level.Number)}".ToUpperInvariant(),
                level, live: false);
            MonitorViews.Stats(content, 118, Width, 190, level, shop: true);
            // The growing page counter is wrapped inside Players. The page count it returns isn't
            // needed here.
            MonitorViews.Players(content, 326, Width, 308, level.RankedPlayers.ToList(), page, out _);
        }
    }
}
