using UnityEngine;

namespace BlackBoxReborn.UI;

/// <summary>The dark palette of the panel and the monitor, with an orange accent.</summary>
internal static class Theme
{
    public static readonly Color Backdrop = Hex("0B0C0F");
    public static readonly Color Border = Hex("2A2C33");
    public static readonly Color Surface = Hex("15161A");
    public static readonly Color SurfaceHi = Hex("24262C");
    public static readonly Color Track = Hex("1E2025");
    public static readonly Color Text = Hex("ECEDEF");
    public static readonly Color Muted = Hex("9A9CA5");
    public static readonly Color Faint = Hex("5E6068");
    public static readonly Color Accent = Hex("FF8A1E");
    public static readonly Color Good = Hex("4FD08A");
    public static readonly Color Bad = Hex("F0484B");
    public static readonly Color Warn = Hex("F2C14E");
    public static readonly Color Info = Hex("5CA8F0");
    public static readonly Color Remaining = Hex("A58CF5");

    static readonly Color Unknown = Hex("7C7E86");

    static readonly Color[] Players =
    {
        Hex("FF8A1E"), Hex("5CA8F0"), Hex("4FD08A"), Hex("E86BD0"),
        Hex("F2C14E"), Hex("4FD6D0"), Hex("A58CF5"), Hex("F07A5C"),
    };

    /// <summary>"RRGGBB" to an opaque colour.</summary>
    public static Color Hex(string hex)
    {
        var rgb = System.Convert.ToInt32(hex, 16);
        return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);
    }

    /// <summary>"#RRGGBB" for a rich-text color tag.</summary>
    public static string Rich(Color c) => $"#{Channel(c.r):X2}{Channel(c.g):X2}{Channel(c.b):X2}";

    /// <summary>A player's colour by join order; the unknown player is grey.</summary>
    public static Color Player(int order, bool unknown) => unknown ? Unknown : Players[Mathf.Max(0, order) % Players.Length];

    static int Channel(float value) => Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);
}
