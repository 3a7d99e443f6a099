using UnityEngine;

/// <summary>
/// This struct is used to segregate data to pass to the command/observer class when the EvnetType.ParkChanged is called
/// </summary>
namespace Evrivik.RCTM.ParkEditor
{
    public struct ParkChangedEventParameter
    {
        /// <summary>
        /// The park entity that has changed since the previous ParkEditorEvent.ParkChanged
        /// </summary>
        public ParkEntity parkEntiyChanged;
        /// <summary>
        /// Both flags default to false, so an unset parameter asks for neither save.
        /// </summary>
        public bool shouldCauseServerSave;
        public bool shouldSaveWorld;
    }
}
