/*
 * Stand-in for the engine's physics: rays and box overlaps against the live BoxColliders, each
 * placed, turned and scaled by its Transform, on the layers of a mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal (Vector3 min, Vector3 max) Bounds()
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                var c = transform.TransformPoint(center + Vector3.Scale(size / 2f, new Vector3((i & 1) * 2 - 1, (i >> 1 & 1) * 2 - 1, (i >> 2 & 1) * 2 - 1)));
                for (int a = 0; a < 3; a++) { min[a] = Math.Min(min[a], c[a]); max[a] = Math.Max(max[a], c[a]); }
            }
            return (min, max);
        }
    }

    public static class LayerMask
    {
        static readonly List<string> layers = new List<string> { "Default" };

        /// <summary>Default is layer 0; every other name gets its own layer from 8 up.</summary>
        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (var n in names)
            {
                // A name not yet known gets a new layer here, unlike Unity, whose GetMask adds no
                // bit for a name that is not a project layer.
                if (!layers.Contains(n)) layers.Add(n);
                int i = layers.IndexOf(n);
                mask |= 1 << (i == 0 ? 0 : i + 7);
            }
            return mask;
        }
    }

    public static class Physics
    {
        static IEnumerable<BoxCollider> Live(int mask) =>
            UnityEngine.Object.FindObjectsOfType<BoxCollider>().Where(b => b.enabled && (mask & 1 << b.gameObject.layer) != 0);

        /// <summary>
        /// The query argument is ignored here and colliders have no trigger setting, whereas Unity
        /// uses query to include or skip trigger colliders.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            hit = default;
            var d = direction.normalized;
            float best = maxDistance;
            foreach (var b in Live(layerMask))
            {
                // In the box's own units the box is axis-aligned, and the ray keeps its parameter.
                var t = b.transform;
                var o = t.InverseTransformPoint(origin) - b.center;
                var v = t.InverseTransformPoint(origin + d) - t.InverseTransformPoint(origin);
                float near = float.MinValue, far = float.MaxValue;
                int axis = -1;
                float sign = 0f;
                bool miss = false;
                for (int a = 0; a < 3 && !miss; a++)
                {
                    float h = b.size[a] / 2f;
                    if (Math.Abs(v[a]) < 1e-9f) { miss = Math.Abs(o[a]) > h; continue; }
                    float t1 = (-h - o[a]) / v[a], t2 = (h - o[a]) / v[a];
                    float s = -Math.Sign(v[a]);
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > near) { near = t1; axis = a; sign = s; }
                    far = Math.Min(far, t2);
                    miss = near > far;
                }
                // A ray that starts inside a box does not hit it.
                if (miss || axis < 0 || near < 0f || near > best) continue;
                best = near;
                var n = Vector3.zero;
                n[axis] = sign / t.lossyScale[axis];
                hit = new RaycastHit { point = origin + d * near, normal = (t.rotation * n).normalized, distance = near, collider = b };
            }
            return hit.collider != null;
        }

        /// <summary>True when the box overlaps a collider; both are taken as world-aligned bounds.</summary>
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction query)
        {
            var e = Vector3.zero;
            foreach (var axis in new[] { Vector3.right, Vector3.up, Vector3.forward })
            {
                var w = orientation * axis;
                float h = Vector3.Dot(halfExtents, axis);
                e += new Vector3(Math.Abs(w.x), Math.Abs(w.y), Math.Abs(w.z)) * h;
            }
            // Unity tests the oriented boxes themselves, so it can find no overlap where these
            // enclosing bounds touch.
            return Live(layerMask).Any(b =>
            {
                var (min, max) = b.Bounds();
                for (int a = 0; a < 3; a++)
                    if (center[a] + e[a] <= min[a] || center[a] - e[a] >= max[a]) return false;
                return true;
            });
        }
    }
}
