/*
 * Adds a Text reference to the camera-aligned rotation it inherits.
 */
namespace Evrivik.RCTM.Utils
{
    using UnityEngine.UI;

    public class RotateTextTowardsCamera : RotateCanvasTowardsCamera
    {
        public Text text;
    }
}
