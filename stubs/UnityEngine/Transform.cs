/*
 * Stand-in for the engine's Transform and RectTransform: local position, rotation and scale under
 * a parent, and each rect's place on a 1920 x 1080 screen for RectTransformUtility.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        Transform parentTr;
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTr;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];

        public Quaternion rotation => parentTr == null ? localRotation : parentTr.rotation * localRotation;
        public Vector3 lossyScale => parentTr == null ? localScale : Vector3.Scale(parentTr.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 position
        {
            get => parentTr == null ? localPosition : parentTr.TransformPoint(localPosition);
            set => localPosition = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }

        /// <summary>
        /// Scale comes from lossyScale along this transform's own axes, so a rotated child under a
        /// non-uniformly scaled parent is not skewed, unlike Unity's matrix-based result.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
        }

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot)
        {
            position = pos;
            localRotation = parentTr == null ? rot : Quaternion.Inverse(parentTr.rotation) * rot;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentTr?.children.Remove(this);
            parentTr = p;
            p?.children.Add(this);
            // Only position and rotation are kept, whereas Unity also adjusts localScale to keep
            // the world scale.
            if (worldPositionStays) SetPositionAndRotation(pos, rot);
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentTr) if (t == p) return true;
            return false;
        }

        internal void CopyFrom(Transform t)
        {
            localPosition = t.localPosition; localRotation = t.localRotation; localScale = t.localScale;
            parentTr = t.parentTr;
            if (parentTr != null) parentTr.children[parentTr.children.IndexOf(t)] = this;
            foreach (var c in t.children.ToArray()) c.SetParent(this, false);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        /// <summary>
        /// Where this rect lies on the screen: its lower-left corner, its size in its own units,
        /// and the scale from those units to pixels. An overlay canvas at the root covers the screen.
        /// </summary>
        internal (Vector2 min, Vector2 size, float scale) ScreenRect()
        {
            if (parent is not RectTransform p)
                return (Vector2.zero, new Vector2(Screen.width, Screen.height), 1f);
            var (pMin, pSize, pScale) = p.ScreenRect();
            var size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, pSize);
            // The pivot sits between the anchors, moved by anchoredPosition, in the parent's units.
            var anchorAtPivot = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            var pivotPos = pMin + (Vector2.Scale(anchorAtPivot, pSize) + anchoredPosition) * pScale;
            var scale = pScale * localScale.x;
            return (pivotPos - Vector2.Scale(pivot, size) * scale, size, scale);
        }
    }

    internal static class Screen
    {
        /// <summary>
        /// Fixed here, whereas Unity's Screen reports the actual window size.
        /// </summary>
        public const int width = 1920, height = 1080;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// cam is ignored here, whereas Unity uses it for rects on camera-space or world-space
        /// canvases.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rt, Vector2 point, Camera cam)
        {
            var (min, size, scale) = rt.ScreenRect();
            var max = min + size * scale;
            return point.x >= min.x && point.y >= min.y && point.x <= max.x && point.y <= max.y;
        }
    }
}
