using UnityEngine;

/// <summary>
/// Basic UI bubble.
/// ==================
/// The base of the UI bubbles shown over the park (text bubble, happiness bubble).
/// </summary>
public abstract class BasicUIBubble : MonoBehaviour
{
}
