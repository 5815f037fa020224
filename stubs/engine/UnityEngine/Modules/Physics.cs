// Stand-in for the Unity engine's physics queries and colliders (UnityEngine), written for this project's build; not the engine.

namespace UnityEngine
{
    /// <summary>
    /// Carries no normal, unlike Unity's RaycastHit.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        const int IgnoreRaycastLayer = 2;

        // Nearest enabled collider of a live, active object in front of the ray; triggers are hit, as by default.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.layer == IgnoreRaycastLayer || !Engine.Messaging(go))
                    continue;
                foreach (var col in go.GetComponents<Collider>())
                    if (col.enabled && col.Intersect(ray, out float d) && d <= best)
                    {
                        best = d;
                        found = true;
                        hitInfo = new RaycastHit { collider = col, distance = d, point = ray.GetPoint(d) };
                    }
            }
            return found;
        }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        /// <summary>
        /// Gives the box even when the collider is disabled or its object is inactive, where Unity
        /// gives an empty bounds.
        /// </summary>
        public Bounds bounds => WorldBounds(transform, LocalBounds);

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        // The box test in local space; a ray starting inside the box does not hit it.
        internal bool Intersect(Ray ray, out float distance)
        {
            distance = 0f;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Bounds b = LocalBounds;
            if (d.sqrMagnitude == 0f || b.Contains(o) || !b.IntersectRay(new Ray(o, d), out float s))
                return false;
            distance = s / d.magnitude;
            return true;
        }

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 lo = local.min, hi = local.max;
            var world = new Bounds(t.TransformPoint(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
                world.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
            return world;
        }
    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        // Added to an object with a mesh, the box fits the mesh bounds.
        public BoxCollider()
        {
            Mesh mesh = gameObject != null ? gameObject.GetComponent<MeshFilter>()?.sharedMesh : null;
            if (mesh != null)
            {
                m_Center = mesh.bounds.center;
                m_Size = mesh.bounds.size;
            }
        }

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        internal override Bounds LocalBounds => new Bounds(m_Center, m_Size);
    }

    /// <summary>
    /// Empty here, while Unity's Collision carries contacts, the other collider and the relative
    /// velocity.
    /// </summary>
    public class Collision
    {
    }
}
