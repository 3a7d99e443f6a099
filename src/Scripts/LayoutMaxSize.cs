using UnityEngine;

/// <summary>
/// Keeps a UI element within a maximum size: each time it is enabled (toggled off and on after a resize) it clamps
/// its RectTransform's size to maxWidth / maxHeight (0 = no limit).
/// </summary>
public class LayoutMaxSize : MonoBehaviour
{
    public float maxWidth = 0f;
    public float maxHeight = 0f;

    void OnEnable()
    {
        Clamp();
    }

    public void Clamp()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            return;
        }
        Vector2 size = rectTransform.sizeDelta;
        if (maxWidth > 0f && size.x > maxWidth)
        {
            size.x = maxWidth;
        }
        if (maxHeight > 0f && size.y > maxHeight)
        {
            size.y = maxHeight;
        }
        rectTransform.sizeDelta = size;
    }
}
