using UnityEngine;
/// <summary>
/// This struct is used to segregate data to pass to the command/observer class when the EvnetType.DragBuildingNewParkEntity is called
/// </summary>
namespace Evrivik.RCTM.ParkEditor
{
    /// <summary>
    /// As a struct it is copied when passed, so a handler changes only its own copy.
    /// </summary>
    public struct DragBuildingNewParkEntityCommandStruct
    {
        //The park entity to be built
        public BaseCardData parkEntityData;
        //The current mouse position (used to position raycasters in world)
        public Vector2 pos;
    }
}
