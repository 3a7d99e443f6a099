namespace Evrivik.RCTM.Core.AI
{
	/// <summary>
	/// What an Action acts on (the actor that runs it); actions cast it to the actor type they serve.
	/// </summary>
	public interface IActionContext
	{
	}
}
