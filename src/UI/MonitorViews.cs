/*
 * Draws the sections of the truck-cab monitor into a parent RectTransform: a header with logo,
 * title and either a blinking live timer or a caption; a row of three value tiles; a damage card
 * ranking the biggest breakers; and a paged player table. Each public method takes a vertical
 * offset and a size from its caller and lays out its widgets inside the shared Pad margin, so the
 * caller stacks sections by passing growing y values. None of them keeps state between calls. The
 * caller clears the parent and redraws every section on each rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using BlackBoxReborn.Stats;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BlackBoxReborn.UI;

internal static class MonitorViews
{
    /// <summary>
    /// Left and right margin used by every section, so tiles, cards and header line up on both
    /// edges.
    /// </summary>
    const float Pad = 34f;

    public static void Header(RectTransform p, float w, string caption, LevelStats level, bool live)
    {
        // The right-hand label spans from the centre to the right margin, so it is cx - Pad wide.
        var cx = w / 2f;
        Views.Logo(p, Pad, 26f, 64f);

        var title = Ui.Display(Ui.Label(p, "BLACK BOX", 76, Theme.Text));
        title.overflowMode = TextOverflowModes.Overflow;
        title.characterSpacing = 4;
        Ui.Place(title.rectTransform, 118, 18, 420, 80);

        var right = Ui.Display(Ui.Label(p, "", 54, Theme.Text, TextAlignmentOptions.Right));
        right.overflowMode = TextOverflowModes.Overflow;
        // The live timer needs a level to read a duration from. Otherwise the caption is shown in
        // the accent colour, and it may be empty.
        if (live && level != null)
        {
            // Flips every 0.625 s of unscaled time. At t = 1.0, floor(1.6) = 1 is odd, so the dot
            // takes the dim colour.
            var blink = Mathf.FloorToInt(Time.unscaledTime * 1.6f) % 2 == 0;
            right.text = $"<color={Theme.Rich(blink ? Theme.Bad : Theme.Hex("5A1E1F"))}>●</color> " +
                         Format.Duration(level.Duration);
        }
        else
        {
            right.text = caption;
            right.color = Theme.Accent;
        }
        Ui.Place(right.rectTransform, cx, 24, cx - Pad, 70);
    }

    /// <summary>
    /// One value tile: a surface box, a small tinted bar, an uppercase label, and a value that
    /// auto-sizes between 40 and 104 so long figures shrink to fit the tile.
    /// </summary>
    static void BigStat(RectTransform p, float x, float y, float w, float h, string label, string value, Color color)
    {
        Ui.Place(Ui.Box(p, Theme.Surface, "Stat").rectTransform, x, y, w, h);
        Ui.Place(Ui.Box(p, color, "StatBar", alpha: 0.30f).rectTransform, x + 22, y + 26, 30, 8);

        var l = Ui.Label(p, label.ToUpperInvariant(), 30, Theme.Muted);
        l.characterSpacing = 3;
        Ui.Place(l.rectTransform, x + 62, y + 10, w - 80, 40);

        var v = Ui.Display(Ui.Label(p, value, 104, color));
        v.enableAutoSizing = true;
        v.fontSizeMin = 40;
        v.fontSizeMax = 104;
        v.overflowMode = TextOverflowModes.Overflow;
        Ui.Place(v.rectTransform, x + 22, y + 50, w - 44, h - 58);
    }

    public static void Stats(RectTransform p, float y, float w, float h, LevelStats level, bool shop)
    {
        // Width left after both margins and the two 18-unit gaps, split three ways. For w = 1180
        // that is (1180 - 68 - 36) / 3 ≈ 358.7.
        var third = (w - 2 * Pad - 2 * 18) / 3f;
        // Loss turns red only above 0.5, so a fractional residue stays muted. The third tile shows
        // discovered/spawned items in shop mode and remaining value otherwise.
        var cells = new[]
        {
            (Loc.T("kpi.extracted"), Format.Dollars(level.ValueExtracted), Theme.Good),
            (Loc.T("kpi.lost"), Format.Loss(level.ValueLost), level.ValueLost > 0.5f ? Theme.Bad : Theme.Muted),
            shop
                ? (Loc.T("kpi.discovered"), $"{level.ItemsDiscovered}/{level.ItemsSpawned}", Theme.Warn)
                : (Loc.T("kpi.remaining"), Format.Dollars(level.ValueRemaining), Theme.Info),
        };
        for (var i = 0; i < cells.Length; i++)
        {
            var (label, value, color) = cells[i];
            // Tile i starts at Pad + i * (third + 18). With w = 1180 the tiles start at 34, ≈410.7
            // and ≈787.3.
            BigStat(p, Pad + i * (third + 18), y, third, h, label, value, color);
        }
    }

    public static void Damage(RectTransform p, float y, float w, float h, LevelStats level)
    {
        var x = Pad;
        var iw = w - 2 * Pad;
        Ui.Place(Ui.Box(p, Theme.Surface, "Card").rectTransform, x, y, iw, h);

        var hdr = Ui.Label(p, Loc.T("sec.damage").ToUpperInvariant(), 30, Theme.Muted);
        hdr.characterSpacing = 3;
        Ui.Place(hdr.rectTransform, x + 26, y + 12, iw - 52, 40);

        // Cost of the most recent destruction.
        var latest = level.Feed.Count > 0 ? level.Feed[^1] : null;
        // When the feed has an entry, the bottom 58 units get a divider and that entry. h then
        // shrinks by 58 so the ranking rows fit above it.
        if (latest != null)
        {
            var (line, tail, color) = Views.Describe(latest);
            Ui.Place(Ui.Box(p, Theme.Border, "Rule", false, 1f).rectTransform, x + 26, y + h - 58 - 4, iw - 52, 2);
            Views.Dot(p, x + 26, y + h - 29 - 9, 18, color);
            Ui.Place(Ui.Label(p, line, 34, Theme.Muted, TextAlignmentOptions.Left, false).rectTransform,
                x + 58, y + h - 58, iw * 0.68f, 58);
            Ui.Place(Ui.Display(Ui.Label(p, tail, 40, color, TextAlignmentOptions.Right)).rectTransform,
                x + iw * 0.70f, y + h - 58, iw * 0.30f - 26, 58);
            h -= 58;
        }

        // Up to three players who broke more than 0.5 in value, largest first.
        var top = level.Players.Values.Where(r => r.ValueBroken > 0.5f)
            .OrderByDescending(r => r.ValueBroken).Take(3).ToList();
        // With nobody over the threshold, an italic message fills the card in place of the rows.
        if (top.Count == 0)
        {
            var empty = Ui.Label(p, Loc.T("sec.damage.empty"), 40, Theme.Faint,
                TextAlignmentOptions.Center, false);
            empty.fontStyle = FontStyles.Italic;
            Ui.Place(empty.rectTransform, x, y + 50, iw, h - 60);
            return;
        }

        // Only labelW and amountF set widths. The track and amount columns start at fixed
        // fractions 0.5 and 0.72 of the card width.
        const float labelW = 0.45f;    // fraction for the name
        const float trackF = 0.20f;    // fraction for the bar
        const float amountF = 0.28f;   // fraction for the loss figure
        // Rows share the height below the 60-unit header, capped at 78. With a feed entry and h =
        // 288: (230 - 60) / 3 ≈ 56.7.
        var rowH = Mathf.Min(78f, (h - 60) / top.Count);
        // The list is sorted descending, so the first row fills the whole track and the others
        // scale against it. peak is above 0.5, so it is never zero.
        var peak = top[0].ValueBroken;
        for (var i = 0; i < top.Count; i++)
        {
            var row = top[i];
            var ry = y + 56 + i * rowH;
            Views.Dot(p, x + 26, ry + rowH / 2 - 12, 24, Theme.Player(row.Order, row.IsUnknown));
            Ui.Place(Ui.Label(p, row.IsUnknown ? Loc.T("unknown") : row.Name, 46, Theme.Text).rectTransform,
                x + 66, ry, iw * labelW, rowH);

            var tx = x + iw * 0.5f;
            var tw = iw * trackF;
            // Mathf.Max keeps at least an 18-unit stub of fill, so a small loss still shows a bar.
            Ui.Place(Ui.Box(p, Theme.Track, "Track", alpha: 0.5f).rectTransform, tx, ry + rowH / 2 - 9, tw, 18);
            Ui.Place(Ui.Box(p, Theme.Bad, "Fill", alpha: 0.5f).rectTransform,
                tx, ry + rowH / 2 - 9, Mathf.Max(18, tw * row.ValueBroken / peak), 18);

            var loss = Ui.Display(Ui.Label(p, Format.Loss(row.ValueBroken), 66, Theme.Bad,
                TextAlignmentOptions.Right));
            loss.overflowMode = TextOverflowModes.Overflow;
            Ui.Place(loss.rectTransform, x + iw * 0.72f, ry, iw * amountF - 26, rowH);
        }
    }

    public static void Players(RectTransform p, float y, float w, float h, IList<PlayerStats> players,
        int page, out int pages)
    {
        // At least one page, three rows per page. page is reduced modulo pages so an ever-growing
        // counter wraps. With 7 players there are 3 pages, and page 5 becomes 2, which shows only
        // the seventh player.
        pages = Mathf.Max(1, Mathf.CeilToInt(players.Count / 3f));
        page %= pages;

        // Unknown players can't win a badge. If one player leads both hauled and broken, the MVP
        // badge wins because it is tested first.
        var ranked = players.Where(r => !r.IsUnknown).ToList();
        var mvp = ranked.Where(r => r.ValueHauled > 0.5f).OrderByDescending(r => r.ValueHauled).FirstOrDefault();
        var butter = ranked.Where(r => r.ValueBroken > 0.5f).OrderByDescending(r => r.ValueBroken).FirstOrDefault();

        var x = Pad;
        var iw = w - 2 * Pad;
        Ui.Place(Ui.Box(p, Theme.Surface, "Card").rectTransform, x, y, iw, h);
        // Right-aligned column headers over the hauled (0.50–0.75) and broken (0.75–1.00) value
        // columns below.
        foreach (var (label, a, b) in new[]
        {
            (Loc.T("col.hauled"), 0.50f, 0.75f),
            (Loc.T("col.broken"), 0.75f, 1.00f),
        })
        {
            var hdr = Ui.Label(p, label.ToUpperInvariant(), 28, Theme.Muted, TextAlignmentOptions.Right);
            hdr.characterSpacing = 3;
            Ui.Place(hdr.rectTransform, x + iw * a, y + 12, iw * (b - a) - 26, 36);
        }

        // Rows keep the order the caller passed in. rowH divides by three slots even on a short
        // last page, so spacing stays steady.
        var rows = players.Skip(page * 3).Take(3).ToList();
        var rowH = Mathf.Min(82f, (h - 56) / 3f);
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            var ry = y + 52 + i * rowH;
            Views.Dot(p, x + 26, ry + rowH / 2 - 12, 24, Theme.Player(row.Order, row.IsUnknown));

            // The badge follows the name, so it cannot collide with the name's width.
            string? badge = ReferenceEquals(row, mvp) ? Loc.T("badge.mvp")
                          : ReferenceEquals(row, butter) ? Loc.T("badge.butter") : null;
            // A badge reserves 190 units to the right of the name, and no badge reserves 10.
            var nameCap = iw * 0.5f - 66 - (badge != null ? 190f : 10f);
            var nameText = Ui.Label(p, row.IsUnknown ? Loc.T("unknown") : row.Name, 44, Theme.Text);
            nameText.enableAutoSizing = true;
            nameText.fontSizeMin = 30;
            nameText.fontSizeMax = 44;
            // Measured text width plus 4, capped at nameCap. The badge is then placed at x + 78 +
            // nameW, which puts it 12 units after the name.
            var nameW = Mathf.Min(nameText.GetPreferredValues(nameText.text).x + 4, nameCap);
            Ui.Place(nameText.rectTransform, x + 66, ry, nameW, rowH);
            if (badge != null)
                Views.Pill(p, x + 78 + nameW, ry + rowH / 2 - 19, badge,
                    ReferenceEquals(row, mvp) ? Theme.Good : Theme.Bad, Theme.Hex("101114"), 26);

            // Zero or near-zero values are drawn faint so real figures stand out.
            var vh = Ui.Display(Ui.Label(p, Format.Dollars(row.ValueHauled), 62,
                row.ValueHauled > 0.5f ? Theme.Good : Theme.Faint, TextAlignmentOptions.Right));
            vh.overflowMode = TextOverflowModes.Overflow;
            Ui.Place(vh.rectTransform, x + iw * 0.50f, ry, iw * 0.25f - 26, rowH);

            var vb = Ui.Display(Ui.Label(p, Format.Loss(row.ValueBroken), 62,
                row.ValueBroken > 0.5f ? Theme.Bad : Theme.Faint, TextAlignmentOptions.Right));
            vb.overflowMode = TextOverflowModes.Overflow;
            Ui.Place(vb.rectTransform, x + iw * 0.75f, ry, iw * 0.25f - 26, rowH);
        }
    }
}
