namespace Evrivik.RCTM.ApplicationState
{
    /// <summary>
    /// Game events about the application: resumed, focused, quitting.
    /// </summary>
    public enum ApplicationStateEvent
    {
        /// <summary>
        /// Implicit values follow declaration order from zero.
        /// </summary>
        ApplicationResumed,
        OnApplicationFocus,
        QuittingApp
    }
}
