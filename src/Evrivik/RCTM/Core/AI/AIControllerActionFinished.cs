namespace Evrivik.RCTM.Core.AI
{
	/// <summary>
	/// Raised when the AI controller reports that a walk is finished (WalkingFinishedEventArgs).
	/// </summary>
	public delegate void AIControllerActionFinished(System.EventArgs args);
}
