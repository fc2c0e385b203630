// Stands in for the Unity engine's physics with plain box collisions: every enabled collider on an
// active object is an axis-aligned box; a CharacterController moves axis by axis and stops at faces.
// No rigid bodies, slopes, steps, triggers or rotated (oriented) boxes.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public enum QueryTriggerInteraction { Ignore }
    public struct RaycastHit { public float distance; }

    public class Collider : Component
    {
        /// <summary>Half the primitive's size before its transform.</summary>
        internal Vector3 extents = Vector3.one * .5f;
        public bool enabled { get; set; } = true;
        internal bool Solid => enabled && !destroyed && gameObject.activeInHierarchy;
        internal override void Added() => Engine.colliders.Add(this);
        /// <summary>The world box around the primitive's eight corners taken through its transform.</summary>
        internal virtual (Vector3 min, Vector3 max) Box()
        {
            N.Matrix4x4 m = transform.localToWorld; N.Vector3 min = new(float.MaxValue), max = new(float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                var corner = N.Vector3.Transform(new N.Vector3((i & 1) == 0 ? -extents.x : extents.x, (i & 2) == 0 ? -extents.y : extents.y, (i & 4) == 0 ? -extents.z : extents.z), m);
                min = N.Vector3.Min(min, corner); max = N.Vector3.Max(max, corner);
            }
            return (Vector3.From(min), Vector3.From(max));
        }
    }

    public class CharacterController : Collider
    {
        const float Touch = 1e-4f;
        public float height { get; set; } = 2;
        public float radius { get; set; } = .5f;
        public Vector3 center { get; set; }
        public float stepOffset { get; set; }
        public float slopeLimit { get; set; }
        public float skinWidth { get; set; }
        public float minMoveDistance { get; set; }
        public bool isGrounded { get; private set; }
        internal override (Vector3 min, Vector3 max) Box()
        {
            Vector3 middle = transform.position + center, half = new(radius + skinWidth, height / 2 + skinWidth, radius + skinWidth);
            return (middle - half, middle + half);
        }
        /// <summary>Moves along y, then x, then z, stopping on each axis at the face of any box it would enter.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var flags = CollisionFlags.None;
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float step = motion[axis]; if (step == 0) continue;
                var (min, max) = Box(); bool hit = false;
                foreach (var other in Engine.colliders)
                {
                    if (other == this || !other.Solid) continue;
                    var (otherMin, otherMax) = other.Box(); bool across = true;
                    for (int a = 0; a < 3; a++) if (a != axis && (min[a] >= otherMax[a] - Touch || max[a] <= otherMin[a] + Touch)) across = false;
                    if (!across) continue;
                    float room = step > 0 ? otherMin[axis] - max[axis] : otherMax[axis] - min[axis];
                    if (step > 0 ? room < -Touch || room >= step : room > Touch || room <= step) continue;
                    step = step > 0 ? Math.Max(0, room) : Math.Min(0, room); hit = true;
                }
                if (hit) flags |= axis != 1 ? CollisionFlags.Sides : motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                var moved = Vector3.zero; moved[axis] = step; transform.position += moved;
            }
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }

    public static class Physics
    {
        /// <summary>The nearest box, grown by radius and on a layer in layerMask, that the ray enters within maxDistance;
        /// a box that already holds the origin is skipped.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            direction = direction.normalized; hitInfo = new RaycastHit { distance = maxDistance }; bool found = false;
            foreach (var c in Engine.colliders)
            {
                if (!c.Solid || (layerMask & 1 << c.gameObject.layer) == 0) continue;
                var (min, max) = c.Box(); float enter = 0, leave = hitInfo.distance; bool inside = true;
                for (int a = 0; a < 3; a++)
                {
                    float low = min[a] - radius, high = max[a] + radius;
                    inside &= origin[a] > low && origin[a] < high;
                    if (Math.Abs(direction[a]) < 1e-8f) { if (origin[a] < low || origin[a] > high) leave = -1; continue; }
                    float t1 = (low - origin[a]) / direction[a], t2 = (high - origin[a]) / direction[a];
                    enter = Math.Max(enter, Math.Min(t1, t2)); leave = Math.Min(leave, Math.Max(t1, t2));
                }
                if (inside || enter > leave) continue;
                hitInfo.distance = enter; found = true;
            }
            return found;
        }
    }
}
