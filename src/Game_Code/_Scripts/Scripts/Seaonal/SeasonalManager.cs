/*
 * Lazily created singleton that reports the current seasonal name and the player's
 * seasonal-effects preference. The name comes from title data unless the session flag is set; then
 * it is empty until Dispose drops the instance. Changing the preference stores it in player prefs
 * and dispatches the matching event, so listeners update at once.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;

public class SeasonalManager
{
    private const string SeasonalFXDisabledPref = "IsSeasonalFXDisabled";
    public const string SeasonAll = "All";

    /// <summary>
    /// Once set, it cannot be cleared on this instance; only a new instance created after Dispose
    /// starts false.
    /// </summary>
    private bool forceDisableSeasonal = false;

    private static SeasonalManager instance;

    public string Seasonal
    {
        get
        {
            if(forceDisableSeasonal)
            {
                return string.Empty;
            }

            return TitleDataManager.Instance.SeasonalValue;
        }
    }

    public bool IsSeasonalFXDisabled
    {
        get
        {
            return PlayerPrefsX.GetBool(SeasonalFXDisabledPref);
        }
        // Dispatches on every assignment, even when the value is unchanged.
        set
        {
            PlayerPrefsX.SetBool(SeasonalFXDisabledPref, value);

            if (value)
            {
                EventSystem.Dispatch(SeasonalEvent.DisableSeasonal, null);
            }
            else
            {
                EventSystem.Dispatch(SeasonalEvent.EnableSeasonal, null);
            }
        }
    }

    public void DisableSeasonalForThisSession()
    {
        forceDisableSeasonal = true;
        EventSystem.Dispatch(SeasonalEvent.DisableSeasonal, null);
    }

    public static SeasonalManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SeasonalManager();
            }
            return instance;
        }
    }

    public void Dispose()
    {
        instance = null;
    }
}
