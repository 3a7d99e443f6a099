/*
 * Static switch between two Unity quality levels: index 6 with a 30 fps target for Normal, and
 * index 7 with a 20 fps target for Low. The choice is recorded in currentQualitySetting.
 * ForceStopQualityChanges(false) blocks ChangeQuality and ChangeShadowsEnabled until it is called
 * again with true.
 */
using UnityEngine;

public static class GraphicsSettings
{
    public static QualitySetting currentQualitySetting = QualitySetting.Normal;

    private static bool canChangeSettings = true;

    /// <summary>
    /// The argument is stored as is, so false locks and true unlocks.
    /// </summary>
    public static void ForceStopQualityChanges(bool newStatus)
    {
        canChangeSettings = newStatus;
    }

    public static void ChangeQuality(FPSResult newProfile)
    {
        if (canChangeSettings == false)
            return;

        // Any other FPSResult, such as Invalid, matches no case and leaves everything unchanged.
        switch (newProfile)
        {
            case FPSResult.Normal:
                QualitySettings.SetQualityLevel(6);
                Application.targetFrameRate = 30;
                currentQualitySetting = QualitySetting.Normal;
                break;
            case FPSResult.Low:
                QualitySettings.SetQualityLevel(7);
                Application.targetFrameRate = 20;
                currentQualitySetting = QualitySetting.Low;
                break;
        }
    }

    public static void ChangeShadowsEnabled(bool enable)
    {
        if (canChangeSettings == false)
            return;

        // Switches the same two quality levels but leaves Application.targetFrameRate as it was.
        if (enable == true)
        {
            QualitySettings.SetQualityLevel(6);
            currentQualitySetting = QualitySetting.Normal;
        }
        else
        {
            QualitySettings.SetQualityLevel(7);
            currentQualitySetting = QualitySetting.Low;
        }
    }
}
