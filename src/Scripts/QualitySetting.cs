/// <summary>
/// The graphics quality GraphicsSettings is set to.
/// </summary>
public enum QualitySetting
{
    Normal,
    Low
}
