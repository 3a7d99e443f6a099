/*
 * Defines the park editor's event identifiers as a plain enum with no explicit values. Start and
 * end pairs such as MovingParkEntityStart and MovingParkEntityEnded sit among single events.
 */
using UnityEngine;


namespace Evrivik.RCTM.ParkEditor {
    /// <summary>
    /// Implicit numbering runs from ConfirmButtonPressed as 0 to SimulationCalculationFinished as
    /// 22.
    /// </summary>
    public enum ParkEditorEvent {
        ConfirmButtonPressed,
        CancelButtonPressed,
		RotateButtonPressed,
        ParkChanged,
        MovingParkEntityStart,
        PaintingPathStart,
        MovingParkEntityEnded,
        PaintingPathEnded,
        PaintingFenceStarted,
        PaintingFenceEnded,
        BuildingNewParkEntity,
        DragBuildingNewParkEntity,
        BeginConstructionOnParkEntity,
		DeleteButtonPressed,
        ExpansionSlotPurchased,
        CoasterBuilderEnter,
        BuildingCoasterStart,
        BuildingCoasterEnded,
        CoasterDeleted,
        CardUpgraded,
        ParkEntitySelected,
        SwapEntity,
        SimulationCalculationFinished
    }

}
