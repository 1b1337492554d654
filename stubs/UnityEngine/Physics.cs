// Stand-in for the Unity engine's physics queries: Collider/BoxCollider, LayerMask, Ray, RaycastHit and
// Physics.Raycast/RaycastAll/OverlapSphere, tested for real against the box colliders of active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // The project's layer names; any other name has no layer (-1).
        private static readonly string[] sNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Enemy", "Drop" };

        public int value;

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(sNames, layerName);
        }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance)
        {
            return origin + direction * distance;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // The distance along the ray to this collider, or -1 when it is missed.
        internal virtual float Intersect(Ray ray, float maxDistance)
        {
            return -1f;
        }

        internal virtual bool Overlaps(Vector3 center, float radius)
        {
            return false;
        }
    }

    // A box in the collider's local space (center, size), turned, scaled and placed by its transform.
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override float Intersect(Ray ray, float maxDistance)
        {
            // The ray in local space keeps its parameter, which is the world distance.
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = center - size * 0.5f;
            Vector3 max = center + size * 0.5f;
            // Starting near at zero makes a ray whose origin lies inside the box hit it at
            // distance 0, whereas Unity's raycasts do not detect colliders that contain the
            // origin.
            float near = 0f;
            float far = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < min[axis] || o[axis] > max[axis])
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (min[axis] - o[axis]) / d[axis];
                float t2 = (max[axis] - o[axis]) / d[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                {
                    return -1f;
                }
            }
            return near;
        }

        internal override bool Overlaps(Vector3 sphereCenter, float radius)
        {
            Vector3 local = transform.InverseTransformPoint(sphereCenter);
            Vector3 min = center - size * 0.5f;
            Vector3 max = center + size * 0.5f;
            Vector3 closest = new Vector3(Mathf.Clamp(local.x, min.x, max.x), Mathf.Clamp(local.y, min.y, max.y), Mathf.Clamp(local.z, min.z, max.z));
            return (transform.TransformPoint(closest) - sphereCenter).sqrMagnitude <= radius * radius;
        }
    }

    public static class Physics
    {
        // Enabled colliders of active objects whose layer is in the mask.
        private static List<Collider> Candidates(int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (GameObject go in Engine.AllObjects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Collider c in go.GetComponents<Collider>())
                {
                    if (c.enabled)
                    {
                        found.Add(c);
                    }
                }
            }
            return found;
        }

        // Hits sorted by distance, nearest first.
        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask))
            {
                float t = c.Intersect(ray, distance);
                if (t >= 0f)
                {
                    hits.Add(new RaycastHit { collider = c, distance = t, point = ray.GetPoint(t) });
                }
            }
            // Hits are sorted nearest first here, while Unity's RaycastAll gives no guaranteed
            // order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, float distance, int layerMask)
        {
            return RaycastAll(ray, distance, layerMask).Length > 0;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Candidates(layerMask).FindAll(c => c.Overlaps(position, radius)).ToArray();
        }
    }
}
