using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// Short names for the coaster types a card's data answers with (BaseCardData.GetCoasterType()); NONE for a card
/// that is no coaster part.
/// </summary>
public static class CoasterType
{
    public const CoasterTypeEnum NONE = CoasterTypeEnum.None;
}
