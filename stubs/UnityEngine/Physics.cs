// Stands in for the Unity engine's physics: box colliders and ray casts against them.
using System;

namespace UnityEngine
{
    public class BoxCollider : Component
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest hit of the ray with the world box of a collider on an object whose
        /// layer is in the mask. As in Unity, a collider the ray starts inside is not hit.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            bool hit = false;
            foreach (GameObject gameObject in Engine.LiveObjects)
            {
                if ((layerMask & (1 << gameObject.layer)) == 0)
                {
                    continue;
                }
                foreach (BoxCollider collider in gameObject.GetComponents<BoxCollider>())
                {
                    Bounds box = WorldBox(collider.transform, new Bounds(collider.center, collider.size));
                    float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                    Slab(ray.origin.x, ray.direction.x, box.min.x, box.max.x, ref enter, ref exit);
                    Slab(ray.origin.y, ray.direction.y, box.min.y, box.max.y, ref enter, ref exit);
                    Slab(ray.origin.z, ray.direction.z, box.min.z, box.max.z, ref enter, ref exit);
                    if (enter >= 0f && enter <= exit && enter <= nearest)
                    {
                        nearest = enter;
                        hit = true;
                        hitInfo.point = ray.GetPoint(enter);
                    }
                }
            }
            return hit;
        }

        /// <summary>
        /// Narrows the ray's span inside the box to its span between one pair of faces.
        /// </summary>
        private static void Slab(float origin, float direction, float min, float max, ref float enter, ref float exit)
        {
            if (direction == 0f)
            {
                if (origin < min || origin > max)
                {
                    exit = float.NegativeInfinity;
                }
                return;
            }
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
        }

        /// <summary>
        /// The axis-aligned world box around a local box's corners.
        /// </summary>
        internal static Bounds WorldBox(Transform transform, Bounds local)
        {
            Bounds world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 e = local.extents;
                world.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return world;
        }
    }
}
