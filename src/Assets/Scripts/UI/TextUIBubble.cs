/// <summary>
/// Text UI bubble.
/// ==================
/// A basic UI bubble with text
/// Adapted to the new UI
/// </summary>

using UnityEngine;
using UnityEngine.UI;

public class TextUIBubble : BasicUIBubble
{
	#region Serializables

	// Text of the bubble
	[SerializeField]
	public Text message;

	#endregion

}
