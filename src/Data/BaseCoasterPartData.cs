/*
 * Base for coaster part cards tagged with the coaster type they fit, with static tests that
 * classify a card as a modifier part or one of four base parts.
 */
using Evrivik.RCTM.GeneratedEnums;

[System.Serializable]
public abstract class BaseCoasterPartData : Evrivik.Common.Modifier.BaseModifierData
{
    public CoasterTypeEnum coasterType;

    public static bool IsACoasterModifierPart(BaseCardData cardData)
    {
        return cardData is CoasterTrainModifierData || cardData is CoasterStationModifierData;
    }
    public static bool IsABaseCoasterPart(BaseCardData cardData)
    {
        return cardData is CoasterBaseSetData || cardData is CoasterTrainData || cardData is CoasterChainAndBreakData || cardData is CoasterStationData;
    }
}
