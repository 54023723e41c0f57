using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BlackBoxReborn.UI;

/// <summary>
/// The primitives the panel and the monitor are built from. Place measures from the parent's
/// top-left corner with y growing downwards, so y + h is the bottom edge.
/// </summary>
internal static class Ui
{
    /// <summary>Corner radius of the shared rounded sprite in pixels, drawn as 20 units at radius 1.</summary>
    const int Corner = 20;

    static Sprite rounded;
    static TMP_FontAsset displayFont;

    public static RectTransform Rect(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    public static RectTransform Place(RectTransform rt, float x, float y, float w, float h)
    {
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, -y);
        return rt;
    }

    /// <summary>Stretches rt over its parent with those insets; negative ones grow past it.</summary>
    public static RectTransform Fill(RectTransform rt, float left, float top, float right, float bottom)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(left, bottom);
        rt.offsetMax = new Vector2(-right, -top);
        return rt;
    }

    /// <summary>
    /// A plain or rounded fill. Dot and Pill pass size / 40 as the radius to get a circle and a
    /// capsule.
    /// </summary>
    public static Image Box(Transform parent, Color color, string name, bool rounded = true, float radius = 1f, float alpha = 1f)
    {
        var image = Rect(name, parent).gameObject.AddComponent<Image>();
        color.a = alpha;
        image.color = color;
        image.raycastTarget = false;
        if (rounded)
        {
            image.sprite = RoundedSprite();
            image.type = Image.Type.Sliced;
            // The sliced corner is Corner pixels at 100 pixels per unit; the multiplier scales it.
            image.pixelsPerUnitMultiplier = 1f / Mathf.Max(0.01f, radius);
        }
        return image;
    }

    public static TextMeshProUGUI Label(Transform parent, string text, float size, Color color,
        TextAlignmentOptions align = TextAlignmentOptions.Left, bool bold = true, string name = "Label")
    {
        var label = Rect(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
        label.richText = true;
        label.enableWordWrapping = false;
        label.overflowMode = TextOverflowModes.Ellipsis;
        label.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
        label.alignment = align;
        label.fontSize = size;
        label.color = color;
        label.raycastTarget = false;
        label.text = text;
        return label;
    }

    /// <summary>
    /// Sets the label in the face of the game's haul-goal HUD text, for titles and big figures.
    /// Where the game has none loaded yet, the label keeps its font.
    /// </summary>
    public static TextMeshProUGUI Display(TextMeshProUGUI label)
    {
        if (!displayFont && HaulUI.instance && HaulUI.instance.Text)
            displayFont = HaulUI.instance.Text.font;
        if (displayFont)
            label.font = displayFont;
        return label;
    }

    public static void Clear(RectTransform rt)
    {
        for (var i = rt.childCount - 1; i >= 0; i--)
            Object.Destroy(rt.GetChild(i).gameObject);
    }

    /// <summary>A white 9-sliced square with rounded corners, made once and shared.</summary>
    static Sprite RoundedSprite()
    {
        if (rounded)
            return rounded;

        const int size = Corner * 2 + 2;
        var pixels = new Color[size * size];
        for (var y = 0; y < size; y++)
        {
            for (var x = 0; x < size; x++)
            {
                // Distance past the straight edges towards the corner, antialiased over one pixel.
                var dx = Mathf.Max(0f, Mathf.Abs(x + 0.5f - size / 2f) - (size / 2f - Corner));
                var dy = Mathf.Max(0f, Mathf.Abs(y + 0.5f - size / 2f) - (size / 2f - Corner));
                pixels[y * size + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(Corner - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f));
            }
        }

        var texture = new Texture2D(size, size) { hideFlags = HideFlags.HideAndDontSave };
        texture.SetPixels(pixels);
        texture.Apply();
        rounded = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0,
            SpriteMeshType.FullRect, new Vector4(Corner, Corner, Corner, Corner));
        rounded.hideFlags = HideFlags.HideAndDontSave;
        return rounded;
    }
}
