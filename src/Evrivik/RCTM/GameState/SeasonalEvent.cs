namespace Evrivik.RCTM.GameState
{
    /// <summary>
    /// Game events that switch the seasonal content on and off.
    /// </summary>
    public enum SeasonalEvent
    {
        EnableSeasonal,
        DisableSeasonal
    }
}
