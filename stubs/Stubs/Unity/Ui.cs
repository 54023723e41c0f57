// Stand-in for Unity's UI modules (Unity can't be had here): canvases, canvas groups, the canvas
// scaler, images and the textures and sprites they draw. They keep what is set; nothing is rendered.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Texture2D : Object
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>
        /// Does nothing here, while Unity's Apply uploads the set pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        /// <summary>
        /// Pivot, extrude and meshType are ignored here, unlike Unity, which uses them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border) =>
            new() { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border };
    }
}

namespace UnityEngine.UI
{
    public sealed class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new(800f, 600f);
        public float matchWidthOrHeight { get; set; }
        public float dynamicPixelsPerUnit { get; set; } = 1f;
    }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = new(1f, 1f, 1f);
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Image : Graphic
    {
        /// <summary>
        /// Unity's Image.Type also has Tiled and Filled.
        /// </summary>
        public enum Type { Simple, Sliced }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }
}
