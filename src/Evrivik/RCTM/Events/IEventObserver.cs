namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Implemented by whatever listens to game events: EventSystem calls HandleEvent for each event of a type the observer registered to.
    /// </summary>
    public interface IEventObserver
    {
        void HandleEvent(System.IComparable gameEvent, object data);
    }
}
