namespace Evrivik.RCTM.Core.AI
{
	/// <summary>
	/// Raised when a view reports that the animation it was asked for has ended (AnimationEndedEventArgs).
	/// </summary>
	public delegate void AnimationEnded(System.EventArgs args);
}
