namespace Evrivik.RCTM.GameState
{
    /// <summary>
    /// Game events about the state the game is in: loading, entering and leaving the park, and the park modes (normal, editor, coaster building, heatmaps, color variation).
    /// </summary>
    public enum GameStateEvent
    {
        INITIAL_LOADING_COMPLETED,
        ParkLoading,
        ParkBeingEntered,
        ParkEntered,
        ParkExited,
        ReloadParkRequested,
        ShouldReloadPark,
        NormalGameState,
        NormalResumed,
        CleanUIGameState,
        ParkEditorState,
        OpenParkEditorHUDView,
        TerraformEditorState,
        CoasterBuildingState,
        QuitCoasterBuildingState,
        HeatmapsState,
        QuitHeatmapsState,
        ColorVariationState,
        QuitColorVariationState,
        CheckParkEntitiesConnections
    }
}
