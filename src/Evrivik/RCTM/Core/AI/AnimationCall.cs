namespace Evrivik.RCTM.Core.AI
{
	/// <summary>
	/// Raised when an actor asks its view to animate (AnimateEventArgs).
	/// </summary>
	public delegate void AnimationCall(System.EventArgs args);
}
