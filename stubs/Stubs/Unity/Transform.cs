// Stand-in for UnityEngine's Transform and RectTransform (Unity can't be had here): the hierarchy,
// local and world placement, and a RectTransform's rect from its anchors, pivot and size.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        Transform parentTransform;

        public override Transform transform => this;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => parentTransform;
        public Transform root => parentTransform ? parentTransform.root : this;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            // Only the world position is kept; Unity's SetParent with worldPositionStays also
            // keeps world rotation and scale by adjusting localRotation and localScale.
            if (worldPositionStays)
                position = world;
        }

        /// <summary>
        /// A root transform reports index 0 here and ignores SetSiblingIndex, whereas Unity orders
        /// root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => parentTransform ? parentTransform.children.IndexOf(this) : 0;

        public void SetSiblingIndex(int index)
        {
            if (!parentTransform)
                return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public Quaternion rotation => parentTransform ? parentTransform.rotation * localRotation : localRotation;

        public Vector3 lossyScale => parentTransform ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale;

        public Vector3 position
        {
            get => parentTransform
                ? parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition)
                : localPosition;
            set
            {
                if (!parentTransform)
                {
                    localPosition = value;
                    return;
                }
                var local = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                var scale = parentTransform.lossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new(100f, 100f);
        public Vector2 anchoredPosition { get; set; }

        /// <summary>The lower-left corner relative to the anchors.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var move = value - offsetMin;
                sizeDelta -= move;
                anchoredPosition += Vector2.Scale(move, Vector2.one - pivot);
            }
        }

        /// <summary>The upper-right corner relative to the anchors.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var move = value - offsetMax;
                sizeDelta += move;
                anchoredPosition += Vector2.Scale(move, pivot);
            }
        }

        /// <summary>Sized within the parent's rect; a rect with no RectTransform parent is its sizeDelta.</summary>
        public Rect rect
        {
            get
            {
                var outer = parent is RectTransform p ? p.rect.size : Vector2.zero;
                var size = Vector2.Scale(outer, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
