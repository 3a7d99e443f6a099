// Stand-in for the Unity engine: Camera, a perspective camera on the fixed 1280x720 screen, converting between screen
// and world from its transform.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        float[] cullDistances = new float[32];

        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); } }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }

        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }

        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }

        public float[] layerCullDistances { get { return (float[])cullDistances.Clone(); } set { cullDistances = (float[])value.Clone(); } }

        float TanHalfFov { get { return Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); } }

        /// <summary>
        /// Always the full screen's width over height; a Unity camera's aspect also follows its
        /// viewport rect and can be set.
        /// </summary>
        static float Aspect { get { return (float)Screen.width / Screen.height; } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = v.x / (v.z * TanHalfFov * Aspect), y = v.y / (v.z * TanHalfFov);
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = position.x / Screen.width * 2f - 1f, y = position.y / Screen.height * 2f - 1f;
            Vector3 direction = transform.rotation * new Vector3(x * TanHalfFov * Aspect, y * TanHalfFov, 1f);
            return new Ray(transform.position + direction * m_NearClipPlane, direction);
        }
    }
}
