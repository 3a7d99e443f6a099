// Stand-in for the Unity engine: Mesh, MeshFilter and CombineInstance. A mesh holds only its bounds; a blank mesh (missing
// art) is a unit cube.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        /// <summary>
        /// A new mesh here already has unit-cube bounds; in Unity an empty mesh's bounds have zero
        /// size.
        /// </summary>
        internal Bounds bounds = new Bounds(Vector3.zero, Vector3.one);

        public Mesh() { }

        public void CombineMeshes(CombineInstance[] combine)
        {
            bool any = false;
            Bounds total = new Bounds();
            foreach (CombineInstance c in combine)
            {
                if (c.mesh == null) continue;
                Bounds b = WorldBounds(c.mesh.bounds, c.transform);
                if (any) total.Encapsulate(b);
                else total = b;
                any = true;
            }
            bounds = total;
        }

        internal static Bounds WorldBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 e = local.extents;
            Vector3 extents = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(local.center), extents * 2f);
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        bool ownMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; ownMesh = false; } }

        /// <summary>The filter's own copy of its shared mesh, made on first use (a new mesh if it has none), as in Unity.</summary>
        public Mesh mesh
        {
            get
            {
                if (!ownMesh)
                {
                    m_Mesh = m_Mesh != null ? new Mesh { name = m_Mesh.name + " Instance", bounds = m_Mesh.bounds } : new Mesh();
                    ownMesh = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; ownMesh = true; }
        }
    }
}
