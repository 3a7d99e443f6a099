namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Game events of the loading steps, shown by the loading view.
    /// </summary>
    public enum LoadingEvents
    {
        GameDataChecking,
        GameAssetsDownloading,
        AccountLoading,
        SaveGameLoading,
        PreparingPark,
        ShouldShowTips
    }
}
