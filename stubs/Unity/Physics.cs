// Stands in for the Unity engine: Bounds, Ray, and a plain physics (Raycast tests the ray against the colliders' bounds, nothing more).
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size / 2;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool IntersectRay(Ray ray, out float distance)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity; distance = 0;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], lo = min[i], hi = max[i];
                if (Mathf.Abs(d) < 1E-9f) { if (o < lo || o > hi) return false; continue; }
                float a = (lo - o) / d, b = (hi - o) / d;
                near = Mathf.Max(near, Mathf.Min(a, b)); far = Mathf.Min(far, Mathf.Max(a, b));
            }
            if (near > far || far < 0) return false;
            // A ray that starts inside a box hits it at distance 0 here; Unity's Physics.Raycast
            // does not detect colliders that contain the ray's origin.
            distance = Mathf.Max(near, 0);
            return true;
        }
    }

    public struct Ray
    {
        Vector3 dir;
        public Vector3 origin { get; }
        public Vector3 direction => dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        // World axis-aligned box around the local bounds.
        public Bounds bounds
        {
            get
            {
                var b = LocalBounds; Vector3 min = Vector3.one * float.MaxValue, max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var c = transform.TransformPoint(b.center + Vector3.Scale(b.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
                    min = Vector3.Min(min, c); max = Vector3.Max(max, c);
                }
                return new Bounds((min + max) / 2, max - min);
            }
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Tested as the mesh's vertex bounding box, not its triangles as Unity's mesh collider is;
        /// with no mesh the box has zero size at the object's position.
        /// </summary>
        internal override Bounds LocalBounds => sharedMesh?.bounds ?? default;
    }
    public class Collider2D : Component { }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            var hits = PlayerLoop.objects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled)
                .Select(c => (c, hit: c.bounds.IntersectRay(ray, out var d), d)).Where(h => h.hit && h.d <= maxDistance).OrderBy(h => h.d).ToList();
            if (hits.Count == 0) return false;
            hitInfo = new RaycastHit { collider = hits[0].c, distance = hits[0].d, point = ray.GetPoint(hits[0].d) };
            return true;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
    }

    public static class LayerMask
    {
        // Unity's built-in layers; the host may name the user layers (8..31) as the project's settings do.
        public static readonly string[] layerNames = new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" }.Concat(new string[26]).ToArray();
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(layerNames, layerName);
    }
}
