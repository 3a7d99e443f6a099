// Stand-in for the Unity engine: Collider, BoxCollider and SphereCollider. A collider is its world box (bounds), and a
// ray hits it where it enters that box.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>
        /// The enabled flag is not consulted here; in Unity a disabled collider, or one on an
        /// inactive object, gives an empty box.
        /// </summary>
        public Bounds bounds { get { return WorldBounds(); } }

        internal virtual Bounds WorldBounds() { return Mesh.WorldBounds(new Bounds(Vector3.zero, Vector3.one), transform.localToWorldMatrix); }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!m_Enabled || !bounds.IntersectRay(ray, out float distance) || distance > maxDistance) return false;
            hitInfo = new RaycastHit { collider = this, point = ray.GetPoint(distance), distance = distance };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Bounds WorldBounds() { return Mesh.WorldBounds(new Bounds(m_Center, m_Size), transform.localToWorldMatrix); }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float scale = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            return new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * m_Radius * scale));
        }
    }
}
