/*
 * Draws the shared visual blocks of the stats screens (logo, header, metric cards, share bar,
 * damage ranking, event feed, player and level tables, item list) into a parent RectTransform,
 * using Ui for primitives, Theme for colours and Loc for text. Every method is a stateless drawing
 * call: it takes a rectangle in parent coordinates and a LevelStats, RunStats or player list, then
 * creates boxes and labels placed with offsets added to x and y. Card draws the surface that most
 * sections sit in and returns the title height, which each section then skips before laying out
 * rows. Row counts come from the height given, so a section drops rows rather than growing.
 * Elements created later are drawn over earlier ones, so each background is created before the
 * text on top of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BlackBoxReborn.Stats;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BlackBoxReborn.UI
{
    /// Small compositions shared by the live overlay and the report. Everything here is built
    /// from Ui primitives and read from a stats model, so the report never re-walks the game.
    internal static class Views
    {
        /// <summary>
        /// Inner margin used by cards and rows; half of it is also left under each section's last
        /// row when working out how many rows fit.
        /// </summary>
        public const float Pad = 20f;

        // ---------------------------------------------------------------- header

        public static void Logo(RectTransform parent, float x, float y, float size)
        {
            // The mark is built from three boxes in stacking order: the accent square, a dark
            // inset, then an accent stripe across the inset. With size 40 the inset is 22.4 wide,
            // starts 8.8 in, is raised by 1.6 and is about 18.4 tall.
            Ui.Place(Ui.Box(parent, Theme.Accent, "Logo", true, size / 80f).rectTransform, x, y, size, size);
            float inner = size * 0.56f;
            Ui.Place(Ui.Box(parent, Theme.Hex("111215"), "LogoInner", true, inner / 90f).rectTransform,
                     x + (size - inner) / 2f, y + (size - inner) / 2f - size * 0.04f, inner, inner * 0.82f);
            // The stripe is 36% of the size wide and never thinner than 2 units; at size 40 it is
            // 14.4 by 2.8, placed 18.8 down.
            float stripe = size * 0.36f;
            Ui.Place(Ui.Box(parent, Theme.Accent, "LogoStripe", false, 1f).rectTransform,
                     x + (size - stripe) / 2f, y + size * 0.47f, stripe, Mathf.Max(2f, size * 0.07f));
        }

        /// <summary>
        /// Square box of the given size; the last Box argument scales with size (size / 40), as it
        /// does for the other rounded shapes here.
        /// </summary>
        public static void Dot(RectTransform parent, float x, float y, float size, Color color)
        {
            Ui.Place(Ui.Box(parent, color, "Dot", true, size / 40f).rectTransform, x, y, size, size);
        }

        /// A rounded pill with a letterspaced label — the game's own tag/chip idiom.
        public static float Pill(RectTransform parent, float x, float y, string text, Color bg, Color fg, float size = 12f)
        {
            // The label is created first so its preferred width can set the pill width: text width
            // plus 16, and font size plus 10 for height (22 at size 12).
            var l = Ui.Label(parent, text, size, fg, TextAlignmentOptions.Center, true, "PillText");
            l.characterSpacing = 3f;
            float w = l.GetPreferredValues(text).x + 16f;
            float h = size + 10f;
            var box = Ui.Box(parent, bg, "Pill", true, h / 40f);
            Ui.Place(box.rectTransform, x, y, w, h);
            // The box was created after the label and would cover it; taking the label's sibling
            // index pushes the label one slot later, so the label draws on top of the box.
            box.transform.SetSiblingIndex(l.transform.GetSiblingIndex());
            Ui.Place(l.rectTransform, x, y, w, h);
            // Callers use the returned width to place the next pill, as NameCell does.
            return w;
        }

        /// <summary>
        /// Draws the card surface and, when a title is given, a muted uppercase title row. The
        /// return value is how far down section content must start: 0 with no title, 46 with one.
        /// </summary>
        public static float Card(RectTransform parent, float x, float y, float w, float h, string title)
        {
            Ui.Place(Ui.Box(parent, Theme.Surface, "Card", true, 0.7f).rectTransform, x, y, w, h);
            if (string.IsNullOrEmpty(title)) return 0f;

            var t = Ui.Label(parent, title.ToUpperInvariant(), 14f, Theme.Muted, TextAlignmentOptions.Left, true, "CardTitle");
            t.characterSpacing = 4f;
            Ui.Place(t.rectTransform, x + Pad, y + 14f, w - Pad * 2f, 20f);
            return 46f; // height consumed by the title row
        }

        /// <summary>
        /// Italic faint placeholder centred over the given area, used by sections that have no rows
        /// to show.
        /// </summary>
        private static void Empty(RectTransform parent, float x, float y, float w, float h, string text)
        {
            var l = Ui.Label(parent, text, 16f, Theme.Faint, TextAlignmentOptions.Center, false, "Label");
            l.fontStyle = FontStyles.Italic;
            Ui.Place(l.rectTransform, x, y, w, h);
        }

        /// <summary>
        /// Unknown players get the localized "unknown" text instead of their stored name.
        /// </summary>
        private static string PlayerName(PlayerStats p) => p.IsUnknown ? Loc.T("unknown") : p.Name;

        /// A coloured dot with the player's name and any number of small badges beside it —
        /// so the leader and the dropper can carry a marker without burning a whole column.
        private static void NameCell(RectTransform parent, float x, float y, float w, float h,
                                     PlayerStats p, float size, params (string text, Color bg)[] badges)
        {
            // The dot is 55% of the font size (9.35 at size 17) and is centred vertically in the
            // row.
            float d = size * 0.55f;
            Dot(parent, x, y + (h - d) / 2f, d, Theme.Player(p.Order, p.IsUnknown));

            var name = Ui.Label(parent, PlayerName(p), size, p.IsUnknown ? Theme.Muted : Theme.Text,
                                TextAlignmentOptions.Left, !p.IsUnknown, "Label");
            // The name is sized to its own text so badges can follow it directly, but capped at
            // the cell width minus the dot and its gap so a long name cannot push past the cell.
            float nameW = Mathf.Min(name.GetPreferredValues(name.text).x + 2f, w - d - 12f);
            Ui.Place(name.rectTransform, x + d + 10f, y, nameW, h);

            // Badges start 8 units after the name. A badge is only started while at least 40 units
            // of cell remain, so any that do not fit are left out.
            float bx = x + d + 10f + nameW + 8f;
            foreach (var (text, color) in badges)
            {
                if (bx > x + w - 40f) break;
                bx += Pill(parent, bx, y + (h - 22f) / 2f, text, color, Theme.Hex("101114"), 11f) + 6f;
            }
        }

        // ---------------------------------------------------------------- header / kpis

        /// Title row + a second line of context. If the level is still running, the kicker
        /// becomes a blinking LIVE badge, so the overlay and the report look the same.
        public static void Header(RectTransform parent, float w, LevelStats level, string kicker = null)
        {
            // Logo, title, subtitle and LIVE marker use fixed positions near the top-left; only
            // the subtitle width depends on w, leaving 300 units free on the right.
            Logo(parent, Pad, 18f, 40f);

            // Title is one label; the second word is drawn smaller and in the accent colour with
            // inline size and colour tags.
            var title = Ui.Display(Ui.Label(parent, "BLACK BOX <size=60%><color=" + Theme.Rich(Theme.Accent) + ">REBORN</color></size>",
                36f, Theme.Text, TextAlignmentOptions.Left, true, "Title"));
            title.characterSpacing = 3f;
            title.overflowMode = TextOverflowModes.Overflow;
            Ui.Place(title.rectTransform, 74f, 10f, 420f, 38f);

            // The subtitle joins whatever is present: the kicker first, then level number, name
            // and duration when a level is given. With neither it is an empty label.
            var bits = new List<string>();
            if (!string.IsNullOrEmpty(kicker)) bits.Add(kicker);
            if (level != null)
            {
                bits.Add(Loc.T("level.n", level.Number));
                bits.Add(level.LevelName);
                bits.Add(Format.Duration(level.Duration));
            }
            var sub = Ui.Label(parent, string.Join("  ·  ", bits), 15f, Theme.Muted, TextAlignmentOptions.Left, false, "Subtitle");

            float x = 74f;
            if (level != null && !level.Finished)
            {
                // The phase flips every 0.625 s of unscaled time (1 / 1.6), so the dot colour
                // depends on when Header is called and also changes while time scale is zero.
                bool on = Mathf.FloorToInt(Time.unscaledTime * 1.6f) % 2 == 0;
                Dot(parent, x, 50f, 9f, on ? Theme.Bad : Theme.Hex("5A1E1F"));
                var live = Ui.Label(parent, Loc.T("live"), 13f, Theme.Bad, TextAlignmentOptions.Left, true, "Live");
                live.characterSpacing = 3f;
                Ui.Place(live.rectTransform, x + 15f, 44f, 120f, 20f);
                // The subtitle moves right past the dot and the LIVE text: 15 units for the dot,
                // the text width, then 7 more.
                x += 22f + live.GetPreferredValues(live.text).x;
            }
            Ui.Place(sub.rectTransform, x, 44f, w - x - 300f, 20f);
        }

        /// One row of metric cards: small label, big number, one muted line of context.
        public static void Kpis(RectTransform parent, float x, float y, float w, float h,
                                IList<(string label, string value, Color color, string sub)> items)
        {
            // Cards share the width evenly after 14-unit gaps; four cards in 1000 units are each
            // 239.5 wide. The list must not be empty, as its count divides the width.
            float cw = (w - 14f * (items.Count - 1)) / items.Count;
            for (int i = 0; i < items.Count; i++)
            {
                var (label, value, color, sub) = items[i];
                float cx = x + i * (cw + 14f);
                Ui.Place(Ui.Box(parent, Theme.Surface, "Kpi", true, 0.7f).rectTransform, cx, y, cw, h);
                // Short coloured tick before the label, in the same colour as the value, tying the
                // card to its metric.
                Ui.Place(Ui.Box(parent, color, "KpiAccent", true, 0.1f).rectTransform, cx + Pad, y + 18f, 18f, 4f);

                var l = Ui.Label(parent, label.ToUpperInvariant(), 13f, Theme.Muted, TextAlignmentOptions.Left, true, "Label");
                l.characterSpacing = 4f;
                Ui.Place(l.rectTransform, cx + Pad + 26f, y + 10f, cw - Pad * 2f - 26f, 20f);

                // Auto-sizing lets long values shrink from 50 down to 24 so they stay within the
                // card.
                var v = Ui.Display(Ui.Label(parent, value, 50f, color, TextAlignmentOptions.Left, true, "KpiValue"));
                v.enableAutoSizing = true;
                v.fontSizeMin = 24f;
                v.fontSizeMax = 50f;
                v.characterSpacing = 1f;
                Ui.Place(v.rectTransform, cx + Pad, y + 32f, cw - Pad * 2f, 48f);

                // The context line is anchored 34 units above the card's bottom edge, so it
                // follows h while the label and value keep fixed offsets from the top.
                Ui.Place(Ui.Label(parent, sub, 14f, Theme.Muted, TextAlignmentOptions.Left, false, "Label").rectTransform,
                         cx + Pad, y + h - 34f, cw - Pad * 2f, 20f);
            }
        }

        /// <summary>
        /// Four cards for one level. The lost card turns red only above 0.5, so a rounding leftover
        /// does not flag a loss; discovered shows found over spawned with the total smaller and
        /// muted; remaining turns muted with a done caption once the level finishes.
        /// </summary>
        public static void LevelKpis(RectTransform parent, float x, float y, float w, float h, LevelStats level)
        {
            Kpis(parent, x, y, w, h, new[]
            {
                (Loc.T("kpi.extracted"), Format.Dollars(level.ValueExtracted), Theme.Good,
                    Loc.T("kpi.extracted.sub", Format.Percent(level.ExtractedPercent), level.ItemsExtracted)),
                (Loc.T("kpi.lost"), Format.Loss(level.ValueLost), level.ValueLost > 0.5f ? Theme.Bad : Theme.Text,
                    Loc.T("kpi.lost.sub", level.ItemsDestroyed, level.Hits)),
                (Loc.T("kpi.discovered"), level.ItemsDiscovered + "<size=60%><color=" + Theme.Rich(Theme.Muted) + "> / " + level.ItemsSpawned + "</color></size>",
                    Theme.Warn, Loc.T("kpi.discovered.sub", level.ItemsSpawned)),
                (Loc.T("kpi.remaining"), Format.Dollars(level.ValueRemaining),
                    level.Finished ? Theme.Muted : Theme.Info,
                    level.Finished ? Loc.T("kpi.remaining.done") : Loc.T("kpi.remaining.sub")),
            });
        }

        /// Stacked share bar: how much of what spawned ended up extracted, lost, or unseen.
        public static void ValueBar(RectTransform parent, float x, float y, float w, LevelStats level)
        {
            // A finished level has nothing left to collect, so its remaining value is treated as 0
            // for both the legend and the bar.
            float remaining = level.Finished ? 0f : level.ValueRemaining;
            // At least 1 so the divisions below never divide by zero. With 600 extracted, 200 lost
            // and 200 remaining the total is 1000 and the legend reads 60%, 20%, 20%.
            float total = Mathf.Max(1f, level.ValueExtracted + level.ValueLost + remaining);

            var legend = new (string name, float value, Color color)[]
            {
                (Loc.T("bar.extracted"), level.ValueExtracted, Theme.Good),
                (Loc.T("bar.lost"), level.ValueLost, Theme.Bad),
                (Loc.T("bar.remaining"), remaining, Theme.Remaining),
            };

            // Legend entries run left to right, each advanced by its measured text width plus its
            // dot and spacing.
            float lx = x;
            foreach (var (name, value, color) in legend)
            {
                Dot(parent, lx, y + 5f, 10f, color);
                var l = Ui.Label(parent, name + " <color=" + Theme.Rich(Theme.Text) + ">" + Format.Percent(value / total * 100f) + "%</color>",
                                 14f, Theme.Muted, TextAlignmentOptions.Left, false, "Label");
                float lw = l.GetPreferredValues(l.text).x + 4f;
                Ui.Place(l.rectTransform, lx + 16f, y, lw, 20f);
                lx += 16f + lw + 22f;
            }

            float bx = x, by = y + 28f;
            // The full-width track goes down first; segments drawn after it cover it from the left
            // in legend order, and any part not covered shows as track.
            Ui.Place(Ui.Box(parent, Theme.Track, "BarTrack", true, 0.3f).rectTransform, x, by, w, 12f);
            foreach (var (_, value, color) in legend)
            {
                float seg = w * value / total;
                // Segments under one unit are skipped without moving bx; at w 500 the example
                // above gives segments 300, 100 and 100.
                if (seg < 1f) continue;
                Ui.Place(Ui.Box(parent, color, "BarSegment", true, 0.3f).rectTransform, bx, by, seg, 12f);
                bx += seg;
            }
        }

        /// <summary>
        /// Card listing players by value broken, largest first. Players at or under 0.5 are left
        /// out, and the section shows its empty text if none remain.
        /// </summary>
        public static void DamageRanking(RectTransform parent, float x, float y, float w, float h, LevelStats level)
        {
            float content = Card(parent, x, y, w, h, Loc.T("sec.damage"));
            var ranked = level.Players.Values.Where(p => p.ValueBroken > 0.5f)
                                .OrderByDescending(p => p.ValueBroken).ToList();
            if (ranked.Count == 0)
            {
                Empty(parent, x, y + content, w, h - content - Pad / 2f, Loc.T("sec.damage.empty"));
                return;
            }

            // The first ranked player is the largest, so every bar is scaled against it and the
            // leader's bar fills the full bar width.
            float max = ranked[0].ValueBroken;
            const float rowH = 40f;
            // Rows that fit under the title, at least one; with h 300 and a 46 title, (300 - 46 -
            // 10) / 40 gives 6 rows.
            int visible = Mathf.Max(1, Mathf.FloorToInt((h - content - Pad / 2f) / rowH));
            float rx = x + Pad, rw = w - Pad * 2f;

            for (int i = 0; i < Mathf.Min(visible, ranked.Count); i++)
            {
                var p = ranked[i];
                float ry = y + content + i * rowH;
                NameCell(parent, rx, ry, rw * 0.36f, rowH, p, 17f);

                float barX = rx + rw * 0.38f, barW = rw * 0.30f;
                Ui.Place(Ui.Box(parent, Theme.Track, "Track", true, 0.2f).rectTransform, barX, ry + Pad - 4f, barW, 8f);
                // Fill width is proportional to this player's share of the top value, never under
                // 8 so small amounts still show a bar.
                Ui.Place(Ui.Box(parent, Theme.Bad, "Fill", true, 0.2f).rectTransform, barX, ry + Pad - 4f, Mathf.Max(8f, barW * p.ValueBroken / max), 8f);

                // Loss value followed by the hit count, smaller and muted, in one right-aligned
                // label.
                var v = Ui.Label(parent, Format.Loss(p.ValueBroken) + " <size=75%><color=" + Theme.Rich(Theme.Muted) + ">· " + p.Hits + "</color></size>",
                                 17f, Theme.Bad, TextAlignmentOptions.Right, true, "Label");
                Ui.Place(v.rectTransform, rx + rw * 0.70f, ry, rw * 0.30f, rowH);
            }
        }

        /// <summary>
        /// Event feed card: takes as many of the latest events as fit and draws each as a coloured
        /// dot, a description, a value and an age.
        /// </summary>
        public static void Feed(RectTransform parent, float x, float y, float w, float h, LevelStats level)
        {
            float content = Card(parent, x, y, w, h, Loc.T("sec.feed"));
            if (level.Feed.Count == 0)
            {
                Empty(parent, x, y + content, w, h - content - Pad / 2f, Loc.T("sec.feed.empty"));
                return;
            }

            const float rowH = 36f;
            // Same fitting rule as DamageRanking with 36-unit rows.
            int visible = Mathf.Max(1, Mathf.FloorToInt((h - content - Pad / 2f) / rowH));
            float rx = x + Pad, rw = w - Pad * 2f;

            var recent = Enumerable.Reverse(level.Feed).Take(visible).ToList(); // newest first
            for (int i = 0; i < recent.Count; i++)
            {
                var e = recent[i];
                float ry = y + content + i * rowH;
                // Describe supplies the wording, the value text and the colour shared by the dot
                // and the value label.
                var (line, tail, color) = Describe(e);

                Dot(parent, rx, ry + rowH / 2f - 4f, 8f, color);
                Ui.Place(Ui.Label(parent, line, 16f, Theme.Text, TextAlignmentOptions.Left, false, "Label").rectTransform,
                         rx + 18f, ry, rw * 0.62f, rowH);
                Ui.Place(Ui.Label(parent, tail, 16f, color, TextAlignmentOptions.Right, true, "Label").rectTransform,
                         rx + rw * 0.60f, ry, rw * 0.24f, rowH);
                // Age is measured on Time.time, the scaled game clock, so event times must be
                // stored on that same clock.
                Ui.Place(Ui.Label(parent, Format.Ago(Time.time - e.Time), 13f, Theme.Faint, TextAlignmentOptions.Right, false, "Label").rectTransform,
                         rx + rw * 0.84f, ry, rw * 0.16f, rowH);
            }
        }

        /// <summary>
        /// Turns one feed event into its display line, value text and colour. The actor name is
        /// wrapped in bold tags before being passed into the localized templates.
        /// </summary>
        internal static (string line, string tail, Color color) Describe(FeedEvent e)
        {
            string who = "<b>" + e.Who + "</b>";
            switch (e.Kind)
            {
                case FeedKind.Break:
                    return (Loc.T("feed.break", who, e.What), Format.Loss(e.Value), Theme.Warn);
                case FeedKind.Destroy:
                    return (Loc.T("feed.destroy", who, e.What), Format.Loss(e.Value), Theme.Bad);
                case FeedKind.Fall:
                    // A fall with no actor, or whose actor is the localized unknown text, uses the
                    // wording without a culprit.
                    return (e.Who == null || e.Who == Loc.T("unknown") ? Loc.T("feed.fall", e.What) : Loc.T("feed.fall.by", who, e.What),
                            Format.Loss(e.Value), Theme.Bad);
                case FeedKind.Extract:
                    // Batched extractions with a count above 1 show the count instead of an item
                    // name; the value gets a leading plus.
                    return (e.Count > 1 ? Loc.T("feed.extract.n", e.Count) : Loc.T("feed.extract", e.What),
                            "+" + Format.Dollars(e.Value), Theme.Good);
                default:
                    // Every other kind is shown with death wording and no value text, with a cause
                    // when What is set.
                    return (string.IsNullOrEmpty(e.What) ? Loc.T("feed.death", who) : Loc.T("feed.death.by", who, e.What),
                            "", Theme.Info);
            }
        }

        /// <summary>
        /// Columns the player table can show; FullColumns and CompactColumns pick which of them
        /// appear and in what order.
        /// </summary>
        enum Col { Player, Hauled, Broken, Destroyed, Hits, Hurt, Deaths }

        /// Column header caption per metric.
        static string Header(Col c)
        {
            // Deaths, and any value not listed, falls to the default caption.
            switch (c)
            {
                case Col.Player:    return Loc.T("col.player");
                case Col.Hauled:    return Loc.T("col.hauled");
                case Col.Broken:    return Loc.T("col.broken");
                case Col.Destroyed: return Loc.T("col.destroyed");
                case Col.Hits:      return Loc.T("col.hits");
                case Col.Hurt:      return Loc.T("col.hurt");
                default:            return Loc.T("col.deaths");
            }
        }

        /// The full scoreboard for one extraction. Shared by the report and the overlay so the
        /// two can never disagree. Returns the height it occupies so the caller can stack below.
        /// 'first' and 'count' select a page of the list instead of resizing the card.
        public static float PlayerTable(RectTransform parent, float x, float y, float w, float maxH,
                                        IList<PlayerStats> players, string selectedId, bool compact,
                                        int first = 0, int count = int.MaxValue)
        {
            // Both layouts' width fractions add up to 1, so the columns fill the inner width
            // exactly.
            var cols = compact ? CompactColumns : FullColumns;

            // Crown the ends of the range — but only once someone actually did something, so an
            // empty column doesn't hand out a word it didn't earn.
            var ranked = players.Where(p => !p.IsUnknown).ToList();
            // The most-hauled and most-broken players are picked from the whole list, not just the
            // visible page, so a badge stays with the same player on every page. A player only
            // qualifies above 0.5 and unknown players never get one.
            PlayerStats mvp = ranked.Where(p => p.ValueHauled > 0.5f).OrderByDescending(p => p.ValueHauled).FirstOrDefault();
            PlayerStats butter = ranked.Where(p => p.ValueBroken > 0.5f).OrderByDescending(p => p.ValueBroken).FirstOrDefault();

            // Paging is applied after the badge picks; the header row and card are still drawn for
            // an empty page.
            var visible = players.Skip(first).Take(count).ToList();
            // Row height shares what is left after the 44-unit header and 10-unit bottom gap,
            // clamped to 30..46. With maxH 400 and 5 rows it gives 46 and a card 284 high; with 20
            // rows it gives 30 and a card 654 high, above maxH.
            float rowH = Mathf.Clamp((maxH - 44f - 10f) / Mathf.Max(1, visible.Count), 30f, 46f);
            float total = 44f + rowH * visible.Count + 10f;

            // The card is sized to the computed table height, not maxH, so the returned height
            // matches what is drawn.
            Card(parent, x, y, w, total, null);
            float bx = x + Pad, bw = w - Pad * 2f;

            // header row
            float cx = bx;
            foreach (var col in cols)
            {
                var t = Ui.Label(parent, Header(col.which).ToUpperInvariant(), 13f, Theme.Muted,
                                 col.which == Col.Player ? TextAlignmentOptions.Left : TextAlignmentOptions.Right,
                                 true, "Label");
                t.characterSpacing = 3f;
                Ui.Place(t.rectTransform, cx, y + 12f, bw * col.width, 24f);
                cx += bw * col.width;
            }
            // Divider just above the first row, 2 units over the header's 44-unit height.
            Ui.Place(Ui.Box(parent, Theme.Border, "Rule").rectTransform, bx, y + 44f - 2f, bw, 1f);

            for (int i = 0; i < visible.Count; i++)
            {
                var p = visible[i];
                float ry = y + 44f + i * rowH;

                // The highlight and its accent bar are drawn before the row's cells so the text
                // sits over them.
                if (p.Id == selectedId)
                {
                    Ui.Place(Ui.Box(parent, Theme.SurfaceHi, "Selected", true, 0.3f).rectTransform,
                             x + 6f, ry + 2f, w - 12f, rowH - 4f);
                    Ui.Place(Ui.Box(parent, Theme.Accent, "SelectedBar", true, 0.1f).rectTransform,
                             x + 6f, ry + 8f, 4f, rowH - 16f);
                }

                var crowns = new List<(string text, Color bg)>();
                // Badges are matched by reference, so one player can carry both badges.
                if (p == mvp) crowns.Add((Loc.T("badge.mvp"), Theme.Good));
                if (p == butter) crowns.Add((Loc.T("badge.butter"), Theme.Bad));

                cx = bx;
                foreach (var col in cols)
                {
                    float ccw = bw * col.width;
                    if (col.which == Col.Player)
                    {
                        NameCell(parent, cx, ry, ccw - 8f, rowH, p, 17f, crowns.ToArray());
                    }
                    else
                    {
                        // Non-player columns get their text and colour from Cell; hauled and
                        // broken values are the ones passed true for the label's bold flag.
                        var (text, color) = Cell(col.which, p);
                        Ui.Place(Ui.Label(parent, text, 17f, color, TextAlignmentOptions.Right,
                                          col.which == Col.Hauled || col.which == Col.Broken, "Label").rectTransform,
                                 cx, ry, ccw, rowH);
                    }
                    cx += ccw;
                }
            }
            return total;
        }

        /// <summary>
        /// Text and colour for one metric cell; zero or near-zero values (0.5 or less for money)
        /// are shown in the faint colour. Deaths, and any column not listed, uses the default
        /// branch.
        /// </summary>
        static (string text, Color color) Cell(Col col, PlayerStats p)
        {
            switch (col)
            {
                case Col.Hauled:    return (Format.Dollars(p.ValueHauled), p.ValueHauled > 0.5f ? Theme.Good : Theme.Faint);
                case Col.Broken:    return (Format.Loss(p.ValueBroken), p.ValueBroken > 0.5f ? Theme.Bad : Theme.Faint);
                case Col.Destroyed: return (p.ItemsDestroyed.ToString(), p.ItemsDestroyed > 0 ? Theme.Bad : Theme.Faint);
                case Col.Hits:      return (p.Hits.ToString(), p.Hits > 0 ? Theme.Text : Theme.Faint);
                // Damage taken shows with an HP suffix only when positive; zero is a bare 0.
                case Col.Hurt:      return (p.DamageTaken > 0 ? p.DamageTaken + " HP" : "0", p.DamageTaken > 0 ? Theme.Warn : Theme.Faint);
                default:            return (p.Deaths.ToString(), p.Deaths > 0 ? Theme.Text : Theme.Faint);
            }
        }

        /// <summary>
        /// Full layout: all seven columns, widths as fractions of the table's inner width.
        /// </summary>
        static readonly (Col which, float width)[] FullColumns = {
            (Col.Player, 0.30f), (Col.Hauled, 0.14f), (Col.Broken, 0.13f), (Col.Destroyed, 0.11f),
            (Col.Hits, 0.08f), (Col.Hurt, 0.14f), (Col.Deaths, 0.10f),
        };

        /// <summary>
        /// Compact layout drops the Hits and Hurt columns and widens the rest, still adding up to
        /// 1.
        /// </summary>
        static readonly (Col which, float width)[] CompactColumns = {
            (Col.Player, 0.36f), (Col.Hauled, 0.19f), (Col.Broken, 0.17f), (Col.Destroyed, 0.15f), (Col.Deaths, 0.13f),
        };

        // ---------------------------------------------------------------- item detail

        public static void ItemDetail(RectTransform parent, float x, float y, float w, float h, PlayerStats p)
        {
            // A null player still draws the card, with an empty name in the title, and then shows
            // the empty text.
            string who = p == null ? "" : PlayerName(p);
            float content = Card(parent, x, y, w, h, Loc.T("sec.items", who));

            var items = p == null ? new List<ItemDamage>() : p.ItemsByLoss.ToList();
            if (items.Count == 0)
            {
                Empty(parent, x, y + content, w, h - content - Pad / 2f, Loc.T("sec.items.empty"));
                return;
            }

            const float rowH = 32f;
            // Rows per column that fit under the title with an 8-unit gap; tables over 700 wide
            // get two columns, filled top to bottom then left to right.
            int capacity = Mathf.Max(1, Mathf.FloorToInt((h - content - 8f) / rowH));
            int columns = w > 700f ? 2 : 1;
            int shown = Mathf.Min(items.Count, capacity * columns);
            int hidden = items.Count - shown;
            // If items overflow, one more slot is given up for the "+N more" line. With 7 rows, 2
            // columns and 20 items, 14 fit, 6 are hidden, 13 are drawn and the marker reports 7.
            if (hidden > 0) shown = Mathf.Max(0, shown - 1); // make room for the "+N more" marker

            // Column width after padding and the 30-unit gap between columns; 365 each at w 800.
            float colW = (w - Pad * 2f - (columns - 1) * 30f) / columns;
            for (int i = 0; i < shown; i++)
            {
                var it = items[i];
                int col = i / capacity;
                float rx = x + Pad + col * (colW + 30f);
                float ry = y + content + (i % capacity) * rowH;

                Ui.Place(Ui.Label(parent, it.ItemName, 16f, Theme.Text, TextAlignmentOptions.Left, false, "Label").rectTransform,
                         rx, ry, colW * 0.50f, rowH);
                // Destroyed items get a small pill just after the name area.
                if (it.Destroyed) Pill(parent, rx + colW * 0.50f, ry + 6f, Loc.T("destroyed"), Theme.Hex("3A1517"), Theme.Bad, 10f);
                Ui.Place(Ui.Label(parent, Format.Loss(it.ValueLost), 16f, Theme.Bad, TextAlignmentOptions.Right, true, "Label").rectTransform,
                         rx + colW * 0.70f, ry, colW * 0.30f, rowH);
            }

            if (hidden > 0)
            {
                // The marker takes the slot right after the last drawn item; in the example above,
                // slot 13 is column 1, row 6.
                int col = shown / capacity;
                Ui.Place(Ui.Label(parent, Loc.T("more", items.Count - shown), 14f, Theme.Muted, TextAlignmentOptions.Left, false, "Label").rectTransform,
                         x + Pad + col * (colW + 30f), y + content + (shown % capacity) * rowH, colW, rowH);
            }
        }

        // ---------------------------------------------------------------- run report pieces

        public static void RunKpis(RectTransform parent, float x, float y, float w, float h, RunStats run)
        {
            // Percent extracted is worked out over the summed spawn value of every level and is 0
            // when nothing spawned.
            float spawned = run.Levels.Sum(l => l.ValueSpawned);
            float pct = spawned > 0 ? run.ValueExtracted / spawned * 100f : 0f;
            // Best level is the one with the most extracted value; the run must hold at least one
            // level for First to return one.
            var best = run.Levels.OrderByDescending(l => l.ValueExtracted).First();

            // Run totals in the same four-card layout as LevelKpis; the average level time divides
            // by the level count, floored at 1.
            Kpis(parent, x, y, w, h, new[]
            {
                (Loc.T("run.extracted"), Format.Dollars(run.ValueExtracted), Theme.Good,
                    Loc.T("kpi.extracted.sub", Format.Percent(pct), run.Levels.Sum(l => l.ItemsExtracted))),
                (Loc.T("run.lost"), Format.Loss(run.ValueLost), run.ValueLost > 0.5f ? Theme.Bad : Theme.Text,
                    Loc.T("kpi.lost.sub", run.Levels.Sum(l => l.ItemsDestroyed), run.Levels.Sum(l => l.Hits))),
                (Loc.T("run.levels"), run.Levels.Count.ToString(), Theme.Accent, Loc.T("run.best", best.Number, Format.Dollars(best.ValueExtracted))),
                (Loc.T("run.time"), Format.Duration(run.Duration), Theme.Info, Loc.T("run.avg", Format.Duration(run.Duration / Mathf.Max(1, run.Levels.Count)))),
            });
        }

        /// The run's extractions, one row each. Sized to fit: if there are more than fit, the
        /// oldest drop off before the card is allowed to outgrow the page.
        public static void LevelsTable(RectTransform parent, float x, float y, float w, float h, RunStats run)
        {
            // Table of levels with a caption row and one row per level; the column fractions add
            // up to 1.
            float content = Card(parent, x, y, w, h, Loc.T("sec.levels"));
            // Each cap carries its caption, width fraction and alignment; the cells below are read
            // by the same index, so both arrays must stay in the same order.
            var caps = new[] { ("#", 0.06f, TextAlignmentOptions.Left), (Loc.T("col.level"), 0.33f, TextAlignmentOptions.Left),
                               (Loc.T("col.hauled"), 0.17f, TextAlignmentOptions.Right), (Loc.T("col.broken"), 0.15f, TextAlignmentOptions.Right),
                               (Loc.T("col.found"), 0.15f, TextAlignmentOptions.Right), (Loc.T("col.time"), 0.14f, TextAlignmentOptions.Right) };

            float rx = x + Pad, rw = w - Pad * 2f;
            float cx = rx;
            foreach (var c in caps)
            {
                var l = Ui.Label(parent, c.Item1.ToUpperInvariant(), 12f, Theme.Faint, c.Item3, true, "Label");
                l.characterSpacing = 3f;
                // Captions sit 4 units above the content start and rows begin one Pad further
                // down.
                Ui.Place(l.rectTransform, cx, y + content - 4f, rw * c.Item2, 20f);
                cx += rw * c.Item2;
            }

            const float rowH = 34f;
            // Rows that fit after the caption band, at least one.
            int visible = Mathf.Max(1, Mathf.FloorToInt((h - content - 24f) / rowH));
            // Keeps the last rows that fit: with 10 levels and room for 6, the first 4 are
            // skipped, so the newest level always shows.
            var rows = run.Levels.Skip(Mathf.Max(0, run.Levels.Count - visible)).ToList();

            for (int i = 0; i < rows.Count; i++)
            {
                var lv = rows[i];
                float ry = y + content + Pad + i * rowH;
                // An unfinished level gets a red dot after its name; losses of 0.5 or less are
                // drawn faint.
                var cells = new (string text, Color color, bool bold)[]
                {
                    (lv.Number.ToString(), Theme.Muted, true),
                    (lv.LevelName + (lv.Finished ? "" : "  <color=" + Theme.Rich(Theme.Bad) + ">●</color>"), Theme.Text, false),
                    (Format.Dollars(lv.ValueExtracted), Theme.Good, true),
                    (Format.Loss(lv.ValueLost), lv.ValueLost > 0.5f ? Theme.Bad : Theme.Faint, false),
                    (lv.ItemsDiscovered + "/" + lv.ItemsSpawned, Theme.Warn, false),
                    (Format.Duration(lv.Duration), Theme.Muted, false),
                };
                cx = rx;
                for (int c = 0; c < cells.Length; c++)
                {
                    Ui.Place(Ui.Label(parent, cells[c].text, 16f, cells[c].color, caps[c].Item3,
                                      cells[c].bold, "Label").rectTransform, cx, ry, rw * caps[c].Item2, rowH);
                    cx += rw * caps[c].Item2;
                }
            }
        }

        /// The run's crews at a glance — who earned it, who cost it, how often they died.
        public static void RunPlayers(RectTransform parent, float x, float y, float w, float h, List<PlayerStats> players)
        {
            // Players are drawn in the order given, each as a name row, a value bar and a muted
            // line of losses and deaths, inside a 52-unit row.
            float content = Card(parent, x, y, w, h, Loc.T("sec.runplayers"));
            if (players.Count == 0)
            {
                Empty(parent, x, y + content, w, h - content - Pad / 2f, Loc.T("run.none"));
                return;
            }

            const float rowH = 52f;
            int visible = Mathf.Max(1, Mathf.FloorToInt((h - content - 8f) / rowH));
            float rx = x + Pad, rw = w - Pad * 2f;
            // Bars are scaled against the largest hauled value, at least 1, so a list with nothing
            // hauled does not divide by zero.
            float max = Mathf.Max(1f, players.Max(p => p.ValueHauled));

            for (int i = 0; i < Mathf.Min(visible, players.Count); i++)
            {
                var p = players[i];
                float ry = y + content + i * rowH;
                NameCell(parent, rx, ry, rw * 0.55f, 26f, p, 16f);

                var v = Ui.Label(parent, Format.Dollars(p.ValueHauled), 16f, Theme.Good, TextAlignmentOptions.Right, true, "Label");
                Ui.Place(v.rectTransform, rx + rw * 0.50f, ry, rw * 0.50f, 26f);

                Ui.Place(Ui.Box(parent, Theme.Track, "Track", true, 0.15f).rectTransform, rx, ry + 30f, rw, 5f);
                // The fill never drops below 5 units, so players with nothing hauled still show a
                // stub.
                Ui.Place(Ui.Box(parent, Theme.Good, "Fill", true, 0.15f).rectTransform,
                         rx, ry + 30f, Mathf.Max(5f, rw * p.ValueHauled / max), 5f);

                // Deaths are appended only when above zero, using the lower-cased deaths column
                // caption.
                string sub = Format.Loss(p.ValueBroken) + (p.Deaths > 0 ? "  ·  " + p.Deaths + " " + Loc.T("col.deaths").ToLowerInvariant() : "");
                Ui.Place(Ui.Label(parent, sub, 12f, Theme.Muted, TextAlignmentOptions.Right, false, "Label").rectTransform,
                         rx + rw * 0.40f, ry + 34f, rw * 0.60f, 16f);
            }
        }
    }
}
