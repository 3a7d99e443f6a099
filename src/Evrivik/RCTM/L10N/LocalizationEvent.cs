namespace Evrivik.RCTM.L10N
{
    /// <summary>
    /// Game events of the localization.
    /// </summary>
    public enum LocalizationEvent
    {
        LanguageChanged
    }
}
