namespace Evrivik.RCTM.Core.AI
{
	/// <summary>
	/// Raised when an action's context reports that the action's work is done (e.g. a ride has been used).
	/// </summary>
	public delegate void ActionEvent(System.EventArgs args);
}
