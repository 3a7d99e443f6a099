// Stand-in for the Unity engine: Physics queries against the world boxes of the active, enabled colliders of the scene,
// RaycastHit and LayerMask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        internal const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            bool hit = false;
            foreach (Collider c in Colliders(DefaultRaycastLayers))
                if (c.Raycast(ray, out RaycastHit h, float.PositiveInfinity) && (!hit || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    hit = true;
                }
            return hit;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            // Tests the sphere against each collider's axis-aligned world box; Unity tests the
            // collider's own shape.
            return Colliders(layerMask).Any(c => c.bounds.SqrDistance(position) <= radius * radius);
        }

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>
        /// Always the collider's transform here; Unity gives the rigidbody's transform when the
        /// collider has one.
        /// </summary>
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int value) { return new LayerMask { m_Mask = value }; }
    }
}
