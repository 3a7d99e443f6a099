// Stand-in for the Unity engine: Renderer, MeshRenderer, Light and RenderSettings. They hold their state and draw nothing.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_ReceiveShadows = true;
        [SerializeField] Rendering.ShadowCastingMode m_CastShadows = Rendering.ShadowCastingMode.On;
        bool ownMaterial;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; ownMaterial = false; } }

        /// <summary>The renderer's own copy of its shared material, made on first use, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    m_Material = m_Material != null ? new Material(m_Material) { name = m_Material.name + " (Instance)" } : new Material { name = name };
                    ownMaterial = true;
                }
                return m_Material;
            }
            set { m_Material = value; ownMaterial = true; }
        }

        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }

        public Rendering.ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }

        /// <summary>The world box around the mesh of the object's MeshFilter; with no mesh, a unit cube.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return Mesh.WorldBounds(mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one), transform.localToWorldMatrix);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Light : Behaviour { }

    public static class RenderSettings
    {
        static readonly Color DefaultAmbientLight = new Color(0.212f, 0.227f, 0.259f, 1f);

        public static Color ambientLight { get; set; } = DefaultAmbientLight;

        internal static void Reset() { ambientLight = DefaultAmbientLight; }
    }
}
