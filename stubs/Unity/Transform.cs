// A plain stand-in for the Unity engine: Transform (parent and ordered children), RectTransform
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 eulerAngles { get; set; }

        /// <summary>World position: the parents' positions added up (scale and rotation left out).</summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Transform parent { get => parent_; set => SetParent(value); }
        public Transform root => parent == null ? this : parent.root;
        public int childCount => children.Count;

        /// <summary>A placeholder asked for a child it lacks adds blank ones up to it.</summary>
        public Transform GetChild(int index)
        {
            while (gameObject.placeholderDepth > 0 && index >= children.Count && index < 100)
                Player.Placeholder(typeof(GameObject), "child" + children.Count, gameObject);
            return children[index];
        }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void DetachChildren() { foreach (var child in children.ToArray()) child.SetParent(null); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            parent_?.children.Remove(this);
            parent_ = p;
            p?.children.Add(this);
            // Only the world position is kept; Unity keeps world rotation and scale as well.
            if (worldPositionStays) position = world;
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetSiblingIndex(int index)
        {
            // A root stays put here; Unity reorders scene roots too.
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Mathf.Clamp(index, 0, parent.children.Count), this);
        }

        /// <summary>
        /// Only eulerAngles grows here; localRotation stays as it was, while Unity's Rotate turns
        /// the rotation itself.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) => eulerAngles += new Vector3(xAngle, yAngle, zAngle);

        /// <summary>Hands place, parent and children over to the Transform that replaces this one.</summary>
        internal void MoveTo(Transform t)
        {
            t.localPosition = localPosition; t.localScale = localScale; t.localRotation = localRotation; t.eulerAngles = eulerAngles;
            if (parent != null) { t.parent_ = parent; parent.children[parent.children.IndexOf(this)] = t; }
            foreach (var child in children) { child.parent_ = t; t.children.Add(child); }
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Anchors are left out: the size is sizeDelta alone, which matches Unity only while
        /// anchorMin equals anchorMax.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => rect.rect.Contains(screenPoint - (Vector2)rect.position);
    }
}
