/*
 * Declares a plain enum of coaster-builder event identifiers. The members have no explicit values
 * or attributes and are grouped under the header comments, with paired mode switches between edit
 * and run-test.
 */
using UnityEngine;


namespace Evrivik.RCTM.ParkEditor
{
    /// <summary>
    /// Values are implicit and count from 0 in declaration order: CameraToggleOn is 0 and
    /// CoasterBuildingToggleOn is 1. Inserting or reordering members shifts every later number.
    /// </summary>
    public enum CoasterBuildingEvent
    {
        // CAMERA EVENTS ====================================================
        CameraToggleOn,

        // COASTER BUILDING EVENTS ==========================================
        CoasterBuildingToggleOn,

        ExitCoasterBuilder,
        ExitCoasterBuilderFromRunTestMode,

        SwitchCoasterBuilderModeEditToRunTestMode,
        SwitchCoasterBuilderModeRunTestToEditMode,

        OpenSpecialInsertSelectionView,
        OpenTrainModifierSelectionSelectionView,
        OpenStationModifierSelectionView,

        AddSpecialInsert,
        ChangeTrainModifier,
        ChangeStationModifier,

        DeselectSuperNode,
        SelectLastSuperNode,

        RemoveSpecialInsert,
        RemoveNode,
        UnselectNode,
        ToggleInfluenceType,
        ToggleBlockMeshes,


        MirrorSpecialPiece,
    }
}
