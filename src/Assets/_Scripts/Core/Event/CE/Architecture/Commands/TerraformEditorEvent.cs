/*
 * Declares nine terraform-editor event identifiers, implicitly numbered 0 through 8 in declaration
 * order.
 */
using UnityEngine;


namespace Evrivik.RCTM.ParkEditor {
    public enum TerraformEditorEvent {
        PaintPathToggleOn,
        PaintGrassToggleOn,
        CameraToggleOn,
        FenceToggleOn,
        CancelButtonPressed,
        WorldChanged,
        PaintingPathStart,
        PaintingPathEnded,
        UpdatedPathFindingBlocks
    }

}
