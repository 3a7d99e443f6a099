/*
 * Declares fourteen UI event identifiers as a plain enum, implicitly numbered from
 * BuildButtonPressed as 0 to onBackFromStore as 13.
 */
namespace Evrivik.RCTM.UI {
    public enum UIEvent {
        BuildButtonPressed,
        FinanceButtonPressed,
        OpenPackPressed,
        OpenPackEnded,
        AddXpEvent,
        AddLevelEvent,
        DebugButtonPressed,
        ShopButtonPressed,
        MainHUDUIButtonPressed,
        TapjoyPlacementEntered,
        TapjoyPlacementExited,
        FirstHeartReceived,
        StartNewChallenge,
        onBackFromStore
    }
}
