/*
 * Lazily created singleton that keeps the player's shadow choice, read from user settings when it
 * is first created, and maps it to a graphics quality level: Normal when shadows are on, Low
 * otherwise. DisableShadows forces Low whatever the choice. EnableShadows reapplies the stored
 * choice, so calling it after DisableShadows restores the user's setting.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Data;

public class ParkSettingsManager
{
    private const int UNITY_QUALITY_SETTINGS_WITH_SHADOWS = 6;
    private const int UNITY_QUALITY_SETTINGS_WITHOUT_SHADOWS = 7;

    private static ParkSettingsManager instance;

    public static ParkSettingsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ParkSettingsManager();
            }
            return instance;
        }
    }

    private bool isShadowSettingOn;

    private ParkSettingsManager()
    {
        isShadowSettingOn = Settings.Instance.UserSettingsData.AreShadowsOn();
    }

    /// <summary>
    /// Stores the choice and applies it immediately.
    /// </summary>
    public void SetShadowSettingOn(bool isShadowSettingOn)
    {
        this.isShadowSettingOn = isShadowSettingOn;
        EnableShadows();
    }

    public void DisableShadows()
    {
        GraphicsSettings.ChangeQuality(FPSResult.Low);
    }

    public void EnableShadows()
    {
        if (isShadowSettingOn)
        {
            GraphicsSettings.ChangeQuality(FPSResult.Normal);
        }
        else
        {
            GraphicsSettings.ChangeQuality(FPSResult.Low);
        }
    }

    public bool IsDebugPresimEnabled()
    {
        return false;
    }

}
