using UnityEngine;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// The size of a UI rectangle, as the views lay out their lists and scroll them.
    /// </summary>
    public static class RectTransformExtensions
    {
        public static float GetWidth(this RectTransform rectTransform)
        {
            return rectTransform.rect.width;
        }

        public static float GetHeight(this RectTransform rectTransform)
        {
            return rectTransform.rect.height;
        }
    }
}
