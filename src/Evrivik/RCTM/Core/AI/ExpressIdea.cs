namespace Evrivik.RCTM.Core.AI
{
	/// <summary>
	/// Raised when an actor expresses a thought (PeepThoughtEventArgs).
	/// </summary>
	public delegate void ExpressIdea(System.EventArgs args);
}
