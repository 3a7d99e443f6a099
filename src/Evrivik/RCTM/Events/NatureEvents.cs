namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Game events of the environment.
    /// </summary>
    public enum NatureEvents
    {
        DayNightTimeChanged
    }
}
