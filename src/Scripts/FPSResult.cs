/// <summary>
/// What FPSGuard makes of the average frame rate.
/// </summary>
public enum FPSResult
{
    Invalid,
    Normal,
    Low
}
