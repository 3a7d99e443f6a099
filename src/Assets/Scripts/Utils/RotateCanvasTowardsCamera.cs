/*
 * Each frame gives the object the main camera's rotation, so a world-space canvas faces the same
 * way as the view.
 */
namespace Evrivik.RCTM.Utils
{
    using UnityEngine;

    public class RotateCanvasTowardsCamera : MonoBehaviour
    {
        public void Update()
        {
            if (Camera.main == null) {
                return;
            }
            // Aiming at a point one unit along the camera's forward copies the camera's facing
            // rather than pointing at the camera's position.
            this.transform.LookAt(this.transform.position + Camera.main.transform.rotation * Vector3.forward,
                Camera.main.transform.rotation * Vector3.up);
        }
    }
}
